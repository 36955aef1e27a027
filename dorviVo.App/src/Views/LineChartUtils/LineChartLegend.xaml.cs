/*
 * Draws a LiveCharts legend as one entry per series, each a round bullet filled with the series
 * stroke next to its title. The chart feeds the legend through IChartLegend's Series property,
 * which raises PropertyChanged itself because it is a plain property, not a dependency property.
 * The control is its own DataContext so the XAML binds Series directly, while BulletSize and
 * InternalOrientation size the bullets and lay out the item panel.
 */
namespace dorviVo.App.Views.LineChartUtils
{
    using LiveCharts.Wpf;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    public partial class LineChartLegend : UserControl, IChartLegend, INotifyPropertyChanged
    {
        /// <summary>
        /// Nullable with a null default; the item panel lays out by InternalOrientation instead,
        /// which defaults to Horizontal.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation",
                typeof(Orientation?), typeof(LineChartLegend),
                new PropertyMetadata(null));

        public static readonly DependencyProperty InternalOrientationProperty =
            DependencyProperty.Register("InternalOrientation",
                typeof(Orientation), typeof(LineChartLegend),
                new PropertyMetadata(System.Windows.Controls.Orientation.Horizontal));

        /// <summary>
        /// Sets both the width and height of each bullet ellipse, so the default of 15 draws a 15
        /// by 15 circle.
        /// </summary>
        public static readonly DependencyProperty BulletSizeProperty = DependencyProperty.Register("BulletSize", typeof(double), typeof(LineChartLegend),
            new PropertyMetadata(15d));

        public LineChartLegend()
        {
            InitializeComponent();
            // Needed for the Series binding in XAML; the other properties are reached through
            // element-name bindings.
            this.DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        List<SeriesViewModel> _series;
        public List<SeriesViewModel> Series
        {
            get { return _series; }
            set
            {
                _series = value;
                OnPropertyChanged("Series");
            }
        }

        public Orientation? Orientation
        {
            get { return (Orientation?)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public Orientation InternalOrientation
        {
            get { return (Orientation)GetValue(InternalOrientationProperty); }
            set { SetValue(InternalOrientationProperty, value); }
        }

        public double BulletSize
        {
            get
            {
                return (double)GetValue(BulletSizeProperty);
            }
            set
            {
                SetValue(BulletSizeProperty, value);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
