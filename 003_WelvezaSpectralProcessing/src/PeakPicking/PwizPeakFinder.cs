/*
 * Finds chromatographic peaks. The input is smoothed with the injected smoother, and its minimum
 * becomes the baseline. The trace is padded on both sides with baseline values, Gaussian-smoothed
 * by PwizGaussianSmoother, and the zero crossings of that result are paired into alternating
 * maxima and valleys that bracket candidate peaks. Each candidate's valley-to-valley span is
 * mapped back to the unpadded trace and measured for area, background, height and half-height
 * width. CleanUpPeaks then merges peaks that are adjacent, tail-like or too close. GetPeaks drops
 * peaks that fail the configured thresholds and returns the tallest ones, up to the configured
 * maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra.Double;
using Welveza.Tools;

namespace Welveza.SpectralProcessing.PeakPicking;

public class PwizPeakFinder : IPeakFinder
{
    private const int _switchLength = 2;

    private readonly IChromatogramSmoother _smoother;
    private readonly PeakPickingParameters _parameters;

    /// <summary>
    /// A null argument falls back to default PeakPickingParameters and to a Savitzky-Golay smoother
    /// with 3 points on each side and a quadratic fit.
    /// </summary>
    public PwizPeakFinder(PeakPickingParameters parameters = null, IChromatogramSmoother smoother = null) {
        _parameters = parameters ?? new PeakPickingParameters();
        _smoother = smoother ?? SavitzkyGolayFilter.Create(3, 2);
    }

    public IList<IInferredChromatogamPeak> GetPeaks(ITimeScanIntensityData chromatogram) {
        var fullData = chromatogram.GetFullData();
        return GetPeaks(fullData);
    }

    #region IPeakPicking Members

    /// <summary>
    /// Steps run in a fixed order: smooth, take the baseline, find raw peaks, merge them, filter
    /// them, then rank them by height. Both the smoothed and the original traces are passed on, so
    /// a peak's PeakChromatogram holds unsmoothed values.
    /// </summary>
    public IList<IInferredChromatogamPeak> GetPeaks(ITimeScanIntensityFullData originalChromatogram) {
        var chromatogram = _smoother.Smooth(originalChromatogram);
        // The baseline is the smallest smoothed intensity. Later it pads the trace and stands in
        // for any index outside the data.
        double baselineIntensity = chromatogram.Intensities.Any() ? chromatogram.Intensities.Min() : 0;

        var ret = new List<IInferredChromatogamPeak>();
        // An empty trace returns an empty list before anything can call Max on no data.
        if (chromatogram.Intensities.Length == 0) {
            return ret;
        }

        ICollection<PwizInferredChromatogramPeak> allPeaks = GetPeaksAux(chromatogram, originalChromatogram, baselineIntensity);

        allPeaks = CleanUpPeaks(allPeaks);

        double minSignalToNoise = _parameters.GetParameter<double>(PeakPickingParameters.MinSignalToNoise);
        double minHeight = _parameters.GetParameter<double>(PeakPickingParameters.MinPeakHeight);
        double minWidth = _parameters.GetParameter<double>(PeakPickingParameters.MinPeakWidth);
        double minPoints = _parameters.GetParameter<int>(PeakPickingParameters.MinTimePointsPerPeak);

        foreach (var currentPeak in allPeaks) {
            // A peak whose Height or Area is at most 2% of its RawHeight or RawArea is dropped. If
            // the raw value is zero, the ratio is NaN or infinite, and NaN fails the comparison,
            // so that peak is dropped too.
            double ratioHeight = currentPeak.Height / currentPeak.RawHeight;
            double ratioArea = currentPeak.Area / currentPeak.RawArea;
            if (ratioHeight > 0.02 && ratioArea > 0.02
                && currentPeak.SignalToNoise >= minSignalToNoise
                && currentPeak.Height >= minHeight
                && currentPeak.RetentionTimeEnd - currentPeak.RetentionTimeStart >= minWidth
                && currentPeak.PeakChromatogram.Length >= minPoints) {
                ret.Add(currentPeak);
            }
        }

        int maxNumOfPeaks = _parameters.GetParameter<int>(PeakPickingParameters.MaxNumberOfPeaks);
        // Ties in height keep their order from CleanUpPeaks, because OrderByDescending is a stable
        // sort.
        return ret.OrderByDescending(x => x.Height).Take(maxNumOfPeaks).ToList();
    }

    /// <summary>
    /// All indices in localMaxima and localMinima refer to the padded array. Each candidate's
    /// bounds are shifted back by halfWindowSize before GetPeak reads the smoothed trace.
    /// </summary>
    private List<PwizInferredChromatogramPeak> GetPeaksAux(ITimeScanIntensityFullData smoothed, ITimeScanIntensityFullData originalChromatogram, double baselineIntensity) {
        // Extend it in the front and end with twice the FWHM
        int fullWidthHalfMax = GetFullWidthHalfMax(smoothed.Intensities, baselineIntensity);
        // For example, a minimum width of 6 gives a width estimate of 18, so 36 baseline points
        // are added on each side.
        int halfWindowSize = fullWidthHalfMax * 2;

        // Set up the intensities
        IList<double> intensitiesWithWings = Enumerable.Repeat(baselineIntensity, halfWindowSize)
            .Concat(smoothed.Intensities)    // start, each direction twice FWHM
            .Concat(Enumerable.Repeat(baselineIntensity, halfWindowSize))
            .ToArray();

        // Smooth out the intensities
        IList<double> chrom2D = SmoothIntensities(fullWidthHalfMax, intensitiesWithWings, halfWindowSize);

        // Get the crosses
        var crosses = FindCrossPoints(chrom2D, threshold: 0f);
        IList<int> plusCrosses = crosses.plusCrosses;
        IList<int> negativeCrosses = crosses.negativeCrosses;

        // Find Peaks and Valleys
        var peaksAndValleys = FindPeaksAndValleys(chrom2D, intensitiesWithWings, plusCrosses, negativeCrosses);
        IList<int> localMaxima = peaksAndValleys.localMaxima;
        IList<int> localMinima = peaksAndValleys.localMinima;
        // With no maximum or no valley there is nothing to bracket, so no peaks are produced.
        if (!localMaxima.Any() || !localMinima.Any() || intensitiesWithWings == null || !intensitiesWithWings.Any())
            return new List<PwizInferredChromatogramPeak>();

        // Go through peak indices and get peaks
        var peaks = new List<PwizInferredChromatogramPeak>();
        for (int currentIndexPeak = 0; currentIndexPeak < localMaxima.Count; currentIndexPeak++) {
            int maximaIndex = localMaxima[currentIndexPeak];
            // This is the position in localMinima of the last valley at or before the maximum, or
            // 0 if every valley lies after it.
            int minimaLHIndex = Math.Max(getLhIndex(localMinima, maximaIndex), 0);

            int startPeakIndex, endPeakIndex;
            // With a single valley, the peak runs from the data start to that valley, or from the
            // valley to the data end, depending on which side of the first maximum the valley
            // lies.
            if (localMinima.Count == 1) {
                if (localMinima[0] > localMaxima[0]) {
                    startPeakIndex = 0;
                    endPeakIndex = localMinima[0];
                } else {
                    startPeakIndex = localMinima[0];
                    endPeakIndex = intensitiesWithWings.Count - 1;
                }
            } else if (localMinima[minimaLHIndex] > maximaIndex)
            {
                // This case is taken when even the first valley lies after this maximum.
                startPeakIndex = 0;
                endPeakIndex = 1;
            } else if (minimaLHIndex >= localMinima.Count - 1)
            {
                // This case is taken when the maximum lies past the last valley. The span then
                // runs to the last padded index.
                startPeakIndex = localMinima[minimaLHIndex - 1];
                endPeakIndex = intensitiesWithWings.Count - 1;
            } else {
                // In the usual case, the peak spans from the valley before the maximum to the next
                // valley.
                startPeakIndex = localMinima[minimaLHIndex];
                endPeakIndex = localMinima[minimaLHIndex + 1];
            }

            // Subtracting halfWindowSize turns padded indices into smoothed-trace indices. For
            // example, with 36 wing points, padded valleys at 50 and 90 give 13 and 54. An end
            // index past the data is allowed, because GetIntensityOrBaseline and GetTimeSlice
            // clamp it.
            int startBuffered = Math.Max(startPeakIndex - halfWindowSize - 1, 0); //0 is minimum data we care to send
            int endBuffered = endPeakIndex - halfWindowSize;

            PwizInferredChromatogramPeak peak = GetPeak(smoothed, originalChromatogram, baselineIntensity, startBuffered, endBuffered, halfWindowSize);
            peaks.Add(peak);
        }

        return peaks;
    }

    /// <summary>
    /// The level halfway between the highest point and the baseline is taken. The method walks
    /// outward from the highest point to the first sample on each side below that level, using the
    /// data ends if none is found, and returns three times that span, never less than 6. For
    /// example, a maximum at 10 with the first lower samples at 7 and 14 gives 7, so it returns 21.
    /// The caller must pass a non-empty list, because Max throws on an empty one.
    /// </summary>
    private int GetFullWidthHalfMax(IList<double> intensities, double baselineIntensity) {
        // Find max index
        int maxIndex = intensities.IndexOf(intensities.Max());

        // default
        int width = 6;

        if (maxIndex != -1) {
            double halfMaxLevel = (intensities[maxIndex] - baselineIntensity) / 2 + baselineIntensity;
            int leftHalfMaxIndex = 0;
            for (int i = maxIndex - 1; i >= 0; i--) {
                if (intensities[i] < halfMaxLevel) {
                    leftHalfMaxIndex = i;
                    break;
                }
            }

            int length = intensities.Count;
            int rightHalfMaxIndex = length - 1;
            for (int i = maxIndex + 1; i < length; i++) {
                if (intensities[i] < halfMaxLevel) {
                    rightHalfMaxIndex = i;
                    break;
                }
            }
            width = Math.Max(width, rightHalfMaxIndex - leftHalfMaxIndex);
        }

        return width * 3;
    }

    private IList<double> SmoothIntensities(int fwhm, IList<double> intensitiesWithWings, int widthDataWings) {
        // The kernel width is derived from the width estimate, not fixed. The weights are built,
        // inverted and trimmed at 0.5% of their maximum before smoothing the padded data.
        float sd = GetSd(fwhm);

        PwizGaussianSmoother pwizChrom2d = new PwizGaussianSmoother();
        pwizChrom2d.SetGaussWeights(sd, 2);
        pwizChrom2d.InvertWeights();
        pwizChrom2d.TrimWeightsByFracMax(0.005f);
        var chrom2D = pwizChrom2d.SmoothVect(intensitiesWithWings);
        return chrom2D;
    }

    /// <summary>
    /// Gets the first derivative using cubic splines.
    /// </summary>
    /// <param name="intensitiesWithWings">The chrom2D.</param>
    /// <returns></returns>
    private IList<double> GetFirstDerivative(IList<double> intensitiesWithWings) {
        DenseVector x = new DenseVector(intensitiesWithWings.ToArray());

        //First interpolate the cubic functions (unit is number of points)
        DenseVector xpoints = new DenseVector(x.Select((a, i) => (double)i).ToArray());

        // A natural cubic spline is fitted through the points, with the sample index as x. The
        // derivative is evaluated at each integer index, so slopes are in intensity per point.
        var spline = CubicSpline.InterpolateNatural(xpoints, x);

        xpoints.Select(spline.Interpolate);
        return xpoints.Select(spline.Differentiate).ToArray();
    }

    private float GetSd(int fwhm) {
        // 2.35482 is the ratio between a Gaussian's full width at half maximum and its standard
        // deviation, so a width of 18 gives a standard deviation of about 7.64.
        return fwhm / 2.35482f;
    }

    /// <summary>
    /// A crossing is recorded at j only when the next two values both sit on the other side of the
    /// threshold. For example, -1, 0.5, 0.2 is a plus cross at 0, but -1, 0.5, -0.1 is none. This
    /// keeps a one-point flicker from counting. Stopping at Count - 2 keeps j + 2 in range.
    /// </summary>
    private (IList<int> plusCrosses, IList<int> negativeCrosses) FindCrossPoints(IList<double> chrom2D, float threshold) {
        List<int> plusCrosses = new List<int>();
        List<int> negativeCrosses = new List<int>();
        for (int j = 0; j < chrom2D.Count - 2; j++) {
            if (chrom2D[j] < threshold) {
                if (SubList(chrom2D, j + 1, 2).All(value => value >= threshold)) {
                    plusCrosses.Add(j);
                }
            }
            if (chrom2D[j] > threshold) {
                if (SubList(chrom2D, j + 1, 2).All(value => value <= threshold)) {
                    negativeCrosses.Add(j);
                }
            }
        }

        return (plusCrosses, negativeCrosses);
    }

    /// <summary>
    /// The window is clamped to the list end, so it may yield fewer than count items.
    /// </summary>
    private IEnumerable<T> SubList<T>(IList<T> list, int start, int count) {
        int max = Math.Min(list.Count, start + count);
        for (int i = start; i < max; i++) {
            yield return list[i];
        }
    }

    /// <summary>
    /// Crossings are merged by index into one list. Only maxima are taken after plus crosses and
    /// only valleys after minus crosses, each search running up to the next crossing. Valleys are
    /// added at index 0 and at the last index where needed, so the valleys bracket the maxima. For
    /// example, crossings p5, m12, p20, m30 give maxima in [5,12) and [20,30), and valleys at 0, in
    /// [12,20), and at the end.
    /// </summary>
    private (IList<int> localMaxima, IList<int> localMinima) FindPeaksAndValleys(IList<double> chrom2D, IList<double> intensitiesWithWings, IList<int> plusCrosses, IList<int> negativeCrosses) {
        //The trick here is interleaving new values to alternate between pos and negative.

        List<int> localMaxima = new List<int>();
        List<int> localMinima = new List<int>();

        int negativeCounter = 0, negativeSize = negativeCrosses.Count;
        int positiveCounter = 0, positiveSize = plusCrosses.Count;
        var crosses = new List<KeyValuePair<int, char>>(); //index & +,-
        while (negativeCounter < negativeSize || positiveCounter < positiveSize) {
            KeyValuePair<int, char> cross;
            // A cross of the same sign as the last one kept is skipped, so the list strictly
            // alternates between 'p' and 'm'. A plus and a minus cross can never share an index,
            // because one needs a value below zero and the other a value above it.
            if (negativeCounter >= negativeSize || positiveCounter < positiveSize && plusCrosses[positiveCounter] < negativeCrosses[negativeCounter]) {
                if (crosses.Count != 0) {
                    if (crosses[crosses.Count - 1].Value == 'p') {
                        positiveCounter++;
                        continue;
                    }
                }
                cross = new KeyValuePair<int, char>(plusCrosses[positiveCounter++], 'p');
            } else {
                if (crosses.Count != 0) {
                    if (crosses[crosses.Count - 1].Value == 'm') {
                        negativeCounter++;
                        continue;
                    }
                }
                cross = new KeyValuePair<int, char>(negativeCrosses[negativeCounter++], 'm');
            }
            crosses.Add(cross);
        }
        // If the data starts on the rising side, or there are no crossings, index 0 serves as the
        // first valley.
        if (crosses.Count == 0 || crosses[0].Value == 'p') {
            localMinima.Add(0);
        }
        if (crosses.Count > 0) {
            for (int i = 0; i < crosses.Count - 1; i++) {
                char side = crosses[i].Value;
                if (side == 'p') { //Local Maxima
                    // The search starts from 0, so only positive chrom2D values can move the
                    // maximum. If none is found, the crossing index itself is used. The final
                    // crossing has no successor and adds nothing.
                    double max = 0;
                    int indexOfMax = crosses[i].Key;
                    for (int j = crosses[i].Key; j < crosses[i + 1].Key; j++) {
                        if (chrom2D[j] > max) {
                            max = chrom2D[j];
                            indexOfMax = j;
                        }
                    }
                    localMaxima.Add(indexOfMax);
                } else if (side == 'm') {
                    // Likewise, only negative values can move the valley off the crossing index.
                    double max = 0; //Local Minima
                    int indexOfMax = crosses[i].Key;
                    for (int j = crosses[i].Key; j < crosses[i + 1].Key; j++) {
                        if (chrom2D[j] < max) {
                            max = chrom2D[j];
                            indexOfMax = j;
                        }
                    }
                    localMinima.Add(indexOfMax);
                }
            }
            // Equal counts mean the last maximum has no closing valley, so the final padded index
            // is added as one.
            if (localMinima.Count == localMaxima.Count) {
                localMinima.Add(intensitiesWithWings.Count - 1);
            }
        }

        return (localMaxima, localMinima);
    }

    /// <summary>
    /// This returns the position of the last value at or below lookup. For example, with [0, 40,
    /// 80], a lookup of 60 has insertion point 2 and returns 1. A lookup below every value returns
    /// 0, and one past them all returns the last position.
    /// </summary>
    private static int getLhIndex(IList<int> values, int lookup) {
        int maximaIndex = BinarySearch(values, lookup);
        if (maximaIndex >= 0) {
            return maximaIndex;
        }
        maximaIndex = ~maximaIndex;

        if (maximaIndex >= values.Count) {
            return values.Count - 1;
        }
        if (maximaIndex < 1) {
            return 0;
        }
        return maximaIndex - 1;
    }

    /// <summary>
    /// Indices may fall outside the trace, where values count as baseline. widthDataWings is added
    /// to both half-height positions, so it cancels out of their difference, the reported width.
    /// </summary>
    private PwizInferredChromatogramPeak GetPeak(ITimeScanIntensityFullData chromatogram, ITimeScanIntensityFullData originalChromatogram, double baselineIntensity, int startIndex, int endIndex, int widthDataWings) {
        // The lower of the two end intensities sets a flat background for this peak.
        double minIntensityAtEnds = Math.Min(GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, startIndex), GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, endIndex));
        var peakIntensities = Enumerable.Range(startIndex, endIndex - startIndex + 1).Select(i => GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, i)).ToArray();

        //Get index of max intensity
        int maxIntensityIndex = startIndex;
        double maxIntensity = GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, startIndex);
        // The search for the highest point stops before endIndex, although the area includes it.
        for (int i = startIndex + 1; i < endIndex; i++) {
            if (GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, i) > maxIntensity) {
                maxIntensityIndex = i;
                maxIntensity = GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, i);
            }
        }

        //calculate areas
        double peakArea = GetAreaUnderCurve(peakIntensities);
        // This is the background area: each point capped at the lower end intensity and integrated
        // the same way as the peak.
        double backgroundArea = GetAreaUnderCurve(peakIntensities.Select(intensity => Math.Min(minIntensityAtEnds, intensity)));

        //calculate width
        double halfMax = maxIntensity - minIntensityAtEnds;
        // halfMax is the height above the end level. halfMaxHeight lies midway between that level
        // and the peak top.
        double halfMaxHeight = maxIntensity - halfMax / 2;

        int? leftHalfMaxIndex = null;
        for (int i = startIndex; i < maxIntensityIndex; i++) {
            // This finds the first step rising through halfMaxHeight before the maximum. The
            // right-side loop finds the first step falling through it after the maximum.
            if (GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, i) <= halfMaxHeight && GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, i + 1) > halfMaxHeight) {
                leftHalfMaxIndex = i;
                break;
            }
        }

        int? rightHalfMaxIndex = null;
        for (int i = maxIntensityIndex; i < endIndex; i++) {
            if (GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, i) >= halfMaxHeight && GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, i + 1) < halfMaxHeight) {
                rightHalfMaxIndex = i;
                break;
            }
        }

        double halfMaxMin;
        if (leftHalfMaxIndex == null) {
            // Without a crossing, the span edge stands in for the half-height point.
            halfMaxMin = startIndex + widthDataWings;
        } else {
            double percentAboveInt = (halfMaxHeight - GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, leftHalfMaxIndex.Value)) /
                  (GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, (leftHalfMaxIndex + 1).Value) - GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, leftHalfMaxIndex.Value));
            // This interpolates linearly between the two samples. For example, samples of 10 and
            // 30 around a level of 20 give a fraction of 0.5.
            halfMaxMin = (leftHalfMaxIndex.Value + percentAboveInt) + widthDataWings;
        }

        double halfMaxMax;
        if (rightHalfMaxIndex == null) {
            halfMaxMax = endIndex + widthDataWings;
        } else {
            double percentAboveInt = (GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, rightHalfMaxIndex.Value) - halfMaxHeight) /
                            (GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, rightHalfMaxIndex.Value) - GetIntensityOrBaseline(chromatogram.Intensities, baselineIntensity, (rightHalfMaxIndex + 1).Value));
            halfMaxMax = (rightHalfMaxIndex.Value + percentAboveInt) + widthDataWings;
        }

        // Both slices cover startIndex up to, but not including, endIndex, clamped to the trace.
        // The first comes from the unsmoothed data and the second from the smoothed data.
        ITimeScanIntensityData peakChromatogram = GetTimeSlice(originalChromatogram, startIndex, endIndex);
        ITimeScanIntensityData smoothedPeakChromatogram = GetTimeSlice(chromatogram, startIndex, endIndex);

        var times = peakChromatogram.GetTimes();

        // The last flag is true when either half-height crossing was not found.
        return new PwizInferredChromatogramPeak(startIndex, endIndex, peakChromatogram, smoothedPeakChromatogram, times.First(), times.Last(), peakArea - backgroundArea, peakArea, backgroundArea, halfMax, maxIntensity, halfMaxMax - halfMaxMin, leftHalfMaxIndex == null || rightHalfMaxIndex == null);
    }

    /// <summary>
    /// The clamped range is half-open, from start up to end exclusive. Scans are copied only when
    /// the source has them.
    /// </summary>
    private ITimeScanIntensityData GetTimeSlice(ITimeScanIntensityFullData chromatogram, int startIndex, int endIndex) {
        int start = Math.Max(0, startIndex);
        int end = Math.Min(chromatogram.Length, endIndex);

        double[] x = new double[end - start];
        double[] y = new double[end - start];
        int[] scans = null;
        Array.Copy(chromatogram.Times, start, x, 0, end - start);
        Array.Copy(chromatogram.Intensities, start, y, 0, end - start);
        if (chromatogram.Scans != null) {
            scans = new int[end - start];
            Array.Copy(chromatogram.Scans, start, scans, 0, end - start);
        }

        return new TimeScanIntensityData(x, scans, y, chromatogram.TraceType);
    }

    /// <summary>
    /// This is the trapezoid rule with unit spacing. For example, [2, 4, 2] gives 8 - 1 - 1 = 6. A
    /// single value or an empty sequence gives 0.
    /// </summary>
    private double GetAreaUnderCurve(IEnumerable<double> intensities) {
        bool first = true;
        double firstIntensity = 0;
        double lastIntensity = 0;
        double sumOfIntensity = 0;
        foreach (var currentIntensity in intensities) {
            if (first) {
                firstIntensity = currentIntensity;
                first = false;
            }

            lastIntensity = currentIntensity;
            sumOfIntensity += currentIntensity;
        }

        return sumOfIntensity - (firstIntensity / 2) - (lastIntensity / 2);
    }

    /// <summary>
    /// Any index outside the list reads as the baseline, so spans may run past either end of the
    /// data.
    /// </summary>
    private double GetIntensityOrBaseline(IList<double> intensities, double baselineIntensity, int index) {
        if (index < 0 || index >= intensities.Count) {
            return baselineIntensity;
        }
        return intensities[index];
    }

    #region BIN SEARCH

    // http://en.wikipedia.org/wiki/Binary_search_algorithm
    private static IntRange BinarySearch<TItem>(IList<TItem> items, Func<TItem, int> compareFunc) {
        // The first pass narrows toward the lowest index comparing equal, and the second toward
        // the highest. The result is a half-open range of matching items, which is empty at the
        // insertion point when nothing matches. The list must already be sorted to match
        // compareFunc.
        var ret = new IntRange(0, items.Count);
        // First search for the lowest index, and then for the highest
        foreach (bool side in new[] { true, false }) {
            int min = ret.Min;
            int max = ret.Max;
            while (min < max) {
                // search in the middle
                int mid = (min + max) / 2;

                // x = 1 : item[mid] comes after item we are looking for.
                // x = -1 : item[mid] comes before item we are looking for.
                // x = 0 : item[mid] is equal to the one we are looking for.
                int x = compareFunc(items[mid]);
                if (x == 0) {
                    // This is the one we are looking for
                    // Assign correct min or max
                    if (side) {
                        // look for start index, so need to search smaller indices
                        max = mid;
                    } else {
                        // look for end index, so need to search larger indices
                        min = mid + 1;
                    }
                } else if (x < 0) {
                    // Only unequal comparisons shrink ret. An equal one moves just the local
                    // bound, so matches stay inside ret.
                    min = mid + 1;
                    ret = new IntRange(min, ret.Max);
                } else {
                    max = mid;
                    ret = new IntRange(ret.Min, max);
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns the index of the item that has the same key. Negative if item was not found. Complement of 
    /// the current index represents what the new index would be if the item was added to the list.
    /// </summary>
    /// <typeparam name="TItem"></typeparam>
    /// <param name="items"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    private static int BinarySearch<TItem>(IList<TItem> items, TItem key) where TItem : IComparable {
        // For example, a key of 60 in [0, 40, 80] gives the empty range [2,2), so the method
        // returns ~2, which is -3. A key of 40 returns 1.
        IntRange range = BinarySearch(items, item => item.CompareTo(key));
        if (range.Max - range.Min == 0) {
            return ~range.Min;
        }
        return range.Min;
    }

    #endregion BIN SEARCH

    /// <summary>
    /// Peaks are walked in order of their first time. Each current peak absorbs following peaks
    /// until one stays separate, and only the merged results are returned. A following peak is
    /// merged whole when it ends within the minimum width of the current peak's start. It is also
    /// merged whole when it directly follows the current peak, is no taller, and looks like a tail.
    /// Otherwise, a following peak of that kind may lose tail-like leading pieces to the current
    /// peak, cut at the low points of its smoothed trace.
    /// </summary>
    private ICollection<PwizInferredChromatogramPeak> CleanUpPeaks(ICollection<PwizInferredChromatogramPeak> peaks) {
        double minPeakWidth = _parameters.GetParameter<double>(PeakPickingParameters.MinPeakWidth);
        double maxTailingSignalToNoise = _parameters.GetParameter<double>(PeakPickingParameters.MaxTailingSignalToNoise);

        IList<PwizInferredChromatogramPeak> newPeakList = peaks.OrderBy(x => x.PeakChromatogram.FirstTime).ToList();
        List<PwizInferredChromatogramPeak> cleanPeaks = new List<PwizInferredChromatogramPeak>();
        while (newPeakList.Any()) {
            PwizInferredChromatogramPeak currentPeak = newPeakList[0];
            newPeakList.RemoveAt(0);
            while (newPeakList.Any()) {
                // The first test compares the next peak's end time with the current peak's start
                // time.
                PwizInferredChromatogramPeak nextPeak = newPeakList[0];

                //Merge any peak that ends at the start of the current peak
                if (nextPeak.RetentionTimeEnd - currentPeak.RetentionTimeStart <= minPeakWidth) {
                    //Join peaks
                    currentPeak = PwizInferredChromatogramPeak.Create(currentPeak, nextPeak);
                    newPeakList.RemoveAt(0);
                } else if (Math.Abs(currentPeak.EndIndex - nextPeak.StartIndex) == 1
                           && nextPeak.Height <= currentPeak.Height) {
                    //if there is only one point in between the max and min of the peak
                    //then only include it if it is low signal to noise
                    var nextPeakIntensities = nextPeak.SmoothedChromatogram.GetIntensities();
                    // A whole next peak that is judged a tail is merged. The loop then continues,
                    // so the peak after it is also considered.
                    if (IsPeakTail(nextPeakIntensities, nextPeak.GetBaselineSlope(), nextPeak.SignalToNoise, maxTailingSignalToNoise)) {
                        currentPeak = PwizInferredChromatogramPeak.Create(currentPeak, nextPeak);
                        newPeakList.RemoveAt(0);
                        continue;
                    }


                    // Points where the spline slope turns from falling to rising mark low points
                    // where the next peak might be split.
                    var firstDerivative = GetFirstDerivative(nextPeakIntensities).ToArray();
                    var localMinima = GetLocalMinima(firstDerivative);
                    if (!localMinima.Any()) {
                        break;
                    }

                    // Each leading piece up to a low point is merged only while it looks like a
                    // tail. The first piece that does not stop the splitting.
                    for (int i = 0; i < localMinima.Count; i++) {
                        var currentSection = nextPeak.GetSlice(0, localMinima[i]);
                        if (IsPeakTail(currentSection.PeakChromatogram.GetIntensities(), currentSection.GetBaselineSlope(), currentSection.SignalToNoise, maxTailingSignalToNoise)) {
                            currentPeak = PwizInferredChromatogramPeak.Create(currentPeak, currentSection);
                            nextPeak = nextPeak.GetSlice(localMinima[i], nextPeak.PeakChromatogram.Length - 1);
                            if (nextPeak.PeakChromatogram.Length == 0) {
                                break;
                            }

                            // The remaining low points are shifted to stay relative to the trimmed
                            // peak. The split point is shared, so the offset is the section length
                            // minus one.
                            for (int j = 0; j < localMinima.Count; j++) {
                                localMinima[j] -= (currentSection.PeakChromatogram.Length - 1);
                            }
                        } else {
                            break;
                        }
                    }

                    // The trimmed remainder replaces the next peak, so the outer loop starts from
                    // it.
                    newPeakList[0] = nextPeak;
                    break;
                } else
                    break;
            }
            cleanPeaks.Add(currentPeak);
        }

        return cleanPeaks;
    }

    private IList<int> GetLocalMinima(IList<double> firstDerivative) {
        List<int> newList = new List<int>();
        if (firstDerivative.Count < 2) {
            return newList;
        }
        for (int i = 1; i < firstDerivative.Count - 1; i++) {
            // A point counts when the slope before it is not rising and the slope after it is not
            // falling, which marks a low point of the underlying curve. Fewer than three values
            // yield nothing.
            if (firstDerivative[i - 1] <= 0 && firstDerivative[i + 1] >= 0) {
                newList.Add(i);
            }
        }
        return newList;
    }

    private static int TrueCount(params bool[] array) {
        return array.Count(t => t);
    }

    /// <summary>
    /// A section counts as a tail when MathUtility.IndexOfMax puts its highest point at the first
    /// sample. It also counts as one when its signal-to-noise ratio is below the limit and its
    /// baseline slope is negative.
    /// </summary>
    private bool IsPeakTail(double[] intensities, double slope, double signalToNoise, double maxTailSignalToNoise) {
        int indexOfMax = MathUtility.IndexOfMax(intensities, x => x);

        if (indexOfMax == 0) {
            return true;
        }

        if (signalToNoise < maxTailSignalToNoise && slope < 0) {
            return true;
        }

        return false;
    }

    #endregion IPeakPicking Members
}
