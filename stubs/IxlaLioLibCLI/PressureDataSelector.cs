/*
 * Stand-in for the IxlaLioLibCLI gait analyser library, which is not available here. A selector
 * answers for one sole or both over the whole recording or the range set by setRangeTime; for
 * both soles each sample time carries the latest sample of each sole, the left sole taking the
 * left half of the picture and the right sole the right half.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxlaLioLibCLI
{
    public class PressureDataSelector
    {
        /// <summary>
        /// A sample time with the latest sample of each selected sole (null before its first).
        /// </summary>
        class Frame
        {
            public ulong Time;
            public ushort[][] Feet;
        }

        readonly IxlaLio mOwner;
        readonly Foot[] mFeet;
        ulong mFrom;
        ulong mTo = ulong.MaxValue;
        List<Frame> mFrames;

        internal PressureDataSelector(IxlaLio owner, Foot left, Foot right)
        {
            mOwner = owner;
            mFeet = new[] { left, right }.Where(f => f != null).ToArray();
        }

        public void setRangeTime(ulong start, ulong end)
        {
            mFrom = start;
            mTo = end;
            mFrames = null;
        }

        /// <summary>
        /// The frames of the range, built once per range.
        /// </summary>
        List<Frame> Frames()
        {
            if (mFrames != null)
            {
                return mFrames;
            }
            var frames = new List<Frame>();
            var next = new int[mFeet.Length];
            var latest = new ushort[mFeet.Length][];
            while (true)
            {
                ulong t = ulong.MaxValue;
                for (int f = 0; f < mFeet.Length; f++)
                {
                    if (next[f] < mFeet[f].Time.Length)
                    {
                        t = Math.Min(t, mFeet[f].Time[next[f]]);
                    }
                }
                if (t == ulong.MaxValue || t > mTo)
                {
                    return mFrames = frames;
                }
                for (int f = 0; f < mFeet.Length; f++)
                {
                    while (next[f] < mFeet[f].Time.Length && mFeet[f].Time[next[f]] == t)
                    {
                        latest[f] = mFeet[f].Values[next[f]++];
                    }
                }
                if (t >= mFrom)
                {
                    frames.Add(new Frame { Time = t, Feet = (ushort[][])latest.Clone() });
                }
            }
        }

        /// <summary>
        /// The last frame at or before time, or null.
        /// </summary>
        Frame FrameAt(ulong time)
        {
            return Frames().LastOrDefault(f => f.Time <= time);
        }

        static int Total(ushort[] values)
        {
            return values == null ? 0 : values.Sum(v => v);
        }

        /// <summary>
        /// Pressure of a frame: total, front part, inside part and left sole.
        /// </summary>
        void Shares(Frame frame, out double total, out double front, out double inside, out double left)
        {
            total = front = inside = left = 0;
            for (int f = 0; f < mFeet.Length; f++)
            {
                for (int k = 0; k < 12 && frame.Feet[f] != null; k++)
                {
                    double v = frame.Feet[f][k];
                    total += v;
                    front += IxlaLio.SensorY[k] < 0.5 ? v : 0;
                    // The inside of the right sole lies at small x, and of the left one mirrored.
                    inside += IxlaLio.SensorX[k] < 0.5 ? v : 0;
                    left += mFeet[f].IsLeft ? v : 0;
                }
            }
        }

        /// <summary>
        /// Each selected sole's channels (12 each, left before right), or null for an empty range.
        /// </summary>
        public PressureRangeSelection getPressure()
        {
            var frames = Frames();
            if (frames.Count == 0)
            {
                return null;
            }
            var values = new ushort[12 * mFeet.Length][];
            for (int c = 0; c < values.Length; c++)
            {
                values[c] = frames.Select(fr => fr.Feet[c / 12] == null ? (ushort)0 : fr.Feet[c / 12][c % 12]).ToArray();
            }
            return new PressureRangeSelection { time = frames.Select(fr => fr.Time).ToArray(), values = values };
        }

        /// <summary>
        /// The summed pressure of the selected soles in one channel, or null for an empty range.
        /// </summary>
        public PressureRangeSelection getPressureAggregated()
        {
            var frames = Frames();
            if (frames.Count == 0)
            {
                return null;
            }
            return new PressureRangeSelection
            {
                time = frames.Select(fr => fr.Time).ToArray(),
                values = new[] { frames.Select(fr => (ushort)fr.Feet.Sum(Total)).ToArray() }
            };
        }

        public PressureSelection getPressureAggregatedAt(ulong time)
        {
            var frame = FrameAt(time);
            return frame == null ? null : new PressureSelection { value = frame.Feet.Sum(Total) };
        }

        /// <summary>
        /// The pressure-weighted mean of the sensor positions; false when there is no pressure.
        /// </summary>
        bool CenterOfPressure(Frame frame, out double x, out double y)
        {
            double total = 0;
            x = y = 0;
            for (int f = 0; f < mFeet.Length; f++)
            {
                for (int k = 0; k < 12 && frame.Feet[f] != null; k++)
                {
                    double v = frame.Feet[f][k];
                    double fx = mFeet[f].X(k);
                    x += v * (mFeet.Length == 1 ? fx : (fx + (mFeet[f].IsLeft ? 0 : 1)) / 2);
                    y += v * IxlaLio.SensorY[k];
                    total += v;
                }
            }
            x /= total;
            y /= total;
            return total > 0;
        }

        /// <summary>
        /// The centre of pressure at every sample of the range that has pressure.
        /// </summary>
        public Coord2DRangeSelection getCenterOfPressure()
        {
            var time = new List<ulong>();
            var xs = new List<double>();
            var ys = new List<double>();
            foreach (var frame in Frames())
            {
                if (CenterOfPressure(frame, out double x, out double y))
                {
                    time.Add(frame.Time);
                    xs.Add(x);
                    ys.Add(y);
                }
            }
            return new Coord2DRangeSelection { time = time.ToArray(), x_values = xs.ToArray(), y_values = ys.ToArray() };
        }

        /// <summary>
        /// Null when there is no sample at or before time or no pressure in it.
        /// </summary>
        public Coord2DSelection getCenterOfPressureAt(ulong time)
        {
            var frame = FrameAt(time);
            if (frame == null || !CenterOfPressure(frame, out double x, out double y))
            {
                return null;
            }
            return new Coord2DSelection { x_value = x, y_value = y };
        }

        public BalanceSelection getBalanceAt(ulong time)
        {
            var frame = FrameAt(time);
            if (frame == null)
            {
                return null;
            }
            Shares(frame, out double total, out double front, out double inside, out double left);
            return new BalanceSelection
            {
                time = frame.Time,
                front_back_ratio = front / total,
                insole_ratio = inside / total,
                left_right_ratio = left / total
            };
        }

        /// <summary>
        /// Stance phases of the selected soles lying wholly in the range: (sole, start, end).
        /// </summary>
        List<(Foot Foot, ulong Start, ulong End)> Steps()
        {
            var steps = new List<(Foot, ulong, ulong)>();
            foreach (var foot in mFeet)
            {
                for (int i = 0; i < foot.Starts.Count; i++)
                {
                    if (foot.Starts[i] >= mFrom && foot.Ends[i] <= mTo)
                    {
                        steps.Add((foot, foot.Starts[i], foot.Ends[i]));
                    }
                }
            }
            return steps.OrderBy(s => s.Item2).ToList();
        }

        public SegmentRangeSelection getSegments()
        {
            var steps = Steps();
            return new SegmentRangeSelection
            {
                segment_id = Enumerable.Range(0, steps.Count).Select(i => (uint)i).ToArray(),
                time_start = steps.Select(s => s.Start).ToArray(),
                time_end = steps.Select(s => s.End).ToArray()
            };
        }

        public AchillesStrideRangeSelection getAchillesStrides()
        {
            return new AchillesStrideRangeSelection();
        }

        /// <summary>
        /// Per-sensor pressure of a frame, both soles added sensor by sensor.
        /// </summary>
        static double[] SensorValues(ushort[][] feet)
        {
            var values = new double[12];
            foreach (var foot in feet.Where(f => f != null))
            {
                for (int k = 0; k < 12; k++)
                {
                    values[k] += foot[k];
                }
            }
            return values;
        }

        public void getHeatmapAtDirect(ulong time, byte[] bgraOut)
        {
            var frame = FrameAt(time);
            mOwner.Render(frame == null ? new double[12] : SensorValues(frame.Feet), bgraOut);
        }

        /// <summary>
        /// Each sensor's highest pressure per stance phase, averaged over the phases in the range
        /// (the highest in the range when it holds none).
        /// </summary>
        public HeatmapSelection getHeatmapAvgMax()
        {
            var frames = Frames();
            var steps = Steps();
            var values = new double[12];
            foreach (var step in steps.Count > 0 ? steps : new List<(Foot, ulong, ulong)> { (null, mFrom, mTo) })
            {
                var max = new double[12];
                int f = Array.IndexOf(mFeet, step.Item1);
                foreach (var frame in frames.Where(fr => fr.Time >= step.Item2 && fr.Time <= step.Item3))
                {
                    var v = SensorValues(step.Item1 == null ? frame.Feet : new[] { frame.Feet[f] });
                    for (int k = 0; k < 12; k++)
                    {
                        max[k] = Math.Max(max[k], v[k]);
                    }
                }
                for (int k = 0; k < 12; k++)
                {
                    values[k] += max[k] / Math.Max(1, steps.Count);
                }
            }
            var heatmap = new HeatmapSelection { bytes = new byte[mOwner.HeatmapWidth * mOwner.HeatmapHeight * 4] };
            mOwner.Render(values, heatmap.bytes);
            return heatmap;
        }

        static double Mean(List<double> values)
        {
            return values.Count == 0 ? double.NaN : values.Average();
        }

        /// <summary>
        /// Sample standard deviation; NaN for fewer than two values.
        /// </summary>
        static double Stdev(List<double> values)
        {
            if (values.Count < 2)
            {
                return double.NaN;
            }
            double mean = values.Average();
            return Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (values.Count - 1));
        }

        static ulong Ms(double value)
        {
            return double.IsNaN(value) ? 0 : (ulong)Math.Round(value);
        }

        /// <summary>
        /// (b - a) / (b + a), where a sole not selected or without steps counts as 0.
        /// </summary>
        static double Symmetry(double a, double b)
        {
            a = double.IsNaN(a) ? 0 : a;
            b = double.IsNaN(b) ? 0 : b;
            return (b - a) / (b + a);
        }

        /// <summary>
        /// Statistics of the stance phases lying wholly in the range. A gait cycle runs from one
        /// heel strike of a sole to its next; double support is the time within a cycle's stance
        /// in which the other sole stands too (both sides of the step).
        /// </summary>
        public GaitCycleStatSelection getGaitCycleStats()
        {
            var steps = Steps();
            var frames = Frames();
            var cycle = new List<double>();
            var air = new List<double>();
            var groundAir = new List<double>();
            var doubleSupport = new List<double>();
            var doubleSupportRatio = new List<double>();
            var contact = new List<double>();
            var backFront = new List<double>();
            var insideOutside = new List<double>();
            var pressure = new List<double>();
            foreach (var step in steps)
            {
                Foot foot = step.Foot;
                contact.Add(step.End - step.Start);
                int f = Array.IndexOf(mFeet, foot);
                double sum = 0, front = 0, inside = 0;
                int count = 0;
                foreach (var frame in frames.Where(fr => fr.Time >= step.Start && fr.Time <= step.End && fr.Feet[f] != null))
                {
                    for (int k = 0; k < 12; k++)
                    {
                        sum += frame.Feet[f][k];
                        front += IxlaLio.SensorY[k] < 0.5 ? frame.Feet[f][k] : 0;
                        inside += IxlaLio.SensorX[k] < 0.5 ? frame.Feet[f][k] : 0;
                    }
                    count++;
                }
                backFront.Add((2 * front - sum) / sum);
                insideOutside.Add((sum - 2 * inside) / sum);
                pressure.Add(sum / count);

                var next = steps.FirstOrDefault(s => s.Foot == foot && s.Start > step.Start);
                if (next.Foot == null)
                {
                    continue;
                }
                Foot other = foot == mOwner.Left ? mOwner.Right : mOwner.Left;
                double both = 0;
                for (int i = 0; other != null && i < other.Starts.Count; i++)
                {
                    both += Math.Max(0, (double)Math.Min(step.End, other.Ends[i]) - Math.Max(step.Start, other.Starts[i]));
                }
                cycle.Add(next.Start - step.Start);
                air.Add(next.Start - step.End);
                groundAir.Add((double)(step.End - step.Start) / (next.Start - step.Start));
                doubleSupport.Add(both);
                doubleSupportRatio.Add(both / (next.Start - step.Start));
            }

            // Mean contact time and pressure per sole, and the symmetry of consecutive steps of
            // different soles.
            Func<List<double>, bool, double> soleMean = (list, left) =>
                Mean(steps.Select((s, i) => (s, i)).Where(p => p.s.Foot.IsLeft == left).Select(p => list[p.i]).ToList());
            var pairSymmetry = new List<double>();
            for (int i = 1; i < steps.Count; i++)
            {
                if (steps[i].Foot != steps[i - 1].Foot)
                {
                    bool leftFirst = steps[i - 1].Foot.IsLeft;
                    pairSymmetry.Add(Symmetry(pressure[leftFirst ? i - 1 : i], pressure[leftFirst ? i : i - 1]));
                }
            }
            double cadence = steps.Count < 2 ? double.NaN
                : 60000.0 * (steps.Count - 1) / (steps[steps.Count - 1].Start - steps[0].Start);
            double stepLength = mOwner.StepLength();

            return new GaitCycleStatSelection
            {
                stride_count = (uint)steps.Count,
                gait_cycle_duration = Ms(Mean(cycle)),
                double_support_duration = Ms(Mean(doubleSupport)),
                ground_contact_duration = Ms(Mean(contact)),
                stride_air_duration = Ms(Mean(air)),
                stride_cadence = cadence,
                double_support_ratio = Mean(doubleSupportRatio),
                ground_contact_symmetry = Symmetry(soleMean(contact, true), soleMean(contact, false)),
                ground_pressure_symmetry = Symmetry(soleMean(pressure, true), soleMean(pressure, false)),
                ground_air_ratio = Mean(groundAir),
                ground_pressure_symmetry_inside_outside = Mean(insideOutside),
                ground_pressure_symmetry_back_front = Mean(backFront),
                stride_length = stepLength,
                stride_speed = stepLength * cadence / 60,

                gait_cycle_duration_stdev = Stdev(cycle),
                double_support_duration_stdev = Stdev(doubleSupport),
                double_support_ratio_stdev = Stdev(doubleSupportRatio),
                ground_contact_duration_stdev = Stdev(contact),
                stride_air_duration_stdev = Stdev(air),
                ground_air_ratio_stdev = Stdev(groundAir),
                ground_pressure_symmetry_stdev = Stdev(pairSymmetry),
                ground_pressure_symmetry_inside_outside_stdev = Stdev(insideOutside),
                ground_pressure_symmetry_back_front_stdev = Stdev(backFront)
            };
        }
    }
}
