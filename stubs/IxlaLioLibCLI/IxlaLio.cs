/*
 * Stand-in for the IxlaLioLibCLI gait analyser library, which is not available here. Decodes a
 * pressure recording (21-byte packets as dorviVo.App RecordViewModel's encode_pressure_sensor_data writes
 * them), finds each foot's stance phases from its summed pressure, and hands out selectors that
 * compute series, centre of pressure, balance, heatmaps and gait statistics from that data.
 */
using System;
using System.Collections.Generic;

namespace IxlaLioLibCLI
{
    public class IxlaLio
    {
        /// <summary>
        /// Right-sole sensor positions (x, y as fractions of the heatmap, y = 0 at the toes), the
        /// layout the app's CentreOfPressureController uses; the left sole is its mirror image.
        /// </summary>
        internal static readonly double[] SensorX = { 0.2562, 0.2022, 0.3736, 0.5161, 0.3560, 0.6708, 0.7080, 0.6881, 0.8156, 0.4397, 0.4605, 0.5774 };
        internal static readonly double[] SensorY = { 0.8714, 0.7166, 0.5309, 0.7075, 0.7103, 0.6891, 0.4244, 0.1321, 0.6660, 0.2574, 0.1170, 0.8585 };

        /// <summary>
        /// Milliseconds between 1970-01-01 and 2017-01-01 (UTC), the packets' time origin.
        /// </summary>
        const ulong Epoch2017Ms = 1483228800000ul;
        const int PacketSize = 21;

        LogMessageDelegate mLog;
        readonly float[][] mHeatmapParams = new float[12][];
        internal ushort HeatmapWidth;
        internal ushort HeatmapHeight;
        internal readonly IxlaLioConfig Config = new IxlaLioConfig();
        byte[] mData;
        uint mLength;
        bool mCalibrate;
        internal Foot Left;
        internal Foot Right;

        public void setLogMessageDelegate(LogMessageDelegate logMessageDelegate)
        {
            mLog = logMessageDelegate;
        }

        /// <summary>
        /// Stores parameter image id (0 to 11) as the weight of sensor id at every heatmap pixel:
        /// the pixel's grey value times its opacity. colorOrder does not matter for that.
        /// </summary>
        public bool loadHeatmapParam(byte id, int[] pixels, ushort width, ushort height, byte colorOrder)
        {
            if (id >= mHeatmapParams.Length || pixels == null || pixels.Length < width * height)
            {
                return false;
            }
            var weights = new float[width * height];
            for (int i = 0; i < weights.Length; i++)
            {
                int p = pixels[i];
                weights[i] = ((p & 0xFF) + ((p >> 8) & 0xFF) + ((p >> 16) & 0xFF)) / 765f * ((p >> 24) & 0xFF) / 255f;
            }
            mHeatmapParams[id] = weights;
            HeatmapWidth = width;
            HeatmapHeight = height;
            return true;
        }

        public void loadAnalyzerConfig(IxlaLioConfig config)
        {
            Config.segmentation_engine_type = config.segmentation_engine_type;
            Config.walk_distance_m = config.walk_distance_m;
            Config.heatmap_max_value = config.heatmap_max_value;
        }

        /// <summary>
        /// Takes the recording; performAnalysis subtracts each sensor's lowest value from it.
        /// </summary>
        public void loadPressureData(byte[] data, uint length)
        {
            mData = data;
            mLength = length;
            mCalibrate = true;
        }

        public void loadPressureDataUnaltered(byte[] data, uint length)
        {
            mData = data;
            mLength = length;
            mCalibrate = false;
        }

        /// <summary>
        /// Decodes the packets of the loaded recording per sole and finds the stance phases.
        /// </summary>
        public void performAnalysis()
        {
            var times = new[] { new List<ulong>(), new List<ulong>() };
            var values = new[] { new List<ushort[]>(), new List<ushort[]>() };
            int skipped = 0;
            for (int o = 0; mData != null && o + PacketSize <= mLength; o += PacketSize)
            {
                int flag = mData[o] >> 6;
                if (flag < 2)
                {
                    skipped++;
                    continue;
                }
                ulong ts = (ulong)(mData[o] & 63);
                for (int j = 1; j < 5; j++)
                {
                    ts = (ts << 8) | mData[o + j];
                }
                var v = new ushort[12];
                int bit = 8 * (o + 5);
                for (int k = 0; k < 12; k++)
                {
                    for (int b = 0; b < 10; b++, bit++)
                    {
                        v[k] = (ushort)((v[k] << 1) | ((mData[bit / 8] >> (7 - bit % 8)) & 1));
                    }
                }
                // Flag 11 is the primary (right) sole, 10 the secondary (left) one.
                times[flag - 2].Add((ts << 2) + Epoch2017Ms);
                values[flag - 2].Add(v);
            }
            Left = Foot.Create(true, times[0], values[0], mCalibrate);
            Right = Foot.Create(false, times[1], values[1], mCalibrate);
            mLog?.Invoke(LogSeverityLevel.Info, string.Format("{0} left and {1} right packets, {2} skipped",
                times[0].Count, times[1].Count, skipped));
        }

        /// <summary>
        /// Returns null when the chosen sole (for Both: either sole) has no pressure in the
        /// analysed recording.
        /// </summary>
        public PressureDataSelector createPressureDataSelector(InsoleType insole, SelectorRangeType range)
        {
            var left = insole == InsoleType.Right ? null : Left;
            var right = insole == InsoleType.Left ? null : Right;
            if (left == null && right == null)
            {
                return null;
            }
            return new PressureDataSelector(this, left, right);
        }

        /// <summary>
        /// The colour scale from no pressure (left) to the heatmap maximum (right).
        /// </summary>
        public HeatmapSelection getHeatmapLegend(uint width, uint height)
        {
            var bytes = new byte[width * height * 4];
            for (uint y = 0; y < height; y++)
            {
                for (uint x = 0; x < width; x++)
                {
                    Colour(width > 1 ? (double)x / (width - 1) : 1, bytes, (int)(4 * (y * width + x)));
                }
            }
            return new HeatmapSelection { bytes = bytes };
        }

        /// <summary>
        /// Step length: walk distance over the number of stance phases of both soles.
        /// </summary>
        internal double StepLength()
        {
            int steps = (Left?.Starts.Count ?? 0) + (Right?.Starts.Count ?? 0);
            return steps == 0 ? double.NaN : Config.walk_distance_m / steps;
        }

        /// <summary>
        /// Draws per-sensor pressures into BGRA pixels: each pixel's pressure is the parameter
        /// weighted sum of the sensors, scaled to the heatmap maximum.
        /// </summary>
        internal void Render(double[] sensorValues, byte[] bgraOut)
        {
            double max = Config.heatmap_max_value > 0 ? Config.heatmap_max_value : 1023;
            int pixels = Math.Min(bgraOut.Length / 4, HeatmapWidth * HeatmapHeight);
            for (int i = 0; i < pixels; i++)
            {
                double sum = 0;
                for (int k = 0; k < 12; k++)
                {
                    if (mHeatmapParams[k] != null)
                    {
                        sum += mHeatmapParams[k][i] * sensorValues[k];
                    }
                }
                Colour(Math.Min(1, sum / max), bgraOut, 4 * i);
            }
        }

        /// <summary>
        /// Blue through green to red for 0 to 1; 0 stays transparent.
        /// </summary>
        static void Colour(double v, byte[] bgra, int i)
        {
            bgra[i] = (byte)(255 * (1 - v));
            bgra[i + 1] = (byte)(255 * (1 - Math.Abs(2 * v - 1)));
            bgra[i + 2] = (byte)(255 * v);
            bgra[i + 3] = (byte)(v > 0 ? 255 : 0);
        }
    }

    /// <summary>
    /// One sole's samples (calibrated if asked), their sums and its stance phases.
    /// </summary>
    internal class Foot
    {
        /// <summary>
        /// A sole is in stance while its summed pressure is above this share of its range.
        /// </summary>
        const double StanceThreshold = 0.2;

        public bool IsLeft;
        public ulong[] Time;
        public ushort[][] Values;
        public int[] Sum;
        public readonly List<ulong> Starts = new List<ulong>();
        public readonly List<ulong> Ends = new List<ulong>();

        /// <summary>
        /// Null when the sole sent nothing or never showed any pressure.
        /// </summary>
        public static Foot Create(bool isLeft, List<ulong> time, List<ushort[]> values, bool calibrate)
        {
            var foot = new Foot { IsLeft = isLeft, Time = time.ToArray(), Values = values.ToArray(), Sum = new int[time.Count] };
            for (int k = 0; k < 12 && calibrate; k++)
            {
                ushort min = ushort.MaxValue;
                foreach (var v in foot.Values)
                {
                    min = Math.Min(min, v[k]);
                }
                foreach (var v in foot.Values)
                {
                    v[k] -= min;
                }
            }
            int low = int.MaxValue, high = 0;
            for (int i = 0; i < foot.Sum.Length; i++)
            {
                foreach (var v in foot.Values[i])
                {
                    foot.Sum[i] += v;
                }
                low = Math.Min(low, foot.Sum[i]);
                high = Math.Max(high, foot.Sum[i]);
            }
            if (high == 0)
            {
                return null;
            }
            double threshold = low + StanceThreshold * (high - low);
            for (int i = 0; i < foot.Sum.Length; i++)
            {
                bool stance = foot.Sum[i] > threshold;
                bool wasStance = i > 0 && foot.Sum[i - 1] > threshold;
                if (stance && !wasStance)
                {
                    foot.Starts.Add(foot.Time[i]);
                }
                if (stance && (i + 1 == foot.Sum.Length || foot.Sum[i + 1] <= threshold))
                {
                    foot.Ends.Add(foot.Time[i]);
                }
            }
            return foot;
        }

        /// <summary>
        /// Sensor k's x in the sole's own image (the left sole mirrored).
        /// </summary>
        public double X(int k)
        {
            return IsLeft ? 1 - IxlaLio.SensorX[k] : IxlaLio.SensorX[k];
        }
    }
}
