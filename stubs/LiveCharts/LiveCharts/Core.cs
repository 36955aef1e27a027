/*
 * Stand-in for the LiveCharts core library (the package is not served here): the series, values
 * and points that the app's view models set and read. Values are turned into points through the
 * mapper of the SeriesCollection the series is in; a chart that draws the points stores their
 * location on screen in ChartPoint.ChartLocation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using LiveCharts.Configurations;
using LiveCharts.Dtos;

namespace LiveCharts.Dtos
{
    /// <summary>
    /// A point in chart (screen) coordinates.
    /// </summary>
    public class CorePoint
    {
        public CorePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace LiveCharts.Configurations
{
    /// <summary>
    /// Maps a value of type T to the X and Y of its point.
    /// </summary>
    public interface IPointMapper
    {
        double GetX(object value, int index);
        double GetY(object value, int index);
    }

    public class CartesianMapper<T> : IPointMapper
    {
        private Func<T, int, double> mX = (value, index) => index;
        private Func<T, int, double> mY = (value, index) => Convert.ToDouble(value);

        public CartesianMapper<T> X(Func<T, double> x)
        {
            mX = (value, index) => x(value);
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> y)
        {
            mY = (value, index) => y(value);
            return this;
        }

        public double GetX(object value, int index) => mX((T)value, index);

        public double GetY(object value, int index) => mY((T)value, index);
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();
    }
}

namespace LiveCharts
{
    /// <summary>
    /// One value of a series as a point: its data X/Y and where the chart drew it.
    /// </summary>
    public class ChartPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public CorePoint ChartLocation { get; set; } = new CorePoint(0, 0);
    }

    public interface ISeriesView
    {
        string Title { get; set; }
        IChartValues Values { get; set; }
        SeriesCollection SeriesCollection { get; set; }
    }

    public interface IChartValues : System.Collections.IList
    {
        IEnumerable<ChartPoint> GetPoints(ISeriesView series);
    }

    /// <summary>
    /// The values of a series; keeps one ChartPoint per value until the values change.
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        private List<ChartPoint> mPoints;

        public ChartValues(IEnumerable<T> values) : base(values)
        {
        }

        public IEnumerable<ChartPoint> GetPoints(ISeriesView series)
        {
            if (mPoints == null)
            {
                var mapper = series?.SeriesCollection?.Configuration as IPointMapper
                             ?? new CartesianMapper<T>();
                var points = new List<ChartPoint>(Count);
                for (int i = 0; i < Count; i++)
                {
                    points.Add(new ChartPoint
                    {
                        X = mapper.GetX(this[i], i),
                        Y = mapper.GetY(this[i], i)
                    });
                }
                mPoints = points;
            }
            return mPoints;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            mPoints = null;
            base.OnCollectionChanged(e);
        }
    }

    /// <summary>
    /// The series of a chart and the mapper that turns their values into points.
    /// </summary>
    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
        public SeriesCollection()
        {
        }

        public SeriesCollection(object configuration)
        {
            Configuration = configuration;
        }

        public object Configuration { get; set; }

        protected override void InsertItem(int index, ISeriesView item)
        {
            item.SeriesCollection = this;
            base.InsertItem(index, item);
        }
    }
}
