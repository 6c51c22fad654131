/*
 * Scores how well a theoretical isotopic distribution fits a centroided spectrum, then lowers that
 * score when copies shifted by whole isotope spacings fit nearly as well. ValidateMass picks the
 * offsets from the intensities kept at 1% of the maximum and calls Validate once per offset.
 * Validate wraps IsThisAFragment, which matches the two most intense theoretical peaks and aligns
 * the rest. It then keeps peaks with consistent intensity ratios in BestClusterFinder, fits one
 * scale factor in SingleVariableOptimizer and scores the fit in FragmentScorer. ScoreEverything
 * relaxes both the peak matching and the minimum cluster size.
 */
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Optimization;
using MathNet.Numerics.Statistics;
using Welveza.MassSpectrometry;
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TopDownProteomics;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.I2MS.SpectralProcessing;

public class I2MSIsotopicDistributionMassQualityValidator : II2MSIsotopicDistributionQualityValidator
{
    private ICoreInformationProvider _coreInformationProvider;
    private Normal _normal;

    /// <summary>
    /// maxPpmError gates the apex and second-peak matches and subsPpmError the other peaks.
    /// minPeakInt is the absolute intensity those two matches must exceed, and isoIntTolerance sets
    /// the ratio band in BestClusterFinder.
    /// </summary>
    private double maxPpmError, subsPpmError, minPeakInt, isoIntTolerance;

    /// <summary>
    /// When true, IsThisAFragment scores a distribution even if the apex or second peak is
    /// unmatched, and BestClusterFinder accepts a one-peak cluster instead of requiring two or
    /// more.
    /// </summary>
    public bool ScoreEverything { get; set; }

    public I2MSIsotopicDistributionMassQualityValidator(IsotopicMassValidationParameters parameters, ICoreInformationProvider coreInformationProvider)
    {
        _coreInformationProvider = coreInformationProvider;
        // Normal() is the standard normal distribution, mean 0 and standard deviation 1, used for
        // the final cumulative-probability discount.
        _normal = new Normal();
        ScoreEverything = false;

        maxPpmError = parameters.GetParameter<double>(IsotopicMassValidationParameters.MaxPpmError);
        subsPpmError = parameters.GetParameter<double>(IsotopicMassValidationParameters.SubsPpmError);
        minPeakInt = parameters.GetParameter<double>(IsotopicMassValidationParameters.MinPeakInt);
        isoIntTolerance = parameters.GetParameter<double>(IsotopicMassValidationParameters.IntensityClusterTolerance);
    }

    /// <summary>
    /// Returns null only when the unshifted distribution yields no result, which happens when its
    /// m/z range misses the spectrum entirely.
    /// </summary>
    public IsotopicMassValidationResult ValidateMass(ICentroidSpectrumFullData spectrum, IIsotopicDistribution isotopicDistribution)
    {
        List<IsotopicMassValidationResult> results = new List<IsotopicMassValidationResult>();
        IsotopicMassValidationResult DebugResult = null;
        var relativeNoiseThreshold = 0.01;

        //Isolate peaks that have an intensity value  at or above the threshold
        double[] noiseThresholdFilter = isotopicDistribution.Intensities.ToArray();
        var maxIntensityValue = noiseThresholdFilter.Max();
        int maxIntensityIndex = Array.IndexOf(noiseThresholdFilter, maxIntensityValue);
        int subarrayStart = -1, subarrayEnd = -1;
        // Example with intensities [0.005, 0.2, 1.0, 0.5, 0.008]: the maximum is at index 2. Index
        // 1 is the first at or above 0.01, so subarrayStart = 1, and index 4 is the first later
        // value at or below it, so subarrayEnd = 2.
        for (int i = 0; i < noiseThresholdFilter.Length; i++)
        {
            if (subarrayStart == -1)
            {
                if (noiseThresholdFilter[i] >= relativeNoiseThreshold * maxIntensityValue)
                {
                    // subarrayStart is the number of kept positions before the maximum; the
                    // continue skips the end test for the position that set it.
                    subarrayStart = maxIntensityIndex - i;
                }
                continue;
            }
            if (noiseThresholdFilter[i] <= relativeNoiseThreshold * maxIntensityValue && subarrayEnd == -1)
            {
                // subarrayEnd counts positions from the maximum to the first later peak at or
                // below 1%; if none falls that low it counts to one past the last position.
                subarrayEnd = i - maxIntensityIndex;
            }
        }
        if (subarrayEnd == -1)
        {
            subarrayEnd = noiseThresholdFilter.Length - maxIntensityIndex;
        }

        //Create new theoretical distribution filtered by noise threshold
        double[] filteredIsotopicValues = new double[subarrayStart + subarrayEnd + 1];
        for (int i = 0; i < noiseThresholdFilter.Length; i++)
        {
            // Each retained offset, starting at slot 0, holds its intensity relative to the maximum.
            if (i - maxIntensityIndex + subarrayStart < filteredIsotopicValues.Length && i - maxIntensityIndex + subarrayStart >= 0)
            {
                filteredIsotopicValues[i - maxIntensityIndex + subarrayStart] = noiseThresholdFilter[i] / maxIntensityValue;
            }
        }

        //Find edge distance from maximum
        var tMax = noiseThresholdFilter.Max();
        //Get width of distribution from theoretical filtered by some percent, currently 10%
        var t = 0;
        bool found = false;
        foreach (var item in noiseThresholdFilter)
        {
            if (item == tMax)
            {
                t = 0;
                found = true;
            }
            t++;
            if (found && item < 0.1 * tMax)
            {
                break;
            }
        }

        //Isotope mass difference is subtracted/added successively from the theoretical distribution to get the optimal isotope offset
        var isotopeDifference = _coreInformationProvider.GetIsotopeDifferenceMass();
        // Offsets run from −subarrayStart to subarrayEnd, one per slot of filteredIsotopicValues;
        // the example shifts by −1, 0, 1 and 2 isotope spacings.
        for (var i = -subarrayStart; i <= subarrayEnd; i++)
        {
            var isotopicDistributionShifted = isotopicDistribution.CloneAndShift(i * isotopeDifference);
            var res = Validate(spectrum, isotopicDistributionShifted);

            if (res != null)
            {
                results.Add(res);
                // The offset 0 run is the unshifted distribution and supplies the fields reported
                // in the returned result.
                if (i == 0)
                {
                    DebugResult = res;
                }
            }
        }

        if (DebugResult == null)
        {
            return null;
        }

        // NaN fit scores count as 0 so they cannot raise the comparison below.
        var normalizedResultFitScores = results.Select(r => r == null || double.IsNaN(r.FitScore) ? 0 : r.FitScore).ToList();

        if (normalizedResultFitScores.Count == 0)
        {
            return null;
        }

        var scoreSubtraction = new List<double>();

        // Results are paired with filtered intensities by list position. Each entry is how far an
        // offset's score lies from the unshifted score scaled by that position's relative
        // theoretical intensity.
        for (var i = 0; i < normalizedResultFitScores.Count; i++)
        {
            var f = Math.Abs(normalizedResultFitScores[i] - filteredIsotopicValues[i] * DebugResult.FitScore);
            scoreSubtraction.Add(f);
        }

        // Example: unshifted score 0.8 and largest deviation 0.3 give z = 0.5 and a cumulative
        // probability of about 0.69, for a final score of about 0.55.
        var zScore = CalculateZScore(scoreSubtraction, DebugResult.FitScore, out var average, out var stdev, out var count);
        var cumDis = _normal.CumulativeDistribution(zScore);
        var score = DebugResult.FitScore * cumDis;

        // FitScore carries the discounted score and BestScore the unshifted one; the original
        // distribution object is reported rather than the zero-offset clone.
        return new IsotopicMassValidationResult(DebugResult.FitScalar, 
                                                score, 
                                                DebugResult.FitScore, 
                                                DebugResult.LScore, 
                                                DebugResult.SumIntensity, 
                                                DebugResult.Noise, 
                                                DebugResult.SignaltoNoise, 
                                                DebugResult.WindowExperimentalPeaks1, 
                                                DebugResult.WindowExperimentalPeaks2, 
                                                DebugResult.WindowTheoreticalPeaks1, 
                                                DebugResult.SpectrumWindowStartIndex, 
                                                DebugResult.AverageMzError, 
                                                DebugResult.MostIntenseExperimentalIndex, 
                                                isotopicDistribution);
    }

    /// <summary>
    /// Repackages one IsThisAFragment outcome, using its single fit scalar and summed intensity and
    /// reporting its fit score as both FitScore and BestScore.
    /// </summary>
    private IsotopicMassValidationResult Validate(ICentroidSpectrumFullData spectrum,
                                                  IIsotopicDistribution theoreticalDistribution,
                                                  int spectrumStartIndex = 0)
    {
        if (spectrum.Length == 0)
        {
            throw new InvalidDataException("Spectrum must contain data.");
        }

        var isFragment = IsThisAFragment(spectrum, theoreticalDistribution, spectrumStartIndex);

        if (isFragment == null)
        {
            return null;
        }

        // Also reached when no fit was made, in which case the outcome carries fit score 0 and
        // scalar 0.
        return new IsotopicMassValidationResult(isFragment.FitScalar[0],
                                                isFragment.FitScore,
                                                isFragment.FitScore,
                                                isFragment.LScore,
                                                isFragment.SumIntensity[0],
                                                isFragment.Noise,
                                                isFragment.SignalToNoise,
                                                isFragment.WindowExperimentalPeaks,
                                                isFragment.WindowExprimentalFitPeaks,
                                                isFragment.WindowTheoreticalPeaks1,
                                                isFragment.SpectrumWindowStartIndex,
                                                isFragment.AverageMzError,
                                                isFragment.MostIntenseExperimentalIndex,
                                                theoreticalDistribution);
    }

    /// <summary>
    /// Aligns one theoretical distribution to a ±2 m/z window of the spectrum, starting no earlier
    /// than spectrumStartIndex. The theoretical apex and the second most intense peak are matched
    /// within maxPpmError. Their mean m/z offset is applied to every other peak before searching
    /// within subsPpmError. Returns null only when the window misses the spectrum.
    /// </summary>
    private IsFragmentResult IsThisAFragment(ICentroidSpectrumFullData spectrum,
                                             IIsotopicDistribution theoFrag,
                                             int spectrumStartIndex)
    {
        var sndMonoMz = 0.0;
        var sndInt = 0.0;
        var mostIntMz = 0.0;
        var mostIntPeakIntensity = 0.0;
        var mostIntIndex = 0;
        var bestDeltaM = 0.0;
        var averageDeltaM = 0.0;
        var bestIndex = 0;
        bool peakFound = false;
        bool sndPeakFound = false;
        bool scanSndPeak = false;

        var theoreticalMzs = theoFrag.Masses.ToArray();
        var theoreticalIntensity = theoFrag.Intensities.ToArray();

        double[] windowMzs = Array.Empty<double>();

        double[] windowInts = Array.Empty<double>();

        var maximumIntensity = GetMaximumIntensity(theoreticalIntensity);

        // With equal maxima the last one becomes the apex. The second peak is the largest
        // intensity that differs from the maximum; if none is positive, sndMonoMz stays 0.
        for (var i = 0; i < theoreticalMzs.Length; i++)
        {
            if (maximumIntensity == theoreticalIntensity[i])
            {
                mostIntMz = theoreticalMzs[i];
                mostIntIndex = i;
            }
            if (theoreticalIntensity[i] != maximumIntensity && theoreticalIntensity[i] > sndInt)
            {
                sndMonoMz = theoreticalMzs[i];
                sndInt = theoreticalIntensity[i];
            }
        }

        // The first and last masses are taken as the lowest and highest theoretical m/z.
        var theoreticalMinMz = theoreticalMzs[0] - 2;
        var theoreticalMaxMz = theoreticalMzs[theoreticalMzs.Length - 1] + 2;
        var spectrumLength = spectrum.Length;

        var exsum = 0.0;
        var noise = 0.0;
        var baseline = 0.0;
        var matchingPeaks = 0;

        var mz = spectrum.Mz;
        var intensity = spectrum.Intensity;
        var noiseArr = spectrum.Noise;
        var baselineArr = spectrum.Baseline;
        double sndDeltaM = 0.0;
        double sndPeakIntensity = 0.0;

        int k = 0;

        if (spectrumStartIndex >= spectrumLength)
        {
            throw new ArgumentException("Index not in range.", nameof(spectrumStartIndex));
        }

        // Overlap test; on an ascending m/z array it also guarantees that the start scan below
        // stops inside the spectrum.
        if (theoreticalMaxMz >= mz[0] && theoreticalMinMz <= mz[spectrumLength - 1])
        {
            while (mz[spectrumStartIndex] < theoreticalMinMz)
            {
                spectrumStartIndex++;
            }

            int scanIndex = spectrumStartIndex;

            // scanIndex ends at the first point at or above the upper bound, or at the last point
            // when the spectrum ends first.
            if (mz[spectrumLength - 1] < theoreticalMaxMz)
                scanIndex = spectrumLength - 1;
            else
                while (mz[scanIndex] < theoreticalMaxMz)
                {
                    scanIndex++;
                }

            // Arrays are sized for the inclusive range, but only points strictly inside both
            // bounds are stored. Slots past matchingPeaks stay 0 and are still carried in the
            // experimental peak data.
            windowMzs = new double[scanIndex - spectrumStartIndex + 1];
            windowInts = new double[scanIndex - spectrumStartIndex + 1];

            for (var i = spectrumStartIndex; i <= scanIndex; i++)
            {
                if (mz[i] > theoreticalMinMz)
                {
                    // k records the first index above the lower bound and becomes
                    // SpectrumWindowStartIndex.
                    if (k == 0)
                    {
                        k = i;
                    }

                    if (mz[i] < theoreticalMaxMz)
                    {
                        windowInts[matchingPeaks] = intensity[i];
                        windowMzs[matchingPeaks] = mz[i];
                        matchingPeaks++;
                        exsum += noiseArr[i];
                        baseline += baselineArr[i];
                    }

                    //check for ex peaks close to the mono that have the same intensity
                    if (Math.Abs(mz[i] - mostIntMz) < maxPpmError * mostIntMz * .000001 && intensity[i] > mostIntPeakIntensity && intensity[i] > minPeakInt)
                    {
                        // If the previous apex candidate also lies within tolerance of the second
                        // theoretical peak, it is kept as the second-peak match before being
                        // replaced.
                        if (Math.Abs(mz[bestIndex] - sndMonoMz) < maxPpmError * sndMonoMz * .000001)
                        {
                            sndPeakIntensity = mostIntPeakIntensity;
                            sndDeltaM = bestDeltaM;
                            sndPeakFound = true;
                        }
                        bestIndex = i;
                        mostIntPeakIntensity = intensity[i];
                        bestDeltaM = mz[i] - mostIntMz;

                        peakFound = true;
                    }

                    //Check all ex peaks for a possible second mono
                    else if (Math.Abs(mz[i] - sndMonoMz) < maxPpmError * sndMonoMz * .000001 && intensity[i] > sndPeakIntensity && intensity[i] > minPeakInt)
                    {
                        sndPeakIntensity = intensity[i];
                        sndDeltaM = mz[i] - sndMonoMz;
                        sndPeakFound = true;
                    }
                }
            }
            // Mean noise and baseline over the in-window points; with none stored, 0/0 makes both
            // NaN.
            exsum = exsum / matchingPeaks;
            baseline = baseline / matchingPeaks;
        }
        else
        {
            return null;
        }

        if (peakFound && sndPeakFound)
        {
            // Both anchors found: the mean of their m/z offsets shifts every other theoretical
            // peak.
            averageDeltaM = (bestDeltaM + sndDeltaM) / 2;
        }

        else if (ScoreEverything)
        {
            // ScoreEverything forces scoring: the apex offset is used if found, otherwise no
            // offset and the window start as the apex index.
            if (peakFound)
            {
                averageDeltaM = bestDeltaM;
            }
            else
            {
                averageDeltaM = 0;
                bestIndex = spectrumStartIndex;
            }
            peakFound = true;
            sndPeakFound = true;
        }

        // Unmatched peaks keep their theoretical m/z and intensity 0.
        var displacedMzs = new double[theoreticalMzs.Length];
        Array.Copy(theoreticalMzs, displacedMzs, theoreticalMzs.Length);
        var displacedInt = new double[theoreticalMzs.Length];

        var valuesindexedlist = Array.Empty<IndexedPeakScalars>();

        //If found then optimize scalar, find printing intensities
        if (peakFound && sndPeakFound)
        {
            //Set up values to be indexed/sorted
            valuesindexedlist = new IndexedPeakScalars[theoreticalMzs.Length];
        }

        for (int i = 0; i < theoreticalMzs.Length; i++)
        {
            if (peakFound && sndPeakFound)
            {
                if (i == mostIntIndex)
                {
                    // The apex takes the matched apex intensity but keeps its theoretical m/z.
                    displacedInt[i] = mostIntPeakIntensity;
                }
                else
                {
                    for (var j = 0; j < matchingPeaks; j++)
                    {
                        // Among window points within subsPpmError of the shifted theoretical m/z,
                        // the most intense wins and supplies both m/z and intensity.
                        if (Math.Abs(windowMzs[j] - (theoreticalMzs[i] + averageDeltaM)) < subsPpmError * theoreticalMzs[i] * .000001)
                        {
                            if (windowInts[j] > displacedInt[i])
                            {
                                displacedMzs[i] = windowMzs[j];
                                displacedInt[i] = windowInts[j];
                            }
                        }
                    }
                }
                // Observed-to-theoretical ratio per peak, e.g. 50 observed against 0.25
                // theoretical gives 200; unmatched peaks give 0.
                valuesindexedlist[i] = new IndexedPeakScalars(i, displacedInt[i] / theoreticalIntensity[i]);
            }
        }

        var resultingScores = Array.Empty<double>();

        double[] fitScalar = new double[1];

        ScoredFragment fragmentscore = null;

        var fitPeaks = new List<double>();
        var printIntensity = 0.0;
        var prPeaks = Array.Empty<double>();

        // Aligned peaks as a spectrum whose noise model has two points, at 0 and double.MaxValue,
        // both carrying the mean noise and baseline.
        var wndPeakDataWindow = new CentroidSpectrum(displacedMzs, displacedInt, null, new SampledNoise([0, double.MaxValue], [exsum, exsum], [baseline, baseline]));

        if (peakFound && sndPeakFound)
        {
            BestSortedCluster minmaxindices = BestClusterFinder(valuesindexedlist, isoIntTolerance);

            // A cluster exists only when BestClusterFinder found enough peaks with ratios inside
            // the tolerance band; otherwise the fit scalar stays 0.
            if (minmaxindices.IsCluster)
            {
                scanSndPeak = true;

                fitScalar[0] = SingleVariableOptimizer(theoreticalIntensity, displacedInt, minmaxindices.ClusterIndexValues);

                //Create distribution with optimized scalar
                var optimizedIntensity = new CentroidSpectrum(theoreticalMzs, theoreticalIntensity.Select(d => d * fitScalar[0]).ToArray(), null, null);

                // Scores the scaled theoretical intensities against the aligned observed
                // intensities, with the mean noise used for every peak.
                fragmentscore = FragmentScorer(optimizedIntensity, wndPeakDataWindow, Enumerable.Repeat(exsum, displacedMzs.Length).ToList());
                prPeaks= new double[] { fitScalar[0] };
                fitPeaks = fragmentscore.FitPeaks;
                resultingScores = new double[] { fragmentscore.Intensity };


                // Fitted apex height above baseline over noise above baseline: apex 1.0, scalar
                // 500, baseline 10 and noise 30 give (500 − 10) / 20 = 24.5.
                printIntensity = (maximumIntensity * prPeaks[0] - baseline) / (exsum - baseline);
            }
        }
        
        // No usable fit: the scalar and reported peak scalars are zeroed, so IsFragment reads
        // false.
        if (!scanSndPeak)
        {
            fitScalar[0] = 0.0;
            prPeaks = new double[1];
        }

        var experimentalPeaks = new MzIntensityData(windowMzs, windowInts);
        IMzIntensityData windowFitPeaks = null;
        IMzIntensityData windowAllSumPeaks = null;

        if (scanSndPeak && fragmentscore != null)
        {
            // Theoretical m/z paired with the fitted, scaled intensities.
            var displacementTemp = new MzIntensityData(theoreticalMzs, fitPeaks.ToArray());

            var res = new IsFragmentResult(
                prPeaks,
                fragmentscore.FitScore,
                fragmentscore.LScore,
                resultingScores,
                exsum,
                printIntensity,
                k,
                averageDeltaM,
                bestIndex,
                experimentalPeaks,
                wndPeakDataWindow,
                displacementTemp,
                windowFitPeaks,
                windowAllSumPeaks
            );

            return res;
        }
        else
        {
            // No fit: the unscaled theoretical distribution is reported, with fit score 0 and
            // LScore positive infinity.
            var displacementTemp = new MzIntensityData(theoFrag.Masses.ToArray(), theoFrag.Intensities.ToArray());

            resultingScores = new[] { 0.0 };

            var res = new IsFragmentResult(
                prPeaks,
                0,
                double.PositiveInfinity,
                resultingScores,
                exsum,
                0,
                k,
                averageDeltaM,
                bestIndex,
                experimentalPeaks,
                wndPeakDataWindow,
                displacementTemp,
                windowFitPeaks,
                windowAllSumPeaks
            );

            return res;
        }
    }

	/// <summary>
	/// Starts at Double.MinValue so negative values still count; an empty array returns
	/// Double.MinValue.
	/// </summary>
	private double GetMaximumIntensity(double[] theoreticalIntensity)
    {
        double maximumIntensity = Double.MinValue;
        for (int i = 0; i < theoreticalIntensity.Length; i++)
        {
            if (theoreticalIntensity[i] >= maximumIntensity)
            {
                maximumIntensity = theoreticalIntensity[i];
            }
        }
        return maximumIntensity;
    }

    //Find the optimiziation for the single vector solution in which experimental = s*(theoretical)
    private double SingleVariableOptimizer(double[] intensity, double[] experimentalpeakints, int[] clusteredPeakIndices)
    {
        // Least-squares scale s minimizing Σ(e − s·t)² over the clustered peaks, s = Σt·e / Σt²; t
        // = [1, 0.5] and e = [200, 90] give 245 / 1.25 = 196.
        double sinTheta = 0.0;
        double cosTheta = 0.0;
        for (int i = 0; i < clusteredPeakIndices.Length; i++)
        {
            sinTheta += intensity[clusteredPeakIndices[i]] * experimentalpeakints[clusteredPeakIndices[i]];
            cosTheta += Math.Pow(intensity[clusteredPeakIndices[i]], 2);
        }
        return sinTheta / cosTheta;
    }

    //Find error between theoretical and closest experimentally found peaks within error limit
    private ScoredFragment FragmentScorer(IMzSpectrum theoreticalMzIntensityData,
                                          IMzSpectrum experimentalMzIntensityData,
                                          IList<double> noise)
    {
        // Scores intensities only, then sets LScore to 0 in place of the inner positive infinity.
        var result = FragmentScorer(theoreticalMzIntensityData.GetIntensity().ToList(),
                                    experimentalMzIntensityData.GetIntensity().ToList(),
                                    noise);

        return new ScoredFragment(result.FitScore, 0, result.Intensity, result.FitPeaks);
    }

    //Find the best cluster of peaks who have similar intensity scalars to each other; discards peaks that have a terrible scalar multiplier
    private BestSortedCluster BestClusterFinder(IndexedPeakScalars[] indexedlist, double tolerance)
    {
        // Sorts ratios ascending and appends a sentinel, index −1, at 20 times the largest ratio,
        // so a band reaching the largest real ratio still finds an end.
        Array.Sort(indexedlist, (x, y) => x.PeakScalar.CompareTo(y.PeakScalar));
        Array.Resize(ref indexedlist, indexedlist.Length + 1);

        indexedlist[indexedlist.Length - 1] = new IndexedPeakScalars(-1, indexedlist[indexedlist.Length - 2].PeakScalar * 20);
        IndexedPeakScalars[] temp = indexedlist;

        double nextValue;
        // A band must exceed ScorePurityCheck peaks to win and then raises it to its own size, so
        // later bands must be strictly larger: two peaks minimum normally, one with
        // ScoreEverything.
        int ScorePurityCheck = ScoreEverything ? 0 : 1;
        int startingValue = 0, endingValue = 0;

        for(int i = 0; i < temp.Length; i++)
        {
            // Zero ratios, from unmatched peaks, never start a band.
            if (temp[i].PeakScalar != 0)
            {
                // The band's upper limit is s·(1 + tol)/(1 − tol), about 2.08·s at tolerance 0.35.
                // Example: ratios [0, 0.5, 0.9, 1.0, 3.0] give the band 0.5, 0.9, 1.0, starting at
                // 0.5 and ending before 3.0.
                nextValue = (1 + tolerance) * (temp[i].PeakScalar / (1 - tolerance));
                for (int j = i + 1; j < temp.Count(); j++)
                {
                    if (temp[j].PeakScalar > nextValue)
                    {
                        if (j - i > ScorePurityCheck)
                        {
                            startingValue = i;
                            endingValue = j;
                            ScorePurityCheck = j - i;
                        }
                        break;
                    }
                }
            }
        }
        // startingValue is inclusive and endingValue exclusive; both stay 0 when no band
        // qualified.
        return new BestSortedCluster(temp, startingValue, endingValue);
    }

    //Finds the fit error between distributions
    private ScoredFragment FragmentScorer(IList<double> theoreticalIntensity, IList<double> experimentalIntensities, IList<double> noise)
    {
        // The three lists must share positions and hold at least as many entries as
        // theoreticalIntensity. Only peaks above their noise level are scored.
        var fittedPeaks = new List<double>();

        var loss = 0.0;

        var theoreticalTotalIntensity = 0.0;
        var theoreticalTotalIntensityAboveNoise = 0.0;


        //Loss function determines if a difference is added to the whole or not
        for (var j = 0; j < theoreticalIntensity.Count; j++)
        {
            if (theoreticalIntensity[j] > noise[j])
            {
                // Observed more than twice the theoretical value: the penalty is capped at the
                // theoretical value squared.
                if (experimentalIntensities[j] - theoreticalIntensity[j] > 1 * theoreticalIntensity[j])
                {
                    loss += 1 * Math.Pow(theoreticalIntensity[j], 2);
                }
                else if (experimentalIntensities[j] < theoreticalIntensity[j])
                {
                    // Shortfalls cost three times the squared gap, measured from the noise level
                    // when the observed value falls below it.
                    if (experimentalIntensities[j] < noise[j])
                    {
                        loss += 3 * Math.Pow(noise[j] - theoreticalIntensity[j], 2);
                    }
                    else
                    {
                        loss += 3 * Math.Pow(experimentalIntensities[j] - theoreticalIntensity[j], 2);
                    }
                }
                else
                {
                    loss += Math.Pow(experimentalIntensities[j] - theoreticalIntensity[j], 2);
                }

                theoreticalTotalIntensityAboveNoise += theoreticalIntensity[j] - noise[j];
            }

            theoreticalTotalIntensity += theoreticalIntensity[j];
            fittedPeaks.Add(theoreticalIntensity[j]);
        }

        // The root of the loss is divided by theoretical intensity above noise, subtracted from 1,
        // clamped at 0 and squared. Example: theoretical [100, 50], observed [90, 60] and noise 10
        // give 3·100 + 100 = 400, root 20, 1 − 20/130 ≈ 0.846 and a score of about 0.716.
        loss = Math.Sqrt(loss);

        if (theoreticalTotalIntensityAboveNoise > 0)
        {
            loss = 1 - (loss / theoreticalTotalIntensityAboveNoise);
        }

        else
        {
            loss = 0;
        }

        if (loss < 0)
        {
            loss = 0;
        }
        else
        {
            loss *= loss;
        }
        return new ScoredFragment(loss, double.PositiveInfinity, theoreticalTotalIntensity, fittedPeaks);
    }

    //Find max deviation of scores
    private double CalculateZScore(IList<double> scores, double realScore, out double average, out double stdev, out int count)
    {
        // Pads fewer than ten scores with zeros, takes their maximum and returns realScore minus
        // it; the maximum is reported through average. Empty input returns positive infinity, and
        // a NaN difference returns 0.
        var score = double.PositiveInfinity;
        average = 0;
        stdev = 0;
        count = 0;

        try
        {
            if (scores.Count > 0)
            {
                if (scores.Count < 10)
                {
                    // Example: scores [0.1, 0.3] become ten values with maximum 0.3, so realScore
                    // 0.8 gives 0.5.
                    scores = scores.Concat(Enumerable.Repeat(0.0, 10 - scores.Count)).ToList();
                }
                average = scores.Max();
                stdev = scores.StandardDeviation();
                count = scores.Count;
                score = realScore - average;

                if (double.IsNaN(score))
                {
                    score = 0;
                }
            }
        }
        catch (InvalidOperationException)
        {
            // ignored
        }

        return score;
    }

    /// <summary>
    /// Pairs a theoretical peak index with its observed-to-theoretical ratio; index −1 marks the
    /// BestClusterFinder sentinel.
    /// </summary>
    private struct IndexedPeakScalars(int peakIndex, double peakScalar)
    {
        public int PeakIndex { get; private set; } = peakIndex;
        public double PeakScalar { get; private set; } = peakScalar;
    }

    private class BestSortedCluster
    {
        /// <summary>
        /// EndPoint 0 means no band. Otherwise peaks from StartPoint up to but not including
        /// EndPoint form the cluster, with their peak indices collected and their ratios averaged.
        /// </summary>
        public BestSortedCluster(IndexedPeakScalars[] BestCluster, int StartPoint, int EndPoint)
        {
            if (EndPoint != 0)
            {
                double outputScalar = 0;
                var outputIndices = new int[EndPoint - StartPoint];
                for (int i = 0; i < (EndPoint - StartPoint); i++)
                {
                    outputScalar += BestCluster[i + StartPoint].PeakScalar;
                    outputIndices[i] = BestCluster[i + StartPoint].PeakIndex;
                }
                AverageScalar = outputScalar / outputIndices.Count();
                IsCluster = true;
                ClusterIndexValues = outputIndices;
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
    /// <summary>
    /// FitScore, LScore, summed theoretical intensity and the per-peak fitted intensities from one
    /// scoring pass.
    /// </summary>
    private class ScoredFragment(double fitScore, double lScore, double intensity, List<double> fitPeaks)
    {
        public double FitScore { get; private set; } = fitScore;
        public double LScore { get; private set; } = lScore;
        public double Intensity { get; private set; } = intensity;
        public List<double> FitPeaks { get; private set; } = fitPeaks;
    }
}

/// <summary>
/// Full outcome of IsThisAFragment; Validate copies its first scalar and summed intensity into the
/// public result.
/// </summary>
internal class IsFragmentResult(double[] fitScalar,
                                double fitScore,
                                double lScore,
                                double[] sumIntensity,
                                double noise,
                                double signalToNoise,
                                int spectrumWindowStartIndex,
                                double averageMzError,
                                int maxExpIndex,
                                IMzIntensityData windowExperimentalPeaks,
                                IMzIntensityData windowsExperimentalFitPeaks,
                                IMzIntensityData windowTheoreticalPeaks1,
                                IMzIntensityData windowTheoreticalPeaks2,
                                IMzIntensityData windowTheoreticalPeaksSum)
{
    /// <summary>
    /// True only when a positive scale factor was fitted.
    /// </summary>
    public bool IsFragment => FitScalar[0] > 0;
    public double[] FitScalar { get; private set; } = fitScalar;
    public double FitScore { get; private set; } = fitScore;
    public double LScore { get; private set; } = lScore;
    public double[] SumIntensity { get; private set; } = sumIntensity;
    public double Noise { get; private set; } = noise;
    public double SignalToNoise { get; private set; } = signalToNoise;
    public int SpectrumWindowStartIndex { get; private set; } = spectrumWindowStartIndex;
    public double AverageMzError { get; private set; } = averageMzError;
    public int MostIntenseExperimentalIndex { get; private set; } = maxExpIndex;
    public IMzIntensityData WindowExperimentalPeaks { get; private set; } = windowExperimentalPeaks;
    public IMzIntensityData WindowExprimentalFitPeaks { get; } = windowsExperimentalFitPeaks;
    public IMzIntensityData WindowTheoreticalPeaks1 { get; private set; } = windowTheoreticalPeaks1;
    public IMzIntensityData WindowTheoreticalPeaks2 { get; private set; } = windowTheoreticalPeaks2;
    public IMzIntensityData WindowTheoreticalPeaksSum { get; private set; } = windowTheoreticalPeaksSum;
}
