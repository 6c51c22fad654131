// Stands in for the vendor data library: chromatogram signals, peak detection and peak envelopes.
using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.PeakDetect
{
    /// <summary>One chromatogram trace: times, intensities and optional scans and base peak masses.</summary>
    public class ChromatogramSignal : IChromatogramSignalAccess
    {
        public ChromatogramSignal(double[] times, double[] intensities, int[] scans = null, double[] basePeakMasses = null)
        {
            if (times == null) throw new ArgumentNullException(nameof(times));
            if (intensities == null) throw new ArgumentNullException(nameof(intensities));
            if (times.Length != intensities.Length) throw new ArgumentException("Times and intensities differ in length.");
            if (scans != null && scans.Length != times.Length) throw new ArgumentException("Scans and times differ in length.");
            if (basePeakMasses != null && basePeakMasses.Length != times.Length) throw new ArgumentException("Base peak masses and times differ in length.");
            TimeArray = times;
            IntensityArray = intensities;
            ScanArray = scans;
            BasePeakArray = basePeakMasses;
        }

        public double[] TimeArray { get; }
        public double[] IntensityArray { get; }
        public int[] ScanArray { get; }
        public double[] BasePeakArray { get; }
        public int Length => TimeArray.Length;

        public IList<double> Times => TimeArray;
        public IList<double> Intensities => IntensityArray;
        public IList<int> Scans => ScanArray;
        public IList<double> BasePeakMasses => BasePeakArray;

        /// <summary>One signal per trace of the chromatogram data.</summary>
        public static ChromatogramSignal[] FromChromatogramData(IChromatogramData data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            var result = new ChromatogramSignal[data.PositionsArray.Length];
            for (int i = 0; i < result.Length; i++)
            {
                int[] scans = data.ScanNumbersArray != null && i < data.ScanNumbersArray.Length ? data.ScanNumbersArray[i] : null;
                result[i] = new ChromatogramSignal(data.PositionsArray[i], data.IntensitiesArray[i], scans);
            }
            return result;
        }
    }

    /// <summary>The signal an integrator works on.</summary>
    public class Signal : ChromatogramSignal
    {
        public Signal(double[] times, double[] intensities, int[] scans = null, double[] basePeakMasses = null)
            : base(times, intensities, scans, basePeakMasses)
        {
        }

        public static Signal FromTimeAndIntensity(double[] times, double[] intensities)
        {
            return new Signal(times, intensities);
        }

        public static Signal FromTimeIntensityScan(double[] times, double[] intensities, int[] scans)
        {
            return new Signal(times, intensities, scans);
        }

        public static Signal[] FromChromatogramSignals(ChromatogramSignal[] signals)
        {
            if (signals == null) throw new ArgumentNullException(nameof(signals));
            return signals.Select(s => new Signal(s.TimeArray, s.IntensityArray, s.ScanArray, s.BasePeakArray)).ToArray();
        }
    }

    /// <summary>
    /// Finds peaks in a chromatogram. The signal is smoothed with a moving average; the noise is
    /// the robust (median absolute deviation) spread of the point to point differences of the raw
    /// signal, divided by sqrt(2); the baseline is a running minimum of the smoothed signal over a
    /// quarter of the trace. Every local maximum of the smoothed signal whose height over the
    /// baseline exceeds <see cref="MinimumSignalToNoise"/> times the noise is a candidate apex; its
    /// edges are where the smoothed signal falls back to the baseline (plus one noise), or a valley
    /// after which it climbs again by more than that threshold. Area is the trapezoid area of the
    /// raw signal above the line joining the edge baselines (the signal at a baseline edge, a
    /// perpendicular drop to the baseline at a valley); a Gaussian is fitted from the apex and the
    /// half height width.
    /// </summary>
    public abstract class Integrator
    {
        /// <summary>Points of the moving average (odd; 1 = no smoothing).</summary>
        public int SmoothingPoints { get; set; } = 5;

        /// <summary>Minimum height over baseline, in noise units, of a reported peak.</summary>
        public double MinimumSignalToNoise { get; set; } = 3.0;

        /// <summary>Minimum number of points between the edges of a reported peak.</summary>
        public int MinimumPeakPoints { get; set; } = 3;

        public ItemCollection<Peak> DetectPeaks(Signal signal)
        {
            if (signal == null) throw new ArgumentNullException(nameof(signal));
            var peaks = new ItemCollection<Peak>();
            int n = signal.Length;
            if (n < 3) return peaks;

            double[] t = signal.TimeArray;
            double[] y = signal.IntensityArray;
            double[] smooth = Smooth(y, Math.Max(1, SmoothingPoints | 1));
            double noise = EstimateNoise(y);
            double[] baseline = RunningMinimum(smooth, Math.Max(5, n / 4));
            double threshold = MinimumSignalToNoise * noise;

            // Candidate apexes: local maxima of the smoothed signal (a plateau counts once).
            var apexes = new List<int>();
            for (int i = 1; i < n - 1; i++)
            {
                if (smooth[i] > smooth[i - 1] && smooth[i] >= smooth[i + 1] && smooth[i] - baseline[i] > Math.Max(threshold, 0))
                {
                    apexes.Add(i);
                }
            }

            int lastRight = 0;
            var lastRightEdge = EdgeType.BaselineEdge;
            for (int k = 0; k < apexes.Count; k++)
            {
                int apex = apexes[k];
                if (apex < lastRight) continue;

                int left = apex;
                var leftEdge = EdgeType.BaselineEdge;
                while (left > lastRight && left > 0)
                {
                    if (smooth[left] <= baseline[left] + noise) break;
                    if (smooth[left - 1] > smooth[left] && RiseBeyond(smooth, left, -1) > threshold) { leftEdge = EdgeType.ValleyEdge; break; }
                    left--;
                }
                if (left == lastRight && lastRight > 0 && lastRightEdge == EdgeType.ValleyEdge) leftEdge = EdgeType.ValleyEdge;

                int right = apex;
                var rightEdge = EdgeType.BaselineEdge;
                while (right < n - 1)
                {
                    if (smooth[right] <= baseline[right] + noise) break;
                    if (smooth[right + 1] > smooth[right] && RiseBeyond(smooth, right, 1) > threshold) { rightEdge = EdgeType.ValleyEdge; break; }
                    right++;
                }

                if (right - left + 1 < MinimumPeakPoints) continue;

                var peak = BuildPeak(signal, left, right, leftEdge, rightEdge, noise, baseline);
                if (peak.NoiseResult == NoiseClassification.CalculatedRatio && peak.SignalToNoise < MinimumSignalToNoise) continue;
                if (peak.Apex.HeightAboveBaseline <= 0) continue;
                peaks.Add(peak);
                lastRight = right;
                lastRightEdge = rightEdge;
            }

            return peaks;
        }

        /// <summary>How far the smoothed signal climbs from index i when walking in the direction step.</summary>
        private static double RiseBeyond(double[] smooth, int i, int step)
        {
            int j = i;
            while (j + step >= 0 && j + step < smooth.Length && smooth[j + step] >= smooth[j]) j += step;
            return smooth[j] - smooth[i];
        }

        private static Peak BuildPeak(Signal signal, int left, int right, EdgeType leftEdge, EdgeType rightEdge, double noise, double[] baseline)
        {
            double[] t = signal.TimeArray;
            double[] y = signal.IntensityArray;
            // A baseline edge sits on the signal; at a valley the peak is cut by a perpendicular
            // drop to the estimated baseline.
            double baseLeft = leftEdge == EdgeType.ValleyEdge ? Math.Min(y[left], baseline[left]) : y[left];
            double baseRight = rightEdge == EdgeType.ValleyEdge ? Math.Min(y[right], baseline[right]) : y[right];
            double BaselineAt(double time)
            {
                if (t[right] == t[left]) return baseLeft;
                return baseLeft + (baseRight - baseLeft) * (time - t[left]) / (t[right] - t[left]);
            }

            int apex = left;
            for (int i = left; i <= right; i++)
            {
                if (y[i] - BaselineAt(t[i]) > y[apex] - BaselineAt(t[apex])) apex = i;
            }

            double area = 0;
            for (int i = left; i < right; i++)
            {
                double h0 = Math.Max(0, y[i] - BaselineAt(t[i]));
                double h1 = Math.Max(0, y[i + 1] - BaselineAt(t[i + 1]));
                area += 0.5 * (h0 + h1) * (t[i + 1] - t[i]);
            }

            double height = y[apex] - BaselineAt(t[apex]);
            int Scan(int i) => signal.ScanArray != null ? signal.ScanArray[i] : i;

            var peak = new Peak
            {
                Left = new PeakPoint(t[left], Scan(left), y[left] - BaselineAt(t[left]), BaselineAt(t[left])),
                Right = new PeakPoint(t[right], Scan(right), y[right] - BaselineAt(t[right]), BaselineAt(t[right])),
                Apex = new PeakPoint(t[apex], Scan(apex), height, BaselineAt(t[apex])),
                LeftEdge = leftEdge,
                RightEdge = rightEdge,
                Area = area,
                ScanAtApex = Scan(apex),
                BasePeakMass = signal.BasePeakArray != null ? signal.BasePeakArray[apex] : 0,
                Noise = noise,
                RmsNoise = true,
            };

            if (noise > 0)
            {
                peak.SignalToNoise = height / noise;
                peak.NoiseResult = NoiseClassification.CalculatedRatio;
            }
            else
            {
                peak.SignalToNoise = double.PositiveInfinity;
                peak.NoiseResult = NoiseClassification.Infinite;
            }

            // Half height crossings, linearly interpolated, give the width of the fitted Gaussian.
            double half = height / 2;
            double tLeft = t[left], tRight = t[right];
            for (int i = apex; i > left; i--)
            {
                double h0 = y[i - 1] - BaselineAt(t[i - 1]), h1 = y[i] - BaselineAt(t[i]);
                if (h0 <= half && h1 > half) { tLeft = t[i - 1] + (half - h0) / (h1 - h0) * (t[i] - t[i - 1]); break; }
            }
            for (int i = apex; i < right; i++)
            {
                double h0 = y[i] - BaselineAt(t[i]), h1 = y[i + 1] - BaselineAt(t[i + 1]);
                if (h0 > half && h1 <= half) { tRight = t[i] + (h0 - half) / (h0 - h1) * (t[i + 1] - t[i]); break; }
            }
            peak.PeakWidthHalfHeight = tRight - tLeft;

            // Apex time refined by a parabola through the logarithms of the three top points.
            double fittedRt = t[apex];
            if (apex > left && apex < right)
            {
                double a = y[apex - 1] - BaselineAt(t[apex - 1]), b = height, c = y[apex + 1] - BaselineAt(t[apex + 1]);
                if (a > 0 && c > 0)
                {
                    double la = Math.Log(a), lb = Math.Log(b), lc = Math.Log(c);
                    double denominator = la - 2 * lb + lc;
                    if (denominator < 0)
                    {
                        double offset = 0.5 * (la - lc) / denominator;
                        if (Math.Abs(offset) <= 1) fittedRt = t[apex] + offset * 0.5 * (t[apex + 1] - t[apex - 1]);
                    }
                }
            }

            peak.FittedFunction = 1;
            peak.FittedPoints = right - left + 1;
            peak.FittedRT = fittedRt;
            peak.FittedIntensity = height;
            peak.FittedWidth = peak.PeakWidthHalfHeight / (2 * Math.Sqrt(2 * Math.Log(2)));
            return peak;
        }

        private static double[] Smooth(double[] y, int points)
        {
            int half = points / 2;
            var result = new double[y.Length];
            for (int i = 0; i < y.Length; i++)
            {
                int from = Math.Max(0, i - half), to = Math.Min(y.Length - 1, i + half);
                double sum = 0;
                for (int j = from; j <= to; j++) sum += y[j];
                result[i] = sum / (to - from + 1);
            }
            return result;
        }

        private static double EstimateNoise(double[] y)
        {
            if (y.Length < 3) return 0;
            var diffs = new double[y.Length - 1];
            for (int i = 1; i < y.Length; i++) diffs[i - 1] = y[i] - y[i - 1];
            double median = Median(diffs);
            var deviations = diffs.Select(d => Math.Abs(d - median)).ToArray();
            return 1.4826 * Median(deviations) / Math.Sqrt(2);
        }

        private static double Median(double[] values)
        {
            var sorted = (double[])values.Clone();
            Array.Sort(sorted);
            int m = sorted.Length / 2;
            return sorted.Length % 2 == 1 ? sorted[m] : 0.5 * (sorted[m - 1] + sorted[m]);
        }

        private static double[] RunningMinimum(double[] y, int window)
        {
            int half = window / 2;
            var minimum = new double[y.Length];
            for (int i = 0; i < y.Length; i++)
            {
                double m = double.MaxValue;
                int from = Math.Max(0, i - half), to = Math.Min(y.Length - 1, i + half);
                for (int j = from; j <= to; j++) if (y[j] < m) m = y[j];
                minimum[i] = m;
            }
            return minimum;
        }
    }

    /// <summary>Integrator by the name its callers pick; it runs the shared <see cref="Integrator"/> algorithm.</summary>
    public class ICIS : Integrator
    {
    }

    /// <summary>Integrator by the name its callers pick; it runs the shared <see cref="Integrator"/> algorithm.</summary>
    public class Genesis : Integrator
    {
    }

    /// <summary>Integrator by the name its callers pick; it runs the shared <see cref="Integrator"/> algorithm.</summary>
    public class AvalonIntegrator : Integrator
    {
    }

    /// <summary>A straight piece of a peak envelope.</summary>
    public class PeakEnvelopeSegment
    {
        public double StartPosition { get; set; }
        public double StartIntensity { get; set; }
        public double EndPosition { get; set; }
        public double EndIntensity { get; set; }
    }

    /// <summary>
    /// Draws the fitted shape of a peak as line segments from its left to its right edge: the
    /// fitted Gaussian over the baseline line when the peak has a fit, otherwise the signal itself,
    /// with <see cref="OverSample"/> segments per data interval.
    /// </summary>
    public class PeakEnvelopeGenerator
    {
        public int OverSample { get; set; } = 10;

        public List<PeakEnvelopeSegment> PeakEnvelope { get; } = new List<PeakEnvelopeSegment>();

        public void CreatePeakEnvelopeShape(IPeakAccess peak, IChromatogramSignalAccess signal)
        {
            PeakEnvelope.Clear();
            if (peak == null || signal == null) return;
            var times = signal.Times;
            var intensities = signal.Intensities;
            double start = peak.Left.RetentionTime, end = peak.Right.RetentionTime;
            if (!(end > start) || times == null || times.Count < 2) return;

            int points = 0;
            for (int i = 0; i < times.Count; i++) if (times[i] >= start && times[i] <= end) points++;
            int steps = Math.Max(1, (points - 1) * Math.Max(1, OverSample));
            double baseLeft = peak.Left.BaselineHeight, baseRight = peak.Right.BaselineHeight;
            bool fitted = peak.FittedFunction == 1 && peak.FittedWidth > 0;

            double Value(double time)
            {
                double baseline = baseLeft + (baseRight - baseLeft) * (time - start) / (end - start);
                if (fitted)
                {
                    double z = (time - peak.FittedRT) / peak.FittedWidth;
                    return baseline + peak.FittedIntensity * Math.Exp(-0.5 * z * z);
                }
                return Interpolate(times, intensities, time);
            }

            double previousTime = start, previousValue = Value(start);
            for (int s = 1; s <= steps; s++)
            {
                double time = start + (end - start) * s / steps;
                double value = Value(time);
                PeakEnvelope.Add(new PeakEnvelopeSegment { StartPosition = previousTime, StartIntensity = previousValue, EndPosition = time, EndIntensity = value });
                previousTime = time;
                previousValue = value;
            }
        }

        private static double Interpolate(IList<double> times, IList<double> values, double time)
        {
            if (time <= times[0]) return values[0];
            for (int i = 1; i < times.Count; i++)
            {
                if (times[i] >= time)
                {
                    double span = times[i] - times[i - 1];
                    return span > 0 ? values[i - 1] + (values[i] - values[i - 1]) * (time - times[i - 1]) / span : values[i];
                }
            }
            return values[values.Count - 1];
        }
    }
}
