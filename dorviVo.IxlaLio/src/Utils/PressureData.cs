namespace dorviVo.IxlaLio.Utils
{
    /// <summary>
    /// One point of a pressure chart: milliseconds relative to the analyzer's StartTimestamp and
    /// the pressure in percent of the series' range.
    /// </summary>
    public class PressureData
    {
        public ulong Timestamp { get; set; }
        public double Value { get; set; }
    }
}
