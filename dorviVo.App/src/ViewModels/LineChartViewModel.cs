/*
 * Loads a recording through Analyzer and turns its left and right sole pressure curves into two
 * LiveCharts line series, each cut down to at most a fixed number of points. It also exposes
 * stance segments, centre-of-pressure data, balance, gait and heatmap queries. The chart's time
 * span is the smallest and largest X over both series. It is cached next to the pixel X of those
 * two points, and both caches are rebuilt only when their dirty flags are set. Positions from 0 to
 * 1, millisecond offsets and pixel X are all converted through those cached values. Mouse commands
 * turn chart coordinates into positions and raise CursorMoved or CursorReleased. The owner then
 * sets CurrentTimestamp and calls UpdateVerticalIndicator, which moves the indicator and starts a
 * heatmap lookup for that time.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using dorviVo.App.Properties;
using dorviVo.Base.Utils;
using dorviVo.IxlaLio;
using dorviVo.IxlaLio.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;

namespace dorviVo.App.ViewModels
{
    public sealed class LineChartViewModel : BaseViewModel, IDisposable
    {
        #region Constants
        /// <summary>
        /// The value is in milliseconds; nothing in this class reads it.
        /// </summary>
        private const double HEATMAP_MIN_DELAY_MS = 100.0; // do not refresh heatmaps with this frequency - prevent big CPU demand

        /// <summary>
        /// Upper bound on points per series; the constructor passes it to sampleList for each sole.
        /// </summary>
        private const int LINE_CHART_MAX_SAMPLES = 1000;
        #endregion

        #region Fields

        /// <summary>
        /// Analyzer
        /// </summary>
        private Analyzer mAnalyzer;

        /// <summary>
        /// We cache the first and last timestamp, because it is an expensive operation
        /// </summary>
        private (double First, double Last)? mFirstAndLastTimestamp;
        /// <summary>
        /// Pixel X (ChartLocation.X) of the earliest and latest chart points, as opposed to their
        /// timestamps; it depends on the current chart layout, so it has its own dirty flag.
        /// </summary>
        private Tuple<double, double> mFirstAndLastChartLocation;

        /// <summary>
        /// When was the last time we have refreshed both heatmaps?
        /// </summary>
        private DateTime mLastHeatmapSelect = DateTime.Now;

        /// <summary>
        /// Indicate whether we should re-calculate the first and last timestamp on next refresh
        /// </summary>
        private bool mFirstAndLastTimestampDirty = true;
        /// <summary>
        /// Set by ChartSizeChanged so the next lookup recomputes pixel positions for the new size;
        /// cleared by calcFirstAndLastChartLocation.
        /// </summary>
        private bool mFirstAndLastChartLocationDirty = true;

        private Stopwatch mLeftFpsStopwatch = new Stopwatch();
        private Stopwatch mRightFpsStopwatch = new Stopwatch();
        private int mLeftFpsCount = 0;
        private int mRightFpsCount = 0;
        private double mLeftFpsSum = 0;
        private double mRightFpsSum = 0;

        private SeriesCollection mSeriesCollection;
        private string[] mLabels;

        private Thickness mVerticalIndicatorMargin;

        private bool mIsVerticalIndicatorVisible = true;

        private bool mIsVerticalIndicatorFocused = true;

        private BitmapSource mSelectedLeftHeatmap;
        private BitmapSource mSelectedRightHeatmap;

        private TimeSpan mCurrentTimestamp;

        private List<Tuple<TimeSpan, TimeSpan>> mRightStanceSegments;
        private List<Tuple<TimeSpan, TimeSpan>> mLeftStanceSegments;

        private List<Tuple<Point, TimeSpan>> mRightCOPData;
        private List<Tuple<Point, TimeSpan>> mLeftCOPData;

        private ICommand mChartMouseMoveCommand;
        private ICommand mChartMouseClickCommand;

        /// <summary>
        /// Initial and maximum count of one, so at most one heatmap lookup runs at a time;
        /// SelectHeatmapsAsync tries it without waiting, and Dispose sets it to null.
        /// </summary>
        private SemaphoreSlim heatmapSemaphore = new SemaphoreSlim(1, 1);
        #endregion

        #region Events
        /// <summary>
        /// The event argument is the cursor position from coordinatesToPosition, clamped to 0..1.
        /// </summary>
        public event EventHandler<CursorMovedEventArgs> CursorMoved;

        /// <summary>
        /// Raised on chart click with the same clamped 0..1 position as CursorMoved.
        /// </summary>
        public event EventHandler<CursorReleasedEventArgs> CursorReleased;
        #endregion

        #region Constructor
        /// <summary>
        /// Picks SampleCount items spread evenly over Input, keeping their order. Each kept item is
        /// followed by a whole number of skipped items, and the fractional part of the ratio builds
        /// up in Carryover until it adds one extra skip. Example, 2500 items to 1000: the
        /// whole-number skip is 1 and the fraction is 0.5, so indices 0, 2, 5, 7, 10 and so on are
        /// kept, 2.5 apart on average. When Input has no more than SampleCount items, the same list
        /// instance is returned, not a copy.
        /// </summary>
        static List<T> sampleList<T>(List<T> Input, int SampleCount)
        {
            var Output = new List<T>();

            if (Input.Count > SampleCount)
            {
                // Integer division gives whole skips per kept item, e.g. 2500 / 1000 - 1 = 1.
                var SkipsBetweenSamples = Input.Count / SampleCount - 1;
                // Fractional part of the ratio, e.g. 2.5 - 2 = 0.5, added to Carryover after each
                // kept item.
                var FractSkipCounter = (double)Input.Count / SampleCount - (SkipsBetweenSamples + 1);
                var Carryover = 0.0;
                int Skips = 0;

                foreach (var Element in Input)
                {
                    // An item is kept only when the whole skips are used up and no extra skip is
                    // owed.
                    if (Skips == 0 && Carryover < 1.0)
                    {
                        Output.Add(Element);

                        // Stops at exactly SampleCount, even if the rounding would keep one more
                        // item near the end.
                        if (Output.Count == SampleCount)
                            break;

                        Skips = SkipsBetweenSamples;
                        Carryover += FractSkipCounter;
                    }
                    else if (Skips > 0)
                        Skips--;
                    else
                        Carryover--;
                }
            }
            else Output = Input;

            return Output;
        }
        /// <summary>
        /// The order matters: the series must hold their points before GetDuration is used for
        /// TestDuration, and the stance segments must be set before the ground-contact export reads
        /// them.
        /// </summary>
        public LineChartViewModel(string pressureDataPath, string accelDataPath, double TestDistance, string firmwareVersionRight)
        {
            // calculate analytics
            mAnalyzer = new Analyzer();
            mAnalyzer.Initialize(pressureDataPath, accelDataPath, TestDistance, firmwareVersionRight);

            // True for every app variant except ElviNix and ZensaTo; those two get empty legend
            // titles and fully transparent lines.
            bool graphMaterialDesignDependant =
                SimpleIoc.Default.GetInstance<IAppVariant>()
                    .IsNotAppVariantAny(AppVariantType.ElviNix, AppVariantType.ZensaTo);

            // Alpha 0 keeps the series in the chart but draws nothing, so the hidden variants
            // still have points for the cursor and time span.
            byte strokeAlpha = graphMaterialDesignDependant ? (byte)255 : (byte)0;
            
            // build series
            mSeriesCollection = new SeriesCollection(Mappers.Xy<PressureData>()
                .X(data => data.Timestamp)
                .Y(data => data.Value))
            {
                new LineSeries
                {
                    Title = graphMaterialDesignDependant ? Properties.Resources.TestDetail_Legend_SoleLeft : string.Empty,
                    Fill = new SolidColorBrush(Color.FromArgb(0x0, 0xFF, 0xFF, 0xFF)),
                    Stroke = new SolidColorBrush(Color.FromArgb(strokeAlpha, 0x80, 0xA8, 0xAC)),
                    StrokeThickness = 2.0,
                    LineSmoothness = 0.7
                },
                new LineSeries
                {
                    Title = graphMaterialDesignDependant ? Properties.Resources.TestDetail_Legend_SoleRight : string.Empty,
                    Fill = new SolidColorBrush(Color.FromArgb(0x0, 0xFF, 0xFF, 0xFF)),
                    Stroke = new SolidColorBrush(Color.FromArgb(strokeAlpha, 0x22, 0x3C, 0x3F)),
                    StrokeThickness = 2.0,
                    LineSmoothness = 0.7
                }
            };


            // normalize values
            double MaxAggr = Math.Max(mAnalyzer.getLeftMaxAggrPressureData(), mAnalyzer.getRightMaxAggrPressureData());

            // fill left and right values
            var LeftInput = this.mAnalyzer.GetLeftInsolePressureData(
                this.mAnalyzer.getLeftMinAggrPressureData(),
                this.mAnalyzer.getLeftMaxAggrPressureData());
            // Caps the left curve at LINE_CHART_MAX_SAMPLES points; with fewer input points the
            // list is used unchanged.
            List<PressureData> LeftOutput = sampleList(LeftInput, LINE_CHART_MAX_SAMPLES);
            
            SeriesCollection[0].Values = new ChartValues<PressureData>(LeftOutput);

            var RightInput = mAnalyzer.GetRightInsolePressureData(
                this.mAnalyzer.getRightMinAggrPressureData(),
                this.mAnalyzer.getRightMaxAggrPressureData());
            List<PressureData> RightOutput = sampleList(RightInput, LINE_CHART_MAX_SAMPLES);

            SeriesCollection[1].Values = new ChartValues<PressureData>(RightOutput);

            Console.WriteLine("Input R: {0}, L: {1}", LeftInput.Count, RightInput.Count);
            Console.WriteLine("Sampled R: {0}, L: {1}", LeftOutput.Count, RightOutput.Count);

            // One maximum, the larger of the two soles, is set on the Analyzer for heatmaps.
            double heatmapMax = Math.Max(mAnalyzer.getLeftMaxPressureData(), mAnalyzer.getRightMaxPressureData());
            mAnalyzer.SetHeatmapMaxValue(heatmapMax);
            Console.WriteLine("Heatmap max value: " + heatmapMax.ToString() + " nan: " + double.IsNaN(mAnalyzer.getLeftMaxPressureData()).ToString() + ", " + double.IsNaN(mAnalyzer.getRightMaxPressureData()).ToString());

            LeftStanceSegments = mAnalyzer.GetSegments(Analyzer.SoleSelection.Left);
            RightStanceSegments = mAnalyzer.GetSegments(Analyzer.SoleSelection.Right);

            LeftCOPData = mAnalyzer.GetCenterOfPressure(Analyzer.SoleSelection.Left);
            RightCOPData = mAnalyzer.GetCenterOfPressure(Analyzer.SoleSelection.Right);

            // Axis labels turn milliseconds into seconds with at most one decimal and a dot, e.g.
            // 12345 becomes "12.3" and 3000 becomes "3".
            LabelFormatter = value => Math.Round(value / 1000.0, 1).ToString("0.#", CultureInfo.InvariantCulture);
            DataFormatter = value => value + "%";

            VerticalIndicatorMargin = new Thickness(0, 0, 0, 0);

            // Starts a heatmap lookup at time zero so both heatmaps have an image before the
            // cursor moves; the call returns before the images are ready.
            SelectHeatmapsAsync(0.0); // Initial select without awaiting is fine
            // Reads the span of the series just filled, so it is zero when neither series has
            // points.
            mAnalyzer.TestDuration = GetDuration().TotalMilliseconds;
            if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.Garrovan))
            {
                // The file is written next to the pressure data file, and an existing file of that
                // name is overwritten.
                string targetPath = Path.Combine(Path.GetDirectoryName(pressureDataPath), "groundcontact.csv");
                try
                {
                    // Segment times are offsets in milliseconds and are added to this start value
                    // to give absolute timestamps.
                    ulong startTimestamp = mAnalyzer.StartTimestamp;
                    List<(int, ulong, ulong)> groundContacts = new List<(int, ulong, ulong)>();
                    foreach (Tuple<TimeSpan, TimeSpan> segment in RightStanceSegments)
                    {
                        // Sole id 1 marks right-sole contacts and 2 marks left-sole contacts; the
                        // fractional milliseconds are dropped by the ulong cast.
                        groundContacts.Add((1, startTimestamp + (ulong)segment.Item1.TotalMilliseconds, startTimestamp + (ulong)segment.Item2.TotalMilliseconds));
                    }
                    foreach (Tuple<TimeSpan, TimeSpan> segment in LeftStanceSegments)
                    {
                        groundContacts.Add((2, startTimestamp + (ulong)segment.Item1.TotalMilliseconds, startTimestamp + (ulong)segment.Item2.TotalMilliseconds));
                    }
                    // Right and left contacts are merged into one list ordered by heel-strike
                    // time.
                    groundContacts.Sort((x, y) => x.Item2.CompareTo(y.Item2));
                    var outLines = new List<string>();
                    // Semicolon-separated header; each row holds sole id, heel strike and toe off.
                    outLines.Add("sole_id;heel_strike;toe_off");
                    foreach ((int sole, ulong start, ulong end) in groundContacts)
                    {
                        outLines.Add($"{sole};{start};{end}");
                    }
                    File.WriteAllLines(targetPath, outLines.ToArray());
                }
                catch (Exception ex) 
                {
                    // A failed export is only logged, so construction still completes.
                    Console.WriteLine("Failed to write ground contact file '" + targetPath + "': " + ex.Message);
                }
            }
        }
        #endregion

        #region Properties

        public SeriesCollection SeriesCollection
        {
            get { return mSeriesCollection; }
            set
            {
                if (mSeriesCollection == value)
                    return;

                mSeriesCollection = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Computed on every read and never announced by a property change. The right margin is 32
        /// for ElviNix and ZensaTo, 104 when the UI culture is "de-DE", and 87 otherwise.
        /// </summary>
        public Thickness ChartMargin
        {
            get
            {
                double rightMargin = 0;

                if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariantAny(AppVariantType.ElviNix, AppVariantType.ZensaTo) == true)
                    rightMargin = 32.0;
                else
                    switch (System.Threading.Thread.CurrentThread.CurrentUICulture.Name)
                    {
                        case "de-DE":
                            rightMargin = 104.0;
                            break;
                        default:
                            rightMargin = 87.0;
                            break;
                    }

                return new Thickness(52, 8, rightMargin, 42);
            }
        }
        public string[] Labels
        {
            get { return mLabels; }
            set
            {
                if (mLabels == value)
                    return;

                mLabels = value;
                RaisePropertyChanged();
            }
        }

        public Func<double, string> LabelFormatter { get; set; }
        public Func<double, string> DataFormatter { get; set; }

        public bool IsAxisYVisible => SimpleIoc.Default.GetInstance<IAppVariant>().IsNotAppVariantAny(AppVariantType.ElviNix, AppVariantType.ZensaTo);

        public Thickness VerticalIndicatorMargin
        {
            get { return mVerticalIndicatorMargin; }
            set
            {
                if (mVerticalIndicatorMargin == value)
                    return;

                mVerticalIndicatorMargin = value;
                RaisePropertyChanged();
            }
        }

        public bool IsVerticalIndicatorVisible
        {
            get { return mIsVerticalIndicatorVisible; }
            set
            {
                if (mIsVerticalIndicatorVisible == value)
                    return;

                mIsVerticalIndicatorVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool IsVerticalIndicatorFocused
        {
            get { return mIsVerticalIndicatorFocused; }
            set
            {
                if (mIsVerticalIndicatorFocused == value)
                    return;

                mIsVerticalIndicatorFocused = value;
                RaisePropertyChanged();
            }
        }

        public BitmapSource SelectedLeftHeatmap
        {
            get { return mSelectedLeftHeatmap; }
            set
            {
                if (mSelectedLeftHeatmap == value)
                    return;

                mSelectedLeftHeatmap = value;
                RaisePropertyChanged();
            }
        }

        public BitmapSource SelectedRightHeatmap
        {
            get { return mSelectedRightHeatmap; }
            set
            {
                if (mSelectedRightHeatmap == value)
                    return;

                mSelectedRightHeatmap = value;
                RaisePropertyChanged();
            }
        }

        public TimeSpan CurrentTimestamp
        {
            get { return mCurrentTimestamp; }
            set
            {
                if (mCurrentTimestamp == value)
                    return;

                mCurrentTimestamp = value;
                RaisePropertyChanged();
            }
        }

        public List<Tuple<TimeSpan, TimeSpan>> RightStanceSegments
        {
            get { return mRightStanceSegments; }
            set
            {
                if (mRightStanceSegments == value)
                    return;

                mRightStanceSegments = value;
                RaisePropertyChanged();
            }
        }

        public List<Tuple<TimeSpan, TimeSpan>> LeftStanceSegments
        {
            get { return mLeftStanceSegments; }
            set
            {
                if (mLeftStanceSegments == value)
                    return;

                mLeftStanceSegments = value;
                RaisePropertyChanged();
            }
        }

        public List<Tuple<Point, TimeSpan>> RightCOPData
        {
            get { return mRightCOPData; }
            set
            {
                if (mRightCOPData == value)
                    return;

                mRightCOPData = value;
                RaisePropertyChanged();
            }
        }

        public List<Tuple<Point, TimeSpan>> LeftCOPData
        {
            get { return mLeftCOPData; }
            set
            {
                if (mLeftCOPData == value)
                    return;

                mLeftCOPData = value;
                RaisePropertyChanged();
            }
        }

        public ICommand ChartMouseMoveCommand
        {
            get
            {
                // The command is created on first read and reused after that.
                mChartMouseMoveCommand = mChartMouseMoveCommand ?? new RelayCommand<ChartCoordinates>(coordinates =>
                {
                    // The position passed to CursorMoved comes from the chart X, not from a
                    // timestamp.
                    HandleExceptions(() => CursorMoved?.Invoke(this, new CursorMovedEventArgs(coordinatesToPosition(coordinates))));
                });
                
                return mChartMouseMoveCommand;
            }
        }

        public ICommand ChartMouseClickCommand
        {
            get
            {
                mChartMouseClickCommand = mChartMouseClickCommand ?? new RelayCommand<ChartCoordinates>(coordinates =>
                {
                    HandleExceptions(() => CursorReleased?.Invoke(this, new CursorReleasedEventArgs(coordinatesToPosition(coordinates))));
                });
                
                return mChartMouseClickCommand;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Maps a chart X in pixels linearly onto 0..1 between the pixel X of the earliest and
        /// latest points. Example: those points at 50 and 450 and a mouse X of 250 give (250 - 50)
        /// / 400 = 0.5; values outside that range are clamped. Returns 0 when neither series has
        /// points.
        /// </summary>
        private double coordinatesToPosition(ChartCoordinates coordinates)
        {
            var firstAndLastTimestamp = GetFirstAndLastTimestamp(out Tuple<double, double> firstAndLastChartLocation);
            if (firstAndLastTimestamp == null) return 0.0;

            var first = firstAndLastChartLocation.Item1;
            // Holds the pixel width between the two points, not the last location.
            var last = firstAndLastChartLocation.Item2 - first;

            var position = (coordinates.ChartLocation.X - first) / last;
            if (position < 0)
                return 0;

            if (position > 1)
                return 1;

            return position;
        }

        /// <summary>
        /// Runs the Analyzer lookup on the thread pool so the caller's thread is not held.
        /// </summary>
        private async Task<BitmapSource> selectLeftHeatmapAtAsync(ulong startTimestamp)
        {
            return
                await Task.Run(() => mAnalyzer.GetLeftHeatmapAt(startTimestamp))
                .ConfigureAwait(false);
        }

        private async Task<BitmapSource> selectRightHeatmapAtAsync(ulong startTimestamp)
        {
            return 
                await Task.Run(() => mAnalyzer.GetRightHeatmapAt(startTimestamp))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Lookups that arrive while one is running are dropped, not queued, so fast cursor moves
        /// only show the heatmap of the lookup that got in. Because of ConfigureAwait(false), the
        /// two heatmap properties may be set off the UI thread.
        /// </summary>
        private async void SelectHeatmapsAsync(double chartPointX)
        {
            // Wait(0) returns at once, false when a lookup already holds the semaphore.
            if (!heatmapSemaphore.Wait(0)) return;

            try
            {
                // Both tasks are started before either is awaited, so the two sole heatmaps are
                // computed at the same time.
                Task<BitmapSource> selectLeftHeatmapTask = selectLeftHeatmapAtAsync((ulong) chartPointX);
                Task<BitmapSource> selectRightHeatmapTask = selectRightHeatmapAtAsync((ulong)chartPointX);

                SelectedLeftHeatmap = await selectLeftHeatmapTask.ConfigureAwait(false);
                SelectedRightHeatmap = await selectRightHeatmapTask.ConfigureAwait(false);                    
            }
            finally
            {
                // The null check covers a semaphore that Dispose has already cleared.
                heatmapSemaphore?.Release();
            }
        }

        /// <summary>
        /// Divides each segment's start and end, in milliseconds, by the chart duration. Example: a
        /// duration of 10000 ms and a segment from 2000 to 2600 ms gives (0.2, 0.26). Segments are
        /// not shifted by the first timestamp. Returns an empty list for null or empty segments or
        /// when there are no chart points.
        /// </summary>
        private List<Tuple<double, double>> segmentsToSteps(List<Tuple<TimeSpan, TimeSpan>> segments)
        {
            var steps = new List<Tuple<double, double>>();
            if (segments == null || segments.Count == 0)
                return steps;

            (double First, double Last)? timestampTuple = GetFirstAndLastTimestamp();
            if (timestampTuple == null)
                return steps;
            (double First, double Last) ts = timestampTuple.Value;
            var delta = ts.Last - ts.First;

            foreach (var step in segments)
            {
                var startPos = step.Item1.TotalMilliseconds / delta;
                var endPos = step.Item2.TotalMilliseconds / delta;
                steps.Add(new Tuple<double, double>(startPos, endPos));
            }
            return steps;
        }

        /// <summary>
        /// Sorts each series' points by X and takes the smaller first X and the larger last X of
        /// the two, so one empty series does not hide the other. The ref arguments are changed only
        /// when points exist. The dirty flag is cleared even when the result is null, so an empty
        /// chart is not scanned again until something sets the flag.
        /// </summary>
        private void calcFirstAndLastTimestamp(ref ChartPoint min, ref ChartPoint max)
        {
            var s0 = this.mSeriesCollection[0].Values.GetPoints(this.mSeriesCollection[0]);
            var s1 = this.mSeriesCollection[1].Values.GetPoints(this.mSeriesCollection[1]);
            var orderedItems = s0.OrderBy(v => v.X);
            var first = orderedItems.FirstOrDefault();
            var last = orderedItems.LastOrDefault();
            var orderedItems2 = s1.OrderBy(v => v.X);
            var first2 = orderedItems2.FirstOrDefault();
            var last2 = orderedItems2.LastOrDefault();
            if ((first == null && first2 == null) || (last == null && last2 == null))
            {
                mFirstAndLastTimestamp = null;
            }
            else
            {
                if(first == null)
                {
                    min = first2;
                } else if (first2 == null)
                {
                    min = first;
                } else
                {
                    min = first.X < first2.X ? first : first2;
                }
                if (last == null)
                {
                    max = last2;
                } else if (last2 == null)
                {
                    max = last;
                } else
                {
                    max = last.X > last2.X ? last : last2; 
                }
                mFirstAndLastTimestamp = (min.X, max.X);
            }

            mFirstAndLastTimestampDirty = false;
        }

        /// <summary>
        /// Recomputes the time span, then stores the ChartLocation.X of the same two points. Stores
        /// (0, 0) when there are none. Clearing the flag only here means the pixel cache lasts
        /// until ChartSizeChanged sets it again.
        /// </summary>
        private void calcFirstAndLastChartLocation()
        {
            ChartPoint first = new ChartPoint(), last = new ChartPoint();
            calcFirstAndLastTimestamp(ref first, ref last);

            if (mFirstAndLastTimestamp == null)
            {
                mFirstAndLastChartLocation = Tuple.Create<double, double>(0, 0);
            }
            else
            {
                mFirstAndLastChartLocation = Tuple.Create<double, double>(
                first.ChartLocation.X,
                last.ChartLocation.X
                );
            }
            mFirstAndLastChartLocationDirty = false;
        }
        /// <summary>
        /// StartTimestamp is read as milliseconds since 1970-01-01; the returned DateTime has Kind
        /// Unspecified.
        /// </summary>
        public DateTime GetStartTimeUTC()
        {
            return new DateTime(1970, 1, 1).AddMilliseconds(mAnalyzer.StartTimestamp);
        }

        /// <summary>
        /// Asks the Analyzer for segments again instead of using the stored stance segment
        /// properties, and returns left and right steps as 0..1 pairs.
        /// </summary>
        public (List<Tuple<double, double>>, List<Tuple<double, double>>) GetSteps()
        {
            var leftSegments = mAnalyzer.GetSegments(Analyzer.SoleSelection.Left);
            var rightSegments = mAnalyzer.GetSegments(Analyzer.SoleSelection.Right);
            var leftSteps = segmentsToSteps(leftSegments);
            var rightSteps = segmentsToSteps(rightSegments);
            return (leftSteps, rightSteps);
        }

        public void UpdateTestDistance(double newDistance)
        {
            mAnalyzer.UpdateTestDistance(newDistance);
        }

        /// <summary>
        /// Both positions are clamped to 0..1 and turned into millisecond offsets from the start of
        /// the chart.
        /// </summary>
        public Bitmap GetAvgPressureHeatmap(double startPos, double endPos)
        {
            var startTimestamp = (ulong)PositionToTime(startPos).TotalMilliseconds;
            var endTimestamp = (ulong)PositionToTime(endPos).TotalMilliseconds;

            return mAnalyzer.GetHeatmapAvgMax(startTimestamp, endTimestamp);
        }

        public Bitmap GetHeatmapLegend => mAnalyzer.GetHeatmapAvgLegend();

        /// <summary>
        /// Span between the earliest and latest chart X in milliseconds, or zero when neither
        /// series has points.
        /// </summary>
        public TimeSpan GetDuration()
        {
            (double First, double Last)? timestampTuple = GetFirstAndLastTimestamp();
            if (timestampTuple == null)
                return TimeSpan.Zero;

            (double First, double Last) ts = timestampTuple.Value;
            return TimeSpan.FromMilliseconds(ts.Last - ts.First);
        }

        /// <summary>
        /// Clamps position to 0..1 and scales the duration, e.g. 0.25 of 60000 ms gives 15000 ms.
        /// </summary>
        public TimeSpan PositionToTime(double position)
        {
            var totalMilliseconds = GetDuration().TotalMilliseconds;

            if (position < 0)
                position = 0;

            if (position > 1)
                position = 1;

            return TimeSpan.FromMilliseconds(totalMilliseconds * position);
        }

        /// <summary>
        /// Inverse of PositionToTime: 15000 ms in a 60000 ms recording gives 0.25. A time past the
        /// end returns outsideRetVal, -1 by default, instead of clamping.
        /// </summary>
        public double TimeToPosition(TimeSpan time, double outsideRetVal = -1)
        {
            TimeSpan duration = GetDuration();
            if (time > duration)
                return outsideRetVal;

            return time.TotalMilliseconds / duration.TotalMilliseconds;
        }

        /// <summary>
        /// Returns the cached (First, Last) X values and rescans the series only when the timestamp
        /// flag is set; null means no points.
        /// </summary>
        public (double First, double Last)? GetFirstAndLastTimestamp()
        {
            if (mFirstAndLastTimestampDirty)
            {
                ChartPoint first = new ChartPoint(), last = new ChartPoint();
                calcFirstAndLastTimestamp(ref first, ref last);
            }

            return mFirstAndLastTimestamp;
        }

        /// <summary>
        /// Also hands out the pixel locations. It recomputes both when either flag is set, because
        /// the pixel values come from the same points as the timestamps.
        /// </summary>
        public (double, double)? GetFirstAndLastTimestamp(out Tuple<double, double> chartLocation)
        {
            if (mFirstAndLastTimestampDirty || mFirstAndLastChartLocationDirty)
            {
                calcFirstAndLastChartLocation();
            }

            chartLocation = mFirstAndLastChartLocation;
            return mFirstAndLastTimestamp;
        }

        /// <summary>
        /// The first flag makes UpdateVerticalIndicator place the indicator using pixel positions
        /// for the new size. The second assignment makes the next lookup recompute them again, even
        /// though that call has just cleared the flag.
        /// </summary>
        public void ChartSizeChanged()
        {
            mFirstAndLastChartLocationDirty = true;
            UpdateVerticalIndicator(true);
            mFirstAndLastChartLocationDirty = true;
        }

        /// <summary>
        /// Returns without change when no point of either series lies at or after CurrentTimestamp,
        /// or when there are no points at all.
        /// </summary>
        public void UpdateVerticalIndicator(bool force)
        {
            var series0 = SeriesCollection[0];
            // Only checks whether any point exists at or after the current time; the points found
            // are not used for the position.
            var minX0 = series0.Values.GetPoints(series0).Where(v => v.X >= CurrentTimestamp.TotalMilliseconds).OrderBy(v => v.X).FirstOrDefault();
            var series1 = SeriesCollection[1];
            var minX1 = series1.Values.GetPoints(series1).Where(v => v.X >= CurrentTimestamp.TotalMilliseconds).OrderBy(v => v.X).FirstOrDefault();

            // if there are no points after current timestamp
            if (minX0 == null && minX1 == null)
                return;

            (double First, double Last)? firstAndLastTimestamp = GetFirstAndLastTimestamp(out var firstAndLastChart);
            if (firstAndLastTimestamp == null)
                return;

            var first = firstAndLastTimestamp.Value.First;
            var last = firstAndLastTimestamp.Value.Last;

            var firstChart = firstAndLastChart.Item1;
            var lastChart = firstAndLastChart.Item2;

            // if current timestamp is less than First => set as First, otherwise if greater than
            // last => set as last, otherwise set as current
            double chartX;
            // Times before the first point pin the indicator to the first point's pixel X, and
            // times after the last point pin it to the last point's pixel X.
            if (first > CurrentTimestamp.TotalMilliseconds)
                chartX = firstChart;
            else if (last < CurrentTimestamp.TotalMilliseconds)
                chartX = lastChart;
            else
            {
                var currentDelta = last - first;
                var domainT = (CurrentTimestamp.TotalMilliseconds - first) / currentDelta;

                // Linear map from time to pixels. Example: points from 0 to 10000 ms drawn from 50
                // to 450 px, with a current time of 2500 ms, give domainT 0.25 and chartX 50 + 400
                // * 0.25 = 150.
                chartX = firstChart + (lastChart - firstChart) * domainT;
            }

            // Only the left margin is set, which shifts the indicator by chartX.
            VerticalIndicatorMargin = new Thickness(chartX, 0, 0, 0);

            // The lookup is not awaited, and it is dropped if another lookup is still running.
            SelectHeatmapsAsync(CurrentTimestamp.TotalMilliseconds); // don't wait for heatmap to calculate its index

            mLastHeatmapSelect = DateTime.Now;
        }

        /// <summary>
        /// Window of intervalInMs ending at the current time, clamped at zero so the unsigned
        /// subtraction cannot wrap. Example: a current time of 1500 ms and a 2000 ms interval give
        /// 0 to 1500.
        /// </summary>
        public List<Tuple<Point, TimeSpan>> GetCenterOfPressureData(ulong intervalInMs, Analyzer.SoleSelection sole)
        {
            var endTime = (ulong)Math.Max(0, CurrentTimestamp.TotalMilliseconds);
            var startTime = endTime < intervalInMs ? 0 : endTime - intervalInMs;

            return mAnalyzer.GetCenterOfPressure(startTime, endTime, sole);
        }

        public Point GetCurrentCenterOfPressure(Analyzer.SoleSelection sole)
        {
            // Math.Max keeps a negative current time from being cast to ulong.
            var timestamp = (ulong)Math.Max(0, CurrentTimestamp.TotalMilliseconds);
            return mAnalyzer.GetCenterOfPressureAt(timestamp, sole);
        }

        public double GetCurrentPressureAggregated(Analyzer.SoleSelection sole)
        {
            var timestamp = (ulong)Math.Max(0, CurrentTimestamp.TotalMilliseconds);

            return mAnalyzer.GetPressureAggregatedAt(timestamp, sole);
        }
        
        public BalanceData GetLeftBalanceData()
        {
            return mAnalyzer.GetLeftBalanceData((ulong)Math.Max(0.0, CurrentTimestamp.TotalMilliseconds));
        }

        public BalanceData GetRightBalanceData()
        {
            return mAnalyzer.GetRightBalanceData((ulong)Math.Max(0.0, CurrentTimestamp.TotalMilliseconds));
        }

        public BalanceData GetBalanceData()
        {
            return mAnalyzer.GetBothBalanceData((ulong)Math.Max(0.0, CurrentTimestamp.TotalMilliseconds));
        }

        public double GetCurrentLeftBalanceValue()
        {
            var timestamp = (ulong)Math.Max(0, CurrentTimestamp.TotalMilliseconds);
            return mAnalyzer.GetLeftBalanceValue(timestamp);
        }
        public GaitCycleData GetGaitCycleData(double startPos, double endPos)
        {
            // Only when both positions are negative is the whole recording used, 0 to 1. A single
            // negative position is clamped to 0 by PositionToTime.
            if (startPos < 0 && endPos < 0)
            {
                startPos = 0;
                endPos = 1;
            }

            var startTimestamp = (ulong) PositionToTime(startPos).TotalMilliseconds;
            var endTimestamp = (ulong) PositionToTime(endPos).TotalMilliseconds;

            return mAnalyzer.GetGaitCycleData(startTimestamp, endTimestamp);
        }

        #endregion

        #region ViewModelBase overrides

        public override async Task OnResumeAsync()
        {
        }

        /// <summary>
        /// Disposes the Analyzer that every query method in this class uses.
        /// </summary>
        public override async Task OnSuspendAsync()
        {
            mAnalyzer?.Dispose();
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes only the heatmap semaphore and sets the field to null, so a second call does
        /// nothing; the Analyzer is disposed in OnSuspendAsync.
        /// </summary>
        public void Dispose()
        {
            if (heatmapSemaphore != null)
            {
                heatmapSemaphore.Dispose();
                heatmapSemaphore = null;
            }

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
