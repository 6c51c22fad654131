/*
 * Checks whether a theoretical charged isotopic distribution is present in a centroided spectrum,
 * and scores how well it fits. IsThisAFragment cuts an m/z window around the distribution. It
 * anchors the window on the experimental peaks that match the most intense and second most intense
 * theoretical peaks. It then shifts every other theoretical m/z by the anchors' mean offset,
 * collects the best matching peak for each one and forms a ratio of matched to theoretical
 * intensity per peak. BestClusterFinder picks the largest group of similar ratios,
 * SingleVariableOptimizer fits one intensity scale over that group, and the base FragmentScorer
 * scores the scaled distribution against the matched intensities. Validate packages the
 * non-convoluted path as an IsotopicValidationResult, and ScoreEverything loosens both the anchor
 * and the cluster requirements.
 */
using Welveza.MassSpectrometry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;

namespace Welveza.SpectralProcessing.IsotopicValidation;

/// <summary>
/// Holds everything IsThisAFragment computed for one distribution. The constructor binds its
/// arguments by position: the caller passes the base m/z shift as averageMzError, the anchor
/// spectrum index as maxExpIndex and the cleaned-up matched window as the experimental fit peaks.
/// </summary>
internal class IsFragmentResult
{
    public IsFragmentResult(double[] fitScalar, double fitScore, double lScore, double[] sumIntensity, double noise,
        double signalToNoise, int spectrumWindowStartIndex, double averageMzError, int maxExpIndex,
        IMzIntensityData windowExperimentalPeaks, IMzIntensityData windowsExperimentalFitPeaks,
        IMzIntensityData windowTheoreticalPeaks1, IMzIntensityData? windowTheoreticalPeaks2,
        IMzIntensityData? windowTheoreticalPeaksSum)
    {
        FitScalar = fitScalar;
        FitScore = fitScore;
        LScore = lScore;
        SumIntensity = sumIntensity;
        SignalToNoise = signalToNoise;
        SpectrumWindowStartIndex = spectrumWindowStartIndex;
        AverageMzError = averageMzError;
        MostIntenseExperimentalIndex = maxExpIndex;
        WindowExperimentalPeaks = windowExperimentalPeaks;
        WindowExprimentalFitPeaks = windowsExperimentalFitPeaks;
        WindowTheoreticalPeaks1 = windowTheoreticalPeaks1;
        WindowTheoreticalPeaks2 = windowTheoreticalPeaks2;
        WindowTheoreticalPeaksSum = windowTheoreticalPeaksSum;
        Noise = noise;
    }

    /// <summary>
    /// Unscored paths set the first scalar to zero, so they read false here.
    /// </summary>
    public bool IsFragment => FitScalar[0] > 0;
    public double[] FitScalar { get; private set; }

    public double FitScore { get; private set; }

    public double LScore { get; private set; }

    public double[] SumIntensity { get; private set; }

    public double Noise { get; private set; }

    public double SignalToNoise { get; private set; }

    public int SpectrumWindowStartIndex { get; private set; }

    public double AverageMzError { get; private set; }

    public int MostIntenseExperimentalIndex { get; private set; }

    public IMzIntensityData WindowExperimentalPeaks { get; private set; }

    public IMzIntensityData WindowExprimentalFitPeaks { get; }

    public IMzIntensityData WindowTheoreticalPeaks1 { get; private set; }

    public IMzIntensityData? WindowTheoreticalPeaks2 { get; private set; }

    public IMzIntensityData? WindowTheoreticalPeaksSum { get; private set; }
}

/// <summary>
/// Settings are read once in the constructor. The only mutable state is ScoreEverything, which both
/// IsThisAFragment and BestClusterFinder read, so changing it between calls changes how the next
/// call treats missing anchors and small clusters.
/// </summary>
public class IsotopicDistributionQualityValidator : IsotopicDistributionValidatorBase
{
    /// <summary>
    /// Tolerance in ppm for the two anchor peaks. It scales with m/z, so 10 ppm at m/z 1000 allows
    /// 0.01.
    /// </summary>
    private readonly double maxPpmError;
    /// <summary>
    /// Tolerance in ppm for all non-anchor peaks, applied after shifting by the anchor offset.
    /// </summary>
    private readonly double subsPpmError;
    /// <summary>
    /// Intensity floor for anchor candidates only; the other peaks are matched with no floor.
    /// </summary>
    private readonly double minPeakInt;
    /// <summary>
    /// Relative tolerance that BestClusterFinder uses to group intensity ratios.
    /// </summary>
    private readonly double isoIntTolerance;
    /// <summary>
    /// Share of all theoretical peaks, zeros included, that the best ratio cluster must contain
    /// before scoring happens.
    /// </summary>
    private readonly double intensityClusterMinFoundPeaksRatio;
    /// <summary>
    /// Factor on the largest matched intensity that caps how high the fitted scale may lift any
    /// theoretical peak.
    /// </summary>
    private readonly double maxAllowedIntensityScalar;

    public IsotopicDistributionQualityValidator(IsotopicValidationParameters parameters)
    {
        ScoreEverything = false;
        maxPpmError = parameters.GetParameter<double>(IsotopicValidationParameters.MaxPpmError);
        subsPpmError = parameters.GetParameter<double>(IsotopicValidationParameters.SubsPpmError);
        minPeakInt = parameters.GetParameter<double>(IsotopicValidationParameters.MinPeakInt);
        isoIntTolerance = parameters.GetParameter<double>(IsotopicValidationParameters.IntensityClusterTolerance);
        intensityClusterMinFoundPeaksRatio =
            parameters.GetParameter<double>(IsotopicValidationParameters.IntensityClusterMinFoundPeaksRatio);
        maxAllowedIntensityScalar =
            parameters.GetParameter<double>(IsotopicValidationParameters.MaxAllowedIntensityScalar);
    }

    /// <summary>
    /// When true, missing anchors no longer block scoring, and a cluster of a single ratio can be
    /// accepted.
    /// </summary>
    public bool ScoreEverything { get; set; }

    /// <summary>
    /// Builds the charged distribution from the formula and charge, then delegates to the
    /// distribution overload.
    /// </summary>
    public IIsotopicValidationResult? Validate(ICentroidSpectrumFullData spectrum, IIsotopicDistributionGenerator generator,
        ChemicalFormula composition, int charge, int spectrumStartIndex = 0)
    {
        var theoreticalIsotopicCluster = generator.GenerateChargedIsotopicDistribution(composition, charge);
        return Validate(spectrum, theoreticalIsotopicCluster, spectrumStartIndex);
    }

    /// <summary>
    /// Throws on an empty spectrum. Returns null only when the search window lies wholly outside
    /// the spectrum's m/z range. It always takes the non-convoluted path, so only the first scalar
    /// and first summed intensity are mapped.
    /// </summary>
    public override IIsotopicValidationResult? Validate(ICentroidSpectrumFullData spectrum, 
        IChargedIsotopicDistribution theoreticalDistribution, int spectrumStartIndex = 0)
    {
        if (spectrum.Length == 0)
            throw (new InvalidDataException("Spectrum must contain data."));

        var result = IsThisAFragment(spectrum, theoreticalDistribution, theoreticalDistribution.Charge, false,
            spectrumStartIndex);

        if (result is null)
            return null;

        return new IsotopicValidationResult(result.FitScalar[0], result.FitScore, result.LScore,
            result.SumIntensity[0], result.Noise, result.SignalToNoise, result.WindowExperimentalPeaks,
            result.WindowExprimentalFitPeaks, result.WindowTheoreticalPeaks1, result.SpectrumWindowStartIndex,
            result.AverageMzError, result.MostIntenseExperimentalIndex, theoreticalDistribution);
    }

    /// <summary>
    /// Works in four stages: find the two anchor theoretical peaks, scan the experimental window
    /// for anchor matches, map each theoretical peak to its best window peak, then fit and score.
    /// The forward scans rely on the spectrum m/z being ascending.
    /// </summary>
    internal IsFragmentResult? IsThisAFragment(ICentroidSpectrumFullData spectrum, 
        IChargedIsotopicDistribution theoFrag1, int charge, bool isConvoluted, int spectrumStartIndex)
    {
        var theoreticalPeakMz = 0D;
        var theoreticalPeakIntensity = 0D;
        var theoreticalPeakMzOffset = 0D;
        var consideredPeakIndex = 0;
        var mostIntenseTheoPeakIndex = 0;
        var mostIntenseSecondTheoPeakIndex = 0;
        var foundA1 = false;
        var foundNeighbour = false;
        var isScored = false;
        // j stays zero, so in the convoluted branch the i > j test only excludes index 0.
        var j = 0;

        var theoreticalMz = theoFrag1.GetMz();
        var theoreticalIntensity = theoFrag1.GetIntensity();

        // These stay empty unless isConvoluted is set; in that case they are filled from theoFrag1
        // as well.
        var theoreticalMz2 = Array.Empty<double>();
        var theoreticalIntensity2 = Array.Empty<double>();

        if (isConvoluted)
        {
            theoreticalMz2 = theoFrag1.GetMz();
            theoreticalIntensity2 = theoFrag1.GetIntensity();
        }

        var maximumIntensity = GetMaximumIntensity(theoreticalIntensity);

        for (var i = 0; i < theoreticalMz.Length; i++)
        {
            // When several peaks tie for the maximum, the last tied index wins because the loop
            // keeps overwriting it.
            if (maximumIntensity == theoreticalIntensity[i])
            {
                theoreticalPeakMz = theoreticalMz[i];
                mostIntenseTheoPeakIndex = i;
            }

            // The second anchor is the most intense peak whose intensity differs from the maximum,
            // so a peak tied with the maximum is never picked. For example, intensities [0.6, 1.0,
            // 0.8, 0.4] give anchor index 1 and second index 2.
            if (!isConvoluted)
            {
                if (theoreticalIntensity[i] != maximumIntensity && theoreticalIntensity[i] > theoreticalPeakIntensity)
                {
                    theoreticalPeakMzOffset = theoreticalMz[i];
                    theoreticalPeakIntensity = theoreticalIntensity[i];
                    mostIntenseSecondTheoPeakIndex = i;
                }
            }
            else
            {
                // In convoluted mode the second anchor is a later index whose intensity equals the
                // maximum, read from the secondary arrays.
                if (i > j && theoreticalIntensity[i] == maximumIntensity)
                {
                    theoreticalPeakMzOffset = theoreticalMz2[i];
                    theoreticalPeakIntensity = theoreticalIntensity2[i];
                    mostIntenseSecondTheoPeakIndex = i;
                }
            }
        }

        // The margin is two mass units divided by the charge. For example, charge 4 gives 0.5 m/z
        // beyond the first and the last theoretical peak.
        var offset = 2D / Math.Abs(charge);
        var startSearching = theoreticalMz[0] - offset;
        var endSearching = theoreticalMz[^1] + offset;

        var experimentalSpecLength = spectrum.Length;
        var peakWindowMzs = Array.Empty<double>();
        var peakWindowIntensities = Array.Empty<double>();

        var peakWindowCount = 0;
        var noiseLevel = 0D;
        var averageBaseLine = 0D;
        var specMzs = spectrum.Mz;
        var specIntensities = spectrum.Intensity;
        var specNoise = spectrum.Noise;
        var specBase = spectrum.Baseline;

        var consideredPeakIntensity = 0D;
        var theoreticalPeakMzOffOff = 0D;
        var consideredPeakMzOffset = 0D;
        var consideredSecondPeakIntensity = 0D;

        var windowStartIndex = 0;

        if (spectrumStartIndex >= experimentalSpecLength)
            throw (new ArgumentException("Index not in range.", nameof(spectrumStartIndex)));

        // With no overlap between the window and the spectrum the result is null, and Validate
        // passes that on unchanged.
        if (endSearching < specMzs[0] || startSearching > specMzs[experimentalSpecLength - 1])
            return null;
        {
            // The scan starts at spectrumStartIndex, so earlier peaks never enter the window.
            // Because the last spectrum m/z is at least startSearching here, the loop stops inside
            // the array.
            var firstI = spectrumStartIndex;
            while (specMzs[firstI] < startSearching)
                firstI++;
            var lastI = firstI;
            // If the spectrum ends inside the window, the last index is used. Otherwise lastI
            // stops at the first peak at or past endSearching, which the strict test below keeps
            // out of the window arrays.
            if (specMzs[experimentalSpecLength - 1] < endSearching)
            {
                lastI = experimentalSpecLength - 1;
            }
            else
            {
                while (specMzs[lastI] < endSearching)
                    lastI++;
            }
            // The arrays are sized for the whole scan range, and peakWindowCount records how many
            // slots are filled. The later matching loop reads only that many.
            peakWindowMzs = new double[lastI - firstI + 1];
            peakWindowIntensities = new double[lastI - firstI + 1];
            for (var i = firstI; i <= lastI; i++)
            {
                if (specMzs[i] > startSearching)
                {
                    // Records the spectrum index of the first peak above startSearching, which is
                    // reported as the window start.
                    if (windowStartIndex == 0)
                        windowStartIndex = i;
                    if (specMzs[i] < endSearching)
                    {
                        peakWindowIntensities[peakWindowCount] = specIntensities[i];
                        peakWindowMzs[peakWindowCount] = specMzs[i];
                        peakWindowCount++;
                        noiseLevel += specNoise[i];
                        averageBaseLine += specBase[i];
                    }

                    // Tests for the main anchor: the peak must lie within maxPpmError of the most
                    // intense theoretical m/z, be above minPeakInt and be more intense than the
                    // current candidate, so the strongest match wins.
                    if (Math.Abs(specMzs[i] - theoreticalPeakMz) < maxPpmError * 0.000001 * theoreticalPeakMz &&
                        specIntensities[i] > consideredPeakIntensity && specIntensities[i] > minPeakInt)
                    {
                        // Before the candidate is replaced, the old candidate is checked against
                        // the second theoretical peak. If it lies within that tolerance, its
                        // intensity and offset are kept as the second anchor.
                        if (Math.Abs(specMzs[consideredPeakIndex] - theoreticalPeakMzOffset) < maxPpmError * 0.000001 *
                            theoreticalPeakMzOffset)
                        {
                            consideredSecondPeakIntensity = consideredPeakIntensity;
                            consideredPeakMzOffset = theoreticalPeakMzOffOff;
                            foundNeighbour = true;
                        }

                        consideredPeakIndex = i;
                        consideredPeakIntensity = specIntensities[i];
                        // This signed offset of experimental from theoretical m/z feeds the
                        // calibration shift below.
                        theoreticalPeakMzOffOff = specMzs[i] - theoreticalPeakMz;
                        foundA1 = true;
                    }
                    else if (Math.Abs(specMzs[i] - theoreticalPeakMzOffset) < maxPpmError * 0.000001 *
                             theoreticalPeakMzOffset && specIntensities[i] > consideredSecondPeakIntensity &&
                             specIntensities[i] > minPeakInt)
                    {
                        consideredSecondPeakIntensity = specIntensities[i];
                        consideredPeakMzOffset = specMzs[i] - theoreticalPeakMzOffset;
                        foundNeighbour = true;
                    }
                }
            }

            // Noise and baseline are averages over the peaks copied into the window. With no
            // window peaks, both become NaN from 0/0.
            noiseLevel /= peakWindowCount;
            averageBaseLine /= peakWindowCount;
        }
        var baseMzOffset = 0D;
        // Without both anchors, nothing is matched and the result stays unscored. ScoreEverything
        // overrides this: it forces both flags true, using the main anchor's offset if that anchor
        // was found and otherwise zero.
        if (!(foundA1 && foundNeighbour))
        {
            if (ScoreEverything)
            {
                if (foundA1)
                    baseMzOffset = theoreticalPeakMzOffOff;
                else
                {
                    baseMzOffset = 0;
                    consideredPeakIndex = spectrumStartIndex;
                }

                foundA1 = true;
                foundNeighbour = true;
            }
        }
        else
        {
            // With both anchors found, the shift is the mean of their offsets. For example, +0.004
            // and +0.002 give +0.003.
            baseMzOffset = (theoreticalPeakMzOffOff + consideredPeakMzOffset) / 2;
        }

        var calibratedMz = new double[theoreticalMz.Length];
        // It starts as the theoretical m/z and is overwritten with the matched experimental m/z
        // where a peak is found.
        Array.Copy(theoreticalMz, calibratedMz, theoreticalMz.Length);
        // A zero left here means no experimental peak matched that theoretical peak.
        var predictedPeakIntensities = new double[theoreticalMz.Length];
        // The ratio array exists only when ratios will be clustered; the convoluted path leaves it
        // empty.
        var intensityInformationArray = Array.Empty<IndexedPeakScalars>();
        if (!isConvoluted && foundA1 && foundNeighbour)
            intensityInformationArray = new IndexedPeakScalars[theoreticalMz.Length];

        for (var i = 0; i < theoreticalMz.Length; i++)
        {
            if (foundA1 && foundNeighbour)
            {
                // The most intense theoretical peak takes the main anchor directly, without
                // another search.
                if (i == mostIntenseTheoPeakIndex)
                {
                    calibratedMz[i] = specMzs[consideredPeakIndex];
                    predictedPeakIntensities[i] = consideredPeakIntensity;
                }
                else
                {
                    // Every other peak takes the most intense window peak within subsPpmError of
                    // its shifted m/z. The tolerance width is computed from the unshifted
                    // theoretical m/z.
                    for (var k = 0; k < peakWindowCount; k++)
                    {
                        if (Math.Abs(peakWindowMzs[k] - (theoreticalMz[i] + baseMzOffset)) < subsPpmError * 0.000001 * theoreticalMz[i] &&
                            peakWindowIntensities[k] > predictedPeakIntensities[i])
                        {
                            calibratedMz[i] = peakWindowMzs[k];
                            predictedPeakIntensities[i] = peakWindowIntensities[k];
                        }
                    }
                }

                // Each ratio is the matched intensity over the theoretical intensity. An unmatched
                // peak gives zero, which BestClusterFinder skips as a cluster start.
                if (!isConvoluted)
                    intensityInformationArray[i] = new IndexedPeakScalars(i, predictedPeakIntensities[i] / theoreticalIntensity[i]);
            }
        }

        var fitPeakIntensity = Array.Empty<double>();
        var fitScalar = new double[1];
        ScoredFragment? fitScoreInformation = null;
        var windowExperimentalIntensity = new List<double>();
        var windowExperimentalConvolutedIntensity = new List<double>();

        var windowTheoreticalPeakValues2 = Array.Empty<double>();

        // if A1 and A2 were found, the search window contained peaks, so calculate the isotpic distribution intensity support.
        var cleanedUpWindow = new CentroidSpectrum(calibratedMz, predictedPeakIntensities, null,
            new SampledNoise(new[] { 0, double.MaxValue },
                new[] { noiseLevel, noiseLevel },
                new[] { averageBaseLine, averageBaseLine }));
        // Non-convoluted scoring happens only when a ratio cluster is found; otherwise isScored
        // stays false.
        if (!isConvoluted && foundA1 && foundNeighbour)
        {
            var clusterPeakIntensities = BestClusterFinder(intensityInformationArray, isoIntTolerance, intensityClusterMinFoundPeaksRatio);
            if (clusterPeakIntensities.IsCluster)
            {
                isScored = true;
                fitScalar[0] =
                    SingleVariableOptimizer(theoreticalIntensity, predictedPeakIntensities, clusterPeakIntensities.ClusterIndexValues, maxAllowedIntensityScalar);

                var adjustedTheoreticalSpectrum = new CentroidSpectrum(theoreticalMz,
                    theoreticalIntensity.Select(d => d * fitScalar[0]).ToArray(), null, null);

                fitScoreInformation = FragmentScorer(adjustedTheoreticalSpectrum, cleanedUpWindow,
                    Enumerable.Repeat(noiseLevel, predictedPeakIntensities.Length).ToArray());
                fitPeakIntensity = new[] { fitScalar[0] };
                windowExperimentalIntensity = fitScoreInformation.FitPeaks;
                windowTheoreticalPeakValues2 = new[] { fitScoreInformation.Intensity };
                // theoreticalPeakIntensity is reused here as signal to noise: the fitted apex
                // minus baseline, divided by noise minus baseline. For example, maximum 1.0,
                // scalar 1000, baseline 10 and noise 60 give 990 / 50 = 19.8.
                theoreticalPeakIntensity = (maximumIntensity * fitPeakIntensity[0] - averageBaseLine) / (noiseLevel - averageBaseLine);
            }
        }
        else if (isConvoluted && foundA1 && foundNeighbour)
        {
            // The convoluted branch fits two scales, one per component, and sums the scaled
            // intensities of each component separately.
            windowTheoreticalPeakValues2 = new double[2];
            var adjustedTheoreticalSpectrum = new double[theoreticalMz.Length];
            isScored = true;
            // Each scale is half the ratio of matched to theoretical intensity at its anchor. For
            // example, matched 800 over theoretical 1.0 gives 400.
            var fitPeakIntensities =
                new[] {
                    predictedPeakIntensities[mostIntenseTheoPeakIndex] / maximumIntensity * 0.5,
                    predictedPeakIntensities[mostIntenseSecondTheoPeakIndex] / theoreticalPeakIntensity * 0.5 };
            fitScalar = fitPeakIntensities;
            fitPeakIntensity = new[] { fitScalar[0], fitScalar[1] };
            {
                for (var i = 0; i < theoreticalMz.Length; i++)
                {
                    adjustedTheoreticalSpectrum[i] = theoreticalIntensity[i] * fitScalar[0] +
                                                     theoreticalIntensity2[i] * fitScalar[1];
                    windowExperimentalIntensity.Add(theoreticalIntensity[i] * fitScalar[0]);
                    windowExperimentalConvolutedIntensity.Add(theoreticalIntensity2[i] * fitScalar[1]);
                    windowTheoreticalPeakValues2[0] += (theoreticalIntensity[i] * fitScalar[0]);
                    windowTheoreticalPeakValues2[1] += (theoreticalIntensity2[i] * fitScalar[1]);
                }
            }
            // Scores the summed model directly against the matched intensities through the base
            // scorer's array overload.
            fitScoreInformation = base.FragmentScorer(adjustedTheoreticalSpectrum, predictedPeakIntensities,
                Enumerable.Repeat(noiseLevel, predictedPeakIntensities.Length).ToArray());
            // Signal to noise on this path is the model apex over noise, with no baseline term.
            theoreticalPeakIntensity = adjustedTheoreticalSpectrum.Max() / noiseLevel;
        }

        // An unscored result gets a zero scale, so IsFragment reads false for it.
        if (!isScored)
        {
            fitScalar[0] = 0;
            fitPeakIntensity = new double[1];
        }

        var windowExperimentalPeaks = new MzIntensityData(peakWindowMzs, peakWindowIntensities);
        IMzIntensityData? windowConvolutedExperimentalPeaks = null;
        IMzIntensityData? windowConvolutedFitExperimentalPeaks = null;

        if (isScored && fitScoreInformation is not null)
        {
            var windowExperimentalFitPeaks =
                new MzIntensityData(theoreticalMz, windowExperimentalIntensity.ToArray());
            if (isConvoluted)
            {
                windowConvolutedExperimentalPeaks = new MzIntensityData(theoreticalMz2, windowExperimentalConvolutedIntensity.ToArray());
                windowConvolutedFitExperimentalPeaks = new MzIntensityData(theoreticalMz, fitScoreInformation.FitPeaks.ToArray());
            }

            // Maps by position: the summed fitted intensity, the noise, the signal to noise, the
            // window start, the shift as AverageMzError, the anchor index, the raw window, the
            // cleaned-up window as fit peaks and the fitted intensities as the first theoretical
            // peaks.
            return new IsFragmentResult(fitPeakIntensity, fitScoreInformation.FitScore, fitScoreInformation.LScore,
                windowTheoreticalPeakValues2, noiseLevel, theoreticalPeakIntensity, windowStartIndex, baseMzOffset,
                consideredPeakIndex, windowExperimentalPeaks, cleanedUpWindow, windowExperimentalFitPeaks,
                windowConvolutedExperimentalPeaks, windowConvolutedFitExperimentalPeaks);
        }

        // An unscored result uses theoFrag1 itself as its first theoretical peak set.
        var windowTheoreticalPeakValues = theoFrag1;
        if (isConvoluted)
        {
            windowConvolutedExperimentalPeaks = new MzIntensityData(theoreticalMz2, theoreticalIntensity2);
            windowConvolutedFitExperimentalPeaks = new MzIntensityData(theoreticalMz2, theoreticalIntensity2);
        }

        windowTheoreticalPeakValues2 = new double[1];
        // A fit score of zero, LScore of positive infinity and signal to noise of zero mark the
        // unscored result.
        return new IsFragmentResult(fitPeakIntensity, 0, double.PositiveInfinity, windowTheoreticalPeakValues2,
            noiseLevel, 0, windowStartIndex, baseMzOffset, consideredPeakIndex, windowExperimentalPeaks,
            cleanedUpWindow, windowTheoreticalPeakValues, windowConvolutedExperimentalPeaks, windowConvolutedFitExperimentalPeaks);
    }

    /// <summary>
    /// Returns the largest value; an empty array returns double.MinValue.
    /// </summary>
    private static double GetMaximumIntensity(double[] theoreticalIntensity)
    {
        var maximumIntensity = double.MinValue;

        for (var i = 0; i < theoreticalIntensity.Length; i++)
            if (theoreticalIntensity[i] >= maximumIntensity)
                maximumIntensity = theoreticalIntensity[i];

        return maximumIntensity;
    }
    /// <summary>
    /// Computes, in closed form, the least-squares scale s that minimises the sum of (e − s·t)²
    /// over the clustered indices only: s = Σ t·e / Σ t². For example, t = [1.0, 0.5] and e = [100,
    /// 60] give 130 / 1.25 = 104.
    /// </summary>
    private static double SingleVariableOptimizer(double[] intensity, double[] experimentalpeakints, int[] clusteredPeakIndices,
        double maxAllowedIntensityScalar)
    {
        var bottomSum = 0D;
        var topSum = 0D;
        for (var i = 0; i < clusteredPeakIndices.Length; i++)
        {
            bottomSum += intensity[clusteredPeakIndices[i]] * experimentalpeakints[clusteredPeakIndices[i]];
            topSum += Math.Pow(intensity[clusteredPeakIndices[i]], 2);
        }

        var intensityScalar = (bottomSum / topSum);
        // Caps the scale over every theoretical peak, not just the cluster, so that no scaled peak
        // exceeds the factor times the largest matched intensity. For example, factor 1.0, largest
        // match 100 and t = 1.0 lower 104 to 100.
        var maximumAllowedIntensity = experimentalpeakints.Max();
        var maxPeakIntensity = maxAllowedIntensityScalar * maximumAllowedIntensity;
        for (var i = 0; i < intensity.Length; i++)
        {
            if (intensity[i] * intensityScalar > maxPeakIntensity)
                intensityScalar = maxPeakIntensity / intensity[i];
        }

        return intensityScalar;
    }

    /// <summary>
    /// Passes only the intensity arrays to the base scorer. It rebuilds the ScoredFragment keeping
    /// FitScore, Intensity and FitPeaks, and passes 0 as the second constructor value.
    /// </summary>
    private ScoredFragment FragmentScorer(IMzSpectrum theoreticalMzIntensityData,
        IMzSpectrum experimentalMzIntensityData, double[] noise)
    {   
        var info = base.FragmentScorer(theoreticalMzIntensityData.GetIntensity(), 
            experimentalMzIntensityData.GetIntensity(), noise);
        return new ScoredFragment(info.FitScore, 0, info.Intensity, info.FitPeaks);
    }

    /// <summary>
    /// Finds the longest run of sorted ratios in which every value stays below a threshold set by
    /// the run's smallest ratio. Each result refers back to peak indices, not sorted positions.
    /// </summary>
    private BestSortedCluster BestClusterFinder(IndexedPeakScalars[] indexedlist, double tolerance,
        double intensityClusterMinFoundPeaksRatio)
    {
        // One extra slot in each array holds a sentinel after the sorted real values.
        var sortList = new double[indexedlist.Length + 1];
        var indexList = new int[indexedlist.Length + 1];
        for (var i = 0; i < indexedlist.Length; i++)
        {
            indexList[i] = indexedlist[i].PeakIndex;
            sortList[i] = indexedlist[i].PeakScalar;
        }

        // Sorts only the real entries by ratio, carrying the peak indices along.
        Array.Sort(sortList, indexList, 0, indexedlist.Length);

        indexList[^1] = -1;
        // The sentinel is twenty times the largest ratio. While (1 + tolerance) / (1 − tolerance)
        // stays below 20, a run that reaches the top ratio still finds an end at the sentinel.
        sortList[^1] = sortList[^2] * 20;
        // Holds the best run size found so far, and a new run must be strictly larger.
        // ScoreEverything starts it at 0, so a single ratio can win; otherwise a run needs at
        // least two ratios.
        var minimumGapLength = ScoreEverything ? 0 : 1;
        var previousClusterStart = 0;
        var bestClusterEnd = 0;
        for (var i = 0; i < sortList.Length; i++)
        {
            if (sortList[i] == 0)
                continue;

            // For example, tolerance 0.2 sets the threshold at 1.5 times the start ratio. Sorted
            // ratios [0, 90, 100, 120, 300] with sentinel 6000 behave as follows. Start 90 has
            // threshold 135, and the first value above it is 300 at position 4, giving size 3.
            // Start 100 gives size 2, which is not larger.
            var thresholdGap = (1 + tolerance) * (sortList[i] / (1 - tolerance));
            for (var j = i + 1; j < sortList.Length; j++)
            {
                if (sortList[j] <= thresholdGap)
                    continue;

                // The first value past the threshold ends the run, so a run no larger than the
                // best is dropped at once.
                if (j - i <= minimumGapLength)
                    break;

                previousClusterStart = i;
                bestClusterEnd = j;
                minimumGapLength = j - i;
                break;
            }
        }
        // The best run size is divided by the count of theoretical peaks; in the example this is 3
        // / 5 = 0.6. If no run beat the starting size, bestClusterEnd is still 0, and no cluster
        // is reported even when this test passes.
        if ((double)minimumGapLength / (sortList.Length - 1) >= intensityClusterMinFoundPeaksRatio)
        {
            return new BestSortedCluster(indexList, sortList, previousClusterStart, bestClusterEnd);
        }
        else
        {
            // When the ratio test fails, the end point is zero, so no cluster is reported and
            // the caller skips scoring.
            return new BestSortedCluster(indexList, sortList, 0, 0);
        }
    }


    /// <summary>
    /// Pairs a theoretical peak index with its intensity ratio, so the index survives sorting.
    /// </summary>
    private struct IndexedPeakScalars
    {
        public IndexedPeakScalars(int peakIndex, double peakScalar)
        {
            PeakIndex = peakIndex;
            PeakScalar = peakScalar;
        }

        public int PeakIndex { get; private set; }

        public double PeakScalar { get; private set; }
    }

    /// <summary>
    /// Takes sorted positions from StartPoint up to, but not including, EndPoint. An EndPoint of
    /// zero means no cluster.
    /// </summary>
    private class BestSortedCluster
    {
        public BestSortedCluster(int[] sortedIndexes, double[] sortedScalars, int StartPoint, int EndPoint)
        {
            if (EndPoint != 0)
            {
                var sum = 0D;
                var numPeaks = 0;
                var peaks = new int[EndPoint - StartPoint];
                for (var i = 0; i < (EndPoint - StartPoint); i++)
                {
                    sum += sortedScalars[i + StartPoint];
                    numPeaks++;
                    peaks[i] = sortedIndexes[i + StartPoint];
                }

                // AverageScalar is the mean ratio of the run. IsThisAFragment reads only IsCluster
                // and ClusterIndexValues.
                AverageScalar = (sum / numPeaks);
                IsCluster = true;
                // Holds the original theoretical peak indices, in ascending ratio order.
                ClusterIndexValues = peaks;
            }
            else
            {
                IsCluster = false;
                ClusterIndexValues = Array.Empty<int>();
            }
        }

        public bool IsCluster { get; private set; }

        public double AverageScalar { get; private set; }

        public int[] ClusterIndexValues { get; private set; }
    }
}
