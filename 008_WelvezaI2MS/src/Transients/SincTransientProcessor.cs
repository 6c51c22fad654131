/*
 * Turns each Fourier-transform peak of a transient into a single-ion record by modelling the peak
 * as a sinc and reading timing from its width and phase. ProcessTransient walks the transient's
 * peaks in order. For each peak, SincModelInterpolated asks the shared KernelInterpolator to
 * upsample the peak's complex section by the Density factor, then locates the refined apex. It
 * measures the main-lobe width where magnitude falls to 2/π of the apex and fits a line to the
 * unwrapped phase across that width. Width gives ion lifetime and amplitude slope, phase slope
 * gives the centre time, and a sinc model over a window gives a residual. GetSingleIon then
 * applies a chain of thresholds and reports each rejection to an optional ThresholdAggregator, and
 * the kernel must be built before any transient is processed.
 */
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using Welveza.MassSpectrometry;
using Welveza.Tools;
using System.ComponentModel;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;
using static Welveza.I2MS.Transients.SincTransientProcessor;

namespace Welveza.I2MS.Transients;

public class SincTransientProcessor : ITransientProcessor
{
    public class Parameters : ParametersBase
    {
        [Description("SECRET")]
        public static string ResiWidth = nameof(ResiWidth);

        [Description("SECRET")]
        public static string UseIntergral = nameof(UseIntergral);

        [Description("SECRET")]
        public static string MaxPeakWidth = nameof(MaxPeakWidth);

        [Description("SECRET")]
        public static string Density = nameof(Density);

        [Description("The maximum residual cutoff.")]
        public static string ResidualThreshold = nameof(ResidualThreshold);

        [Description("The minimum R2 cutoff.")]
        public static string RThreshold = nameof(RThreshold);

        [Description("An ions signal should last longer than this duration (ratio of transient length 0-1).")]
        public static string DurationThreshold = nameof(DurationThreshold);

        [Description("An ions signal should end past this point")]
        public static string MinimumTimeOfDeath = nameof(MinimumTimeOfDeath);

        [Description("An ions signal should start before this point")]
        public static string MaximumTimeOfBirth = nameof(MaximumTimeOfBirth);

        [Description("The minimum slope. If a slope is below this, it’s considered to be 0, or it’s charge undeterminable.")]
        public static string SlopeThreshold = nameof(SlopeThreshold);

        [Description("Apply vectorization optimizations if processor is capable of running the Sse41 instruction set.")]
        public static string Vectorize = nameof(Vectorize);

        [Description("SECRET")]
        public static string KernelSize = nameof(KernelSize);

        /// <summary>
        /// Defaults: KernelSize 64 becomes a 65-tap kernel once KernelInterpolator rounds it to
        /// odd. MaxPeakWidth is counted in original bins and is multiplied by Density before it
        /// bounds the crossing search in interpolated samples.
        /// </summary>
        public override void EnsureDefaultValues()
        {
            SetParameter(RThreshold, 0.9);
            SetParameter(DurationThreshold, 0.42);
            SetParameter(MinimumTimeOfDeath, 0.2);
            SetParameter(MaximumTimeOfBirth, 0.1);
            SetParameter(SlopeThreshold, 0d);
            SetParameter(ResiWidth, 1);
            SetParameter(UseIntergral, false);
            SetParameter(MaxPeakWidth, 10);
            SetParameter(Density, 10);
            SetParameter(ResidualThreshold, 0.2);
            SetParameter(Vectorize, true);
            SetParameter(KernelSize, 64);
        }
    }

    private Parameters _parameters;
    /// <summary>
    /// Optional sink for rejection counts; every Increment call is null-conditional, so without it
    /// rejected peaks are dropped silently.
    /// </summary>
    private ThresholdAggregator? _aggregator;
    /// <summary>
    /// Prebuilt interpolation kernel shared by every peak; it is only read while processing.
    /// </summary>
    private KernelInterpolator _kernel;

    public SincTransientProcessor(Parameters parameters, KernelInterpolator kernel, ThresholdAggregator? aggregator = null)
    {
        _parameters = parameters;
        _kernel = kernel;
        _aggregator = aggregator;
    }

    /// <summary>
    /// Drains the lazy per-peak sequence into a list, so every peak has been modelled and filtered
    /// before this returns.
    /// </summary>
    public IReadOnlyCollection<ISingleIon> ProcessTransient(int storiGroupId, TransientInfo transientInfo, ParallelOptions po, IProgress<double>? progress = null, CancellationToken token = default) =>
        ProcessTransient(storiGroupId, transientInfo).ToList();

    /// <summary>
    /// Builds the kernel from Density, KernelSize and Vectorize in the form the constructor
    /// expects; Interpolate throws on a kernel whose BuildKernel was never called.
    /// </summary>
    public static KernelInterpolator BuildKernel(Parameters parameters)
    {
        int density = parameters.GetParameter<int>(Parameters.Density);
        int kernelSize = parameters.GetParameter<int>(Parameters.KernelSize);
        bool vectorize = parameters.GetParameter<bool>(Parameters.Vectorize);
        KernelInterpolator kernel = new(density, kernelSize, vectorize);

        kernel.BuildKernel();
        return kernel;
    }


    /// <summary>
    /// Iterator: the parameters are read once when enumeration starts, then peaks are modelled one
    /// at a time in list order and only accepted ions are yielded. An exception from model
    /// creation, such as an apex too close to the section edge, ends the enumeration.
    /// </summary>
    public IEnumerable<ISingleIon> ProcessTransient(int storiGroupId,
        TransientInfo transientInfo)
    {
        var minTimeOfDeath = _parameters.GetParameter<double>(Parameters.MinimumTimeOfDeath);
        var maxTimeOfBirth = _parameters.GetParameter<double>(Parameters.MaximumTimeOfBirth);
        double resiWidth = _parameters.GetParameter<double>(Parameters.ResiWidth);
        bool useIntergral = _parameters.GetParameter<bool>(Parameters.UseIntergral);
        int maxPeakWidth = _parameters.GetParameter<int>(Parameters.MaxPeakWidth);
        int density = _parameters.GetParameter<int>(Parameters.Density);
        double durationThreshold = _parameters.GetParameter<double>(Parameters.DurationThreshold);
        double r2Treshold = _parameters.GetParameter<double>(Parameters.RThreshold);
        double residualThreshold = _parameters.GetParameter<double>(Parameters.ResidualThreshold);
        double minSlope = _parameters.GetParameter<double>(Parameters.SlopeThreshold);
        for (int i = 0; i < transientInfo.Peaks.Count; i++)
        {
            var peak = transientInfo.Peaks[i];
            var singleIon = GetSingleIon(storiGroupId, peak, transientInfo, minTimeOfDeath, maxTimeOfBirth, resiWidth, useIntergral, maxPeakWidth, density, durationThreshold, r2Treshold, minSlope, residualThreshold);
            if (singleIon != null)
            {
                yield return singleIon;
            }
        }

    }

    private ISingleIon? GetSingleIon(int storiGroupId,
                                     FTPeak peak,
                                     TransientInfo transientInfo,
                                     double minTimeOfDeath,
                                     double maxTimeOfBirth,
                                     double resiWidth,
                                     bool useIntergral,
                                     int maxPeakWidth,
                                     int density,
                                     double durationThreshold,
                                     double rTreshold,
                                     double minSlope,
                                     double residualThreshold)
    {
        // The peak width limit is converted to interpolated samples by multiplying by density, and
        // the bin spacing is passed in Hz (kHz × 1000). A null result means no usable crossings or
        // fewer than two phase points.
        SincModelInterpolated.SincIonInfo? sincnessIon = SincModelInterpolated.CreateModel(peak.FTSection, _kernel, resiWidth, useIntergral, maxPeakWidth * density, density).getSincIon(transientInfo.DeltaFrequencyKhz * 1000);
        if (sincnessIon == null) return null;

        // The ion record is created before filtering so each aggregator event can carry it; its
        // inverse injection time falls back to 1 when no injection time is known.
        ISingleIon singleIon = new SincIon(storiGroupId, transientInfo.ScanNumber, peak.IonNumber, peak.Mz, sincnessIon.Slope, sincnessIon.PhaseR2, sincnessIon.ToB, sincnessIon.ToD, false, transientInfo.InjectionTimeInSeconds.HasValue ? 1 / transientInfo.InjectionTimeInSeconds.Value : 1);

        // Only the model info is clamped here. The SincIon above already holds the birth time
        // computed from the phase fit, while the duration and birth checks below use the clamped
        // value.
        if (sincnessIon.ToB < 0)
        {
            sincnessIon.ToB = 0;
        }

        // Checks run in a fixed order and only the first failure is recorded. Duration is compared
        // against a fraction of AcquisitionTime, while time of death and time of birth are
        // compared directly. Example: AcquisitionTime 1 s, threshold 0.42, ToB 0 and ToD 0.3 give
        // a duration of 0.3 < 0.42 and a FailedMinimumDuration event. The residual check reports
        // under the same event as the R² check.
        if (sincnessIon.ToD - sincnessIon.ToB < durationThreshold * transientInfo.AcquisitionTime)
        {
            _aggregator?.Increment(ThresholdEvent.FailedMinimumDuration, singleIon, 1);
        }
        else if (sincnessIon.PhaseR2 < rTreshold)
        {
            _aggregator?.Increment(ThresholdEvent.FailedRSquaredCutoff, singleIon, 1);
        }
        else if (sincnessIon.Residual > residualThreshold)
        {
            _aggregator?.Increment(ThresholdEvent.FailedRSquaredCutoff, singleIon, 1);
        }
        else if (sincnessIon.ToD < minTimeOfDeath)
        {
            _aggregator?.Increment(ThresholdEvent.FailedMinimumTimeOfDeath, singleIon, 1);
        }
        else if (sincnessIon.ToB > maxTimeOfBirth)
        {
            _aggregator?.Increment(ThresholdEvent.FailedMaximumTimeOfBirth, singleIon, 1);
        }
        else if (sincnessIon.Slope < minSlope || sincnessIon.Slope <= 0)
        {
            // A slope of zero or below is rejected even when SlopeThreshold is at its default of
            // 0.
            _aggregator?.Increment(ThresholdEvent.FailedMinimumSlope, singleIon, 1);
            return null;
        }
        else
        {
            return singleIon;
        }
        // Every failed check except the slope check reaches here.
        return null;
    }


    /// <summary>
    /// Per-peak sinc model over the upsampled section. Width and centre both come from the same
    /// cached crossing pair, so all measurements share one definition of the main lobe. Indices
    /// here are interpolated samples, and Scale converts the bin spacing to match.
    /// </summary>
    internal class SincModelInterpolated
    {
        private double _resiWidth;
        private bool _useIntergral;
        private int _max_sinc_peak_width;
        private int _density;
        private FTSection _interpolatedSection;
        private int _interpolatedSectionLength;

        /// <summary>
        /// Lazily filled caches; _almostHalfX is stored only on success, so a failed crossing
        /// search is repeated on each call.
        /// </summary>
        private Tuple<double, double>? _almostHalfX;
        private double? _wavelength;
        private double? _midX;

        /// <summary>
        /// n receives the interpolated length from CreateInterpolatedFTsection before the private
        /// constructor runs.
        /// </summary>
        public static SincModelInterpolated CreateModel(FTSection fTSection, KernelInterpolator interpolator, double resiWidth = 1, bool useIntergral = false, int max_sinc_peak_width = 10, int density = 10)
        {
            int n = 0;
            return new SincModelInterpolated(CreateInterpolatedFTsection(interpolator, fTSection, ref n, density), n, resiWidth, useIntergral, max_sinc_peak_width, density);
        }

        private SincModelInterpolated(FTSection interpolatedSection, int interpolatedSectionLength, double resiWidth = 1, bool useIntergral = false, int max_sinc_peak_width = 10, int density = 10)
        {
            _interpolatedSection = interpolatedSection;
            _resiWidth = resiWidth;
            _useIntergral = useIntergral;
            _max_sinc_peak_width = max_sinc_peak_width;
            _density = density;
            _interpolatedSectionLength = interpolatedSectionLength;
        }

        /// <summary>
        /// Refined apex position in the interpolated section and its complex value, recomputed on
        /// every access.
        /// </summary>
        private Tuple<int, Complex> TrueApex
        {
            get => new((int)_interpolatedSection.ApexIndex, _interpolatedSection.Section[(int)(_interpolatedSection.ApexIndex)]);
        }

        /// <summary>
        /// Finds the sub-sample positions left and right of the apex where the magnitude crosses
        /// 2/π of the apex magnitude. Returns null when the search window would leave the section,
        /// when no crossing lies within max_sinc_peak_width samples, or when the pair is negative
        /// or out of order.
        /// </summary>
        private Tuple<double, double>? GetAlmostHalfX()
        {
            if (_almostHalfX != null) return _almostHalfX;

            var (apex, apexVal) = TrueApex;

            double apexIndex = apex;
            // 2/π is the normalised sinc at half its distance to the first zero, sin(π/2)/(π/2),
            // so for an ideal sinc these crossings sit halfway between the apex and its first
            // zeros.
            double almostHalfMax = Complex.Abs(apexVal) * 2 / Math.PI;

            if (apexIndex - _max_sinc_peak_width < 0 || apexIndex + _max_sinc_peak_width > _interpolatedSectionLength)
            {
                return null;
            }

            int? maxIndex = null;

            // Scans right from the apex itself, up to max_sinc_peak_width samples inclusive, for
            // the first sample below the threshold.
            for (int n = apex; n < apex + _max_sinc_peak_width + 1; n++)
            {
                if (Complex.Abs(_interpolatedSection.Section[n]) < almostHalfMax)
                {
                    maxIndex = n;
                    break;
                }
            }

            if (maxIndex == null) return null;

            // Linear interpolation between the last sample above the threshold and the first
            // sample below it gives a sub-sample crossing position. The same call on the left side
            // uses minIndex + 1, which sits inside the peak.
            double xMax = weightedMean(maxIndex.Value - 1,
                                  maxIndex.Value,
                                  Complex.Abs(_interpolatedSection.Section[maxIndex.Value - 1]),
                                  Complex.Abs(_interpolatedSection.Section[maxIndex.Value]),
                                  almostHalfMax);

            int? minIndex = null;

            // The left scan stops one sample short of the full width, unlike the right scan.
            for (int n = apex; n > apex - _max_sinc_peak_width; n--)
            {
                if (Complex.Abs(_interpolatedSection.Section[n]) < almostHalfMax)
                {
                    minIndex = n;
                    break;
                }
            }

            if (minIndex == null) return null;

            // Example: magnitudes 0.5 at minIndex 10 and 0.8 at index 11, with threshold 0.6366,
            // give about 10.455, where the line between them meets the threshold.
            double xMin = weightedMean(minIndex.Value,
                                        minIndex.Value + 1,
                                        Complex.Abs(_interpolatedSection.Section[minIndex.Value]),
                                        Complex.Abs(_interpolatedSection.Section[minIndex.Value + 1]),
                                        almostHalfMax);

            if (xMax < 0 | xMin < 0)
            {
                return null;
            }

            if (xMax - xMin < 0)
            {
                return null;
            }

            _almostHalfX = new(xMin, xMax);
            return _almostHalfX;
        }

        /// <summary>
        /// Main-lobe width in interpolated samples: twice the crossing distance, which for the
        /// normalised sinc equals the distance between its first zeros. Throws rather than
        /// returning null, so callers must have seen a non-null GetAlmostHalfX first.
        /// </summary>
        private double GetWavelength()
        {
            if (_wavelength == null)
            {
                var xHalf = GetAlmostHalfX();
                if (xHalf == null) throw new Exception("Cannot calculate wavelength");
                // MidX is filled alongside, so both values always come from the same crossing
                // pair.
                _wavelength = 2 * (xHalf.Item2 - xHalf.Item1);
                _midX = 0.5 * (xHalf.Item2 + xHalf.Item1);
            }

            return _wavelength.Value;
        }


        private class RegressionResult
        {
            public double Slope { get; set; }
            public double Intercept { get; set; }

            public double RValue { get; set; }
        }

        /// <summary>
        /// Least-squares line of unwrapped phase against offset from the apex. The slope is in
        /// radians per interpolated sample and the intercept is the (conjugated) phase at the apex.
        /// Returns null when crossings are missing or fewer than two points lie between them.
        /// </summary>
        private RegressionResult? GetAngleRegression() // Operates off of true indexes 
        {
            var angles = GetAngles();
            if (angles == null || angles.Item1.Length < 2) return null;
            var (intercept, slope) = SimpleRegression.Fit(angles.Item1, angles.Item2);

            double[] y = new double[angles.Item1.Length];

            for (int n = 0; n < y.Length; n++)
            {
                y[n] = angles.Item1[n] * slope + intercept;
            }

            // R is the correlation between fitted and observed angles; getIonShiftInfo squares it
            // into PhaseR2.
            var rValue = MathNet.Numerics.GoodnessOfFit.R(y, angles.Item2);

            return new RegressionResult
            {
                Intercept = intercept,
                RValue = rValue,
                Slope = slope
            };
        }

        /// <summary>
        /// Collects the samples between the truncated crossing positions, their offsets from the
        /// apex, and the negated phase of each. The phases are unwrapped so that consecutive angles
        /// never jump by more than π.
        /// </summary>
        private Tuple<double[], double[]>? GetAngles()
        {
            var res = GetAlmostHalfX();

            if (res == null) return null;

            var (x1, x2) = res;


            // The range end (int)(x2 + 1) is exclusive, so samples (int)x1 through (int)x2 are
            // taken, matching the true_indexes loop. Example: crossings 10.455 and 30.545 select
            // samples 10 to 30, which is 21 points.
            var subArray = _interpolatedSection.Section[(int)x1..(int)(x2 + 1)];

            var true_indexes = new double[(int)x2 - (int)x1 + 1];

            for (int n = (int)x1; n <= (int)x2; n++)
            {
                true_indexes[n - (int)x1] = n - TrueApex.Item1;
            }


            double[] angles = new double[subArray.Length];

            for (int n = 0; n < subArray.Length; n++)
            {
                // Phase of the conjugate, i.e. the negated phase of each sample.
                angles[n] = Complex.Conjugate(subArray[n]).Phase;
            }

            double previousAngle = angles[0];
            double twopi = 2 * Math.PI;


            for (int n = 1; n < angles.Length; n++)
            {
                var current = angles[n];
                // A jump larger than π is treated as a wrap, and the current and all later angles
                // shift by whichever of ±2π lands nearer the previous angle. Example: previous 3.0
                // and current −3.0; −3.0 + 2π ≈ 3.28 is nearer, so 2π is added from here on.
                if (Math.Abs(current - previousAngle) > Math.PI)
                {
                    var currentUp = current + twopi;
                    var currentDown = current - twopi;
                    if (Math.Abs(currentUp - previousAngle) < Math.Abs(currentDown - previousAngle))
                    {
                        for (int j = n; j < angles.Length; j++)
                        {
                            angles[j] += twopi;
                        }
                    }
                    else
                    {
                        for (int j = n; j < angles.Length; j++)
                        {
                            angles[j] -= twopi;
                        }
                    }
                }
                previousAngle = angles[n];
            }

            return new Tuple<double[], double[]>(true_indexes, angles);
        }

        /// <summary>
        /// Fills both caches the same way GetWavelength does, and throws when the crossings cannot
        /// be found.
        /// </summary>
        public double MidX
        {
            get
            {
                if (_midX == null)
                {
                    var xHalf = GetAlmostHalfX();
                    if (xHalf == null) throw new Exception("Cannot calculate midX");
                    _wavelength = 2 * (xHalf.Item2 - xHalf.Item1);
                    _midX = 0.5 * (xHalf.Item2 + xHalf.Item1);
                }
                return _midX.Value;
            }
        }

        /// <summary>
        /// Compares the section's magnitude with a sinc model over MidX ± ResiWidth·wavelength,
        /// clamped to the section bounds. Lower values mean a closer fit; GetSingleIon rejects
        /// values above ResidualThreshold.
        /// </summary>
        public double GetResidual()
        {
            double residual = 0;

            // Example: MidX 20.5, wavelength 40 and ResiWidth 1 give start (int)(−19.5) = −19,
            // which is clamped to 0, and end 60.
            int start = (int)(MidX - _resiWidth * GetWavelength());
            int end = (int)(MidX + _resiWidth * GetWavelength());

            start = Math.Max(0, start);
            end = Math.Min(_interpolatedSectionLength - 1, end);

            var model = Model(start, end);

            // Integral mode: mean absolute magnitude difference per sample, divided by the apex
            // magnitude so peaks of any height are comparable. Absolute model values are used
            // because sinc side lobes are negative.
            if (_useIntergral)
            {
                for (var n = start; n <= end; n++)
                {
                    residual += Math.Abs(Math.Abs(model[n - start]) - Complex.Abs(_interpolatedSection.Section[n]));
                }

                residual /= (model.Length * Complex.Abs(TrueApex.Item2));
            }
            else
            {
                // Default mode: cosine distance (one minus cosine similarity) between
                // square-rooted magnitudes, which depends on shape and not on overall scale.
                double[] modelSlice = new double[model.Length];
                double[] sectionSlice = new double[model.Length];
                for (int n = 0; n < model.Length; n++)
                {
                    modelSlice[n] = Math.Sqrt(Math.Abs(model[n]));
                    sectionSlice[n] = Math.Sqrt(Complex.Abs(_interpolatedSection.Section[start + n]));
                }
                residual = Distance.Cosine(modelSlice, sectionSlice);
            }
            return residual;
        }

        private double[] Model(int start, int end) // if resi width is 1 then we're shaping to the window between each zero crossing
        {
            double[] xs = new double[end - start + 1];

            for (int n = 0; n < xs.Length; n++)
            {
                // The argument 2(x − MidX)/wavelength makes the normalised sinc equal 2/π at the
                // two crossing points and zero at MidX ± wavelength/2. The model's height is the
                // refined apex magnitude.
                xs[n] = Complex.Abs(TrueApex.Item2) * Trig.Sinc((2 * (n + start - MidX) / GetWavelength()));
            }

            return xs;
        }

        /// <summary>
        /// Position where the straight line through (x1, y1) and (x2, y2) meets ym, written as a
        /// weighted mean of x1 and x2 in which each x is weighted by the other point's distance
        /// from ym.
        /// </summary>
        private double weightedMean(int x1, int x2, double y1, double y2, double ym)
        {
            double unknownY1 = y1 - ym;
            double unknownY2 = ym - y2;

            return (unknownY2 * x1 + unknownY1 * x2) / (unknownY1 + unknownY2);

        }

        /// <summary>
        /// Upsamples the raw section and moves the apex into interpolated coordinates. Output
        /// sample density·j + k sits at original position start + j + k/density, so the original
        /// apex maps to (ApexIndex − start)·density. Throws when the apex is not strictly inside
        /// the range the kernel can reach.
        /// </summary>
        private static FTSection CreateInterpolatedFTsection(KernelInterpolator interpolator, FTSection originalFTSection, ref int interpolatedSectionLength, int density)
        {
            var (start, end, interpolatedSection, llength) = interpolator.Interpolate(originalFTSection.Section);
            interpolatedSectionLength = llength;

            double originalIndex = originalFTSection.ApexIndex;

            if (originalIndex <= start | originalIndex >= end)
            {
                throw new Exception("apex position out of range");
            }

            // Example: density 10, start 32 and an apex at 50 give 180.
            double estimatedIndex = (originalIndex - start) * density;

            int minIndex = Math.Max(0, (int)(estimatedIndex - density));
            // The apex is re-picked as the largest magnitude within about one original bin either
            // side of the estimate (170 to 190 in the example above), bounded by the array end.
            // Upsampling can place the true peak between original bins.
            minIndex = GetMaxIndex(interpolatedSection, minIndex, Math.Min(minIndex + 2 * density, interpolatedSection.Length - 1));


            return new FTSection(interpolatedSection, minIndex);
        }

        private double Scale(double x, double offset = 0)
        {
            return offset + x / _density;
        }

        /// <summary>
        /// Converts the bin spacing to Hz per interpolated sample; e.g. 1 Hz bins at density 10
        /// give 0.1. The crossing check guards getIonShiftInfo, whose width lookups would otherwise
        /// throw.
        /// </summary>
        internal SincIonInfo? getSincIon(double binHz)
        {
            var xDelta = Scale(binHz);

            var xHalf = GetAlmostHalfX();

            if (xHalf == null) return null;

            return getIonShiftInfo(xDelta);
        }

        private double getSlope(double hz)
        {
            double time = GetIonDuration(hz);

            // Apex magnitude divided by the ion duration in seconds.
            return Complex.Abs(TrueApex.Item2) / time;
        }

        private double GetIonDuration(double hz)
        {
            // A signal lasting T seconds gives a sinc whose first zeros are 2/T Hz apart, so T = 2
            // / (wavelength in samples × Hz per sample). Example: wavelength 20 at 0.1 Hz per
            // sample is 2 Hz, so T = 1 s.
            return 2 / (GetWavelength() * hz);
        }

        private SincIonInfo? getIonShiftInfo(double hz)
        {
            var regression = GetAngleRegression();

            if (regression == null) return null;

            var slope = getSlope(hz);

            // A linear phase slope across frequency corresponds to a time shift. Radians per
            // sample divided by 2π times Hz per sample gives the centre time in seconds; e.g.
            // slope 0.314 at 0.1 Hz per sample gives about 0.5 s.
            var angularFrequency = regression.Slope / (2 * Math.PI * hz);
            var duration = GetIonDuration(hz) / 2;

            // Birth and death straddle the centre by half the duration; a centre of 0.5 s with T =
            // 1 s gives 0 and 1 s. Birth can come out negative, and GetSingleIon clamps it.
            var toB = angularFrequency - duration;
            var toD = angularFrequency + duration;

            // Negation undoes the conjugation applied in GetAngles.
            var phase = -regression.Intercept;

            var R = regression.RValue;

            // GetResidual is evaluated last, after the width and centre caches are filled.
            return new SincIonInfo(slope, toB, toD, phase, R * R, GetResidual());
        }

        public class SincIonInfo
        {

            public SincIonInfo(double slope, double toB, double toD, double phase, double phaseR2, double residual)
            {
                ToB = toB;
                ToD = toD;
                Phase = phase;
                PhaseR2 = phaseR2;
                Slope = slope;
                Residual = residual;
            }

            public double ToB { get; set; }
            public double ToD { get; set; }
            public double Phase { get; set; }
            public double PhaseR2 { get; set; }
            public double Residual { get; set; }
            public double Slope { get; set; }
        }

        /// <summary>
        /// Index of the largest magnitude within [startIndex, endIndex] inclusive. The first of
        /// equal maxima wins, and 0 is returned if no magnitude is above zero.
        /// </summary>
        private static int GetMaxIndex(Complex[] interpolatedSection, int startIndex, int endIndex)
        {
            int maxIndex = 0;
            double max = 0;
            for (int n = startIndex; n < endIndex + 1; n++)
            {
                var abs = Complex.Abs(interpolatedSection[n]);
                if (abs > max)
                {
                    maxIndex = n;
                    max = abs;
                }
            }

            return maxIndex;
        }
    }

    /// <summary>
    /// Record of an accepted ion; only Phase, RSquared and IsMultiIonProduct can be changed after
    /// construction.
    /// </summary>
    internal class SincIon : ISingleIon, IMzSlope
    {
        public SincIon(int storiGroupId, int scanNumber, int ionNumber, double mz, double slope, double? rSquared = null, double? timeOfBirth = null, double? timeOfDeath = null, bool isMultiIonProduct = false, double inverseInjectionTime = 1)
        {
            StoriGroupId = storiGroupId;
            ScanNumber = scanNumber;
            IonNumber = ionNumber;
            Mz = mz;
            Slope = slope;
            TimeOfBirth = timeOfBirth;
            TimeOfDeath = timeOfDeath;
            RSquared = rSquared;
            IsMultiIonProduct = isMultiIonProduct;
            InverseInjectionTimeSeconds = inverseInjectionTime;
        }

        /// <summary>
        /// Not set by the constructor, so it stays 0 unless assigned later.
        /// </summary>
        public double Phase { get; set; }
        public int StoriGroupId { get; }
        public int ScanNumber { get; }
        public int IonNumber { get; }
        public double Mz { get; }
        public double Slope { get; }
        public double? TimeOfBirth { get; }
        public double? TimeOfDeath { get; }
        public double? RSquared { get; set; }
        public bool IsMultiIonProduct { get; set; }
        public double InverseInjectionTimeSeconds { get; }
        public double? FrequencyCorrectionMzDistance => null;

    }


    /// <summary>
    /// Fractional-shift interpolator for complex spectra. It holds one kernel for each of density
    /// offsets k/density, convolves the section with each kernel in valid mode, and interleaves the
    /// results. The output is the input upsampled by density, less halfSize samples at each edge.
    /// </summary>
    public class KernelInterpolator
    {
        private const double TwoPi = 2 * Math.PI;

        private readonly int _density;
        private readonly int _kernelSize;
        private readonly int _halfSize;
        internal Complex[][] _kernel;

        private bool _vectorize;

        public KernelInterpolator(int density = 10, int kernelSize = 64, bool vectorize = true)
        {
            _density = density;
            // Forces an odd tap count so the kernel has a centre tap: 64 becomes 65 with halfSize
            // 32, and 65 stays 65.
            _kernelSize = 2 * (kernelSize / 2) + 1;
            _halfSize = _kernelSize / 2;
            _vectorize = vectorize;
        }

        /// <summary>
        /// Kernel n holds beta[n] / (n/density + j) for taps j = −halfSize..halfSize. The taps are
        /// stored reversed so that the dot product in the convolution loops pairs tap −m with
        /// sample centre + m.
        /// </summary>
        internal void BuildKernel()
        {
            Complex[][] kernel = new Complex[_density][];

            // Offsets 0, 1/density, …, (density−1)/density; the endpoint 1 is excluded because it
            // equals offset 0 of the next bin.
            var tp_eps = LinSpace(0, 1, _density);
            double[] linspace_angular = tp_eps.Select(x => x * TwoPi).ToArray();
            // beta equals i(e^(−2πiε) − 1)/(2π) for each offset ε, the weight shared by every tap
            // of that offset.
            var beta = GetBeta(linspace_angular);

            for (int n = 0; n < kernel.GetLength(0); n++)
            {
                kernel[n] = new Complex[_kernelSize];
                for (int j = -_halfSize; j <= _halfSize; j++)
                {
                    // Reverses tap order: j = −halfSize lands at the last index and j = halfSize
                    // at index 0.
                    int i = _kernelSize - (j + _halfSize) - 1;
                    kernel[n][i] = beta[n] / (float)(tp_eps[n] + j);
                }
            }

            // At offset 0 beta is 0, so every tap is 0 except the centre, which is 0/0. Setting it
            // to 1 makes phase 0 copy the original sample unchanged.
            kernel[0][_halfSize] = new Complex(1, 0);
            _kernel = kernel;
        }

        /// <summary>
        /// Returns the first and one-past-last original indices covered (halfSize and length −
        /// halfSize), the interleaved output and its length. Example: 100 samples with 65 taps give
        /// 36 centres, so 360 outputs at density 10.
        /// </summary>
        internal Tuple<int, int, Complex[], int> Interpolate(Span<Complex> Section)
        {
            if (_kernel == null) throw new Exception("Kernel not built");

            // The count uses _kernel.Length while the loops below use _density; BuildKernel makes
            // both equal density.
            int numSections = (Section.Length - _kernelSize + 1) * _kernel.Length;


            Complex[] interpolatedSection = new Complex[numSections];

            if (_vectorize)
            {
                // Two packed copies of the section are prepared once per call, the second built
                // with an offset argument of 1, and both are reused for every offset k.
                var shiftedl0 = VectorUtility.ConvertToVectorPairs(Section, 0, 0).AsSpan();
                var shiftedl1 = VectorUtility.ConvertToVectorPairs(Section, 0, 1).AsSpan();

                for (int k = 0; k < _density; k++)
                {
                    this.DirectValidConvolveVectors(shiftedl0, shiftedl1, _kernel[k], Section.Length, k, interpolatedSection);
                }
            }
            else
            {
                for (int k = 0; k < _density; k++)
                {
                    this.DirectValidConvolve(Section, _kernel[k], k, interpolatedSection);
                }
            }

            return new(_halfSize, Section.Length - _halfSize, interpolatedSection, numSections);
        }

        /// <summary>
        /// Valid-mode sliding dot product: output j uses samples j..j+m−1 and lands in slot
        /// density·j + kernelIndex. Results are added, so the target slots must start at zero, as
        /// they do in a fresh array.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DirectValidConvolve(Span<Complex> larger, Span<Complex> smaller, int kernelIndex, Complex[] flatTranspose)
        {

            var n = larger.Length;
            var m = smaller.Length;


            var Nout = n - m + 1;

            for (int j = 0; j < Nout; j++)
            {
                for (int i = 0; i < m; i++)
                {
                    flatTranspose[_density * j + kernelIndex] += larger[j + i] * smaller[i];
                }
            }
        }

        /// <summary>
        /// Same output placement as DirectValidConvolve, using packed floats. Outputs alternate
        /// between the two packed copies, and the slice start advances by one vector every two
        /// outputs: even j reads l0 and odd j reads l1, both at j/2.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DirectValidConvolveVectors(Span<Vector128<float>> l0, Span<Vector128<float>> l1, Span<Complex> smaller, int sectionLength, int kernelIndex, Complex[] flatTranspose)
        {
            var Nout = sectionLength - smaller.Length + 1;

            // The kernel is repacked on every call, so once per offset per section.
            var lkernel = VectorUtility.ConvertToVectorPairs(smaller, 0, 0);

            var current = l0;
            for (int j = 0; j < Nout; j++)
            {
                var quotient = j / 2;
                flatTranspose[_density * j + kernelIndex] = VectorUtility.DotProductComplex2(current.Slice(quotient, lkernel.Length), lkernel);

                if (current == l0) current = l1;
                else current = l0;
            }
        }

        /// <summary>
        /// Each value is rounded to single precision before being stored as a Complex.
        /// </summary>
        private Complex[] GetBeta(double[] tp_eps)
        {
            Complex[] result = new Complex[tp_eps.Length];

            for (int n = 0; n < tp_eps.Length; n++)
            {
                float real = (float)Math.Sin(tp_eps[n]);
                float imag = 1 - (float)Math.Cos(tp_eps[n]);
                result[n] = new Complex(real, -imag) / (float)TwoPi;
            }
            return result;
        }

        /// <summary>
        /// Evenly spaced values from start with step (end − start)/length, excluding end; e.g. (0,
        /// 1, 10) gives 0, 0.1, …, 0.9.
        /// </summary>
        private double[] LinSpace(double start, double end, int length)
        {
            double[] result = new double[length];

            double step = (end - start) / length;

            for (int item = 0; item < result.Length; item++)
            {
                result[item] = start + (item + 0) * step;
            }
            return result;
        }
    }
}
