/*
 * Stand-in for LiveCharts.Wpf (the package is not served here): the line series the view models
 * build, and the legend contract (IChartLegend, SeriesViewModel) a chart fills with its series.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public abstract class Series : ISeriesView
    {
        public string Title { get; set; }
        public IChartValues Values { get; set; }
        public SeriesCollection SeriesCollection { get; set; }
        public Brush Stroke { get; set; }
        public Brush Fill { get; set; }
        public double StrokeThickness { get; set; } = 1.0;
    }

    /// <summary>
    /// A series drawn as a line through its points.
    /// </summary>
    public class LineSeries : Series
    {
        public double LineSmoothness { get; set; }
    }

    /// <summary>
    /// What a legend shows of one series.
    /// </summary>
    public class SeriesViewModel
    {
        public string Title { get; set; }
        public Brush Stroke { get; set; }
    }

    /// <summary>
    /// A legend the chart hands its series to.
    /// </summary>
    public interface IChartLegend
    {
        List<SeriesViewModel> Series { get; set; }
    }
}
