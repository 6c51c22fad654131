/*
 * Assigns charges by grouping ions into m/z peaks and reading one slope per peak. Assign builds a
 * single m/z spectrum from all ions with the spectrum creator, and FindMzPeaks cuts the m/z-sorted
 * ions into groups between valleys of that spectrum. For each group, in parallel, CreateKde builds
 * a slope density that FindSlopeOrderedPeaks centroids, fits and prunes, and the tallest surviving
 * peak gives the group's slope. ChargeFinder divides that slope by a per-charge slope regressed
 * from the calibration data and rounds it, and every ion in the group receives that charge. A
 * group with no slope centroid falls back to its mean slope.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearRegression;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.Kernel;
using Welveza.I2MS.SpectrumCreation;
using Welveza.KernelDensityEstimation.Binner;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.I2MS.ChargeAssignment;

/// <summary>
/// Assigns charges through a direct application of KDE based on slopes measures and inflection points. 
/// </summary>
public class KdeChargeAssigner : IChargeAssigner
{
    /// <summary>
    /// Parameter keys; the values are stored in ParametersBase and read by key at the start of
    /// every Assign call.
    /// </summary>
    public class Parameters : ParametersBase
    {
        /// <summary>
        /// The bandwidth for slope KDE creation.
        /// </summary>
        [Description("The bandwidth for slope KDE creation.")]
        public static string SlopeBandwidth = nameof(SlopeBandwidth);

        /// <summary>
        /// The sample rate for slope KDE generation.
        /// </summary>
        [Description("The sample rate for slope KDE generation.")]
        public static string SlopeSampleRate = nameof(SlopeSampleRate);

        /// <summary>
        /// The sample rate for mz KDE generation.
        /// </summary>
        [Description("The sample rate for mz KDE generation.")]
        public static string MzSampleRate = nameof(MzSampleRate);

        /// <summary>
        /// The weighting on the mz resolution based KDE.
        /// </summary>
        [Description("The weighting on the mz resolution based KDE.")]
        public static string ResolutionWeight = nameof(ResolutionWeight);

        /// <summary>
        /// The number of sigma used to filter slope peaks.
        /// </summary>
        [Description("The number of sigma used to filter slope peaks.")]
        public static string SlopeSigmaCutoff = nameof(SlopeSigmaCutoff);

        public override void EnsureDefaultValues()
        {
            // Defaults: slope bandwidth 25000 and slope grid step 10000, in slope units; m/z grid
            // step 0.025; a sigma cutoff of 4 makes each slope peak suppress shorter peaks within
            // four fitted standard deviations either side.
            SetParameter(SlopeBandwidth, 25000, false);
            SetParameter(SlopeSampleRate, 10000, false);
            SetParameter(ResolutionWeight, 10, false);
            SetParameter(MzSampleRate, 0.025, false);
            SetParameter(SlopeSigmaCutoff, 4, false);
        }
    }

    /// <summary>
    /// Leaves the spectrum creator null, so the first Assign builds the default resolution-based
    /// one and keeps it for later calls.
    /// </summary>
    public KdeChargeAssigner(
        Parameters parameters,
        IChargeData chargeData,
        ICentroider centroider,
        ParallelOptions po,
        ThresholdAggregator? aggregator = null)
    {
        _po = po;
        _chargeData = chargeData;
        _aggregator = aggregator;
        _parameters = parameters;
        _centroider = centroider;
    }

    /// <summary>
    /// Uses the supplied m/z spectrum creator instead of building the default one.
    /// </summary>
    public KdeChargeAssigner(
        Parameters parameters,
        IChargeData chargeData,
        ICentroider centroider,
        KdeMassSpectrumCreator spectrumCreator,
        ParallelOptions po,
        ThresholdAggregator? aggregator = null)
    {
        _po = po;
        _chargeData = chargeData;
        _aggregator = aggregator;
        _parameters = parameters;
        _spectrumCreator = spectrumCreator;
        _centroider = centroider;
    }

    /// <inheritdoc />
    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> ions, IProgress<double>? progress = null, CancellationToken token = default)
    {
        // Parameters are read on every call, but once the spectrum creator exists, later changes
        // to MzSampleRate and ResolutionWeight no longer reach it.
        var mzSampleRate = _parameters.GetParameter<double>(Parameters.MzSampleRate);
        var slopeSampleRate = _parameters.GetParameter<int>(Parameters.SlopeSampleRate);
        var slopeBandwidth = _parameters.GetParameter<double>(Parameters.SlopeBandwidth);
        var resolutionWeight = _parameters.GetParameter<double>(Parameters.ResolutionWeight);
        var slopeCv = _parameters.GetParameter<double>(Parameters.SlopeSigmaCutoff);


        // The calibration regression is computed once per call and shared read-only by every
        // parallel iteration below.
        var chargeFinder = new ChargeFinder(_chargeData);

        // Fill in the defaults for input
        _spectrumCreator ??= GetDefaultSpectrumCreator(mzSampleRate, resolutionWeight, _po);

        // Create spectrum all at once instead of attempting to batch. 
        var mzSpec = _spectrumCreator.CreateMz(ions.ToArray());

        // Identify peaks in the mz for later sub setting the assignments
        var peaks = FindMzPeaks(mzSpec, ions);

        var chargeAssignedIons = new ConcurrentBag<IChargeAssignedIon>();
        // Integer step for progress reports; Max with 100 keeps it at least 1, e.g. 250 ions give
        // 2 and 50 ions give 1, so the modulo below never divides by zero.
        var progressBatch = Math.Max(ions.Count, 100) / 100;
        // Peaks hold disjoint ion groups, so each iteration only reads its own group and adds to
        // the concurrent bag; the output order therefore does not follow the input.
        Parallel.For(0, peaks.Length, i =>
        {
            var peak = peaks[i];
            var slopeKde = CreateKde(
                peak.IonsInPeak.Select(x => x.Slope).ToArray(), slopeBandwidth, 1e-7, slopeSampleRate, _po);

            // The first entry is the tallest slope peak left after pruning; a null KDE or an empty
            // centroid list leaves peakSlope null and triggers the mean-slope fallback.
            var peakSlope = slopeKde is null ? null : FindSlopeOrderedPeaks(_centroider, slopeKde, slopeSampleRate, slopeCv).FirstOrDefault()?.ApexSlope;
            peakSlope ??= peak.IonsInPeak.Average(x => x.Slope);

            // Example: a regression slope of 50000 per charge and a peak slope of 612000 give
            // 12.24, which rounds to charge 12.
            var charge = chargeFinder.ChargeFromSlope(peakSlope.Value);

            foreach (var ion in peak.IonsInPeak)
            {
                // Every ion in the m/z peak gets the same charge, whatever its own slope.
                chargeAssignedIons.Add(new WrappingChargeAssignedIon(ion, charge, 1, 1));
            }

            if (progress is not null && i % progressBatch == 0)
            {
                progress.Report((double)i / ions.Count);
            }
        });

        progress?.Report(1.0);
        return chargeAssignedIons;
    }

    /// <summary>
    /// Finds slope based peaks order by the slope 
    /// </summary>
    private static IList<SlopePeak> FindSlopeOrderedPeaks(ICentroider centroider, IProfileSpectrum slopeSpectrum, int slopeSampleRate, double slopeCV)
    {
        // Collect slope peaks from the spectrum
        IList<SlopePeak> peaks = new List<SlopePeak>();
        // The x axis of this centroided spectrum holds slope values, so GetMz yields the apex
        // slopes.
        var data = (IMzIntensityData)centroider.CalculateCentroidData(slopeSpectrum);
        var slopeMzs = data.GetMz();
        var peakHeights = data.GetIntensity();

        for (int i = 0; i < slopeMzs.Length; i++)
        {
            // Index maps the apex back to the KDE grid by truncation. For example, a first grid
            // value of 200000, an apex of 235000 and a step of 10000 give index 3, the grid point
            // at or below the apex where the Gaussian fit starts walking.
            var slopePeak = new SlopePeak
            {
                ApexSlope = slopeMzs[i],
                ApexHeight = peakHeights[i],
                Index = (int)((slopeMzs[i] - slopeSpectrum.FirstMz) / slopeSampleRate),
            };

            // Sets Stdv, or leaves it at 0 when the fit is rejected.
            FitPeakToGaussian(slopePeak, slopeSpectrum, slopeCv: slopeCV);

            peaks.Add(slopePeak);
        }

        // Tallest first, so a peak can only be suppressed by a taller one.
        var orderedPeaks = peaks.OrderByDescending(x => x.ApexHeight).ToList();

        var toRemove = new List<SlopePeak>();
        for (int i = 0; i < orderedPeaks.Count(); i++)
        {
            if (toRemove.Contains(orderedPeaks[i]))
            {
                continue;
            }

            // A surviving peak removes every later, shorter peak whose apex lies strictly inside
            // apex ± Stdv × slopeCV. For example, an apex of 500000 with Stdv 10000 and cutoff 4
            // removes apexes between 460000 and 540000. With Stdv 0 the window is empty, and peaks
            // already marked are skipped so they suppress nothing.
            var lowerBound = orderedPeaks[i].ApexSlope - (orderedPeaks[i].Stdv * slopeCV);
            var upperBound = orderedPeaks[i].ApexSlope + (orderedPeaks[i].Stdv * slopeCV);

            for (int j = i + 1; j < orderedPeaks.Count(); j++)
            {
                if (orderedPeaks[j].ApexSlope < upperBound && orderedPeaks[j].ApexSlope > lowerBound)
                {
                    toRemove.Add(orderedPeaks[j]);
                }
            }
        }

        // Removal is deferred until after the nested scan so the indices stay stable while it
        // runs.
        foreach (var peakToRemove in toRemove)
        {
            orderedPeaks.Remove(peakToRemove);
        }

        return orderedPeaks;
    }


    private class MzPeakInfo
    {
        public MzPeakInfo(double startMz, double endMz, List<ISingleIon> ionsInPeak)
        {
            StartMz = startMz;
            EndMz = endMz;
            IonsInPeak = ionsInPeak;
        }

        public double StartMz { get; init; }
        public double EndMz { get; init; }
        public List<ISingleIon> IonsInPeak { get; set; }
    }

    private class SlopePeak
    {
        public int Index { get; set; }
        public double ApexSlope { get; set; }
        public double ApexHeight { get; set; }

        public double Stdv { get; set; }
    }

    /// <summary>
    /// Estimates a slope peak's width from the KDE samples around its apex and stores it in
    /// peak.Stdv, which sets the suppression window in FindSlopeOrderedPeaks.
    /// </summary>
    private static void FitPeakToGaussian(SlopePeak peak, IProfileSpectrum profileSpectrum, double peakHeightWindow = 0.2, double slopeCv = 4.0)
    {
        // Unlike an mz peak this is a far more equal distribution to how Gaussian it should be.
        var i = peak.Index;
        // Samples are kept while above peakHeightWindow of the apex height, 20% by default; e.g.
        // an apex height of 0.5 gives a cutoff of 0.1.
        var downLimit = peak.ApexHeight * peakHeightWindow;
        var mzs = profileSpectrum.GetMz();
        var intensities = profileSpectrum.GetIntensity();

        // Move along the spectrum until the cutoff is reached
        while (i < intensities.Length && intensities[i] > downLimit)
        {
            i++;
        }

        // Same for the end as well
        int j = peak.Index;
        // The left walk stops at index 0 or at the first sample at or below the cutoff, and that
        // sample is included in the slice; the right walk's stopping sample is excluded by the
        // slice's exclusive end.
        while (j > 0 && intensities[j] > downLimit)
        {
            j--;
        }

        // Pull off the mzs and intensities
        var mzV = mzs.AsSpan()[j..i];
        var itV = intensities.AsSpan()[j..i];

        // Find the apex stdev of the slope peak
        var apexStdv = FitToGaussian(mzV, itV);

        // Do not allow gigantic stdv, the KDE algorithm has its own protections for this.
        if ((apexStdv * slopeCv + 1) > peak.ApexSlope / 2.0)
        {
            return;
        }

        // Assign stdv into slopePeak
        peak.Stdv = apexStdv;
    }

    #region Gaussian Fitting

    #region Highly Experimental Gaussian Fitting

    /// <summary>
    /// Fits a parabola to ln(y) against x; for a Gaussian, ln(y) is quadratic in x and its x²
    /// coefficient equals -1/(2σ²), so the width is taken from that coefficient.
    /// </summary>
    private static double FitToGaussian(Span<double> xValues, Span<double> yValues)
    {
        var newyValues = new List<double>();
        var newXvalues = new List<double>();

        for (int i = 0; i < xValues.Length; i++)
        {
            var logVal = Math.Log(yValues[i]); // For some terrible reason, it performs poorly if not fit to log scale
            // A zero intensity gives ln 0 = -infinity and is dropped so it does not enter the fit.
            if (double.IsInfinity(logVal))
            {
                continue;
            }

            newXvalues.Add(xValues[i]);
            newyValues.Add(logVal);
        }

        try
        {
            // QR least squares of degree 2; if the fit throws, e.g. with too few points, the catch
            // returns 0, which FitPeakToGaussian stores as Stdv for any apex above 2.
            var polyFit = Polynomial.Fit(newXvalues.ToArray(), newyValues.ToArray(), 2, DirectRegressionMethod.QR);
            var two = polyFit.Coefficients[2];
            var one = polyFit.Coefficients[1];
            _ = polyFit.Coefficients[0];
            var x = -1.0 * (one / (2.0 * two));
            Math.Exp(polyFit.Evaluate(x));

            // The width comes only from the quadratic coefficient and is a real number only when
            // that coefficient is negative, that is, when the fitted log curve opens downward.
            var stdv = 2.0 * Math.Sqrt(-Math.Log(2.0) / (two)) / 2.634;

            return stdv;
        }
        catch
        {
            // Edge conditions lead to quick failure, which implies assignment of dummy value
            return 0.0;
        }
    }

    #endregion

    /// <summary>
    /// Builds a Gaussian KDE of the values on a fixed grid running from their minimum to their
    /// maximum; returns null when IsNotNullAndAny reports no data.
    /// </summary>
    private static IProfileSpectrum? CreateKde(double[] data, double stdDev, double cutoff, double sampleRate, ParallelOptions po)
    {
        if (!data.IsNotNullAndAny())
        {
            return null;
        }

        var min = data.Min();
        var max = data.Max();
        var range = max - min;
        // Example: values from 100000 to 130000 with step 10000 give size 4 and grid points 100000
        // to 130000. The grid never goes past the data range, so tails beyond the minimum and
        // maximum are not sampled.
        var size = (int)(range / sampleRate) + 1;
        var xv = new double[size];
        var yv = new double[size];

        // Fill in mz values
        for (int i = 0; i < size; i++)
        {
            xv[i] = min + (i * sampleRate);
        }

        // Fill in values into KDE (serial in batch, batching occurs externally)
        for (int i = 0; i < data.Length; i++)
        {
            var normal = new Normal(data[i], stdDev);
            // Each value adds its density outward from its own grid cell, in both directions,
            // until the first point below cutoff. With bandwidth 25000 the peak density is about
            // 1.6e-5, so a cutoff of 1e-7 is reached roughly 80000 either side.
            var center = (int)((data[i] - min) / sampleRate);
            for (int j = center; j >= 0; j--)
            {
                var x = normal.Density(xv[j]);
                if (x < cutoff)
                {
                    break;
                }

                Utility.AtomicDoubleAdd(ref yv[j], x);
            }

            for (int j = center + 1; j < xv.Length; j++)
            {
                var x = normal.Density(xv[j]);
                if (x < cutoff)
                {
                    break;
                }

                Utility.AtomicDoubleAdd(ref yv[j], x);
            }
        }

        return new ProfileSpectrum(xv, yv);
    }

    /// <summary>
    /// Default m/z spectrum creator: Gaussian kernels whose width comes from a resolution-based
    /// bandwidth calculator scaled by weight, sampled by a fixed-rate binner with step
    /// mzSampleRate.
    /// </summary>
    private static KdeMassSpectrumCreator GetDefaultSpectrumCreator(double mzSampleRate, double weight, ParallelOptions po)
    {
        var parameters = new KdeMassSpectrumCreator.Parameters();
        var resolution = 140000.0;
        var resolutionMinimum = 200.0;

        IBandwidthCalculator calculator = new ResolutionBandwidthCalculator(resolution, resolutionMinimum, weight);

        BinnerFactory factory = new((minMass, maxMass, cutOffSigma) => new FixedSampleRateBinner(mzSampleRate, minMass, maxMass, cutOffSigma));
        return new KdeMassSpectrumCreator(parameters, new NormalDistributionFactory(calculator), factory, po);
    }

    /// <summary>
    /// Splits the m/z-sorted ions into groups bounded by valleys of the m/z spectrum; ionIndex only
    /// moves forward, so each ion lands in at most one group.
    /// </summary>
    private static MzPeakInfo[] FindMzPeaks(IProfileSpectrum mzSpec, IList<ISingleIon> ions)
    {
        var ionsOrderd = ions.OrderBy(x => x.Mz).ToArray();
        var mzs = mzSpec.GetMz();
        var intensity = mzSpec.GetIntensity();

        var peakData = new List<MzPeakInfo>();
        int startIndex = 0;
        int ionIndex = 0;
        for (var i = 1; i < mzs.Length - 1; i++)
        {
            // A valley is a strict drop into i, then a run of equal values, then a strict rise;
            // e.g. intensities 5, 3, 3, 4 mark index 1. A flat run that reaches the end without
            // rising is not a valley.
            if (intensity[i - 1] > intensity[i] && intensity[i] <= intensity[i + 1])
            {
                var k = i + 1;
                while (k < mzs.Length && intensity[i] == intensity[k])
                {
                    k++;
                }

                if (k < mzs.Length && intensity[i] < intensity[k])
                {
                    List<ISingleIon> ionsInPeak = new List<ISingleIon>();
                    // Takes every ion not yet grouped up to the valley's m/z, so a group spans
                    // from the previous valley, or the first grid point, to this one.
                    while (ionsOrderd[ionIndex].Mz <= mzs[i])
                    {
                        ionsInPeak.Add(ionsOrderd[ionIndex++]);
                    }

                    // Segments with no ions produce no group, and startIndex still moves on to
                    // this valley.
                    if (ionsInPeak.Count > 0)
                    {
                        peakData.Add(new MzPeakInfo(mzs[startIndex], mzs[i], ionsInPeak));
                    }

                    startIndex = i;
                }
            }
        }

        return peakData.ToArray();
    }

    #endregion

    private readonly ParallelOptions _po;
    private IChargeData? _chargeData;
    private ThresholdAggregator? _aggregator;
    private Parameters _parameters;
    private KdeMassSpectrumCreator? _spectrumCreator;
    private ICentroider _centroider;

    /// <summary>
    /// Encapsulates the logic of finding a charge based on a regression into charge / mean data drawn
    /// from the calibration spectrum. 
    /// </summary>
    private class ChargeFinder
    {
        private IChargeData _chargeData;
        private double _regSlope;

        public ChargeFinder(IChargeData chargeData)
        {
            _chargeData = chargeData;
            _regSlope = GetRegress();
        }

        /// <summary>
        /// Least-squares slope of calibration Mean against Charge with a zero intercept, which is
        /// the mean per unit of charge.
        /// </summary>
        private double GetRegress()
        {
            return Fit.LineThroughOrigin(
                _chargeData.SingleChargeDatas.Select(x => (double)x.Charge).ToArray(),
                _chargeData.SingleChargeDatas.Select(x => x.Mean).ToArray());
        }

        public int ChargeFromSlope(double slope)
        {
            // Math.Round defaults to rounding half to even, so 12.5 gives 12 and 13.5 gives 14.
            return (int)Math.Round(Float_z_from_slope(slope));
        }

        private double Float_z_from_slope(double slope)
        {
            return slope / _regSlope;
        }
    }
}
