/*
 * Exercises Analyzer on made-up pressure recordings. Packet encodes one sole's sample in the
 * recording's bit layout, WriteWalk builds a regular two-sole walk from such packets, and Write
 * stores the bytes in a per-test temporary folder. Load then works on Analyzer by reflection: it
 * puts a native IxlaLio object into the private field and calls LoadConfig, InitializePressureData
 * and PerformAnalysis in Initialize's order. The tests check segmentation, gait figures, pressure
 * series, balance, an empty and a missing file, and how the right sole's firmware version picks
 * the segmentation engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using dorviVo.IxlaLio;
using IxlaLioLibCLI;
using Xunit;

namespace dorviVo.Tests.Analysis
{
    /// <summary>
    /// Drives Analyzer as LineChartViewModel does, on recordings written in the pressure file
    /// format. Initialize itself first loads the heatmap parameter images through System.Drawing
    /// and WPF, which do not run here, so Load takes Initialize's other steps in its order.
    /// </summary>
    public class AnalyzerTests : IDisposable
    {
        /// <summary>
        /// Every sample time is T0 plus its offset, so StartTimestamp is checked against T0 + 200.
        /// </summary>
        const ulong T0 = 1700000000000ul;
        /// <summary>
        /// A fresh folder for each test instance, created in the constructor and removed with all
        /// its contents in Dispose.
        /// </summary>
        readonly string mDir = Path.Combine(Path.GetTempPath(), "dorviVo-analysis-" + Guid.NewGuid().ToString("N"));

        public AnalyzerTests()
        {
            Directory.CreateDirectory(mDir);
        }

        public void Dispose()
        {
            Directory.Delete(mDir, true);
        }

        /// <summary>
        /// One packet as dorviVo.App's RecordViewModel.encode_pressure_sensor_data builds it.
        /// </summary>
        static byte[] Packet(bool primary, ulong ms, ushort[] values)
        {
            var package = new byte[21];
            // Milliseconds past a fixed base, shifted right by 2, so the header counts 4 ms units
            // and a 20 ms sample step becomes a step of 5.
            ulong scaled = (ms - 1483228800000ul) >> 2;
            // Writes the low 40 bits of the count big-endian into bytes 0 to 4.
            for (int j = 0; j < 5; j++)
            {
                package[j] = (byte)(scaled >> (8 * (4 - j)));
            }
            package[0] = (byte)((package[0] & 63) | (primary ? 192 : 128));
            // Values follow right after the 40-bit header.
            int bit = 40;
            foreach (var v in values)
            {
                // Each value is packed as 10 bits, most significant first; bit n goes to byte n /
                // 8 at position 7 - n % 8 from the top. For example, bit 9 of the first value
                // lands in the top bit of byte 5, and the 12 values fill bits 40 to 159.
                for (int b = 9; b >= 0; b--, bit++)
                {
                    package[bit / 8] |= (byte)(((v >> b) & 1) << (7 - bit % 8));
                }
            }
            return package;
        }

        /// <summary>
        /// Sensors 6, 7, 9 and 10 lie in the front half of the sole.
        /// </summary>
        static readonly int[] Front = { 6, 7, 9, 10 };

        /// <summary>
        /// A 3.6 s walk sampled every 20 ms: right stance phases from 200, 1200 and 2200 ms,
        /// left ones from 700, 1700 and 2700 ms, each 600 ms long, loading the heel in its first
        /// 300 ms and the forefoot after; the right sole carries 1.5 times the left's pressure.
        /// </summary>
        string WriteWalk()
        {
            var bytes = new List<byte>();
            // There are 181 sample times, 0 to 3600 ms inclusive, and at each one the right packet
            // is written before the left.
            for (ulong t = 0; t <= 3600; t += 20)
            {
                foreach (bool right in new[] { true, false })
                {
                    // Every sensor idles at 5, and outside stance the readings stay at this floor.
                    var values = Enumerable.Repeat((ushort)5, 12).ToArray();
                    ulong first = right ? 200ul : 700ul;
                    // This is the time into the current step; before the sole's first strike it is
                    // set to 1000, which fails the stance check. Example: right at t = 1450 gives
                    // (1450 - 200) % 1000 = 250, which is in the heel phase.
                    ulong inStep = t >= first ? (t - first) % 1000 : 1000;
                    // The first + 3000 bound limits each sole to three stance phases, so later
                    // cycles stay at rest.
                    if (t < first + 3000 && inStep < 600)
                    {
                        double scale = right ? 1.5 : 1;
                        for (int k = 0; k < 12; k++)
                        {
                            bool front = Front.Contains(k);
                            // Heel sensors load while inStep < 300 and front sensors from 300 on;
                            // comparing the two booleans picks the sensors of the current phase.
                            if (front == inStep >= 300)
                            {
                                // Eight heel sensors at 100 each and four front sensors at 200
                                // each both add 800 on the left. With scale 1.5 the right adds
                                // 1200; a right front sensor, for example, reads 5 + 300 = 305.
                                values[k] = (ushort)(5 + (front ? 200 : 100) * scale);
                            }
                        }
                    }
                    bytes.AddRange(Packet(right, T0 + t, values));
                }
            }
            return Write(bytes.ToArray());
        }

        string Write(byte[] bytes)
        {
            string path = Path.Combine(mDir, "pressure.bin");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        static object Call(Analyzer analyzer, string method, params object[] args)
        {
            try
            {
                // Only private instance methods are found. A wrong name makes GetMethod return
                // null, and the Invoke then fails with NullReferenceException.
                return typeof(Analyzer).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(analyzer, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the inner exception with its own stack, so Assert.Throws sees
                // FileNotFoundException rather than TargetInvocationException. The bare throw
                // after it is never reached but lets the catch block end in a throw.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Initialize without the heatmap step: native object, config, recording, analysis.
        /// </summary>
        static Analyzer Load(string path, double distance = 6, string firmwareVersionRight = null)
        {
            var analyzer = new Analyzer();
            // The native analyzer goes straight into the private field before any step runs.
            typeof(Analyzer).GetField("mAnalyzer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(analyzer, new IxlaLioLibCLI.IxlaLio());
            // Distance and the right firmware version go to the config; the default null firmware
            // is what most tests run on.
            Call(analyzer, "LoadConfig", distance, firmwareVersionRight);
            Call(analyzer, "InitializePressureData", path, true);
            Call(analyzer, "PerformAnalysis");
            return analyzer;
        }

        [Fact]
        public void WalkGivesOneSegmentPerStepAndItsCadence()
        {
            var analyzer = Load(WriteWalk());

            // The first heel strike (right, 200 ms) is time 0.
            Assert.Equal(T0 + 200, analyzer.StartTimestamp);
            var right = analyzer.GetSegments(Analyzer.SoleSelection.Right);
            var left = analyzer.GetSegments(Analyzer.SoleSelection.Left);
            // Segment starts are relative to StartTimestamp: right strikes at 200, 1200 and 2200
            // ms absolute give 0, 1000 and 2000.
            Assert.Equal(new[] { 0.0, 1000, 2000 }, right.Select(s => s.Item1.TotalMilliseconds));
            Assert.Equal(new[] { 500.0, 1500, 2500 }, left.Select(s => s.Item1.TotalMilliseconds));
            // Each stance is sampled from 200 to 780 ms within its 600 ms, because the last loaded
            // sample lies 20 ms before the phase ends, so segments last 580 ms.
            Assert.All(left.Concat(right), s => Assert.Equal(580, (s.Item2 - s.Item1).TotalMilliseconds));
            Assert.Equal(6, analyzer.GetSegments(Analyzer.SoleSelection.Both).Count);

            var gait = analyzer.GetGaitCycleData(0, 5000);
            Assert.Equal(6u, gait.StrideCount);
            // Five step intervals over 2500 ms.
            Assert.Equal(120, gait.Cadence, 6);
            Assert.Equal(TimeSpan.FromMilliseconds(1000), gait.GaitCycleDuration);
            Assert.Equal(TimeSpan.FromMilliseconds(580), gait.GroundContactDurationLeft);
            // Air time is the cycle minus contact: 1000 - 580.
            Assert.Equal(TimeSpan.FromMilliseconds(420), gait.AirDurationRight);
            Assert.Equal(0, gait.Symmetry, 6);
            // Distance 6 over six strides; doubling the distance doubles this value, as a later
            // test shows.
            Assert.Equal(1.0, gait.StrideLength, 6);
            Assert.Equal(2.0, gait.StrideSpeed, 6);
            // The test duration is the window length, 5000 - 0.
            Assert.Equal(5000ul, gait.TestDuration);
        }

        [Fact]
        public void PressureSymmetryStandardDeviationIsNotTheMean()
        {
            var gait = Load(WriteWalk()).GetGaitCycleData(0, 5000);

            // Right 1200 against left 800 at every step.
            Assert.Equal(0.2, gait.GroundPressureSymmetry, 6);
            Assert.Equal(0, gait.MeanSDGroundPressureSymmetryBoth, 6);
        }

        [Fact]
        public void GaitCycleDataCoversOnlyStepsInsideTheWindow()
        {
            var gait = Load(WriteWalk()).GetGaitCycleData(900, 2700);

            // Right steps at 1000 and 2000, the left one at 1500.
            Assert.Equal(3u, gait.StrideCount);
            Assert.Equal(120, gait.Cadence, 6);
            // 2700 - 900.
            Assert.Equal(1800ul, gait.TestDuration);
        }

        [Fact]
        public void PressureSeriesStartsAtTheFirstHeelStrike()
        {
            var analyzer = Load(WriteWalk());

            // With min 0 and max 800 as the range, the series holds only 0 and 100, for rest and
            // full load.
            var series = analyzer.GetLeftInsolePressureData(analyzer.getLeftMinAggrPressureData(), analyzer.getLeftMaxAggrPressureData());
            // The idle level of 5 per sensor is taken off, so the aggregated left load ranges from
            // 0 to 800.
            Assert.Equal(800, analyzer.getLeftMaxAggrPressureData());
            Assert.Equal(0, analyzer.getLeftMinAggrPressureData());
            // Samples before the start (0 to 180 ms) are left out.
            Assert.Equal(171, series.Count);
            Assert.Equal(0ul, series[0].Timestamp);
            Assert.Equal(new[] { 0.0, 100 }, series.Select(p => p.Value).Distinct().OrderBy(v => v));
            Assert.Equal(305 - 5, analyzer.getRightMaxPressureData());
            // Time 100 after start is 300 ms absolute, 100 ms into the first right stance, so the
            // eight heel sensors carry 8 × 150 = 1200.
            Assert.Equal(1200, analyzer.GetPressureAggregatedAt(100, Analyzer.SoleSelection.Right));
        }

        [Fact]
        public void BalanceAtATimeFollowsTheRollOfTheFoot()
        {
            var analyzer = Load(WriteWalk());

            // Left heel at 600, left forefoot at 900; at 550 the right forefoot (1200) and the
            // left heel (800) both stand.
            Assert.Equal(0, analyzer.GetLeftBalanceData(600).FrontBackRatio);
            Assert.Equal(1, analyzer.GetLeftBalanceData(900).FrontBackRatio);
            // 800 of the total 2000 stands on the left.
            Assert.Equal(0.4, analyzer.GetBothBalanceData(550).LeftRightRatio, 6);
            // 550 falls between the samples at 540 and 560, and the one before is returned.
            Assert.Equal(TimeSpan.FromMilliseconds(540), analyzer.GetBothBalanceData(550).Timestamp);
        }

        [Fact]
        public void UpdateTestDistanceRecomputesStrideLength()
        {
            var analyzer = Load(WriteWalk());

            analyzer.UpdateTestDistance(12);

            Assert.Equal(2.0, analyzer.GetGaitCycleData(0, 5000).StrideLength, 6);
        }

        [Fact]
        public void EmptyRecordingGivesNoData()
        {
            // A zero-length file gives no samples at all.
            var analyzer = Load(Write(new byte[0]));

            Assert.Equal(0ul, analyzer.StartTimestamp);
            Assert.True(double.IsNaN(analyzer.getLeftMaxAggrPressureData()));
            Assert.Empty(analyzer.GetRightInsolePressureData(double.NaN, double.NaN));
            Assert.Empty(analyzer.GetSegments(Analyzer.SoleSelection.Both));
            Assert.Equal(TimeSpan.Zero, analyzer.GetBothBalanceData(0).Timestamp);
            Assert.Equal(0, analyzer.GetPressureAggregatedAt(0, Analyzer.SoleSelection.Left));
            Assert.Equal(0u, analyzer.GetGaitCycleData(0, 1000).StrideCount);
        }

        [Fact]
        public void MissingRecordingThrows()
        {
            // Call's unwrapping keeps the exception type intact.
            Assert.Throws<FileNotFoundException>(() => Load(Path.Combine(mDir, "missing.bin")));
        }

        /// <summary>
        /// A null version, which Load passes by default, gives V3, so the other tests run on that
        /// engine.
        /// </summary>
        [Theory]
        [InlineData("1.2.3.4.5", SegmentationEngineType.OriginalV2_Improved)]
        [InlineData("2.2.3.4.5", SegmentationEngineType.OriginalV3_Improved)]
        [InlineData("0.1.3500", SegmentationEngineType.OriginalV3_Improved)]
        [InlineData("0.1.2.4000", SegmentationEngineType.OriginalV2_Improved)]
        [InlineData("0.2999", SegmentationEngineType.OriginalV3_Improved)]
        [InlineData(null, SegmentationEngineType.OriginalV3_Improved)]
        public void FirmwareVersionPicksTheSegmentationEngine(string firmwareVersionRight, SegmentationEngineType expected)
        {
            // An empty file is enough here, because only the config's engine choice is read back.
            var analyzer = Load(Write(new byte[0]), 6, firmwareVersionRight);

            var config = (IxlaLioConfig)typeof(Analyzer).GetField("mAnalyzerConfig", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(analyzer);
            Assert.Equal(expected, config.segmentation_engine_type);
        }
    }
}
