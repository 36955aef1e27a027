namespace dorviVo.App.Views.Controls
{
    /// <summary>
    /// One step shown by the <see cref="StepChart"/>: where it starts and ends on the chart's axis.
    /// </summary>
    public class StepInfo
    {
        public double Start { get; set; }

        public double End { get; set; }
    }
}
