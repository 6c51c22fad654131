/*
 * Turns the FT peaks of one transient into single-ion records. For each peak it builds a STORI
 * plot, optionally frequency-corrects it, fits segments, and keeps the ion only if its segment
 * passes the time-of-death, time-of-birth and slope limits. Both ProcessTransient overloads run
 * this same per-peak path in GetSingleIon: one in parallel into a concurrent bag with progress and
 * cancellation, the other sequentially with results wrapped as SingleIon. When shoulder filtering
 * is on, frequency-corrected ions lying inside a stronger neighbour's correction window are
 * dropped. Rejections are counted through the optional threshold aggregator.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welveza.I2MS.Transients.Segmentation;
using Welveza.Tools;

namespace Welveza.I2MS.Transients;

/// <summary>
/// All fields are set once in the constructor. The segment creator and section processor are shared
/// by every iteration of the parallel overload, so they are called concurrently there.
/// </summary>
public class StoriTransientProcessor : ITransientProcessor
{
    private readonly Parameters _parameters;
    /// <summary>
    /// Optional; when it is null, every rejection count in this class is skipped through the
    /// null-conditional calls.
    /// </summary>
    private readonly IThresholdAggregator? _aggregator;
    private readonly HeavisideMatrix _matrix;
    private readonly ISegmentCreator _segmentCreator;
    private readonly HeavisideSectionProcessor _processor;

    /// <summary>
    /// Picks the segment creator from the UseSlrSegmentCreator flag. Both creators and the section
    /// processor receive the same parameters and aggregator, so their threshold events land in one
    /// place. The matrix is handed straight to the section processor.
    /// </summary>
    public StoriTransientProcessor(Parameters parameters, HeavisideMatrix matrix, IThresholdAggregator? aggregator = null)
    {
        _parameters = parameters;
        _aggregator = aggregator;
        _matrix = matrix;
        if (parameters.GetParameter<bool>(Parameters.UseSlrSegmentCreator))
        {
            _segmentCreator = new SlrSegmentCreator(_parameters, _aggregator);
        }
        else
        {
            _segmentCreator = new SegmentCreator(_parameters, _aggregator);
        }

        _processor = new HeavisideSectionProcessor(_matrix, _parameters, _aggregator);
    }

    /// <summary>
    /// Runs GetSingleIon for every peak through TaskUtility and gathers the non-null results in a
    /// ConcurrentBag, so the output order is not the peak order. The shoulder filter, when enabled,
    /// then runs once on a list copy of the bag.
    /// </summary>
    public IReadOnlyCollection<ISingleIon> ProcessTransient(int storiGroupId, TransientInfo transientInfo, ParallelOptions po, IProgress<double>? progress = null, CancellationToken token = default)
    {
        // The parameters are read once per call and passed down, so GetSingleIon does no lookups
        // per peak.
        double minTimeOfDeath = _parameters.GetParameter<double>(Parameters.MinimumTimeOfDeath);
        double maxTimeOfBirth = _parameters.GetParameter<double>(Parameters.MaximumTimeOfBirth);
        double slopeThreshold = _parameters.GetParameter<double>(Parameters.SlopeThreshold);
        double snrThreshold = _parameters.GetParameter<double>(Parameters.SignalToNoiseThreshold);
        bool fcCorrection = _parameters.GetParameter<bool>(Parameters.FcCorrection);
        bool filterShoulderPeaks = _parameters.GetParameter<bool>(Parameters.FcFilterShoulderPeaks);
        bool usePythonFilter = _parameters.GetParameter<bool>(Parameters.UsePythonRepresentativePeakFilter);

        ConcurrentBag<ISingleIon> bag = new ConcurrentBag<ISingleIon>();
        // Shared by all iterations of the parallel loop, so it is only changed through
        // Interlocked.
        int progressCount = 0;
        progress?.Report(0d);

        TaskUtility.RunParallelOrSerialForEach<FTPeak>(transientInfo.Peaks, po, (peak, state) =>
        {
            // Asks the loop to stop when cancellation is requested, but the current peak is still
            // processed. State may be null, which the null-conditional call allows for.
            if (token.IsCancellationRequested)
            {
                state?.Break();
            }

            ISingleIon? singleIon = GetSingleIon(storiGroupId, peak, transientInfo, snrThreshold, fcCorrection, minTimeOfDeath, maxTimeOfBirth, slopeThreshold);
            if (singleIon != null)
            {
                bag.Add(singleIon);
            }
        }, count =>
        {
            if (progress != null)
            {
                Interlocked.Increment(ref progressCount);
                // The per-peak pass fills only the first half of the progress range. For example,
                // with 200 peaks, the 100th callback reports 100 / 200 / 2 = 0.25, and the last
                // reports 0.5. The value 1 is reported only after any filtering.
                progress.Report((double)progressCount / transientInfo.Peaks.Count / 2d);
            }
        }, token);

        if (filterShoulderPeaks)
        {
            List<ISingleIon> withoutShoulders = CreateWithoutShouldersPeaks(bag.ToList(), usePythonFilter);
            progress?.Report(1d);
            // The filtered list keeps the order of CreateWithoutShouldersPeaks: ions that were not
            // frequency-corrected first, then the corrected ones that survived.
            return withoutShoulders;
        }

        progress?.Report(1d);
        // The bag itself is returned, so callers receive the private StoriPeakSingleIon instances
        // rather than SingleIon copies.
        return bag;
    }

    /// <summary>
    /// Sequential counterpart of the parallel overload with the same filters and order of steps. It
    /// has no progress reporting or cancellation, and it keeps the peak order.
    /// </summary>
    public IEnumerable<ISingleIon> ProcessTransient(int storiGroupId, TransientInfo transientInfo)
    {
        double minTimeOfDeath = _parameters.GetParameter<double>(Parameters.MinimumTimeOfDeath);
        double maxTimeOfBirth = _parameters.GetParameter<double>(Parameters.MaximumTimeOfBirth);
        double slopeThreshold = _parameters.GetParameter<double>(Parameters.SlopeThreshold);
        double snrThreshold = _parameters.GetParameter<double>(Parameters.SignalToNoiseThreshold);
        bool fcCorrection = _parameters.GetParameter<bool>(Parameters.FcCorrection);
        bool filterShoulderPeaks = _parameters.GetParameter<bool>(Parameters.FcFilterShoulderPeaks);
        bool usePythonFilter = _parameters.GetParameter<bool>(Parameters.UsePythonRepresentativePeakFilter);

        // Sized for the case where every peak yields an ion.
        List<ISingleIon> singleIons = new List<ISingleIon>(transientInfo.Peaks.Count);
        for (int index = 0; index < transientInfo.Peaks.Count; index++)
        {
            ISingleIon? singleIon = GetSingleIon(storiGroupId, transientInfo.Peaks[index], transientInfo, snrThreshold, fcCorrection, minTimeOfDeath, maxTimeOfBirth, slopeThreshold);
            if (singleIon != null)
            {
                singleIons.Add(singleIon);
            }
        }

        if (filterShoulderPeaks)
        {
            singleIons = CreateWithoutShouldersPeaks(singleIons, usePythonFilter);
        }

        // Each kept ion is wrapped in a new SingleIon, so callers never see the private
        // StoriPeakSingleIon type.
        return Tools.CollectionExtensions.Select<ISingleIon, SingleIon>(singleIons, ion => new SingleIon(ion));
    }

    /// <summary>
    /// Gates one peak in a fixed order: SNR, STORI construction, optional frequency correction,
    /// segment fit, then time-of-death, time-of-birth and slope. Each failing gate returns null.
    /// Most gates record a ThresholdEvent when an aggregator is present.
    /// </summary>
    private ISingleIon? GetSingleIon(int storiGroupId, FTPeak peak, TransientInfo transientInfo, double snrThreshold, bool fcCorrection, double minTimeOfDeath, double maxTimeOfBirth, double slopeThreshold)
    {
        // The gate uses the FT peak's own SNR, before any STORI is built. For example, with the
        // default threshold 3.0, a peak of SNR 2.9 is dropped and one of SNR 3.0 goes on.
        if (peak.SNR < snrThreshold)
        {
            _aggregator?.Increment(ThresholdEvent.FailedSegmentSignalToNoiseCutoff, 1);
            return null;
        }

        // A null from ComputeStori drops the peak without counting any event here.
        StoriPlot? storiPlot = _processor.ComputeStori(peak, transientInfo);
        if (storiPlot == null)
        {
            return null;
        }

        try
        {
            if (fcCorrection)
            {
                // Only the plot, the first item of the returned tuple, is kept.
                storiPlot = _processor.FrequencyCorrectStori(storiPlot, peak, transientInfo).Item1;
            }
        }
        catch (CorrectionWidthException)
        {
            // A failed correction width check drops only this peak and is counted. Any other
            // exception from the correction propagates to the caller.
            _aggregator?.Increment(ThresholdEvent.FailedCorrectionWidthCheck, 1);
            return null;
        }

        // ComputeStori has already been checked for null, so this can only trigger when the
        // correction returned a null plot.
        if (storiPlot == null)
        {
            throw new Exception("Must have a real STORI plot after frequency correction.");
        }

        // Segment creation gets 0.5 for uncorrected plots and 0 for frequency-corrected ones.
        double offset = 0.5;
        if (storiPlot.WasFrequencyCorrectionPerformed)
        {
            offset = 0d;
        }

        // The returned StoriPeak carries its own plot and FT peak. The code below uses those
        // rather than the inputs, because segment creation may hand back different instances.
        StoriPeak storiPeak = _segmentCreator.CreateStoriSegments(peak, storiPlot, offset);
        StoriPlot segmentedPlot = storiPeak.StoriPlot;
        FTPeak ftPeak = storiPeak.FTPeak;
        // Derived from the segmented plot's length. For example, 512 points over a 0.5 s
        // acquisition gives 1024 points per second.
        double pointsPerSecond = segmentedPlot.Data.Length / transientInfo.AcquisitionTime;
        double pointTime = transientInfo.GetPtTime(segmentedPlot.Data.Length);

        // The segment creator takes its rate, maximum and acquisition time as float, so these
        // values are narrowed here.
        LinearSegment? segment = _segmentCreator.get_single_ion_segment(storiGroupId, transientInfo, storiPeak, (float)pointsPerSecond, ftPeak.SNR, (float)storiPeak.StoriMax, (float)transientInfo.AcquisitionTime, pointTime);
        if (segment == null)
        {
            return null;
        }

        // The segment's start and stop indices are turned into times by multiplying by the point
        // time. For example, Stop = 300 with a point time of 0.001 gives a time of death of 0.3.
        double timeOfBirth = segment.Start * pointTime;
        double timeOfDeath = segment.Stop * pointTime;
        double slope = segment.GetRealSlope(transientInfo, pointTime);

        // Set only when both frequency-correction bounds exist, as their width (high minus low).
        double? frequencyCorrectionMzDistance = null;
        if (storiPeak.StoriPlot.FrequencyCorrectHighMz.HasValue && storiPeak.StoriPlot.FrequencyCorrectLowMz.HasValue)
        {
            frequencyCorrectionMzDistance = storiPeak.StoriPlot.FrequencyCorrectHighMz.Value - storiPeak.StoriPlot.FrequencyCorrectLowMz.Value;
        }

        // The ion is built before the time checks, so the aggregator can record it with the
        // failure that rejects it. The inverse injection time defaults to 1 when no injection time
        // is known; for example, 0.25 s gives 4.
        StoriPeakSingleIon singleIon = new StoriPeakSingleIon(storiGroupId, transientInfo.ScanNumber, ftPeak.IonNumber, ftPeak.Mz, slope, storiPeak,
            segment.RSquared, timeOfBirth, timeOfDeath, false,
            transientInfo.InjectionTimeInSeconds.HasValue ? 1d / transientInfo.InjectionTimeInSeconds.Value : 1d,
            frequencyCorrectionMzDistance);

        // The checks are exclusive. An ion that dies too early is counted only for that, even if
        // it was also born too late, and the slope is checked only when both time checks pass.
        if (timeOfDeath < minTimeOfDeath)
        {
            _aggregator?.Increment(ThresholdEvent.FailedMinimumTimeOfDeath, singleIon, 1);
        }
        else if (timeOfBirth > maxTimeOfBirth)
        {
            _aggregator?.Increment(ThresholdEvent.FailedMaximumTimeOfBirth, singleIon, 1);
        }
        else
        {
            // Compares the real slope from GetRealSlope with the threshold. For example, with the
            // default 150000, a slope of 149999 is rejected and counted.
            if (slope < slopeThreshold)
            {
                _aggregator?.Increment(ThresholdEvent.FailedMinimumSlope, singleIon, 1);
                return null;
            }

            return singleIon;
        }

        // Reached only when one of the two time checks failed.
        return null;
    }

    /// <summary>
    /// Splits the ions into frequency-corrected STORI ions and all others. Only the corrected ones
    /// are filtered, and the result is the others followed by the corrected ones that remain.
    /// </summary>
    private List<ISingleIon> CreateWithoutShouldersPeaks(List<ISingleIon> ions, bool implementRepresentativePeakFcShoulderFilter)
    {
        List<ISingleIon> otherPeaks = new List<ISingleIon>(ions.Count);
        List<StoriPeakSingleIon> fcPeaks = new List<StoriPeakSingleIon>(ions.Count);

        int count = ions.Count;
        for (int index = 0; index < count; index++)
        {
            ISingleIon ion = ions[index];
            // Only ions whose plot was frequency-corrected take part in the shoulder test. Every
            // other ion, including other ISingleIon types, passes through untouched.
            if (ion is StoriPeakSingleIon storiIon && storiIon.StoriPeak.StoriPlot.WasFrequencyCorrectionPerformed)
            {
                fcPeaks.Add(storiIon);
            }
            else
            {
                otherPeaks.Add(ion);
            }
        }

        // The flags line up with fcPeaks by index. They must be computed before the removal call,
        // which shrinks fcPeaks in place.
        bool[] representativePeaks = SetRepresentativePeaks(implementRepresentativePeakFcShoulderFilter, fcPeaks);
        IncrementRemovedPossibleFcShoulder(implementRepresentativePeakFcShoulderFilter, fcPeaks, representativePeaks);
        // Union also drops duplicate elements under default equality.
        return otherPeaks.Union<ISingleIon>(fcPeaks).ToList();
    }

    /// <summary>
    /// Marks each corrected peak as representative or not by comparing it with its list neighbours,
    /// walking outward from it on both sides. Neighbours here are list positions, not m/z order.
    /// </summary>
    private bool[] SetRepresentativePeaks(bool implementRepresentativePeakFcShoulderFilter, List<StoriPeakSingleIon> fcPeaks)
    {
        bool[] representativePeaks = new bool[fcPeaks.Count];
        for (int current = 0; current < fcPeaks.Count; current++)
        {
            // The current peak is reset to true even if an earlier pair cleared it as a neighbour,
            // so a flag reflects the later comparisons made around that position.
            representativePeaks[current] = true;
            for (int previous = current - 1; previous >= 0; previous--)
            {
                SetIsRepresentativePeak(fcPeaks, representativePeaks, current, previous, implementRepresentativePeakFcShoulderFilter);
                // The walk stops at the first pair that clears either flag. Peaks further out are
                // not compared with this one in that direction.
                if (!representativePeaks[current] || !representativePeaks[previous])
                {
                    break;
                }
            }

            // The forward walk repeats the same test against later positions. It also starts from
            // the current flag as left by the backward walk, so a peak cleared going backward is
            // never compared forward.
            for (int next = current + 1; next < fcPeaks.Count; next++)
            {
                SetIsRepresentativePeak(fcPeaks, representativePeaks, current, next, implementRepresentativePeakFcShoulderFilter);
                if (!representativePeaks[current] || !representativePeaks[next])
                {
                    break;
                }
            }
        }

        return representativePeaks;
    }

    /// <summary>
    /// Compares two corrected peaks by whether each one's m/z falls inside the other's [low, high]
    /// correction window, and clears the flag of the weaker one. With the filter flag on, overlap
    /// in either direction clears the lower-SNR peak. With it off, a peak is cleared only when its
    /// own m/z lies inside the stronger peak's window.
    /// </summary>
    private void SetIsRepresentativePeak(List<StoriPeakSingleIon> fcPeaks, bool[] representativePeaks, int index1, int index2, bool implementRepresentativePeakFcShoulderFilter)
    {
        StoriPeak first = fcPeaks[index1].StoriPeak;
        StoriPeak second = fcPeaks[index2].StoriPeak;
        double firstSnr = first.FTPeak.SNR;
        double firstMz = first.FTPeak.Mz;
        // The null-forgiving operators rely on every peak here having both correction bounds.
        // Value throws InvalidOperationException if either is missing.
        double firstLowMz = first.StoriPlot.FrequencyCorrectLowMz!.Value;
        double firstHighMz = first.StoriPlot.FrequencyCorrectHighMz!.Value;
        double secondSnr = second.FTPeak.SNR;
        double secondMz = second.FTPeak.Mz;
        double secondLowMz = second.StoriPlot.FrequencyCorrectLowMz!.Value;
        double secondHighMz = second.StoriPlot.FrequencyCorrectHighMz!.Value;
        // The bounds are inclusive. An m/z exactly equal to the low or high bound counts as
        // inside.
        bool firstOutsideSecond = firstMz < secondLowMz || firstMz > secondHighMz;
        bool secondOutsideFirst = secondMz < firstLowMz || secondMz > firstHighMz;

        if (implementRepresentativePeakFcShoulderFilter)
        {
            if (!firstOutsideSecond || !secondOutsideFirst)
            {
                // On equal SNR the second peak is cleared. For example, first m/z 500.00 with SNR
                // 10 and second m/z 500.05 with SNR 20 and window [500.00, 500.10]: first lies
                // inside second, so the first is cleared.
                if (firstSnr < secondSnr)
                {
                    representativePeaks[index1] = false;
                    return;
                }

                representativePeaks[index2] = false;
            }
        }
        else if (firstSnr < secondSnr)
        {
            if (!firstOutsideSecond)
            {
                // Without the filter flag, the weaker first peak is cleared only when its m/z sits
                // inside the stronger second peak's window.
                representativePeaks[index1] = false;
            }
        }
        else if (!secondOutsideFirst)
        {
            // This covers first SNR greater than or equal to second. The second is cleared only
            // when its m/z sits inside the first peak's window.
            representativePeaks[index2] = false;
        }
    }

    /// <summary>
    /// Removes the rejected corrected peaks from fcPeaks in place and counts them as
    /// RemovedPossibleFcShoulder. Removal is collected first and applied after the scan, so the
    /// indices used for the flags stay valid while looping.
    /// </summary>
    private void IncrementRemovedPossibleFcShoulder(bool implementRepresentativePeakFcShoulderFilter, List<StoriPeakSingleIon> fcPeaks, bool[] representativePeaks)
    {
        List<StoriPeakSingleIon> toRemove = new List<StoriPeakSingleIon>(fcPeaks.Count);
        // With the filter flag on, a non-representative peak is removed only when it lies inside
        // the window of some representative peak with a strictly higher SNR. Other
        // non-representative peaks are kept.
        if (implementRepresentativePeakFcShoulderFilter)
        {
            for (int index = 0; index < fcPeaks.Count; index++)
            {
                if (representativePeaks[index])
                {
                    continue;
                }

                bool isShoulder = false;
                float mz = fcPeaks[index].StoriPeak.FTPeak.Mz;
                float snr = fcPeaks[index].StoriPeak.FTPeak.SNR;
                for (int other = 0; other < fcPeaks.Count; other++)
                {
                    if (!representativePeaks[other])
                    {
                        continue;
                    }

                    float otherSnr = fcPeaks[other].StoriPeak.FTPeak.SNR;
                    double otherLowMz = fcPeaks[other].StoriPeak.StoriPlot.FrequencyCorrectLowMz!.Value;
                    double otherHighMz = fcPeaks[other].StoriPeak.StoriPlot.FrequencyCorrectHighMz!.Value;
                    // The m/z and SNR are float here, and the inclusive window bounds match the
                    // test in SetIsRepresentativePeak.
                    if (mz >= otherLowMz && mz <= otherHighMz && snr < otherSnr)
                    {
                        isShoulder = true;
                        // One event per removed peak. The break stops the search at the first
                        // representative peak that covers it.
                        _aggregator?.Increment(ThresholdEvent.RemovedPossibleFcShoulder, 1);
                        break;
                    }
                }

                if (isShoulder)
                {
                    toRemove.Add(fcPeaks[index]);
                }
            }
        }
        else
        {
            // With the filter flag off, every non-representative peak is removed unconditionally.
            for (int index = 0; index < fcPeaks.Count; index++)
            {
                if (!representativePeaks[index])
                {
                    toRemove.Add(fcPeaks[index]);
                }
            }

            // Counted in a single increment equal to the number of cleared flags. That number
            // matches the count of peaks added to toRemove.
            _aggregator?.Increment(ThresholdEvent.RemovedPossibleFcShoulder, representativePeaks.Count(isRepresentative => !isRepresentative));
        }

        foreach (StoriPeakSingleIon peak in toRemove)
        {
            // List.Remove drops the first element equal to the peak.
            fcPeaks.Remove(peak);
        }
    }

    /// <summary>
    /// Builds the matrix from the half width and target STORI size, with defaults of 50 and 512.
    /// </summary>
    public static HeavisideMatrix BuildMatrix(Parameters parameters)
    {
        int frequencyHalfWidth = parameters.GetParameter<int>(Parameters.FrequencyHalfWidth);
        int targetStoriSize = parameters.GetParameter<int>(Parameters.TargetStoriSize);
        // Vectorization is applied only where the CPU runs SSE4.1; elsewhere the scalar code runs.
        bool vectorize = parameters.GetParameter<bool>(Parameters.Vectorize) && System.Runtime.Intrinsics.X86.Sse41.IsSupported;

        return HeavisideMatrix.Build(targetStoriSize, frequencyHalfWidth, vectorize);
    }

    /// <summary>
    /// Labels a STORI plot's shape from its fitted linear segments, using only their slopes,
    /// lengths and count.
    /// </summary>
    public class StoriPlotClassifier
    {
        private double _minimumSlope;
        /// <summary>
        /// Used only to derive the minimum segment length in GetShape; it defaults to 512 points.
        /// </summary>
        private int _storiLength;

        public StoriPlotClassifier(double minimumSlope, int storiLength = 512)
        {
            _minimumSlope = minimumSlope;
            _storiLength = storiLength;
        }

        /// <summary>
        /// Trims short first and last segments, then decides the shape by how many segments remain
        /// and how their slopes compare. Slopes are compared after scaling by the acquisition
        /// duration; with a positive duration this gives the same order as the raw slopes. Counts
        /// or patterns that match no rule give Other.
        /// </summary>
        public StoriPlotShape GetShape(IList<LinearSegment> segments, double acquisitionDuration)
        {
            List<LinearSegment> segmentList = segments.ToList();
            if (segmentList.Count == 0)
            {
                // Only an empty input gives Unknown. If trimming empties the list, the result is
                // Other.
                return StoriPlotShape.Unknown;
            }

            // Fifteen percent of the STORI length, truncated. For example, 0.15 × 512 = 76.8 gives
            // 76 points.
            int minimumLength = (int)(0.15 * _storiLength);
            // The first and last segments are checked separately. A single short segment is
            // removed by the first check, and the count check guards the second.
            if (segmentList[0].Length < minimumLength)
            {
                segmentList.RemoveAt(0);
            }

            if (segmentList.Count > 0 && segmentList[segmentList.Count - 1].Length < minimumLength)
            {
                segmentList.RemoveAt(segmentList.Count - 1);
            }

            // One remaining segment gives ZeroSignal or NoDecay, depending only on whether its
            // scaled slope is below the minimum.
            if (segmentList.Count == 1)
            {
                LinearSegment only = segmentList[0];
                if (IsSlopeZero(only, acquisitionDuration))
                {
                    return StoriPlotShape.ZeroSignal;
                }

                return StoriPlotShape.NoDecay;
            }

            if (segmentList.Count == 2)
            {
                LinearSegment first = segmentList[0];
                LinearSegment second = segmentList[1];
                // A flat start followed by a sloped segment gives DecayProduct. Two segments with
                // a rising slope and no flat start fall through to Other.
                if (IsSlopeZero(first, acquisitionDuration) && !IsSlopeZero(second, acquisitionDuration))
                {
                    return StoriPlotShape.DecayProduct;
                }

                // A falling slope gives CompleteDecay only when the drop ends flat from a non-flat
                // start. Otherwise it gives PartialDecay.
                if (first.Slope > second.Slope)
                {
                    if (!IsSlopeZero(first, acquisitionDuration) && IsSlopeZero(second, acquisitionDuration))
                    {
                        return StoriPlotShape.CompleteDecay;
                    }

                    return StoriPlotShape.PartialDecay;
                }
            }
            else if (segmentList.Count == 3)
            {
                LinearSegment first = segmentList[0];
                LinearSegment second = segmentList[1];
                LinearSegment third = segmentList[2];
                // A flat first segment longer than the minimum length gives DecayProduct, whatever
                // the later slopes are.
                if (IsSlopeZero(first, acquisitionDuration) && first.Length > minimumLength)
                {
                    return StoriPlotShape.DecayProduct;
                }

                // Strictly falling slopes give CompleteDecay only when the first two are non-flat
                // and the third is flat. Otherwise they give PartialDecay.
                if (first.Slope * acquisitionDuration > second.Slope * acquisitionDuration && second.Slope * acquisitionDuration > third.Slope * acquisitionDuration)
                {
                    if (!IsSlopeZero(first, acquisitionDuration) && !IsSlopeZero(second, acquisitionDuration) && IsSlopeZero(third, acquisitionDuration))
                    {
                        return StoriPlotShape.CompleteDecay;
                    }

                    return StoriPlotShape.PartialDecay;
                }

                if (first.Slope * acquisitionDuration > second.Slope * acquisitionDuration && second.Slope * acquisitionDuration < third.Slope * acquisitionDuration)
                {
                    // If the third slope is within 5% of the second (second × 1.05 >= third), the
                    // rise is treated as noise and the shape as a partial decay. For example, with
                    // second slope 100 and third slope 104, 105 >= 104, so PartialDecay.
                    if (second.Slope * acquisitionDuration + second.Slope * acquisitionDuration * 0.05 >= third.Slope * acquisitionDuration)
                    {
                        return StoriPlotShape.PartialDecay;
                    }

                    return StoriPlotShape.Complex;
                }
            }
            else if (segmentList.Count > 3)
            {
                // For more than three segments, any step where the next slope exceeds the previous
                // one by more than 5% makes the shape Complex. For example, 100 then 106 gives
                // Complex, while 100 then 105 does not.
                for (int index = 1; index < segmentList.Count; index++)
                {
                    if (segmentList[index - 1].Slope * acquisitionDuration + segmentList[index - 1].Slope * acquisitionDuration * 0.05 < segmentList[index].Slope * acquisitionDuration)
                    {
                        return StoriPlotShape.Complex;
                    }
                }

                return StoriPlotShape.PartialDecay;
            }

            // Reached by two segments whose slope does not fall, by three segments matching no
            // pattern, and by a list emptied by trimming.
            return StoriPlotShape.Other;
        }

        /// <summary>
        /// A slope counts as zero when its value scaled by the acquisition time is below the
        /// minimum. For example, slope 1000 over 0.5 gives 500, which is zero against a minimum of
        /// 1000.
        /// </summary>
        private bool IsSlopeZero(LinearSegment segment, double acquisitionTime)
        {
            return segment.Slope * acquisitionTime < _minimumSlope;
        }
    }

    /// <summary>
    /// Parameter keys are public static strings passed to GetParameter. The defaults for the keys
    /// are set in EnsureDefaultValues.
    /// </summary>
    public class Parameters : ParametersBase
    {
        /// <summary>
        /// Sets the default value for every key declared below.
        /// </summary>
        public override void EnsureDefaultValues()
        {
            base.SetParameter(RSquaredThreshold, 0.996, false);
            base.SetParameter(DurationThreshold, 0.42, false);
            // Compared with the segment's time of death (stop index times point time) in
            // GetSingleIon.
            base.SetParameter(MinimumTimeOfDeath, 0.2, false);
            // Compared with the segment's time of birth (start index times point time). A later
            // birth is rejected and counted.
            base.SetParameter(MaximumTimeOfBirth, 0.1, false);
            base.SetParameter(SlopeCv, 0.2, false);
            // Compared with GetRealSlope in GetSingleIon. An ion with a lower slope is rejected
            // and counted.
            base.SetParameter(SlopeThreshold, 150000, false);
            // In GetSingleIon this threshold is compared with the FT peak's SNR before any STORI
            // plot is built.
            base.SetParameter(SignalToNoiseThreshold, 3.0, false);
            base.SetParameter(FrequencyHalfWidth, 50, false);
            base.SetParameter(TargetStoriSize, 512, false);
            base.SetParameter(HeavySideSuppress, true, false);
            base.SetParameter(MaxModelPeakWidth, 10, false);
            base.SetParameter(ModelCorrectWidth, 100, false);
            base.SetParameter(HeavySideCorrectionFactor, 0.2, false);
            base.SetParameter(UpdateHzMz, true, false);
            base.SetParameter(KinkLength, 30, false);
            base.SetParameter(SegmentsMaxStepdowns, 5, false);
            base.SetParameter(AgressiveSegmentFiltering, true, false);
            base.SetParameter(UseStoriPlotClassifier, false, false);
            base.SetParameter(Vectorize, true, false);
            // Off by default, so GetSingleIon skips frequency correction unless it is enabled. The
            // shoulder filter then has no corrected ions to act on.
            base.SetParameter(FcCorrection, false, false);
            base.SetParameter(FcSelectiveCorrection, true, false);
            base.SetParameter(FcKinkLength, 50, false);
            base.SetParameter(FcUseAdaptiveAlgorithm, true, false);
            base.SetParameter(FcFilterShoulderPeaks, true, false);
            base.SetParameter(RemovePossibleTransitions, true, false);
            base.SetParameter(UsePythonRepresentativePeakFilter, true, false);
            // Off by default, so the constructor chooses SegmentCreator rather than
            // SlrSegmentCreator.
            base.SetParameter(UseSlrSegmentCreator, false, false);
            base.SetParameter(MaxDeviationSlr, 100000.0, false);
            base.SetParameter(HalfLengthSlr, 25, false);
            base.SetParameter(GoldenPointSlr, 35, false);
        }

        public Parameters()
        {
        }

        [CadmiumParameter(Name = "r² Threshold", Description = "The minimum r² cutoff for the linear regression of a segment.", Type = typeof(float), DecimalPlaces = 7)]
        public static string RSquaredThreshold = "RSquaredThreshold";

        [CadmiumParameter(Name = "Duration Threshold", Description = "The minimum length of a segment of a STORI plot that can be considered a viable segment (ratio of transient length 0-1).", Type = typeof(float), DecimalPlaces = 2)]
        public static string DurationThreshold = "DurationThreshold";

        [CadmiumParameter(Name = "Minimum Time Of Death", Description = "The end of the best segment must be after this point.", Type = typeof(double), DecimalPlaces = 2)]
        public static string MinimumTimeOfDeath = "MinimumTimeOfDeath";

        [CadmiumParameter(Name = "Maximum Time Of Birth", Description = "The start of the best segment must be before this point.", Type = typeof(double), DecimalPlaces = 2)]
        public static string MaximumTimeOfBirth = "MaximumTimeOfBirth";

        [CadmiumParameter(Name = "Slope Cv", Description = "Used when detecting m to n transitions in segment creation. This is the tolerance in slopes allowable for determining if a transition (multi-ion or +1 ion event) occurred.", Type = typeof(float), DecimalPlaces = 2)]
        public static string SlopeCv = "SlopeCv";

        [CadmiumParameter(Name = "Slope Threshold", Description = "The minimum slope. If a slope is below this, it’s considered to be 0, or it’s charge undeterminable.", Type = typeof(double), DecimalPlaces = 2)]
        public static string SlopeThreshold = "SlopeThreshold";

        /// <summary>
        /// The description speaks of a segment SNR. The gate in GetSingleIon reads this key against
        /// the FT peak's SNR.
        /// </summary>
        [CadmiumParameter(Name = "Signal To Noise Threshold", Description = "The minimum signal to noise for a segment to be viable. This is not the same as the peak signal to noise! It's peak SNR multiplied by the fraction of the STORI max that can be attributed to the segment.", Type = typeof(double))]
        public static string SignalToNoiseThreshold = "SignalToNoiseThreshold";

        [CadmiumParameter(Name = "Frequency Half Width", Description = "The number of points on either side of the corrected FT peak after suppression and apex correction.", Type = typeof(int))]
        public static string FrequencyHalfWidth = "FrequencyHalfWidth";

        [CadmiumParameter(Name = "Target Stori Size", Description = "The number of time point samples for the STORI plot.", Type = typeof(int))]
        public static string TargetStoriSize = "TargetStoriSize";

        [CadmiumParameter(Name = "Heavy Side Suppress", Description = "Turns on interference suppression for the FT section before convolution.", Type = typeof(bool))]
        public static string HeavySideSuppress = "HeavySideSuppress";

        [CadmiumParameter(Name = "Maximum Model Peak Width", Description = "The maximum width of the model peak, for interference reduction in FT suppression. A cutoff to ensure the model peak won't get too wide.", Type = typeof(int))]
        public static string MaxModelPeakWidth = "MaxModelPeakWidth";

        [CadmiumParameter(Name = "Model Correct Width", Description = "The width on either side of the FT peak apex to try and correct.", Type = typeof(int))]
        public static string ModelCorrectWidth = "ModelCorrectWidth";

        [CadmiumParameter(Name = "Heavy Side Correction Factor", Description = "The scaling that the FT section is 'corrected'. The upper bound for the magnitude of FT section within +/ SinCorrectWidth is set to (1 + this factor) of the magnitude of the peak model envelope.", Type = typeof(double), DecimalPlaces = 2)]
        public static string HeavySideCorrectionFactor = "HeavySideCorrectionFactor";

        [CadmiumParameter(Name = "Update Frequency and m/z", Description = "If enabled, updates the frequency and m/z after FT section shifting and correction.", Type = typeof(bool))]
        public static string UpdateHzMz = "UpdateHzMz";

        [CadmiumParameter(Name = "Kink Length", Description = "Determines the size of a bilinear kernel for kink determination. The bilinear 2nd derivative of the Stori plot is obtained by the convolution of the STORI plot with the kernel. Kinks are the local optima of the 2nd derivative.", Type = typeof(int))]
        public static string KinkLength = "KinkLength";

        [CadmiumParameter(Name = "Segments Max Stepdowns", Description = "How many negative slope kinks to keep during filtering (picks the Top N highest to keep). This avoids small negative kinks leading to a more complex segment analysis.", Type = typeof(int))]
        public static string SegmentsMaxStepdowns = "SegmentsMaxStepdowns";

        [CadmiumParameter(Name = "Agressive Segment Filtering", Description = "Flag to determine if non conforming segments should be thrown away aggressively.", Type = typeof(bool))]
        public static string AgressiveSegmentFiltering = "AgressiveSegmentFiltering";

        [CadmiumParameter(Name = "Use Stori Plot Classifier", Description = "Flag to turn on additional STORI plot classification (for use in downstream processing).", Type = typeof(bool))]
        public static string UseStoriPlotClassifier = "UseStoriPlotClassifier";

        [CadmiumParameter(Name = "Vectorize", Description = "Apply vectorization optimizations if processor is capable of running the Sse41 instruction set.", Type = typeof(bool))]
        public static string Vectorize = "Vectorize";

        [CadmiumParameter(Name = "Apply Frequency Correction", Description = "Apply frequency correction to Stori processing.", Type = typeof(bool))]
        public static string FcCorrection = "FcCorrection";

        [CadmiumParameter(Name = "Frequency Correction Selective Correction", Description = "Apply frequency correction to Stori processing only if it is needed.", Type = typeof(bool))]
        public static string FcSelectiveCorrection = "FcSelectiveCorrection";

        [CadmiumParameter(Name = "Frequency Correction Kink Length", Description = "Determines the size of a bilinear kernel for kink determination. The bilinear 2nd derivative of the Stori plot is obtained by the convolution of the STORI plot with the kernel. Kinks are the local optima of the 2nd derivative.", Type = typeof(int))]
        public static string FcKinkLength = "FcKinkLength";

        [CadmiumParameter(Name = "Frequency Correction Use Adaptive Algorithm", Description = "Flag to use an adaptive algorithm to handle data sets with different amount of frequency correction.", Type = typeof(bool))]
        public static string FcUseAdaptiveAlgorithm = "FcUseAdaptiveAlgorithm";

        [CadmiumParameter(Name = "Frequency Correction Filter Shoulder Peaks", Description = "Flag to optionally remove shoulder peaks found during frequency correction.", Type = typeof(bool))]
        public static string FcFilterShoulderPeaks = "FcFilterShoulderPeaks";

        [CadmiumParameter(Name = "Remove Possible Transitions", Description = "Flag to optionally remove possible transitions found with another segment (e.g. 1 to 2 or 2 to 3).", Type = typeof(bool))]
        public static string RemovePossibleTransitions = "RemovePossibleTransitions";

        /// <summary>
        /// In this class, true selects the rule where overlap in either direction clears the
        /// lower-SNR peak, followed by removal only under a stronger representative's window.
        /// </summary>
        [CadmiumParameter(Name = "Use Python Representative Peak Filter", Description = "Filter shoulders based using python representative peak filter", Type = typeof(bool))]
        public static string UsePythonRepresentativePeakFilter = "UsePythonRepresentativePeakFilter";

        [CadmiumParameter(Name = "Use Slr Segment Creator", Description = "Use the SLR Segment Creator instead of the default Segment Creator", Type = typeof(bool))]
        public static string UseSlrSegmentCreator = "UseSlrSegmentCreator";

        [CadmiumParameter(Name = "Max Deviation Slr", Description = "Max Deviation for SLR Segment Creator", Type = typeof(double))]
        public static string MaxDeviationSlr = "MaxDeviationSlr";

        [CadmiumParameter(Name = "Half Length Slr", Description = "Half Length for SLR Segment Creator", Type = typeof(int))]
        public static string HalfLengthSlr = "HalfLengthSlr";

        [CadmiumParameter(Name = "Golden Point Slr", Description = "Golden Point index for SLR Segment Creator", Type = typeof(int))]
        public static string GoldenPointSlr = "GoldenPointSlr";
    }

    /// <summary>
    /// The ion record produced by GetSingleIon. It keeps the StoriPeak so the shoulder filter can
    /// read each peak's correction window, SNR and m/z.
    /// </summary>
    private class StoriPeakSingleIon : ISingleIon, IMzSlope, IHasMz
    {
        public StoriPeakSingleIon(int storiGroupId, int scanNumber, int ionNumber, double mz, double slope, StoriPeak storiPeak, double? rSquared = null, double? timeOfBirth = null, double? timeOfDeath = null, bool isMultiIonProduct = false, double inverseInjectionTime = 1d, double? frequencyCorrectionMzDistance = null)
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
            FrequencyCorrectionMzDistance = frequencyCorrectionMzDistance;
            StoriPeak = storiPeak;
        }

        public int StoriGroupId { get; }

        public int ScanNumber { get; }

        public int IonNumber { get; }

        public double Mz { get; }

        public double Slope { get; }

        public double? TimeOfBirth { get; }

        public double? TimeOfDeath { get; }

        /// <summary>
        /// Settable, unlike most of the other values, which are fixed at construction.
        /// </summary>
        public double? RSquared { get; set; }

        public bool IsMultiIonProduct { get; set; }

        public double InverseInjectionTimeSeconds { get; }

        public double? FrequencyCorrectionMzDistance { get; }

        /// <summary>
        /// Settable. The shoulder filter reads the plot's correction flag and bounds through it, so
        /// it must not be left null.
        /// </summary>
        public StoriPeak StoriPeak { get; set; }
    }
}
