/*
 * Stand-in for the LiveCharts core library (the package is not served here): the model of a
 * drawn chart, its axes and the separators (grid lines) each axis drew last.
 */
using System.Collections.Generic;

namespace LiveCharts.Charts
{
    /// <summary>
    /// What a chart drew last: one AxisCore per X and Y axis.
    /// </summary>
    public class ChartCore
    {
        public List<AxisCore> AxisX { get; } = new List<AxisCore>();
        public List<AxisCore> AxisY { get; } = new List<AxisCore>();
    }

    public class AxisCore
    {
        public List<SeparatorCore> CurrentSeparators { get; } = new List<SeparatorCore>();

        /// <summary>
        /// Places separators at round steps, about five over the range.
        /// </summary>
        public void SetRange(double min, double max)
        {
            CurrentSeparators.Clear();
            var range = max - min;
            if (!(range > 0))
            {
                return;
            }

            var magnitude = System.Math.Pow(10, System.Math.Floor(System.Math.Log10(range / 5)));
            var step = magnitude;
            foreach (var factor in new[] { 1.0, 2.0, 5.0, 10.0 })
            {
                step = magnitude * factor;
                if (range / step <= 7)
                {
                    break;
                }
            }

            for (var value = System.Math.Ceiling(min / step) * step; value <= max; value += step)
            {
                CurrentSeparators.Add(new SeparatorCore { Value = value });
            }
        }
    }

    public class SeparatorCore
    {
        public double Value { get; set; }
    }
}
