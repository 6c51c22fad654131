/*
 * Infers neutral monoisotopic masses from a centroided spectrum with sampled noise by repeatedly
 * taking the most intense remaining peak and fitting averagine isotope patterns to it at each
 * allowed charge. The best-scoring charge is refined by re-centering the fit on neighboring
 * isotope peaks. Once accepted, the same neutral mass is looked for at adjacent charges, stopping
 * at the first charge that fails to match. Every accepted pattern is subtracted from a private
 * copy of the intensities, and the priority queue of peaks is updated so that consumed signal is
 * not picked again. Results stop once the configured number of masses is reached.
 */
using Welveza.MassSpectrometry;
using Welveza.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using TopDownProteomics;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Utils;

namespace Welveza.SpectralProcessing.Deconvolution;

/// <summary>
/// Holds only its parameters and averagine cache; each InferMass call keeps its own copies of
/// intensities and noise, so calls share no per-spectrum state.
/// </summary>
public class TopDownThrash :
    IAnalysisToInferMass
{
    #region Public Constructors

    /// <summary>
    /// Parameters are read again on every InferMass call, so changes made to the same Parameters
    /// object after construction take effect on the next call.
    /// </summary>
    public TopDownThrash(Parameters parameters, IThrashAveragineCache averagineDistributionCache)
    {
        Params = parameters;
        AveragineDistributionCache = averagineDistributionCache;
    }

    #endregion Public Constructors

    #region Public Properties

    public Parameters Params { get; }
    /// <summary>
    /// Supplies the isotope distribution, its most abundant index, first and last indexes and fit
    /// weights for a given neutral mass.
    /// </summary>
    public IThrashAveragineCache AveragineDistributionCache { get; }
    public MassType MassType => MassType.Monoisotopic;
    public PeakDataType PeakDataType => PeakDataType.Centroid;

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Searches the whole spectrum, using its first and last m/z both as the peak window and as the
    /// limits for charge-state extension.
    /// </summary>
    public ICollection<IInferredNeutralMass> InferMass(
        IMzSpectrum spectrum,
        CancellationToken cancellationToken = new(),
        IProgress<double>? progress = null)
    {
        return InferMass(spectrum, spectrum.FirstMz, spectrum.LastMz, cancellationToken, progress);
    }

    /// <summary>
    /// Uses the same range as the peak window and as the charge-state extension limits.
    /// </summary>
    public ICollection<IInferredNeutralMass> InferMass(
        IMzSpectrum spectrum,
        double startMz,
        double endMz,
        CancellationToken cancellationToken = new(),
        IProgress<double>? progress = null)
    {
        return InferMass(spectrum, startMz, endMz, startMz, endMz, cancellationToken, progress);
    }

    /// <summary>
    /// Only peaks between windowStartMz and windowEndMz can seed a pattern, while startMz and endMz
    /// bound how far other charge states of an accepted mass may be followed.
    /// </summary>
    public ICollection<IInferredNeutralMass> InferMass(
        IMzSpectrum spectrum,
        double startMz,
        double endMz,
        double windowStartMz,
        double windowEndMz,
        CancellationToken cancellationToken = new(),
        IProgress<double>? progress = null)
    {
        #region Parameters

        // Each key must be present with the matching type; EnsureDefaultValues in Parameters
        // supplies all ten keys.
        var min_SN = Params.GetParameter<double>(Parameters.SignalToNoiseCutoff);
        var minimum_RL = Params.GetParameter<double>(Parameters.MinimumRL);
        var max_charge = Params.GetParameter<int>(Parameters.MaximumCharge);
        var min_charge = Params.GetParameter<int>(Parameters.MinimumCharge);
        var max_mass_Da = Params.GetParameter<double>(Parameters.MaximumMass);
        var min_mass_Da = Params.GetParameter<double>(Parameters.MinimumMass);
        var average_diff_tol = Params.GetParameter<double>(Parameters.AveragineToleranceInPpm);
        // Unlike the other values this is a tolerance object, parsed from a string such as
        // "10ppm", that turns an m/z into an absolute window.
        var mass_diff_tol = Params.GetTolerance(Parameters.ChargeStateBinningMassTolerance);
        var polarity = Params.GetParameter<int>(Parameters.Polarity);
        var max_neutrals_to_return = Params.GetParameter<int>(Parameters.MaximumMassesToReturn);

        // Number of times the fit is re-centered on the left and on the right isotope after the
        // first pass.
        const int NumSecondPassScore = 2;
        // Being true, both intensity arrays are copied with ToArray, so the in-place subtraction
        // and baseline removal below never change the arrays held by the spectrum.
        const bool doScale = true;

        var cache = AveragineDistributionCache;

        // The per-charge carrier mass, signed by polarity: with the default polarity of -1 it is
        // positive and is subtracted once per charge when converting m/z to neutral mass.
        var chargeCarrier = 1.007276466 * -polarity;

        #endregion Parameters

        // Both checks run before any array is read; profile data or a spectrum without noise is
        // rejected with an exception.
        if (spectrum is not ICentroidSpectrum)
            throw new TopDownException("Centroid spectrum required.");
        if (spectrum.SampledNoise == null)
            throw new TopDownException("Sampled noise required.");

        var spectrum_mz = spectrum.GetMz();
        // Working intensities that later fits subtract from, so a peak shared by two patterns is
        // only counted once in full.
        var spectrum_intensities = doScale ? spectrum.GetIntensity().ToArray() : spectrum.GetIntensity();
        var spectrum_noise_mz = spectrum.SampledNoise.GetMz();
        var spectrum_noise_baseline = spectrum.SampledNoise.GetBaseline();
        var spectrum_noise_level = doScale
            ? spectrum.SampledNoise.GetIntensity().ToArray()
            : spectrum.SampledNoise.GetIntensity();

        // From here on the noise level is relative to the baseline; GetNoiseInfo returns this
        // corrected level together with the baseline.
        for (var i = 0; i < spectrum_noise_level.Length; ++i)
            spectrum_noise_level[i] -= spectrum_noise_baseline[i];

        // The queue holds peak indexes prioritised by current intensity with a reversed comparer,
        // so peaks come out most intense first; zero-intensity peaks and peaks outside the window
        // never enter it.
        var intensityQueue = new UpdatablePriorityQueue<int, double>(spectrum_intensities.Select((x, i) => (i, x)).Where(pair => spectrum_mz[pair.Item1] >= windowStartMz && spectrum_mz[pair.Item1] <= windowEndMz && pair.Item2 > 0), new DoubleDescendingComparer());

        var neutrals = new List<IInferredNeutralMass>();

        // Each dequeued peak is considered exactly once, whether or not a mass is found for it,
        // and later subtractions only lower or remove the priorities of peaks still queued.
        while (intensityQueue.TryDequeue(out var highestPeakIndex, out var highestPeakIntensity))
        {
            // Noise values are interpolated at this peak's m/z and reused for every charge tried
            // and for both second passes.
            var (signalToNoiseLevel, signalToNoiseBaseline) = GetNoiseInfo(spectrum_mz[highestPeakIndex], spectrum_noise_mz, spectrum_noise_level, spectrum_noise_baseline);

            //Below the n/stdev cutoff, skip this peak.
            var signalCutoff = signalToNoiseLevel * min_SN;
            // Example: an interpolated level of 200 with the default cutoff 3 needs an intensity
            // of at least 600 for the peak to seed a search.
            if (highestPeakIntensity < signalCutoff)
                continue;

            // Running best across all charges; best_fom starts at 0, so any fit must score above
            // zero to be recorded.
            var best_fom = 0.0;
            var best_scaling_factor = 0.0;
            var best_point = 0;
            var best_mono_mz = 0.0;

            var best_charge = 0;

            int? best_leftIsotopeIndex = null;
            int? best_rightIsotopeIndex = null;

            // Charge states accepted for this seed; the first entry is always the best charge,
            // which the minimum-mass check below depends on.
            ICollection<IInferredChargeState> neutral_mass_des = new List<IInferredChargeState>();
            // Passed as the best_RL reference, so it ends up as the RL of the highest FOM fit, not
            // a sum.
            var sumScore = 0.0;

            //Recalibrate S/N ppm threshold to paper.
            var tol = spectrum_mz[highestPeakIndex] * average_diff_tol / 1e6;

            // Every charge from min to max is tried on the same peak; LookForIsotope replaces the
            // best values only when a fit has a strictly higher FOM.
            for (var charge = min_charge; charge <= max_charge; charge++)
                LookForIsotope(
                    min_SN,
                    max_mass_Da,
                    cache,
                    chargeCarrier,
                    spectrum_mz,
                    spectrum_intensities,
                    signalToNoiseLevel,
                    signalToNoiseBaseline,
                    ref best_fom,
                    charge,
                    ref best_mono_mz,
                    ref best_scaling_factor,
                    ref best_charge,
                    ref best_point,
                    highestPeakIndex,
                    tol,
                    ref sumScore,
                    ref best_leftIsotopeIndex,
                    ref best_rightIsotopeIndex);

            //No matches, go to next peak in spectrum
            if (best_point <= 0)
                continue;

            //Left and right isotope indexes have been identified; use them to extend search window
            int? otherIsotopeIndex = null;
            // Re-runs the fit at the best charge centered on the left isotope found; when the FOM
            // improves, the left index can move further out, otherwise the repeat evaluates the
            // same peak and changes nothing.
            for (var i = 0; i < NumSecondPassScore; ++i)
            {
                //Left isotope
                if (best_leftIsotopeIndex.HasValue)
                    LookForIsotope(
                        min_SN,
                        max_mass_Da,
                        cache,
                        chargeCarrier,
                        spectrum_mz,
                        spectrum_intensities,
                        signalToNoiseLevel,
                        signalToNoiseBaseline,
                        ref best_fom,
                        best_charge,
                        ref best_mono_mz,
                        ref best_scaling_factor,
                        ref best_charge,
                        ref best_point,
                        best_leftIsotopeIndex.Value,
                        tol,
                        ref sumScore,
                        ref best_leftIsotopeIndex,
                        ref otherIsotopeIndex);
            }

            // Same refinement towards higher m/z; the unused side index of each pass goes to
            // otherIsotopeIndex so it cannot overwrite the side being followed.
            for (var i = 0; i < NumSecondPassScore; ++i)
            {
                //Right isotope
                if (best_rightIsotopeIndex.HasValue)
                    LookForIsotope(
                        min_SN,
                        max_mass_Da,
                        cache,
                        chargeCarrier,
                        spectrum_mz,
                        spectrum_intensities,
                        signalToNoiseLevel,
                        signalToNoiseBaseline,
                        ref best_fom,
                        best_charge,
                        ref best_mono_mz,
                        ref best_scaling_factor,
                        ref best_charge,
                        ref best_point,
                        best_rightIsotopeIndex.Value,
                        tol,
                        ref sumScore,
                        ref otherIsotopeIndex,
                        ref best_rightIsotopeIndex);
            }

            // Only when the best fit clears the RL threshold is anything recorded or subtracted;
            // otherwise the seed is simply dropped.
            if (sumScore >= minimum_RL)
            {
                // Neutral mass = m/z times charge minus one carrier per charge, e.g. 500.0 at
                // charge 2 with carrier 1.007276 gives 997.985448.
                var best_mass = best_mono_mz * best_charge - chargeCarrier * best_charge;
                var best_averagineInfo = cache.GetAveragineInformation(best_mass);
                var best_averagineDistribution = best_averagineInfo.Intensities;
                var best_aver_index = best_averagineInfo.MaxIndex;
                // Example: monoisotopic m/z 500.0, charge 2 and most abundant index 1 give 500.0 +
                // 1.007276/2 = 500.503638.
                var best_most_abundant_mz = best_mono_mz + (best_aver_index * Math.Abs(chargeCarrier)) / best_charge;

                var totalIntensity = best_averagineDistribution.Sum();
                // Total intensity is the whole fitted envelope, the sum of the averagine
                // distribution times the scale found by Match.
                var best_intensity = totalIntensity * best_scaling_factor;

                neutral_mass_des.Add(new ThrashInferredChargeState { Mass = best_mass, Charge = best_charge, MonoisotopicMz = best_mono_mz, MostAbundantMz = best_most_abundant_mz, Score = sumScore, Intensity = best_intensity, ScalingFactor = best_scaling_factor });

                //Region to the left
                for (var z = best_charge - 1; z >= min_charge; z--)
                {
                    // Predicts the most abundant isotope m/z at charge z, e.g. mass 10000, z 10,
                    // index 6 gives 1001.007276 + 0.604366 = 1001.611642; lower charges lie at
                    // higher m/z, hence the break above endMz.
                    var tmp_mono_mz = (best_mass + chargeCarrier * z) / z + (best_aver_index * Math.Abs(chargeCarrier)) / z;
                    var tmp_tol = mass_diff_tol.GetTolerance(tmp_mono_mz);
                    if (tmp_mono_mz > endMz)
                        break;
                    var best_pointNextIndex = spectrum_mz.BinarySearchClosestOrEqualValue(tmp_mono_mz);
                    // The nearest spectrum peak must lie within the binning tolerance of the
                    // prediction, otherwise the walk stops, so charge states are only collected
                    // while contiguous.
                    if (Math.Abs(spectrum_mz[best_pointNextIndex] - tmp_mono_mz) >= tmp_tol)
                        break;
                    var averagine_points_tol = (tmp_mono_mz * average_diff_tol) / 1e6;

                    (signalToNoiseLevel, signalToNoiseBaseline) = GetNoiseInfo(tmp_mono_mz, spectrum_noise_mz, spectrum_noise_level, spectrum_noise_baseline);
                    Match(
                        signalToNoiseBaseline,
                        signalToNoiseLevel,
                        min_SN,
                        z,
                        best_pointNextIndex,
                        spectrum_mz.Length,
                        spectrum_mz,
                        spectrum_intensities,
                        cache.GetAveragineInformation(best_mass),
                        averagine_points_tol,
                        out var tmp_fom,
                        out var tmp_mono_mz2,
                        out var tmp_scaling_factor,
                        out _,
                        out _,
                        out _);
                    // RL uses the curve for this charge; the first charge scoring below the
                    // minimum ends the walk in this direction.
                    var tmp_RL = get_RL_from_FOM(tmp_fom, z);
                    if (tmp_RL < minimum_RL)
                        break;

                    // Mass is recalculated from this charge state's own monoisotopic m/z, so
                    // states may disagree slightly before the intensity-weighted average below.
                    var neutral_mass_tmp = tmp_mono_mz2 * z - chargeCarrier * z;

                    neutral_mass_des.Add(new ThrashInferredChargeState { Mass = neutral_mass_tmp, Charge = z, MonoisotopicMz = tmp_mono_mz2, MostAbundantMz = tmp_mono_mz, Score = tmp_RL, Intensity = totalIntensity * tmp_scaling_factor, ScalingFactor = tmp_scaling_factor });

                    // Removing the matched envelope now keeps these peaks from later seeding the
                    // same mass again.
                    Zero_averagine_distribution(spectrum_mz, spectrum_intensities, tmp_scaling_factor, best_pointNextIndex, z, best_aver_index, best_averagineDistribution, tol, intensityQueue);
                }

                //Region to the right
                for (var z = best_charge + 1; z <= max_charge; z++)
                {
                    // Higher charges lie at lower m/z, so this direction stops once the prediction
                    // falls below startMz; otherwise the steps mirror the left region.
                    var tmp_mono_mz = (best_mass + chargeCarrier * z) / z + (best_aver_index * Math.Abs(chargeCarrier)) / z;
                    var tmp_tol = mass_diff_tol.GetTolerance(tmp_mono_mz);
                    if (tmp_mono_mz < startMz)
                        break;
                    var best_pointNextIndex = spectrum_mz.BinarySearchClosestOrEqualValue(tmp_mono_mz);
                    if (Math.Abs(spectrum_mz[best_pointNextIndex] - tmp_mono_mz) >= tmp_tol)
                        break;
                    var averagine_points_tol = (tmp_mono_mz * average_diff_tol) / 1e6;

                    (signalToNoiseLevel, signalToNoiseBaseline) = GetNoiseInfo(tmp_mono_mz, spectrum_noise_mz, spectrum_noise_level, spectrum_noise_baseline);
                    Match(
                        signalToNoiseBaseline,
                        signalToNoiseLevel,
                        min_SN,
                        z,
                        best_pointNextIndex,
                        spectrum_mz.Length,
                        spectrum_mz,
                        spectrum_intensities,
                        cache.GetAveragineInformation(best_mass),
                        averagine_points_tol,
                        out var tmp_fom,
                        out var tmp_mono_mz2,
                        out var tmp_scaling_factor,
                        out _,
                        out _,
                        out _);
                    var tmp_RL = get_RL_from_FOM(tmp_fom, z);
                    if (tmp_RL < minimum_RL)
                        break;

                    var neutral_mass_tmp = tmp_mono_mz2 * z - chargeCarrier * z;

                    neutral_mass_des.Add(new ThrashInferredChargeState { Mass = neutral_mass_tmp, Charge = z, MonoisotopicMz = tmp_mono_mz2, MostAbundantMz = tmp_mono_mz, Score = tmp_RL, Intensity = totalIntensity * tmp_scaling_factor, ScalingFactor = tmp_scaling_factor });

                    Zero_averagine_distribution(spectrum_mz, spectrum_intensities, tmp_scaling_factor, best_pointNextIndex, z, best_aver_index, best_averagineDistribution, tol, intensityQueue);
                }

                // The seed's own pattern is subtracted last, after the charge-state walks have
                // finished using the spectrum.
                Zero_averagine_distribution(spectrum_mz, spectrum_intensities, best_scaling_factor, best_point, best_charge, best_aver_index, best_averagineDistribution, tol, intensityQueue);
            }

            // Drops seeds that failed the RL test and masses whose best-charge state is below the
            // minimum; in the latter case the pattern has already been subtracted.
            if (neutral_mass_des.Count == 0 || ((ThrashInferredChargeState)neutral_mass_des.First()).Mass < min_mass_Da)
                continue;

            // Intensity sums each state's intensity divided by its charge, while Mass and Score
            // are intensity-weighted averages over all accepted charge states.
            neutrals.Add(new ThrashInferredNeutralMass(neutral_mass_des)
            {
                Intensity = neutral_mass_des.Sum(x => x.Intensity / x.Charge),
                SumIntensity = neutral_mass_des.Sum(x => x.Intensity),
                Mass = neutral_mass_des.WeightedAverage(x => ((ThrashInferredChargeState)x).Mass, x => x.Intensity),
                MassType = MassType.Monoisotopic,
                Score = neutral_mass_des.WeightedAverage(x => x.Score, x => x.Intensity),
            });

            // Stops the whole search once enough masses are collected, leaving lower peaks
            // unexamined.
            if (neutrals.Count >= max_neutrals_to_return)
                break;
        }

        return neutrals;
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Tries one charge on one peak and copies the fit into the caller's running best only on a
    /// strictly higher FOM, so ties keep the earlier charge.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void LookForIsotope(
        double min_SN,
        double max_mass_Da,
        IThrashAveragineCache cache,
        double chargeCarrier,
        double[] mz,
        double[] intensity,
        double noise_level,
        double noise_baseline,
        ref double best_fom,
        int charge,
        ref double best_mono_mz,
        ref double best_scaling_factor,
        ref int best_charge,
        ref int best_matching_peak,
        int isotopeIndex,
        double averagineSubTolerance,
        ref double best_RL,
        ref int? best_leftIsotopeIndex,
        ref int? best_rightIsotopeIndex)
    {
        // Uses the peak's m/z as if it were the monoisotopic one to choose an averagine
        // distribution; masses above the maximum are not fitted at all.
        var neutral_mass = mz[isotopeIndex] * charge - chargeCarrier * charge;
        if (neutral_mass > max_mass_Da)
            return;

        Match(
            noise_baseline,
            noise_level,
            min_SN,
            charge,
            isotopeIndex,
            mz.Length,
            mz,
            intensity,
            cache.GetAveragineInformation(neutral_mass),
            averagineSubTolerance,
            out var fom,
            out var mono_mz,
            out var scaling_factor,
            out var matching_peak,
            out var leftIsotopeIndex,
            out var rightIsotopeIndex);
        // RL is computed before the comparison but stored only with a winning fit, so best_RL
        // always belongs to best_fom.
        var RL = get_RL_from_FOM(fom, charge);
        if (fom <= best_fom)
            return;
        best_fom = fom;
        best_RL = RL;
        best_charge = charge;
        best_mono_mz = mono_mz;
        best_scaling_factor = scaling_factor;
        best_matching_peak = matching_peak;
        best_leftIsotopeIndex = leftIsotopeIndex;
        best_rightIsotopeIndex = rightIsotopeIndex;
    }

    /// <summary>
    /// Returns baseline-corrected noise level and baseline at an m/z by linear interpolation
    /// between sampled noise points, clamped to the first or last sample outside their range;
    /// noiseMz must be sorted and non-empty.
    /// </summary>
    private static (double level, double baseline) GetNoiseInfo(
        double mz,
        double[] noiseMz,
        double[] noiseLevel,
        double[] noiseBaseline)
    {
        if (mz <= noiseMz[0])
            return (noiseLevel[0], noiseBaseline[0]);

        if (mz >= noiseMz[^1])
            return (noiseLevel[^1], noiseBaseline[^1]);

        // Because mz lies strictly inside the sampled range here, the index found is at least 1,
        // so index - 1 is a valid left neighbour.
        var larger_or_equal = noiseMz.BinarySearchClosestLargerOrEqualValue(mz);
        var level = MathUtility.LinearInterpolationToFindY(mz, noiseMz[larger_or_equal - 1], noiseLevel[larger_or_equal - 1], noiseMz[larger_or_equal], noiseLevel[larger_or_equal]);
        var baseline = MathUtility.LinearInterpolationToFindY(mz, noiseMz[larger_or_equal - 1], noiseBaseline[larger_or_equal - 1], noiseMz[larger_or_equal], noiseBaseline[larger_or_equal]);
        return (level, baseline);
    }

    /// <summary>
    /// Spacing between neighbouring isotope peaks at charge 1; it is divided by the charge wherever
    /// isotopes are stepped through.
    /// </summary>
    public const double AVERAGINE_SHIFT_MZ = 1.0029;
    private const int N_SCALE_FACTORS = 11;
    private const double MIN_MASS_CUTOFF = 1500;
    /// <summary>
    /// When the monoisotopic peak is the most abundant, the second isotope must reach this
    /// signal-to-noise ratio for a fit to count.
    /// </summary>
    private const double MIN_SN_FOR_LOW_MASS = 1.5;

    /// <summary>
    /// Fits one averagine distribution to the spectrum, taking current_point as its most abundant
    /// isotope, then walks outward collecting the strongest peak near each expected isotope
    /// position and the highest point in the valleys between. A sweep of scale factors picks the
    /// best FOM. A positive FOM yields the monoisotopic m/z, scale and matched point; otherwise
    /// these outputs are zero. The nearest isotope index found on each side is returned either way.
    /// </summary>
    private static void Match(
        double noise_baseline,
        double noise_level,
        double min_sn_ratio,
        int charge,
        int current_point,
        int spectrum_count,
        double[] mz,
        double[] intensities,
        ThrashAveragineInfo averagineInfo,
        double averagineSubTolerance,
        out double figure_of_merit,
        out double mono_mz,
        out double scaling_factor,
        out int matching_peak,
        out int? leftIsotopeIndex,
        out int? rightIsotopeIndex)
    {
        var best_fom = 0.0;
        var best_mono_mz = 0.0;
        var best_scale = 0.0;
        var best_matching_point = 0;
        leftIsotopeIndex = null;
        rightIsotopeIndex = null;

        // Example: at charge 2 the isotope spacing is 0.50145, and valleys are looked for between
        // 0.2257 and 0.2758 below each expected position.
        var averagine_shift = AVERAGINE_SHIFT_MZ / charge;
        var averagineShiftLow = averagine_shift * 0.45;
        var averagineShiftHigh = averagine_shift * 0.55;

        var signalFactor = 1.0 / noise_level;
        var averagine_intensity = averagineInfo.Intensities;
        var maxAveragineIndex = averagineInfo.MaxIndex;
        var firstAveragineIndex = averagineInfo.FirstIndex;
        var lastAveragineIndex = averagineInfo.LastIndex;

        // One observed intensity per averagine slot, zero where no peak was found; stackalloc ties
        // the buffer length to the distribution length.
        Span<double> matching_peaks = stackalloc double[averagine_intensity.Length];
        var valley_sq = 0.0;

        // Normalization averages the observed peaks at the most abundant index and, when that
        // index is above zero, its two neighbours.
        var max_intensity = averagine_intensity[maxAveragineIndex];
        var aver_normalize_start = maxAveragineIndex;
        var aver_normalize_end = maxAveragineIndex;

        if (maxAveragineIndex > 0)
        {
            aver_normalize_start--;
            aver_normalize_end++;
        }

        // Either 3 or 1; missing neighbours still count in the divisor, lowering the scale
        // estimate.
        var normalize_size = aver_normalize_end - aver_normalize_start + 1;

        var averagineWeight = averagineInfo.Weight;
        var averagineWeight2 = averagineInfo.Weight2;

        // The seed peak fills the most abundant slot and starts the normalization sum.
        matching_peaks[maxAveragineIndex] = intensities[current_point];
        var normalize = intensities[current_point];
        var valley_max_intensity = 0.0;

        var peak_nearest_left_intensity = 0.0;
        var left_isotope_index = -1;
        // There is no left walk when the monoisotopic peak is the most abundant one.
        if (maxAveragineIndex > 0)
        {
            var left_peak_mass = mz[current_point] - averagine_shift;
            var current_left_averagine_index = maxAveragineIndex - 1;
            var j = current_point - 1;

            // Scans peaks downwards while averagine slots remain; j only moves on when a peak has
            // been classified, so a peak that overshoots is retested against the next expected
            // position.
            while (j >= 0 && current_left_averagine_index >= firstAveragineIndex)
            {
                // A peak in the valley window raises the valley maximum; a peak within tolerance
                // of the expected isotope is kept only if it is the most intense seen there.
                if (mz[j] >= left_peak_mass - averagineShiftHigh && mz[j] <= left_peak_mass - averagineShiftLow)
                    valley_max_intensity = Math.Max(valley_max_intensity, intensities[j]);
                else if (mz[j] >= left_peak_mass - averagineSubTolerance && mz[j] <= left_peak_mass + averagineSubTolerance && intensities[j] > peak_nearest_left_intensity)
                {
                    peak_nearest_left_intensity = intensities[j];
                    left_isotope_index = j;
                }
                else if (mz[j] < left_peak_mass - averagineSubTolerance)
                {
                    // Passing below the tolerance window closes the current slot, possibly with
                    // zero intensity, and moves the expected position one spacing left.
                    AddMatchingPeak(matching_peaks, current_left_averagine_index, peak_nearest_left_intensity, aver_normalize_start, aver_normalize_end, ref normalize, ref valley_max_intensity, noise_baseline, ref valley_sq);
                    // Only the first isotope found, the one nearest the seed, is reported, which
                    // is what the second-pass refinement re-centers on.
                    if (leftIsotopeIndex == null && left_isotope_index > -1)
                        leftIsotopeIndex = left_isotope_index;

                    current_left_averagine_index--;
                    left_peak_mass -= averagine_shift;
                    peak_nearest_left_intensity = 0.0;
                    left_isotope_index = -1;
                    valley_max_intensity = 0.0;
                    continue;
                }

                --j;
            }

            // The walk can end on a slot still open; its peak is recorded only if one was found.
            if (peak_nearest_left_intensity > 0)
            {
                AddMatchingPeak(matching_peaks, current_left_averagine_index, peak_nearest_left_intensity, aver_normalize_start, aver_normalize_end, ref normalize, ref valley_max_intensity, noise_baseline, ref valley_sq);
                if (leftIsotopeIndex == null && left_isotope_index > -1)
                    leftIsotopeIndex = left_isotope_index;
            }
        }

        // The valley value left from the last left-side slot must not leak into the first
        // right-side valley.
        valley_max_intensity = 0.0;

        var peak_nearest_right_intensity = 0.0;
        var right_isotope_index = -1;
        var right_peak_mass = mz[current_point] + averagine_shift;

        var current_right_averagine_index = maxAveragineIndex + 1;
        var k = current_point + 1;
        // Mirror of the left walk towards higher m/z, bounded by the last averagine index instead
        // of the first.
        while (k < spectrum_count && current_right_averagine_index <= lastAveragineIndex)
        {
            if (mz[k] >= right_peak_mass - averagineShiftHigh && mz[k] <= right_peak_mass - averagineShiftLow)
                valley_max_intensity = Math.Max(valley_max_intensity, intensities[k]);
            else if (mz[k] >= right_peak_mass - averagineSubTolerance && mz[k] <= right_peak_mass + averagineSubTolerance && intensities[k] > peak_nearest_right_intensity)
            {
                peak_nearest_right_intensity = intensities[k];
                right_isotope_index = k;
            }
            else if (mz[k] > right_peak_mass + averagineSubTolerance)
            {
                // Overshooting the upper tolerance closes the slot and advances the expected
                // position one spacing to the right.
                AddMatchingPeak(matching_peaks, current_right_averagine_index, peak_nearest_right_intensity, aver_normalize_start, aver_normalize_end, ref normalize, ref valley_max_intensity, noise_baseline, ref valley_sq);
                if (rightIsotopeIndex == null && right_isotope_index > -1)
                    rightIsotopeIndex = right_isotope_index;

                current_right_averagine_index++;
                right_peak_mass += averagine_shift;
                peak_nearest_right_intensity = 0.0;
                right_isotope_index = -1;
                valley_max_intensity = 0.0;
                continue;
            }

            ++k;
        }

        if (peak_nearest_right_intensity > 0)
        {
            AddMatchingPeak(matching_peaks, current_right_averagine_index, peak_nearest_right_intensity, aver_normalize_start, aver_normalize_end, ref normalize, ref valley_max_intensity, noise_baseline, ref valley_sq);
            if (rightIsotopeIndex == null && right_isotope_index > -1)
                rightIsotopeIndex = right_isotope_index;
        }

        // Rejects patterns whose monoisotopic peak is most abundant unless the second isotope's
        // intensity divided by the noise level reaches 1.5.
        if (maxAveragineIndex == 0 && matching_peaks[1] * signalFactor < MIN_SN_FOR_LOW_MASS)
        {
            figure_of_merit = 0;
            mono_mz = 0.0;
            scaling_factor = 0;
            matching_peak = 0;
            return;
        }

        // Example: slot intensities 100, 80 and 60 with baseline 10 and maximum averagine
        // intensity 1.0 give (240/3 - 10)/1 = 70 as the scale estimate.
        normalize = (normalize / normalize_size - noise_baseline) / max_intensity;

        // Tries twenty scales from 0.75 to 1.70 times the estimate in steps of 0.05.
        for (var j = 0; j < 20; j++)
        {
            var tmp_scaling_factor = normalize * (0.75 + 0.05 * j);
            // Skips scales whose predicted most abundant peak would fall below the signal-to-noise
            // cutoff.
            if (max_intensity * tmp_scaling_factor * signalFactor < min_sn_ratio)
                continue;

            var invTmpSF = 1.0 / tmp_scaling_factor;
            var invTmpSFSquared = invTmpSF * invTmpSF;
            var sumSquaredDifferences = 0.0;

            for (var i = firstAveragineIndex; i <= lastAveragineIndex; i++)
            {
                var difference = averagine_intensity[i] - matching_peaks[i] * invTmpSF;
                sumSquaredDifferences += difference * difference;
            }
            // FOM is the averagine weight over the squared misfit of observed intensities divided
            // by the scale, with valley intensities also scaled, so deep valleys and close fits
            // both raise it.
            var tmp_fom = averagineWeight / (sumSquaredDifferences + valley_sq * invTmpSFSquared);

            if (tmp_fom <= best_fom)
                continue;
            best_fom = tmp_fom;
            best_scale = tmp_scaling_factor;
        }
        // Subtracting the second weight means a fit must exceed that offset to count as positive
        // at all.
        best_fom -= averagineWeight2;

        if (best_fom > 0)
        {
            best_mono_mz = mz[current_point];
            best_matching_point = current_point;
        }

        if (best_fom <= 0)
        {
            figure_of_merit = 0;
            mono_mz = 0.0;
            scaling_factor = 0;
            matching_peak = 0;
            return;
        }

        figure_of_merit = best_fom;
        // Steps back from the seed by the most abundant index, e.g. m/z 1001.5, charge 2, index 3
        // gives 1001.5 - 1.50435 = 999.99565.
        mono_mz = best_mono_mz - maxAveragineIndex * averagine_shift;
        scaling_factor = best_scale;
        matching_peak = best_matching_point;
    }

    /// <summary>
    /// Records one closed isotope slot and folds the current valley into the valley sum.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void AddMatchingPeak(Span<double> matching_peaks, int current_averagine_peak, double peak_max_intensity, int aver_normalize_start, int aver_normalize_end, ref double normalize, ref double valley_max_intensity, double noise_baseline, ref double valley_sq)
    {
        // Slots inside the normalization window also add to the running normalization sum.
        matching_peaks[current_averagine_peak] = peak_max_intensity;
        if (current_averagine_peak >= aver_normalize_start && current_averagine_peak <= aver_normalize_end)
            normalize += peak_max_intensity;

        // Subtracts the baseline from the caller's valley value by reference; only valleys rising
        // above the baseline add a squared penalty.
        valley_max_intensity -= noise_baseline;
        if (valley_max_intensity > 0)
            valley_sq += valley_max_intensity * valley_max_intensity;
    }

    /// <summary>
    /// Subtracts a fitted pattern from the working intensities, clamping at zero, using the same
    /// outward walk as Match, and pushes each new intensity into the queue so later seeds see only
    /// the leftover signal.
    /// </summary>
    private static void Zero_averagine_distribution(
        double[] spectrum_mz,
        double[] spectrum_intensities,
        double scaling_factor,
        int matching_peak,
        int charge,
        int max_avgn_index,
        double[] aver_dist,
        double averagineSubTolerance,
        UpdatablePriorityQueue<int, double> queue)
    {
        var averagine_shift = AVERAGINE_SHIFT_MZ / charge;
        // The matched point loses the scaled most abundant averagine intensity.
        spectrum_intensities[matching_peak] = Math.Max(spectrum_intensities[matching_peak] - aver_dist[max_avgn_index] * scaling_factor, 0);
        UpdateQueue(queue, matching_peak, spectrum_intensities[matching_peak]);

        var mass_to_remove = spectrum_mz[matching_peak] - averagine_shift;
        var current_averagine = max_avgn_index - 1;

        var i = matching_peak - 1;
        // Unlike Match, this walk runs down to averagine index 0; every spectrum peak within
        // tolerance of the expected position is reduced by the same amount.
        while (i >= 0 && current_averagine >= 0)
        {
            if (spectrum_mz[i] >= mass_to_remove - averagineSubTolerance && spectrum_mz[i] <= mass_to_remove + averagineSubTolerance)
            {
                spectrum_intensities[i] = Math.Max(spectrum_intensities[i] - aver_dist[current_averagine] * scaling_factor, 0);
                UpdateQueue(queue, i, spectrum_intensities[i]);
            }
            else if (spectrum_mz[i] < mass_to_remove - averagineSubTolerance)
            {
                // The index stays put so the same peak is tested against the next expected
                // position.
                current_averagine--;
                mass_to_remove -= averagine_shift;
                continue;
            }

            --i;
        }

        mass_to_remove = spectrum_mz[matching_peak] + averagine_shift;
        current_averagine = max_avgn_index + 1;

        i = matching_peak + 1;
        // Stops when peaks or averagine slots run out on the high-m/z side.
        while (i < spectrum_mz.Length && current_averagine < aver_dist.Length)
        {
            if (spectrum_mz[i] >= mass_to_remove - averagineSubTolerance && spectrum_mz[i] <= mass_to_remove + averagineSubTolerance)
            {
                spectrum_intensities[i] = Math.Max(spectrum_intensities[i] - aver_dist[current_averagine] * scaling_factor, 0);
                UpdateQueue(queue, i, spectrum_intensities[i]);
            }
            else if (spectrum_mz[i] > mass_to_remove + averagineSubTolerance)
            {
                current_averagine++;
                mass_to_remove += averagine_shift;
                continue;
            }

            ++i;
        }
    }

    /// <summary>
    /// Peaks reduced to zero are removed from the queue, so fully explained peaks can never seed a
    /// later search.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void UpdateQueue(UpdatablePriorityQueue<int, double> queue, int point, double priority)
    {
        if (priority > 0)
            queue.UpdatePriority(point, priority);
        else
            queue.Remove(point);
    }

    /// <summary>
    /// Turns a FOM into an RL score with a per-charge curve; a FOM of zero or below, or charge 0,
    /// gives 0.
    /// </summary>
    private static double get_RL_from_FOM(double FOM, int charge)
    {
        if (FOM <= 0)
            return 0.0;

        // Example: charge 20 uses the default curve, FOM 11 gives exp(-6·exp(-4.4)) ≈ 0.929, above
        // the default minimum 0.9, while FOM 10 gives about 0.896 and fails.
        return charge switch
        {
            0 => 0.0,
            1 => Math.Exp(-17.26 * Math.Pow(FOM, -1.6591)),
            2 => FOM > 13 ? 0.99 : Math.Exp(-19.504 * Math.Exp(-0.044115 * FOM)),
            3 => Math.Exp(-73.032 * Math.Pow(FOM, -2.4782)),
            4 => Math.Exp(-500 * Math.Pow(FOM, -3.4658)),
            5 => Math.Exp(-27.37 * Math.Exp((-0.62158) * FOM)),
            6 => Math.Exp(-1000 * Math.Pow(FOM, -4.2)),
            7 => Math.Exp(-30 * Math.Exp(-0.65 * FOM)),
            8 => Math.Exp(-17.028 * Math.Exp(-0.60405 * FOM)),
            9 or 10 => Math.Exp(-18.901 * Math.Exp(-0.58 * FOM)),
            11 or 12 or 13 or 14 or 15 => Math.Exp(-18.901 * Math.Exp(-0.58 * FOM)),
            _ => Math.Exp(-6 * Math.Exp(-0.4 * FOM)),
        };
    }

    #endregion Private Methods

    #region Public Classes

    /// <summary>
    /// Each key string is the parameter's name, used by InferMass to read typed values.
    /// </summary>
    public class Parameters :
        ParametersBase
    {
        public static string SignalToNoiseCutoff = nameof(SignalToNoiseCutoff);
        public static string MinimumRL = nameof(MinimumRL);
        public static string MinimumCharge = nameof(MinimumCharge);
        public static string MaximumCharge = nameof(MaximumCharge);
        public static string MinimumMass = nameof(MinimumMass);
        public static string MaximumMass = nameof(MaximumMass);
        public static string AveragineToleranceInPpm = nameof(AveragineToleranceInPpm);
        public static string ChargeStateBinningMassTolerance = nameof(ChargeStateBinningMassTolerance);
        public static string Polarity = nameof(Polarity);
        public static string MaximumMassesToReturn = nameof(MaximumMassesToReturn);

        public Parameters() { }

        /// <summary>
        /// Sets every key InferMass reads, so a Parameters object after this call has all the
        /// values needed.
        /// </summary>
        public override void EnsureDefaultValues()
        {
            SetParameter(SignalToNoiseCutoff, 3);
            SetParameter(MinimumMass, 150);
            SetParameter(MaximumMass, 60000);
            SetParameter(MinimumRL, 0.9);
            SetParameter(MinimumCharge, 1);
            SetParameter(MaximumCharge, 25);
            SetParameter(AveragineToleranceInPpm, 3.0);
            // Stored as text and read through GetTolerance rather than GetParameter.
            SetParameter(ChargeStateBinningMassTolerance, "10ppm");
            // Default polarity -1 makes the carrier mass positive in InferMass.
            SetParameter(Polarity, -1);
            SetParameter(MaximumMassesToReturn, 1000);
        }
    }

    #endregion Public Classes

    /// <summary>
    /// One inferred mass with its accepted charge states; the totals are filled in by InferMass.
    /// </summary>
    [DebuggerDisplay("{Mass}")]
    private class ThrashInferredNeutralMass : IInferredNeutralMass
    {
        public ThrashInferredNeutralMass(ICollection<IInferredChargeState> chargeStates)
        {
            ChargeStates = chargeStates;
        }

        public double Score { get; set; }
        public MassType MassType { get; set; }
        public ICollection<IInferredChargeState> ChargeStates { get; }
        public double SumIntensity { get; set; }
        public double Mass { get; set; }
        public double Intensity { get; set; }
    }

    /// <summary>
    /// One charge state of an inferred mass; ScalingFactor is the averagine scale from Match, and
    /// Intensity is that scale times the summed averagine distribution.
    /// </summary>
    [DebuggerDisplay("{MonoisotopicMz}@+{Charge}")]
    private class ThrashInferredChargeState : IInferredChargeState
    {
        public double Mass { get; set; }
        public int Charge { get; set; }
        public double Intensity { get; set; }
        public double? MonoisotopicMz { get; set; }
        public double? MostAbundantMz { get; set; }
        public double? AverageMz { get; set; }
        public double Score { get; set; }
        public double ScalingFactor { get; set; }
        public double? AppliedPpmShift { get; set; }

        /// <summary>
        /// Overwrites this instance's mass, charge, intensity, m/z values, score and scaling factor
        /// with those of another state.
        /// </summary>
        public void Copy(ThrashInferredChargeState chargeState)
        {
            Mass = chargeState.Mass;
            Charge = chargeState.Charge;
            Intensity = chargeState.Intensity;
            MonoisotopicMz = chargeState.MonoisotopicMz;
            MostAbundantMz = chargeState.MostAbundantMz;
            AverageMz = chargeState.AverageMz;
            Score = chargeState.Score;
            ScalingFactor = chargeState.ScalingFactor;
        }
    }

    /// <summary>
    /// Reverses the natural ordering of doubles so that larger intensities sort first in the
    /// priority queue.
    /// </summary>
    private class DoubleDescendingComparer : IComparer<double>
    {
        public int Compare(double x, double y)
        {
            return y.CompareTo(x);
        }
    }
}
