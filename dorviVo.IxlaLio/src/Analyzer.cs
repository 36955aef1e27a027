/*
 * Drives a native gait analyzer over one insole recording and turns its results into values, point
 * lists and images for the UI. Initialize creates the native object and feeds it twelve heatmap
 * parameter images, a config whose segmentation engine depends on the right insole's firmware
 * version, and the raw recording. It then runs the analysis and caches whole-recording selectors
 * for the left foot, the right foot and both. The earliest centre-of-pressure time of either foot
 * becomes StartTimestamp: public methods take and return milliseconds relative to it, adding it
 * before querying the native side and subtracting it from what comes back. Window queries such as
 * averaged heatmaps, centre-of-pressure paths and gait statistics build fresh segment selectors
 * limited to absolute times, and heatmap composites are drawn with WPF and returned as
 * System.Drawing bitmaps.
 */
using dorviVo.Base;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.IxlaLio.Utils;
using IxlaLioLibCLI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using dorviVo.IxlaLio.Properties;
using Image = System.Windows.Controls.Image;
using Color = System.Windows.Media.Color;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace dorviVo.IxlaLio
{
    /// <summary>
    /// Owns one native analyzer. Anything that creates a selector or fills a heatmap buffer needs
    /// Initialize to have run first; the getters built on the cached selectors instead return NaN,
    /// empty lists or default values while those selectors are null.
    /// </summary>
    public class Analyzer
    {
        /// <summary>
        /// Picks the insole a query targets; every switch over it, including convertToInsoleType
        /// and both GetSelector overloads, treats an unexpected value as Both.
        /// </summary>
        public enum SoleSelection
        {
            Left,
            Right,
            Both
        }

        /// <summary>
        /// Native analyzer wrapper that stays null until Initialize; Dispose and GetHeatmapAvgMax
        /// check for null, and the other members that use it assume Initialize has run.
        /// </summary>
        IxlaLioLibCLI.IxlaLio mAnalyzer = null;
        /// <summary>
        /// Kept for the object's lifetime, so each setter changes one field and resends the whole
        /// config, keeping earlier settings such as the walk distance and the heatmap maximum.
        /// </summary>
        IxlaLioConfig mAnalyzerConfig;
        /// <summary>
        /// Pixel size of the first heatmap parameter image; the per-timestamp buffers, every
        /// heatmap drawn from native bytes and the legend size are all derived from it.
        /// </summary>
        ushort heatmapWidth;
        ushort heatmapHeight;
        ushort mHeatmapLegendWidth;
        ushort mHeatmapLegendHeight;
        /// <summary>
        /// BGRA buffers reused by every GetRightHeatmapAt and GetLeftHeatmapAt call; the native
        /// side writes into them in place, so InitializeHeatmap must allocate them before those
        /// calls.
        /// </summary>
        byte[] tempHeatmapRightArray;
        byte[] tempHeatmapLeftArray;
        /// <summary>
        /// Absolute time of the earliest first centre-of-pressure sample among the left and right
        /// insoles, set by PerformAnalysis; it keeps its earlier value, zero at first, if neither
        /// selector exists.
        /// </summary>
        public ulong StartTimestamp { get; private set; }

        /// <summary>
        /// Whole-recording selectors, replaced on every PerformAnalysis; they can be null, and the
        /// methods that read them check for that before use.
        /// </summary>
        private PressureDataSelector mBothSelector;
        private PressureDataSelector mLeftSelector;
        private PressureDataSelector mRightSelector;
        bool accelAvailable;

        /// <summary>
        /// Maps the local enum to the native insole type, with Both as the fallback for any value
        /// outside the three named ones.
        /// </summary>
        public InsoleType convertToInsoleType(SoleSelection sole) {
            switch (sole) {
                case SoleSelection.Left: return InsoleType.Left;
                case SoleSelection.Right: return InsoleType.Right;
                case SoleSelection.Both:
                default:
                    return InsoleType.Both;
            }
        }

        /// <summary>
        /// Creates no native object yet; the V2 engine set here is overwritten by LoadConfig during
        /// Initialize.
        /// </summary>
        public Analyzer()
        {
            mAnalyzer = null;
            mAnalyzerConfig = new IxlaLioConfig();
            mAnalyzerConfig.segmentation_engine_type 
                = SegmentationEngineType.OriginalV2_Improved;
            tempHeatmapRightArray = null;
            tempHeatmapLeftArray = null;
        }

        /// <summary>
        /// Detaches the log callback that Initialize registered; if Initialize never ran, there is
        /// nothing to detach and the call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (mAnalyzer != null)
            {
                mAnalyzer.setLogMessageDelegate(null);
            }
        }

        /// <summary>
        /// Hands the twelve parameter images to the native analyzer, which therefore must already
        /// exist, and sizes the per-timestamp heatmap buffers and the legend from the first image's
        /// dimensions.
        /// </summary>
        void InitializeHeatmap()
        {
            LoadHeatmapParamMatrices(mAnalyzer.loadHeatmapParam, out heatmapWidth, out heatmapHeight);

            int bytesPerPixel = 4;

            // Per-row padding that brings a row up to a multiple of four bytes. With four bytes
            // per pixel it is always zero: width 100 gives 4 * ((400 + 3) / 4) - 400 = 0, so
            // arraySize is just width * height * 4.
            int stride = 4 * ((heatmapWidth * ((8 * bytesPerPixel + 7) / 8) + 3) / 4) - heatmapWidth * bytesPerPixel;
            int arraySize = (heatmapWidth * heatmapHeight * bytesPerPixel) + stride * heatmapHeight;

            tempHeatmapRightArray = new byte[arraySize];
            tempHeatmapLeftArray = new byte[arraySize];

            // The legend is twice as wide as one heatmap and a tenth of its width tall, so a
            // 150-pixel-wide heatmap gives a 300 x 15 legend.
            mHeatmapLegendWidth = (ushort)(heatmapWidth * 2);
            mHeatmapLegendHeight = (ushort)(heatmapWidth / 10);
        }
        
        /// <summary>
        /// Sets the walk distance and picks the segmentation engine from the right insole's
        /// firmware version string, then sends the config. V3 is the default, and V2 is chosen only
        /// by the version rules below. A part that is not an integer makes int.Parse throw
        /// FormatException, which propagates out of Initialize.
        /// </summary>
        void LoadConfig(double testDistance, string firmwareVersionRight)
        {
            mAnalyzerConfig.walk_distance_m = testDistance;
            mAnalyzerConfig.segmentation_engine_type = SegmentationEngineType.OriginalV3_Improved;

            if (firmwareVersionRight != null)
            {
                string[] s = firmwareVersionRight.Split('.');
                // Five or more dot-separated parts: only the first part is read, and a value of 1
                // selects V2, while any other integer keeps V3.
                if (s.Length >= 5)
                {
                    int parsedVer = int.Parse(s[0]);
                    if (parsedVer == 1)
                    {
                        mAnalyzerConfig.segmentation_engine_type = SegmentationEngineType.OriginalV2_Improved;
                    }
                }
                else if (s.Length >= 3)
                {
                    // Three or four parts: only the last is read, and V3 is kept only for values
                    // from 3000 to 3999. A last part of 3500 keeps V3, while 2999 or 4000 selects
                    // V2. Fewer than three parts keep V3.
                    int lastVal = int.Parse(s[s.Length - 1]);
                    if(lastVal < 3000 || lastVal >= 4000)
                    {
                        mAnalyzerConfig.segmentation_engine_type = SegmentationEngineType.OriginalV2_Improved;
                    }
                }
            }
            else
            {

                // A null version string also keeps V3.
                mAnalyzerConfig.segmentation_engine_type = SegmentationEngineType.OriginalV3_Improved;
            }
            Console.WriteLine("Analyzer Version: " + mAnalyzerConfig.segmentation_engine_type.ToString());
            mAnalyzer.loadAnalyzerConfig(mAnalyzerConfig);
        }
        
        /// <summary>
        /// Reads the whole file into memory and passes it to the native loader. autoCalibration
        /// chooses between the calibrating loader and the unaltered one, and Initialize always asks
        /// for calibration. File.ReadAllBytes throws if the path is missing or unreadable.
        /// </summary>
        void InitializePressureData(string path, bool autoCalibration)
        {
            byte[] pressureData = File.ReadAllBytes(path);
            if (autoCalibration)
            {
                mAnalyzer.loadPressureData(pressureData, (uint)pressureData.Length);
            }
            else
            {
                mAnalyzer.loadPressureDataUnaltered(pressureData, (uint)pressureData.Length);
            }
        }

        /// <summary>
        /// Runs the native analysis, rebuilds the three whole-recording selectors and then derives
        /// StartTimestamp from them. UpdateTestDistance reruns it, so StartTimestamp is recomputed
        /// there as well.
        /// </summary>
        void PerformAnalysis()
        {
            mAnalyzer.performAnalysis();
            mBothSelector = mAnalyzer.createPressureDataSelector(InsoleType.Both, SelectorRangeType.Total);
            mRightSelector = mAnalyzer.createPressureDataSelector(InsoleType.Right, SelectorRangeType.Total);
            mLeftSelector = mAnalyzer.createPressureDataSelector(InsoleType.Left, SelectorRangeType.Total);

            // This flag holds whether the right selector exists. The three branches take the
            // earlier of the two first samples, or the first sample of whichever foot has a
            // selector.
            bool rightIsNotNull = mRightSelector != null;
            bool leftIsNotNull = mLeftSelector != null;

            if (rightIsNotNull && leftIsNotNull) {
                ulong rightStartTs = mRightSelector.getCenterOfPressure().time[0];
                ulong leftStartTs = mLeftSelector.getCenterOfPressure().time[0];
                // The earlier first sample wins. With right at 5000 and left at 4980,
                // StartTimestamp is 4980, so the first left sample sits at relative time 0 and the
                // first right one at 20.
                StartTimestamp = rightStartTs > leftStartTs ? leftStartTs : rightStartTs;
            } else if (rightIsNotNull) {
                StartTimestamp = mRightSelector.getCenterOfPressure().time[0];
            } else if (leftIsNotNull) {
                StartTimestamp = mLeftSelector.getCenterOfPressure().time[0];
            }
        }

        /// <summary>
        /// Maps indices 0 to 11 to the embedded parameter bitmaps; any other index gives null.
        /// </summary>
        static Bitmap RetrieveHeatmapParam(int index)
        {
            switch (index)
            {
                case 0:
                    return Resources.p0;
                case 1:
                    return Resources.p1;
                case 2:
                    return Resources.p2;
                case 3:
                    return Resources.p3;
                case 4:
                    return Resources.p4;
                case 5:
                    return Resources.p5;
                case 6:
                    return Resources.p6;
                case 7:
                    return Resources.p7;
                case 8:
                    return Resources.p8;
                case 9:
                    return Resources.p9;
                case 10:
                    return Resources.p10;
                case 11:
                    return Resources.p11;
            }

            return null;
        }

        /// <summary>
        /// Decodes each of the twelve parameter images to a WPF bitmap and passes its pixels, one
        /// int per pixel, to loadFunc along with its index and size. Width and height come from the
        /// first image, and the pixel array is allocated once and reused, so all twelve images are
        /// expected to share that size. loadFunc's boolean result is not checked.
        /// </summary>
        public static void LoadHeatmapParamMatrices(Func<byte, int[], ushort, ushort, byte, bool> loadFunc, out ushort heatmapWidth, out ushort heatmapHeight)
        {
            int[] array = null;

            heatmapWidth = 0;
            heatmapHeight = 0;

            for (byte b = 0; b < 12; b++)
            {
                var image = RetrieveHeatmapParam(b);
                var m = BitmapHelper.ToBitmapImage(image, ImageFormat.Png);

                if (array == null)
                {
                    heatmapWidth = (ushort)m.PixelWidth;
                    heatmapHeight = (ushort)m.PixelHeight;
                    array = new int[m.PixelWidth * m.PixelHeight];
                }
                // A stride of 4 * PixelWidth bytes with an int array puts exactly one 32-bit pixel
                // in each element and fills the array row by row.
                m.CopyPixels(array, 4 * m.PixelWidth, 0);
                // The next iteration overwrites the same array, so loadFunc has to finish with the
                // pixels before it returns.
                loadFunc.Invoke(b, array, heatmapWidth, heatmapHeight, 0);
            }
        }

        /// <summary>
        /// Forwards native log messages to the console and ignores the severity level.
        /// </summary>
        private void LogMessageReceivedDelegate(LogSeverityLevel severity_level, string message)
        {
            Console.WriteLine("API Log: " + message);
        }

        /// <summary>
        /// Changes the walk distance, resends the config and reruns the whole analysis, which
        /// replaces the cached selectors and recomputes StartTimestamp.
        /// </summary>
        public void UpdateTestDistance(double newDistance)
        {
            mAnalyzerConfig.walk_distance_m = newDistance;
            mAnalyzer.loadAnalyzerConfig(mAnalyzerConfig);
            PerformAnalysis();
        }

        /// <summary>
        /// Builds a fresh native analyzer and brings it to an analysed state. The order matters:
        /// the log delegate is set first so later steps can log, the heatmap parameters and config
        /// come before the data, and the analysis runs last because it needs the loaded recording.
        /// </summary>
        public void Initialize(string pressureDataPath, string accelDataPath, double testDistance, string firmwareVersionRight)
        {
            mAnalyzer = new IxlaLioLibCLI.IxlaLio();

            LogMessageDelegate logMessageDelegate = new LogMessageDelegate(LogMessageReceivedDelegate);
            mAnalyzer.setLogMessageDelegate(logMessageDelegate);

            InitializeHeatmap();
            LoadConfig(testDistance, firmwareVersionRight);
            InitializePressureData(pressureDataPath, autoCalibration: true);

            PerformAnalysis();
        }

        /// <summary>
        /// Returns the highest value in channel 0 of the aggregated pressure series, scanning
        /// time.Length samples and starting from the first value; for values 3, 9 and 4 it returns
        /// 9. A null series gives NaN.
        /// </summary>
        double GetMaxAggrPressureData(PressureDataSelector selector)
        {
            var pressureData = selector.getPressureAggregated();
            if (pressureData == null)
            {
                return double.NaN;
            }

            double maxPressure = pressureData.values[0][0];
            for (int i = 1; i < pressureData.time.Length; i++)
            {
                ushort val = pressureData.values[0][i];
                if (maxPressure < val)
                    maxPressure = val;
            }

            return maxPressure;
        }

        /// <summary>
        /// Each public min/max wrapper returns NaN when that foot has no selector, so callers test
        /// the result with double.IsNaN.
        /// </summary>
        public double getLeftMaxAggrPressureData() {
            if (mLeftSelector == null) {
                return double.NaN;
            }
            return GetMaxAggrPressureData(mLeftSelector);
        }

        public double getRightMaxAggrPressureData() {
            if (mRightSelector == null) {
                return double.NaN;
            }
            return GetMaxAggrPressureData(mRightSelector);
        }

        /// <summary>
        /// Works like GetMaxAggrPressureData but keeps the smallest channel-0 value; for 3, 9 and 4
        /// it returns 3.
        /// </summary>
        double GetMinAggrPressureData(PressureDataSelector selector)
        {
            var pressureData = selector.getPressureAggregated();
            if (pressureData == null)
            {
                return double.NaN;
            }

            double minPressure = pressureData.values[0][0];
            for (int i = 1; i < pressureData.time.Length; i++)
            {
                ushort val = pressureData.values[0][i];
                if (minPressure > val)
                    minPressure = val;
            }

            return minPressure;
        }

        public double getLeftMinAggrPressureData() {
            if (mLeftSelector == null) {
                return double.NaN;
            }
            return GetMinAggrPressureData(mLeftSelector);
        }

        public double getRightMinAggrPressureData() {
            if (mRightSelector == null) {
                return double.NaN;
            }
            return GetMinAggrPressureData(mRightSelector);
        }

        /// <summary>
        /// Returns the highest raw value across all pressure channels rather than the aggregated
        /// series. The length of channel 0 is used for every channel, and an empty channel 0 or a
        /// null selection gives NaN.
        /// </summary>
        double GetMaxPressureData(PressureDataSelector selector)
        {
            var pressureData = selector.getPressure();
            if (pressureData == null)
            {
                return double.NaN;
            }

            var numValues = pressureData.values[0].Length;
            if (numValues == 0)
            {
                return double.NaN;
            }

            var numChannels = pressureData.values.Length;

            // Starting at 0 is enough because the samples are ushort and cannot be negative.
            double maxPressure = 0;
            for (int i = 0; i < numChannels; i++)
            {
                for (int j = 0; j < numValues; j++)
                {
                    ushort val = pressureData.values[i][j];
                    if (maxPressure < val)
                        maxPressure = val;
                }
            }

            return maxPressure;
        }

        public double getLeftMaxPressureData() {
            if (mLeftSelector == null) {
                return double.NaN;
            }
            return GetMaxPressureData(mLeftSelector);
        }

        public double getRightMaxPressureData() {
            if (mRightSelector == null) {
                return double.NaN;
            }
            return GetMaxPressureData(mRightSelector);
        }

        /// <summary>
        /// Returns the lowest raw value across all channels, using the same channel-0 length and
        /// NaN rules as GetMaxPressureData.
        /// </summary>
        double GetMinPressureData(PressureDataSelector selector)
        {
            var pressureData = selector.getPressure();
            if (pressureData == null)
            {
                return double.NaN;
            }

            var numValues = pressureData.values[0].Length;
            if (numValues == 0)
            {
                return double.NaN;
            }

            var numChannels = pressureData.values.Length;

            // Starts at double.MaxValue so the first sample always replaces it.
            double minPressure = double.MaxValue;
            for (int i = 0; i < numChannels; i++)
            {
                for (int j = 0; j < numValues; j++)
                {
                    ushort val = pressureData.values[i][j];
                    if (minPressure > val)
                        minPressure = val;
                }
            }


            return minPressure;
        }

        public double getLeftMinPressureData() {
            if (mLeftSelector == null) {
                return double.NaN;
            }
            return GetMinPressureData(mLeftSelector);
        }

        public double getRightMinPressureData() {
            if (mRightSelector == null) {
                return double.NaN;
            }
            return GetMinPressureData(mRightSelector);
        }

        /// <summary>
        /// Turns the aggregated series into percentages of a min–max range, with timestamps
        /// relative to StartTimestamp. Pass NaN for either bound to take it from the data; a null
        /// series gives an empty list.
        /// </summary>
        List<PressureData> GetInsolePressureData(PressureDataSelector selector, double minValue, double maxValue)
        {
            var insolePressureData = new List<PressureData>();
            var pressureData = selector.getPressureAggregated();
            if (pressureData == null)
            {
                return insolePressureData;
            }

            double min = minValue;
            double max = maxValue;
            if (double.IsNaN(maxValue))
            {
                max = GetMaxAggrPressureData(selector);
            }

            if (double.IsNaN(minValue))
            {
                min = GetMinAggrPressureData(selector);
            }

            // From here on, max holds the range, not the maximum. Bounds 10 and 210 make it 200,
            // and a sample of 110 maps to (110 - 10) * 100 / 200 = 50. Samples outside
            // caller-supplied bounds fall below 0 or above 100.
            max = max - min;
            for (int i = 0; i < pressureData.time.Length; i++)
            {
                ulong tmpTs = pressureData.time[i] - StartTimestamp;
                // Samples that fail this check are logged and left out, so the result can have
                // fewer entries than the series.
                if (tmpTs < TimeSpan.MinValue.TotalMilliseconds
                 || tmpTs > TimeSpan.MaxValue.TotalMilliseconds
                 || tmpTs == double.NegativeInfinity
                 || tmpTs == double.PositiveInfinity)
                {
                    System.Console.WriteLine(string.Format("GetInsolePressureData invalid time at {0}: {1}", i, tmpTs));
                    continue;
                }
                // A zero range, as with a flat signal or equal bounds, keeps the timestamp but
                // sets the value to NaN instead of dividing by zero.
                if (max == 0)
                {
                    insolePressureData.Add(new PressureData
                    {
                        Timestamp = pressureData.time[i] - StartTimestamp,
                        Value = double.NaN
                    });
                }
                else
                {
                    insolePressureData.Add(new PressureData
                    {
                        Timestamp = pressureData.time[i] - StartTimestamp,
                        Value = (pressureData.values[0][i] - min) * 100 / max
                    });
                }
            }

            return insolePressureData;
        }

        public List<PressureData> GetLeftInsolePressureData(double minValue, double maxValue)
        {
            if (mLeftSelector == null)
            {
                return new List<PressureData>();
            }

            return GetInsolePressureData(mLeftSelector, minValue, maxValue);
        }

        public List<PressureData> GetRightInsolePressureData(double minValue, double maxValue)
        {
            if (mRightSelector == null)
            {
                return new List<PressureData>();
            }

            return GetInsolePressureData(mRightSelector, minValue, maxValue);
        }

        /// <summary>
        /// Stores the heatmap maximum and resends the config; unlike UpdateTestDistance, it does
        /// not rerun the analysis.
        /// </summary>
        public void SetHeatmapMaxValue(double maxValue)
        {
            mAnalyzerConfig.heatmap_max_value = maxValue;
            mAnalyzer.loadAnalyzerConfig(mAnalyzerConfig);
        }

        /// <summary>
        /// Fills the left buffer with the heatmap at a time relative to StartTimestamp and wraps it
        /// as a BitmapSource of heatmapWidth x heatmapHeight. Returns null when the left insole has
        /// no selector. All left calls share the same buffer.
        /// </summary>
        public BitmapSource GetLeftHeatmapAt(ulong startTimestamp)
        {
            if (mLeftSelector == null)
            {
                return null;
            }
            mLeftSelector.getHeatmapAtDirect(StartTimestamp + startTimestamp, tempHeatmapLeftArray);
            return BitmapHelper.DrawBgra(tempHeatmapLeftArray, heatmapWidth, heatmapHeight);
        }

        /// <summary>
        /// Works like GetLeftHeatmapAt, using the right selector and the right buffer.
        /// </summary>
        public BitmapSource GetRightHeatmapAt(ulong startTimestamp)
        {
            if (mRightSelector == null)
            {
                return null;
            }
            mRightSelector.getHeatmapAtDirect(StartTimestamp + startTimestamp, tempHeatmapRightArray);
            return BitmapHelper.DrawBgra(tempHeatmapRightArray, heatmapWidth, heatmapHeight);
        }

        /// <summary>
        /// Builds one open, unfilled polyline from a CoP series, scaling x by w and y by h, so the
        /// coordinates are treated as fractions of the image size. An empty series gives null.
        /// </summary>
        private StreamGeometry createGeometryFromCOPLine(Coord2DRangeSelection copLine, double w, double h) {
            if (copLine.time.Length == 0) return null;

            StreamGeometry geometry = new StreamGeometry();
            StreamGeometryContext ctx = geometry.Open();
            ctx.BeginFigure(new Point(copLine.x_values[0] * w, copLine.y_values[0] * h), false, false);
            for (int i = 0; i < copLine.time.Length; i++) {
                ctx.LineTo(new Point(copLine.x_values[i] * w, copLine.y_values[i] * h), true, false);
            }
            ctx.Close();
            // Frozen so the geometry is immutable, is no longer tracked for changes and can be
            // used from other threads.
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Overlays the CoP path of every stride in [minTime, maxTime] on img, where both times are
        /// absolute. Returns null when the segment list is null, and the caller then keeps the
        /// plain heatmap.
        /// </summary>
        private ImageSource drawCOP(ImageSource img, SoleSelection sole, ulong minTime, ulong maxTime) {
            
            SegmentRangeSelection copSegments = GetSelector(sole, minTime, maxTime).getSegments();
            if (copSegments == null) return null;

            int numSegments = copSegments.segment_id.Length;
            List<Coord2DRangeSelection> resultCoPSegments = new List<Coord2DRangeSelection>(numSegments);
            for (int i = 0; i < numSegments; i++) {
                // Each stride gets its own segment selector, so its path is a separate line and
                // the end of one stride is not joined to the start of the next.
                PressureDataSelector selector = mAnalyzer.createPressureDataSelector(convertToInsoleType(sole), SelectorRangeType.Segment);
                selector.setRangeTime(copSegments.time_start[i], copSegments.time_end[i]);
                Coord2DRangeSelection copLine = selector.getCenterOfPressure();
                if (copLine != null) resultCoPSegments.Add(copLine);
            }

            // More strides give a lighter pen. One stride gives (0.988^24 + 0.25) * 255 ≈ 254,
            // fifty strides give about 169, and the alpha tends to about 63 as the count grows.
            byte copSegmentPenAlpha = Math.Max(
                (byte)1, 
                (byte)((Math.Pow(0.988, 23 + numSegments) + 0.25) * 255)
            );
            Pen pen = new Pen(new SolidColorBrush(
                    Color.FromArgb(
                        copSegmentPenAlpha, 
                        0,0,0
                    )
                ),
                1.0
            );
            // Frozen like the geometries; every stride drawn below shares this pen and its brush.
            pen.Freeze();

            DrawingGroup drawingGroup = new DrawingGroup();
            using (DrawingContext dc = drawingGroup.Open()) {
                // Always draw the source image first
                dc.DrawImage(img, new Rect(0, 0, img.Width, img.Height));

                // Then, draw all CoP segments as geometries on top
                foreach (Coord2DRangeSelection copLine in resultCoPSegments) {
                    // The geometry is scaled to img's own size, so the paths line up with the
                    // heatmap drawn at (0, 0).
                    StreamGeometry copSegmentGeometry = createGeometryFromCOPLine(copLine, img.Width, img.Height);
                    if (copSegmentGeometry != null) dc.DrawGeometry(null, pen, copSegmentGeometry);
                }
            }
            // The result is a vector drawing; it becomes pixels only when GetHeatmapAvgMax renders
            // the final composite.
            return new DrawingImage(drawingGroup);
        }
        /// <summary>
        /// Draws the combined both-feet CoP path, the cyclogram, over img, using absolute times. A
        /// null series or fewer than two points gives null, and the caller then keeps img
        /// unchanged.
        /// </summary>
        private ImageSource drawCyclogram(ImageSource img, ulong minTime, ulong maxTime) {
            
            Coord2DRangeSelection copLine = GetSelector(SoleSelection.Both, minTime, maxTime).getCenterOfPressure();
            if (copLine == null) return null;

            int numCoordinates = copLine.time.Length;
            if (numCoordinates < 2) return null;

            // The alpha fades with the number of points. Two points give (0.9991^321 + 0.25) * 255
            // ≈ 254, 1000 points give about 141, and long series approach about 63.
            int penAlpha = (int)Math.Max(1, ((Math.Pow(0.9991, 319 + numCoordinates) + 0.25) * 255));
            Pen pen = new Pen(new SolidColorBrush(
                    Color.FromArgb(
                        (byte)penAlpha,
                        0,0,0
                    )
                ),
                1.0
            );
            pen.Freeze();

            DrawingGroup drawingGroup = new DrawingGroup();
            using (DrawingContext dc = drawingGroup.Open()) {
                // Always draw the source image first
                dc.DrawImage(img, new Rect(0, 0, img.Width, img.Height));

                // The cyclogram takes a box 40% of the image in each direction, centred and then
                // moved down by 7% of the height. On a 424 x 300 image the box is 169.6 x 120,
                // starting 127.2 from the left and 90 + 21 = 111 from the top.
                double skipTopPx = img.Height * 0.07;
                double cyclogramOccupyRatio = 0.4;
                double cyclogramWidthPx = img.Width * cyclogramOccupyRatio;
                double cyclogramHeightPx = img.Height * cyclogramOccupyRatio;
                double cyclogramOffsetLeftPx = (img.Width - cyclogramWidthPx) / 2;
                double cyclogramOffsetTopPx = (img.Height - cyclogramHeightPx) / 2;

                // Then, draw all CoP segments as geometries on top
                Point p1 = new Point(
                    cyclogramOffsetLeftPx + copLine.x_values[0] * cyclogramWidthPx,
                    skipTopPx + cyclogramOffsetTopPx + copLine.y_values[0] * cyclogramHeightPx
                );
                var p2 = new Point();
                // Draws each pair of consecutive points as a separate line segment that ends where
                // the next begins; each point is scaled into the box the same way as the first.
                for(int i = 1; i < numCoordinates; i++) {
                    p2.X = cyclogramOffsetLeftPx + copLine.x_values[i] * cyclogramWidthPx;
                    p2.Y = skipTopPx + cyclogramOffsetTopPx + copLine.y_values[i] * cyclogramHeightPx;
                    dc.DrawLine(pen, p1, p2);
                    p1.X = p2.X;
                    p1.Y = p2.Y;
                }
            }
            return new DrawingImage(drawingGroup);
        }

        /// <summary>
        /// Builds the side-by-side averaged heatmap image for a window given in milliseconds
        /// relative to StartTimestamp: left foot, then right, each with its per-stride CoP paths,
        /// on white, with the cyclogram on top. Returns null before Initialize or when either foot
        /// lacks a selector. It creates WPF elements and a RenderTargetBitmap, so it must run on an
        /// STA thread.
        /// </summary>
        public System.Drawing.Bitmap GetHeatmapAvgMax(ulong startTimeMs, ulong endTimeMs)
        {
            if (mAnalyzer == null)
            {
                return null;
            }

            ulong startTimestamp = startTimeMs + StartTimestamp;
            ulong endTimestamp = endTimeMs + StartTimestamp;
            var rightSelector = mAnalyzer.createPressureDataSelector(InsoleType.Right, SelectorRangeType.Segment);
            var leftSelector = mAnalyzer.createPressureDataSelector(InsoleType.Left, SelectorRangeType.Segment);

            if (rightSelector == null || leftSelector == null)
            {
                return null;
            }

            rightSelector.setRangeTime(startTimestamp, endTimestamp);
            leftSelector.setRangeTime(startTimestamp, endTimestamp);

            var rightHm = rightSelector.getHeatmapAvgMax();
            var leftHm = leftSelector.getHeatmapAvgMax();
            const double EmptySpaceRatioBetweenCharts = 0.06;
            // The gap between the feet is 6% of the pair's width. With heatmapWidth 200 it is
            // (int)(400 * 0.06) = 24 px, which makes the result 424 px wide.
            int xOffset = (int)(heatmapWidth * 2 * EmptySpaceRatioBetweenCharts);

            Bitmap resultBitmap;
            resultBitmap = new Bitmap(heatmapWidth, heatmapHeight, PixelFormat.Format32bppArgb);
            ImageSource leftImageSource = BitmapHelper.DrawBgra(leftHm.bytes, heatmapWidth, heatmapHeight);
            // drawCOP receives the absolute window because GetSelector passes its times straight
            // to setRangeTime; a null result keeps the bare heatmap.
            ImageSource leftResult = drawCOP(leftImageSource, SoleSelection.Left, startTimestamp, endTimestamp);
            if (leftResult != null) leftImageSource = leftResult;

            resultBitmap.Dispose();
            resultBitmap = new Bitmap(heatmapWidth, heatmapHeight, PixelFormat.Format32bppArgb);
            ImageSource rightImageSource = BitmapHelper.DrawBgra(rightHm.bytes, heatmapWidth, heatmapHeight);
            ImageSource rightResult = drawCOP(rightImageSource, SoleSelection.Right, startTimestamp, endTimestamp);
            if(rightResult != null) rightImageSource = rightResult;
            resultBitmap.Dispose();

            // Only this bitmap's Width and Height are used, to size the background and the render
            // target.
            Bitmap result = new Bitmap(heatmapWidth * 2 + xOffset, heatmapHeight, PixelFormat.Format32bppArgb);
            DrawingGroup dg = new DrawingGroup();
            using(var drawingContext = dg.Open()) {
                // The white background is drawn first, so the gap and any transparent heatmap
                // pixels come out white.
                drawingContext.DrawRectangle(
                    new SolidColorBrush(Color.FromRgb(255, 255, 255)), 
                    null, 
                    new Rect(0, 0, result.Width, result.Height)
                );
                drawingContext.DrawImage(leftImageSource, new Rect(0, 0, heatmapWidth, heatmapHeight));
                drawingContext.DrawImage(rightImageSource, new Rect(heatmapWidth + xOffset, 0, heatmapWidth, heatmapHeight));
            }
            ImageSource showSegmentsResult = new DrawingImage(dg);

            // The cyclogram is laid over the whole pair, centred across both feet and the gap.
            ImageSource cyclogramResult = this.drawCyclogram(showSegmentsResult, startTimestamp, endTimestamp);
            if(cyclogramResult != null) showSegmentsResult = cyclogramResult;

            var img = new Image { Source = showSegmentsResult };
            // Rendering at 96 DPI makes one device-independent unit equal one pixel, so the
            // drawing's coordinates match the bitmap's pixel size.
            var targetBitmap = new RenderTargetBitmap(result.Width, result.Height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            // Arrange gives the Image a layout size, which Render needs in order to draw it.
            img.Arrange(new Rect(0, 0, targetBitmap.Width, targetBitmap.Height));
            targetBitmap.Render(img);
            result.Dispose();

            return targetBitmap.BitmapFromSource();
        }

        /// <summary>
        /// Asks the native side for the colour scale at the legend size fixed in InitializeHeatmap
        /// and converts it to a System.Drawing bitmap. Initialize must have run, because mAnalyzer
        /// is used without a check.
        /// </summary>
        public System.Drawing.Bitmap GetHeatmapAvgLegend()
        {
             var heatmap = mAnalyzer.getHeatmapLegend(Convert.ToUInt32(mHeatmapLegendWidth), Convert.ToUInt32(mHeatmapLegendHeight));

            var legend = BitmapHelper.DrawBgra(heatmap.bytes, mHeatmapLegendWidth, mHeatmapLegendHeight);

            return legend.BitmapFromSource();
        }

        /// <summary>
        /// Lists each stride's start and end as TimeSpans relative to StartTimestamp; a null
        /// selector gives an empty list.
        /// </summary>
        List<System.Tuple<TimeSpan, TimeSpan>> GetSegments(PressureDataSelector selector)
        {
            var segments = new List<System.Tuple<TimeSpan, TimeSpan>>();
            if (selector != null)
            {
                var segs = selector.getSegments();
                for (int i = 0; i < segs.time_start.Length; i++)
                {
                    // Subtracting as doubles lets a time before StartTimestamp come out negative
                    // instead of wrapping as ulong subtraction would: a start of 4970 with
                    // StartTimestamp 4980 gives -10 ms.
                    segments.Add(new System.Tuple<TimeSpan, TimeSpan>(
                        TimeSpan.FromMilliseconds((double)segs.time_start[i] - (double)StartTimestamp), 
                        TimeSpan.FromMilliseconds((double)segs.time_end[i] - (double)StartTimestamp)
                    ));
                }
            }
            return segments;
        }

        /// <summary>
        /// The null-conditional call turns a missing selector into a null result rather than an
        /// exception, so callers of the public overload must handle null.
        /// </summary>
        AchillesStrideRangeSelection GetMunichStrides(PressureDataSelector selector)
        {
            return selector?.getAchillesStrides();
        }

        /// <summary>
        /// Creates a new segment selector for the chosen foot, limited to [minTime, maxTime]. These
        /// are absolute timestamps, not times relative to StartTimestamp.
        /// </summary>
        PressureDataSelector GetSelector(SoleSelection sole, ulong minTime, ulong maxTime) {
            PressureDataSelector selector;
            switch (sole) {
                case SoleSelection.Left:
                    selector = mAnalyzer.createPressureDataSelector(InsoleType.Left, SelectorRangeType.Segment);
                    break;
                case SoleSelection.Right:
                    selector = mAnalyzer.createPressureDataSelector(InsoleType.Right, SelectorRangeType.Segment);
                    break;
                case SoleSelection.Both:
                default:
                    selector = mAnalyzer.createPressureDataSelector(InsoleType.Both, SelectorRangeType.Segment);
                    break;
            }
            selector.setRangeTime(minTime, maxTime);
            return selector;
        }

        /// <summary>
        /// Returns the cached whole-recording selector, which may be null.
        /// </summary>
        PressureDataSelector GetSelector(SoleSelection sole) {
            switch (sole) {
                case SoleSelection.Left: return mLeftSelector;
                case SoleSelection.Right: return mRightSelector;
                case SoleSelection.Both:
                default: return mBothSelector;
            }
        }

        public List<System.Tuple<TimeSpan, TimeSpan>> GetSegments(SoleSelection sole)
        {
            return GetSegments(GetSelector(sole));
        }

        public AchillesStrideRangeSelection GetMunichStrides(SoleSelection sole)
        {
            return GetMunichStrides(GetSelector(sole));
        }

        public double TestDuration { get; set; }

        /// <summary>
        /// Copies a CoP series into (point, relative time) pairs; a null selector or a null series
        /// gives an empty list. The times use double subtraction, so samples before StartTimestamp
        /// come out negative.
        /// </summary>
        List<System.Tuple<System.Windows.Point, TimeSpan>> GetCenterOfPressure(PressureDataSelector selector)
        {
            var newvalue = new List<System.Tuple<System.Windows.Point, TimeSpan>>();
            if (selector != null)
            {
                var coords = selector.getCenterOfPressure();
                if (coords == null)
                {
                    return newvalue;
                }
                var numCoords = coords.time.Length;
                for (int i = 0; i < numCoords; i++)
                {
                    newvalue.Add(new System.Tuple<System.Windows.Point, TimeSpan>
                        (new System.Windows.Point
                            {
                                X = coords.x_values[i], 
                                Y = coords.y_values[i]
                            },
                            TimeSpan.FromMilliseconds((double)coords.time[i] - (double)StartTimestamp)
                        )
                    );
                }
            }

            return newvalue;
        }

        public List<System.Tuple<System.Windows.Point, TimeSpan>> GetBothCenterOfPressureData()
        {
            return GetCenterOfPressure(mBothSelector);
        }

        public List<System.Tuple<System.Windows.Point, TimeSpan>> GetLeftCenterOfPressureData()
        {
            return GetCenterOfPressure(mLeftSelector);
        }

        public List<System.Tuple<System.Windows.Point, TimeSpan>> GetRightCenterOfPressureData()
        {
            return GetCenterOfPressure(mRightSelector);
        }

        /// <summary>
        /// Returns CoP pairs for a window given relative to StartTimestamp. The bounds are shifted
        /// to absolute time for the query and the returned times are shifted back, so they line up
        /// with the other relative outputs.
        /// </summary>
        public List<System.Tuple<Point, TimeSpan>> GetCenterOfPressure(ulong startTimestamp, ulong endTimestamp, SoleSelection sole)
        {
            var newValue = new List<System.Tuple<System.Windows.Point, TimeSpan>>();
            var selector = mAnalyzer.createPressureDataSelector(convertToInsoleType(sole), SelectorRangeType.Segment);
            if (selector != null)
            {
                selector.setRangeTime(StartTimestamp + startTimestamp, StartTimestamp + endTimestamp);
                Coord2DRangeSelection coords = selector.getCenterOfPressure();
                if (coords == null)
                {
                    return newValue;
                }
                var numCoords = coords.time.Length;
                for (int i = 0; i < numCoords; i++)
                {
                    newValue.Add(new System.Tuple<System.Windows.Point, TimeSpan>
                        (new System.Windows.Point
                            {
                                X = coords.x_values[i],
                                Y = coords.y_values[i]
                            },
                            TimeSpan.FromMilliseconds((double)coords.time[i] - (double)StartTimestamp)
                        )
                    );
                }
            }
            return newValue;
        }

        public List<System.Tuple<Point, TimeSpan>> GetCenterOfPressure(SoleSelection sole) {
            switch (sole) {
                case SoleSelection.Left: return GetCenterOfPressure(mLeftSelector);
                case SoleSelection.Right: return GetCenterOfPressure(mRightSelector);
                case SoleSelection.Both: 
                default: return GetCenterOfPressure(mBothSelector);
            }
        }

        /// <summary>
        /// A missing selector gives (-1, -1) while a missing sample gives (0, 0), so callers can
        /// tell an absent foot from an absent reading.
        /// </summary>
        Point GetCenterOfPressureAt(PressureDataSelector selector, ulong timestamp)
        {
            if (selector != null)
            {
                Coord2DSelection coord = selector.getCenterOfPressureAt(StartTimestamp + timestamp);
                if (coord == null)
                {
                    return new Point();
                }
                return new System.Windows.Point { X = coord.x_value, Y = coord.y_value };
            }

            return new Point { X = -1, Y = -1 };
        }

        public Point GetCenterOfPressureAt(ulong timestamp, SoleSelection sole)
        {
            switch (sole)
            {
                case SoleSelection.Left:
                    return GetCenterOfPressureAt(mLeftSelector, timestamp);
                case SoleSelection.Right:
                    return GetCenterOfPressureAt(mRightSelector, timestamp);
                case SoleSelection.Both:
                default:
                    return GetCenterOfPressureAt(mBothSelector, timestamp);
            }
        }

        /// <summary>
        /// Returns the aggregated pressure at a relative time. It gives 0 both when the foot has no
        /// selector and when there is no sample at that time, so 0 does not tell the two cases
        /// apart.
        /// </summary>
        double GetPressureAggregatedAt(PressureDataSelector selector, ulong timestamp)
        {
            if (selector != null)
            {
                PressureSelection pressure = selector.getPressureAggregatedAt(StartTimestamp + timestamp);
                if (pressure == null)
                {
                    return 0;
                }
                return pressure.value;
            }
            return 0;
        }

        public double GetPressureAggregatedAt(ulong timestamp, SoleSelection sole)
        {
            switch (sole)
            {
                case SoleSelection.Left:
                    return GetPressureAggregatedAt(mLeftSelector, timestamp);
                case SoleSelection.Right:
                    return GetPressureAggregatedAt(mRightSelector, timestamp);
                case SoleSelection.Both:
                default:
                    return GetPressureAggregatedAt(mBothSelector, timestamp);
            }
        }

        /// <summary>
        /// Returns the balance ratios at a relative time. A missing selector, a missing sample or a
        /// time outside TimeSpan's range all give a default BalanceData. The out-of-range case is
        /// also logged through the ILogger resolved from SimpleIoc, which must be registered.
        /// </summary>
        BalanceData GetBalanceData(PressureDataSelector selector, ulong timestamp)
        {
            if (selector == null)
            {
                return new BalanceData();
            }
            BalanceSelection balanceData = selector.getBalanceAt(StartTimestamp + timestamp);
            if (balanceData == null)
            {
                return new BalanceData();
            }
            if(!isTimeSpanCompatible(balanceData.time))
            {
                SimpleIoc.Default.GetInstance<ILogger>().Log("Warning: balanceData.time out of bounds: " + balanceData.time.ToString(), LogTag.Analyzer);
                return new BalanceData();
            }
            return new BalanceData()
            {
                FrontBackRatio = balanceData.front_back_ratio,
                InsoleRatio = balanceData.insole_ratio,
                LeftRightRatio = balanceData.left_right_ratio,
                Timestamp = TimeSpan.FromMilliseconds((double)balanceData.time - (double)StartTimestamp)
            };

        }

        public BalanceData GetLeftBalanceData(ulong timestamp)
        {
            return GetBalanceData(mLeftSelector, timestamp);
        }

        public BalanceData GetRightBalanceData(ulong timestamp)
        {
            return GetBalanceData(mRightSelector, timestamp);
        }

        public BalanceData GetBothBalanceData(ulong timestamp)
                {
            return GetBalanceData(mBothSelector, timestamp);
        }

        /// <summary>
        /// Returns the share of the combined normalised pressure that comes from the left selector,
        /// in percent. Each foot's aggregated pressure at the relative time is first scaled to its
        /// own min–max range. A normalised left value of 60 and right value of 40 give 60 * 100 /
        /// 100 = 60.
        /// </summary>
        public double GetLeftBalanceValue(ulong timestamp)
        {
            double leftMax = getLeftMaxAggrPressureData();
            double leftMin = getLeftMinAggrPressureData();

            double rightMax = getRightMaxAggrPressureData();
            double rightMin = getRightMinAggrPressureData();

            double leftPressure = GetPressureAggregatedAt(mLeftSelector, timestamp);
            double rightPressure = GetPressureAggregatedAt(mRightSelector, timestamp);

            double leftTotal = (leftPressure - leftMin)*100 / (leftMax-leftMin);
            double rightTotal = (rightPressure - rightMin)*100 / (rightMax-rightMin);
            return leftTotal * 100/(leftTotal + rightTotal);
        }


        /// <summary>
        /// True when the milliseconds fit in a TimeSpan, whose maximum is about 9.22e14 ms; larger
        /// values would make TimeSpan.FromMilliseconds throw OverflowException. The lower bound
        /// always holds for an unsigned value.
        /// </summary>
        bool isTimeSpanCompatible(ulong timestamp) {
            return (double) timestamp <= TimeSpan.MaxValue.TotalMilliseconds
                && (double) timestamp >= TimeSpan.MinValue.TotalMilliseconds;
        }

        /// <summary>
        /// Converts milliseconds to a TimeSpan and falls back to defaultVal when the value does not
        /// fit.
        /// </summary>
        TimeSpan gcTimespan(ulong milliseconds, ulong defaultVal = 0) {
            if (!isTimeSpanCompatible(milliseconds)) {
                return TimeSpan.FromMilliseconds(defaultVal);
            }
            return TimeSpan.FromMilliseconds(milliseconds);
        }

        /// <summary>
        /// Replaces NaN with defaultVal; infinities pass through unchanged.
        /// </summary>
        double gcDouble(double val, double defaultVal = 0) {
            if (double.IsNaN(val)) {
                return defaultVal;
            } else {
                return val;
            }
        }

        /// <summary>
        /// Builds gait statistics for a window in milliseconds relative to StartTimestamp,
        /// combining one segment selector for both feet with one selector per foot. Any exception
        /// while assembling the result is written to the console, triggers Debugger.Break when a
        /// debugger is attached and yields a default GaitCycleData.
        /// </summary>
        public GaitCycleData GetGaitCycleData(ulong startTimeMs, ulong endTimeMs)
        {
            ulong startTimestamp = startTimeMs + StartTimestamp;
            ulong endTimestamp = endTimeMs + StartTimestamp;

            // These default stats stand in when a selector cannot be created, so the mapping below
            // still runs.
            GaitCycleStatSelection bothGaitCycleData = new GaitCycleStatSelection();
            GaitCycleStatSelection rightGaitCycleData = new GaitCycleStatSelection();
            GaitCycleStatSelection leftGaitCycleData = new GaitCycleStatSelection();

            var bothSelector = mAnalyzer.createPressureDataSelector(InsoleType.Both, SelectorRangeType.Segment);
            if (bothSelector != null)
            {
                bothSelector.setRangeTime(startTimestamp, endTimestamp);
                bothGaitCycleData = bothSelector.getGaitCycleStats();
            }

            var rightSelector = mAnalyzer.createPressureDataSelector(InsoleType.Right, SelectorRangeType.Segment);
            if (rightSelector != null)
            {
                rightSelector.setRangeTime(startTimestamp, endTimestamp);
                rightGaitCycleData = rightSelector.getGaitCycleStats();
            }

            var leftSelector = mAnalyzer.createPressureDataSelector(InsoleType.Left, SelectorRangeType.Segment);
            if (leftSelector != null)
            {
                leftSelector.setRangeTime(startTimestamp, endTimestamp);
                leftGaitCycleData = leftSelector.getGaitCycleStats();
            }
            try {
                // With exactly one stride, a NaN contact symmetry on one foot is replaced. NaN on
                // the left sets both combined symmetries to 1, NaN on the right sets them to -1,
                // and that foot's back-front and inside-outside symmetries are set to 0. The left
                // check takes precedence if both are NaN.
                if (bothGaitCycleData.stride_count == 1)
                {
                    if (double.IsNaN(leftGaitCycleData.ground_contact_symmetry))
                    {
                        bothGaitCycleData.ground_pressure_symmetry = 1;
                        bothGaitCycleData.ground_contact_symmetry = 1;
                        leftGaitCycleData.ground_pressure_symmetry_back_front = 0;
                        leftGaitCycleData.ground_pressure_symmetry_inside_outside = 0;
                    }
                    else if (double.IsNaN(rightGaitCycleData.ground_contact_symmetry))
                    {
                        bothGaitCycleData.ground_pressure_symmetry = -1;
                        bothGaitCycleData.ground_contact_symmetry = -1;
                        rightGaitCycleData.ground_pressure_symmetry_back_front = 0;
                        rightGaitCycleData.ground_pressure_symmetry_inside_outside = 0;
                    }
                }

                // Durations pass through gcTimespan and rates through gcDouble, so NaN or
                // out-of-range values become zero. The double-support duration and ratio are
                // halved, and the duration uses integer division, so 301 ms becomes 150 ms. Air
                // percentages are 1 minus the ground-air ratio, so a ratio of 0.62 gives 0.38.
                return new GaitCycleData
                {
                    GaitCycleDuration = gcTimespan(bothGaitCycleData.gait_cycle_duration, 0),
                    Cadence = gcDouble(bothGaitCycleData.stride_cadence, 0),
                    DoubleSupportDuration = gcTimespan(bothGaitCycleData.double_support_duration / 2, 0),
                    DoubleSupportPercentage = gcDouble(bothGaitCycleData.double_support_ratio / 2, 0),
                    Symmetry = bothGaitCycleData.ground_contact_symmetry,

                    GroundContactPercentageLeft = leftGaitCycleData.ground_air_ratio,
                    GroundContactDurationLeft = gcTimespan(leftGaitCycleData.ground_contact_duration, 0),

                    GroundContactPercentageRight = rightGaitCycleData.ground_air_ratio,
                    GroundContactDurationRight = gcTimespan(rightGaitCycleData.ground_contact_duration, 0),

                    AirPercentageLeft = 1 - leftGaitCycleData.ground_air_ratio,
                    AirDurationLeft = gcTimespan( leftGaitCycleData.stride_air_duration, 0),

                    AirPercentageRight = 1 - rightGaitCycleData.ground_air_ratio,
                    AirDurationRight = gcTimespan(rightGaitCycleData.stride_air_duration, 0),

                    GroundPressureSymmetry = bothGaitCycleData.ground_pressure_symmetry,
                    GroundPressureSymmetryInsideOutsideLeft = leftGaitCycleData.ground_pressure_symmetry_inside_outside,
                    GroundPressureSymmetryInsideOutsideRight = rightGaitCycleData.ground_pressure_symmetry_inside_outside,
                    GroundPressureSymmetryBackFrontLeft = leftGaitCycleData.ground_pressure_symmetry_back_front,
                    GroundPressureSymmetryBackFrontRight = rightGaitCycleData.ground_pressure_symmetry_back_front,

                    StrideCount = bothGaitCycleData.stride_count,
                    StrideLength = gcDouble(bothGaitCycleData.stride_length, 0),
                    StrideSpeed = gcDouble(bothGaitCycleData.stride_speed, 0),
                    TestDuration = endTimeMs - startTimeMs,
                    
                    MeanSDDoubleSupportDuration =  bothGaitCycleData.double_support_duration_stdev,
                    MeanSDDoubleSupportRatio = bothGaitCycleData.double_support_ratio_stdev,
                    MeanSDGroundPressureSymmetryBoth = bothGaitCycleData.ground_pressure_symmetry_stdev,
                    MeanSDGaitCycleDurationBoth = bothGaitCycleData.gait_cycle_duration_stdev,
                    MeanSDGroundContactDurationBoth = bothGaitCycleData.ground_contact_duration_stdev,
                    MeanSDStrideAirDurationBoth = bothGaitCycleData.stride_air_duration_stdev,
                    MeanSDGroundAirRatioBoth = bothGaitCycleData.ground_air_ratio_stdev,
                    MeanSDGroundPressureSymmetryAnteroposteriorBoth = bothGaitCycleData.ground_pressure_symmetry_back_front_stdev,
                    MeanSDGroundPressureSymmetryMediolateralBoth =  bothGaitCycleData.ground_pressure_symmetry_inside_outside_stdev,

                    MeanSDGaitCycleDurationLeft =  leftGaitCycleData.gait_cycle_duration_stdev,
                    MeanSDGroundContactDurationLeft =  leftGaitCycleData.ground_contact_duration_stdev,
                    MeanSDStrideAirDurationLeft =  leftGaitCycleData.stride_air_duration_stdev,
                    MeanSDGroundAirRatioLeft =  leftGaitCycleData.ground_air_ratio_stdev,
                    MeanSDGroundPressureSymmetryAnteroposteriorLeft =  leftGaitCycleData.ground_pressure_symmetry_back_front_stdev,
                    MeanSDGroundPressureSymmetryMediolateralLeft =  leftGaitCycleData.ground_pressure_symmetry_inside_outside_stdev,

                    MeanSDGaitCycleDurationRight =  rightGaitCycleData.gait_cycle_duration_stdev,
                    MeanSDGroundContactDurationRight =  rightGaitCycleData.ground_contact_duration_stdev,
                    MeanSDStrideAirDurationRight =  rightGaitCycleData.stride_air_duration_stdev,
                    MeanSDGroundAirRatioRight =  rightGaitCycleData.ground_air_ratio_stdev,
                    MeanSDGroundPressureSymmetryAnteroposteriorRight =  rightGaitCycleData.ground_pressure_symmetry_back_front_stdev,
                    MeanSDGroundPressureSymmetryMediolateralRight =  rightGaitCycleData.ground_pressure_symmetry_inside_outside_stdev
                };
            } catch(Exception e) {
                // The message goes to the console and, with a debugger attached, Debugger.Break
                // signals a breakpoint; the caller then receives a default-constructed GaitCycleData.
                System.Console.WriteLine(e.Message);
                if (Debugger.IsAttached) Debugger.Break();
                return new GaitCycleData();
            }
        }
    }
}
