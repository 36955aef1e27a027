using System;

namespace dorviVo.IxlaLio.Utils
{
    /// <summary>
    /// Pressure shares at one sample: front of the foot against the back, inside of the foot
    /// against the outside, and left foot against both; Timestamp is the sample's time.
    /// </summary>
    public class BalanceData
    {
        public double FrontBackRatio { get; set; }
        public double InsoleRatio { get; set; }
        public double LeftRightRatio { get; set; }
        public TimeSpan Timestamp { get; set; }
    }
}
