/*
 * Bundles the inputs for one PDF report: four rendered charts and images, the test record and its
 * gait cycle data, each set once in a constructor and read-only afterwards.
 */
using System.Drawing;
using dorviVo.IxlaLio.Utils;

namespace dorviVo.App.Utils.PdfReports
{
    public class PdfBitmaps
    {
        public Bitmap LineChart { get; }
        public Bitmap SoleDataFrame { get; }
        public Bitmap AvgPressureHeatmap { get; }
        public Bitmap HeatmapLegend { get; }


        /// <summary>
        /// References are stored as given, with no null checks, so the caller keeps control of the
        /// bitmaps' lifetime.
        /// </summary>
        public PdfBitmaps(Bitmap lineChart, Bitmap soleDataFrame, Bitmap avgPressureHeatmap, Bitmap heatmapLegend)
        {
            LineChart = lineChart;
            SoleDataFrame = soleDataFrame;
            AvgPressureHeatmap = avgPressureHeatmap;
            HeatmapLegend = heatmapLegend;
        }
    }

    public class PdfData
    {
        public TestBO Test { get; }
        public PdfBitmaps Bitmaps { get; }
        public GaitCycleData GaitCycle {get;}

        public PdfData(TestBO test, PdfBitmaps bitmaps, GaitCycleData gaitCycle)
        {
            Test = test;
            Bitmaps = bitmaps;
            GaitCycle = gaitCycle;
        }
    }
}
