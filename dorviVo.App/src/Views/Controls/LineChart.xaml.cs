/*
 * The line chart of a test's pressure over time (DataContext: LineChartViewModel). Dragging with
 * the left button moves the cursor, releasing it sets it: both hand the point in the chart's
 * coordinates to the view model's chart mouse commands. A new size makes the view model place its
 * cursor anew.
 */
namespace dorviVo.App.Views.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using dorviVo.App.ViewModels;

    /// <summary>
    /// Interaction logic for LineChart.xaml
    /// </summary>
    public partial class LineChart : UserControl
    {
        public LineChart()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Draws the chart anew, e.g. after it was rendered at another size for an export.
        /// </summary>
        public void InvalidateRendered()
        {
            this.mChart.InvalidateVisual();
            this.InvalidateVisual();
        }

        private ChartCoordinates GetCoordinates(MouseEventArgs e)
        {
            var point = e.GetPosition(this.mChart);
            return new ChartCoordinates
            {
                MousePoint = e.GetPosition(this),
                ChartPoint = point,
                ChartLocation = new LiveCharts.Dtos.CorePoint(point.X, point.Y)
            };
        }

        private void mChart_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && this.DataContext is LineChartViewModel viewModel)
            {
                viewModel.ChartMouseMoveCommand.Execute(this.GetCoordinates(e));
            }
        }

        private void mChart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is LineChartViewModel viewModel)
            {
                viewModel.ChartMouseClickCommand.Execute(this.GetCoordinates(e));
            }
        }

        private void mChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.DataContext is LineChartViewModel viewModel && viewModel.SeriesCollection != null)
            {
                viewModel.ChartSizeChanged();
            }
        }
    }
}
