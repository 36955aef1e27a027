/*
 * Holds one centre-of-pressure sample: its position, raw and calibrated pressure, and a balance
 * value that places the pressure between a minimum and a maximum. The two-sample constructor
 * merges a right and a left sample into one. It uses their balance values both as position weights
 * and as pressure factors. CalcBalanceValue must run before merging, or each side keeps its
 * default balance of 0.5.
 */
namespace dorviVo.App.Models
{
    public class COPModel
    {
        public double X { get; set; } = 0.5;
        public double Y { get; set; } = 0.5;

        public double PressureValue { get; set; }
        public double CalibratedPressureValue { get; set; }

        public double BalanceValue { get; set; } = 0.5;

        public double PminAvg { get; set; } = 4320;
        public double Pmin { get; set; } = 4320;

        public int MinAvgSamples { get; set; } = 1;
        public int MaxAvgSamples { get; set; } = 1;

        public COPModel() { }


        public COPModel(double x, double y, double pressureValue, bool couldBeInAir)
        {
            X = x;
            Y = y;
            PressureValue = pressureValue;
            CouldBeInAir = couldBeInAir;
        }

        public COPModel(COPModel copRight, COPModel copLeft)
        {
            // The position weighs both feet by their share of the balance (half each when both are 0).
            double balanceSum = copRight.BalanceValue + copLeft.BalanceValue;
            double weightRight = balanceSum > 0 ? copRight.BalanceValue / balanceSum : 0.5;
            double weightLeft = 1 - weightRight;
            // The right foot's X is shifted by 1 and the sum halved, so the right foot maps to the
            // upper half of one shared range; with both X at 0.5 and equal weights: ((1.5 * 0.5) +
            // (0.5 * 0.5)) * 0.5 = 0.5.
            X = ((copRight.X + 1) * weightRight + (copLeft.X) * weightLeft) * 0.5;
            Y = (copRight.Y) * weightRight + (copLeft.Y) * weightLeft;
            // Pressures are multiplied by the raw balance values, not the normalized weights, so
            // the result is not an average.
            PressureValue = copRight.PressureValue * copRight.BalanceValue + copLeft.PressureValue * copLeft.BalanceValue;
            CalibratedPressureValue = copRight.CalibratedPressureValue * copRight.BalanceValue + copLeft.CalibratedPressureValue * copLeft.BalanceValue;
        }

        public double PmaxAvg { get; set; }
        public double Pmax { get; set; }

        public bool CouldBeInAir { get; set; }

        /// <summary>
        /// A copy with the same values.
        /// </summary>
        public COPModel Clone()
        {
            return (COPModel)MemberwiseClone();
        }

        /// <summary>
        /// With PminAvg 4320, PmaxAvg 8320 and PressureValue 6320, BalanceValue becomes 2000 / 4000
        /// = 0.5; a pressure above PmaxAvg caps the value at 1 without storing a new maximum.
        /// </summary>
        public void CalcBalanceValue()
        {
            double PmaxAvg = this.PmaxAvg;
            if(PressureValue > PmaxAvg)
            {
                PmaxAvg = PressureValue;
            }
            // An empty or inverted range leaves the previous BalanceValue unchanged instead of
            // dividing by zero.
            if (PmaxAvg - PminAvg > 0)
            {
                BalanceValue = (PressureValue - PminAvg) / (PmaxAvg - PminAvg);
            }
        }
    }
}
