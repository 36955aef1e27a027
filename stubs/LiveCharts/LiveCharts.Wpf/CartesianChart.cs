/*
 * Stand-in for LiveCharts.Wpf's CartesianChart (the package is not served here): a panel that
 * draws each line series as a polyline over the data range, records where each point was drawn
 * (ChartPoint.ChartLocation), keeps the separators of its axes in Model and hands its series to
 * the legend. No axes labels, animation, tooltip or zoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Charts;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// The chart draws in OnRender, straight from point to point, whatever a LineSeries'
    /// LineSmoothness is; LiveCharts curves lines when it is above 0. A series with no Stroke is
    /// placed but not drawn. The data range fills the whole ActualWidth and ActualHeight, with no
    /// margin for axes.
    /// </summary>
    public class CartesianChart : Grid
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(SeriesCollection), typeof(CartesianChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnSeriesChanged));

        public static readonly DependencyProperty ChartLegendProperty = DependencyProperty.Register(
            nameof(ChartLegend), typeof(UserControl), typeof(CartesianChart),
            new PropertyMetadata(null, OnChartLegendChanged));

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        /// <summary>
        /// Shown at the top of the chart; gets the series if it is an IChartLegend.
        /// </summary>
        public UserControl ChartLegend
        {
            get => (UserControl)GetValue(ChartLegendProperty);
            set => SetValue(ChartLegendProperty, value);
        }

        /// <summary>
        /// The axes and separators as drawn last.
        /// </summary>
        public ChartCore Model { get; } = new ChartCore();

        /// <summary>
        /// Both arguments are ignored, while LiveCharts uses them to reset the view and to force an
        /// update; here the legend is refreshed and a new render is queued.
        /// </summary>
        public void Update(bool restartView, bool force)
        {
            UpdateLegend();
            InvalidateVisual();
        }

        private static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CartesianChart)d).UpdateLegend();
        }

        private static void OnChartLegendChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (CartesianChart)d;
            if (e.OldValue is UIElement oldLegend)
            {
                chart.Children.Remove(oldLegend);
            }
            if (e.NewValue is FrameworkElement newLegend)
            {
                newLegend.VerticalAlignment = VerticalAlignment.Top;
                newLegend.HorizontalAlignment = HorizontalAlignment.Center;
                chart.Children.Add(newLegend);
            }
            chart.UpdateLegend();
        }

        private void UpdateLegend()
        {
            if (ChartLegend is IChartLegend legend)
            {
                legend.Series = (Series ?? new SeriesCollection()).OfType<Series>()
                    .Select(s => new SeriesViewModel
                    {
                        Title = s.Title,
                        Stroke = s.Stroke
                    })
                    .ToList();
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var series = Series?.ToList() ?? new List<ISeriesView>();
            var points = series.Where(s => s.Values != null)
                .ToDictionary(s => s, s => s.Values.GetPoints(s).ToList());
            var all = points.Values.SelectMany(p => p).ToList();

            var minX = all.Count == 0 ? 0.0 : all.Min(p => p.X);
            var maxX = all.Count == 0 ? 0.0 : all.Max(p => p.X);
            var minY = all.Count == 0 ? 0.0 : all.Min(p => p.Y);
            var maxY = all.Count == 0 ? 0.0 : all.Max(p => p.Y);

            Model.AxisX.Clear();
            Model.AxisY.Clear();
            var xCore = new AxisCore();
            var yCore = new AxisCore();
            xCore.SetRange(minX, maxX);
            yCore.SetRange(minY, maxY);
            Model.AxisX.Add(xCore);
            Model.AxisY.Add(yCore);

            var width = ActualWidth;
            var height = ActualHeight;
            var spanX = maxX - minX > 0 ? maxX - minX : 1.0;
            var spanY = maxY - minY > 0 ? maxY - minY : 1.0;

            foreach (var entry in points)
            {
                Point? previous = null;
                var seriesView = entry.Key as Series;
                var pen = seriesView?.Stroke != null ? new Pen(seriesView.Stroke, seriesView.StrokeThickness) : null;
                foreach (var point in entry.Value)
                {
                    var location = new Point((point.X - minX) / spanX * width, height - (point.Y - minY) / spanY * height);
                    point.ChartLocation = new Dtos.CorePoint(location.X, location.Y);
                    if (pen != null && previous.HasValue)
                    {
                        dc.DrawLine(pen, previous.Value, location);
                    }
                    previous = location;
                }
            }
        }
    }
}
