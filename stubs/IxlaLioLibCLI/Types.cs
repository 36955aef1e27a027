/*
 * Stand-in for the IxlaLioLibCLI gait analyser library (a native analyser behind a C++/CLI
 * wrapper), which is not available here. Written from its callers in dorviVo.IxlaLio's Analyzer.cs: these are
 * the types and members Analyzer uses, and they do simple real work on the recorded pressure.
 */
namespace IxlaLioLibCLI
{
    public enum LogSeverityLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }

    public delegate void LogMessageDelegate(LogSeverityLevel severity_level, string message);

    /// <summary>
    /// Kept in the config; the stand-in finds stance phases the same way for both engines.
    /// </summary>
    public enum SegmentationEngineType
    {
        OriginalV2_Improved,
        OriginalV3_Improved
    }

    public enum InsoleType
    {
        Left,
        Right,
        Both
    }

    /// <summary>
    /// Total selects the whole recording; Segment selects the range given by setRangeTime.
    /// </summary>
    public enum SelectorRangeType
    {
        Total,
        Segment
    }

    public class IxlaLioConfig
    {
        public SegmentationEngineType segmentation_engine_type;
        /// <summary>
        /// Length of the walk in metres; divided by the number of steps it gives the step length.
        /// </summary>
        public double walk_distance_m;
        /// <summary>
        /// Pressure drawn in the hottest colour of a heatmap; 0 or less means the sensor maximum.
        /// </summary>
        public double heatmap_max_value;
    }

    /// <summary>
    /// A pressure series: time[i] in ms, values[channel][i].
    /// </summary>
    public class PressureRangeSelection
    {
        public ulong[] time;
        public ushort[][] values;
    }

    public class PressureSelection
    {
        public double value;
    }

    /// <summary>
    /// Centre-of-pressure series as fractions of the heatmap's width (x) and height (y, 0 at the
    /// toes).
    /// </summary>
    public class Coord2DRangeSelection
    {
        public ulong[] time;
        public double[] x_values;
        public double[] y_values;
    }

    public class Coord2DSelection
    {
        public double x_value;
        public double y_value;
    }

    /// <summary>
    /// Shares of the pressure at one sample: front of the foot, inside of the foot and left foot,
    /// each from 0 to 1 (NaN without pressure).
    /// </summary>
    public class BalanceSelection
    {
        public ulong time;
        public double front_back_ratio;
        public double insole_ratio;
        public double left_right_ratio;
    }

    /// <summary>
    /// Stance phases (heel strike to toe off), sorted by start.
    /// </summary>
    public class SegmentRangeSelection
    {
        public uint[] segment_id;
        public ulong[] time_start;
        public ulong[] time_end;
    }

    public class AchillesStrideRangeSelection
    {
    }

    public class HeatmapSelection
    {
        /// <summary>
        /// BGRA pixels, four bytes each, rows without padding.
        /// </summary>
        public byte[] bytes;
    }

    /// <summary>
    /// Gait statistics of a selector's range: durations in ms, ratios as fractions of 1,
    /// symmetries from -1 to 1, stride_count the number of stance phases (steps).
    /// </summary>
    public class GaitCycleStatSelection
    {
        public uint stride_count;
        public ulong gait_cycle_duration;
        public ulong double_support_duration;
        public ulong ground_contact_duration;
        public ulong stride_air_duration;
        public double stride_cadence;
        public double double_support_ratio;
        public double ground_contact_symmetry;
        public double ground_pressure_symmetry;
        public double ground_air_ratio;
        public double ground_pressure_symmetry_inside_outside;
        public double ground_pressure_symmetry_back_front;
        public double stride_length;
        public double stride_speed;

        public double gait_cycle_duration_stdev;
        public double double_support_duration_stdev;
        public double double_support_ratio_stdev;
        public double ground_contact_duration_stdev;
        public double stride_air_duration_stdev;
        public double ground_air_ratio_stdev;
        public double ground_pressure_symmetry_stdev;
        public double ground_pressure_symmetry_inside_outside_stdev;
        public double ground_pressure_symmetry_back_front_stdev;
    }
}
