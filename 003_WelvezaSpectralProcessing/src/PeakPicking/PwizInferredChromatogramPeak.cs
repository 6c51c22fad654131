using System;
using System.Linq;

namespace Welveza.SpectralProcessing.PeakPicking;

internal class PwizInferredChromatogramPeak : IInferredChromatogamPeak
{
    /// <summary>
    /// Built lazily from the first and last smoothed points and never reset, which holds because
    /// the chromatograms are read-only after construction.
    /// </summary>
    private SlopeIntercept _baselineEstimator;

    public PwizInferredChromatogramPeak(
        int startIndex,
        int endIndex,
        ITimeScanIntensityData chromatogram,
        ITimeScanIntensityData smoothedChromatogram,
        double retentionTimeStart,
        double retentionTimeEnd,
        double area,
        double rawArea,
        double backgroundArea,
        double height,
        double rawHeight,
        double fullWidthHalfMax,
        bool isFwhmDegenerate)
    {
        StartIndex = startIndex;
        EndIndex = endIndex;
        PeakChromatogram = chromatogram;
        SmoothedChromatogram = smoothedChromatogram;
        RetentionTimeStart = retentionTimeStart;
        RetentionTimeEnd = retentionTimeEnd;
        Area = area;
        RawArea = rawArea;
        BackgroundArea = backgroundArea;
        Height = height;
        RawHeight = rawHeight;
        FullWidthHalfMax = fullWidthHalfMax;
        IsFwhmDegenerate = isFwhmDegenerate;
        // Runs last because the baseline reads both chromatograms set above; it also caches the
        // baseline line in _baselineEstimator.
        SignalToNoise = GetSignalToNoise();
    }

    public static PwizInferredChromatogramPeak Create(
        PwizInferredChromatogramPeak firstPeak,
        PwizInferredChromatogramPeak secondPeak)
    {
        // The order matters: firstPeak's points come before secondPeak's, so the merged
        // chromatogram is time-ordered only if firstPeak is the earlier peak.
        var newChromatogram = firstPeak.PeakChromatogram.Concat(secondPeak.PeakChromatogram);
        var newSmoothedChromatogram = firstPeak.SmoothedChromatogram.Concat(secondPeak.SmoothedChromatogram);
        // Raw RT boundaries span the union.
        double newRetentionTimeStart = Math.Min(firstPeak.RetentionTimeStart, secondPeak.RetentionTimeStart);
        double newRetentionTimeEnd = Math.Max(firstPeak.RetentionTimeEnd, secondPeak.RetentionTimeEnd);
        // Areas add directly, so overlapping points between the two peaks are counted twice.
        double newArea = firstPeak.Area + secondPeak.Area;
        double newRawArea = firstPeak.RawArea + secondPeak.RawArea;
        // Keep the larger of the two background areas.
        double newBackgroundArea = Math.Max(firstPeak.BackgroundArea, secondPeak.BackgroundArea);
        double newHeight = Math.Max(firstPeak.Height, secondPeak.Height);
        // RawHeight is the height above the concatenated chromatogram's
        // minimum intensity.
        double newRawHeight = newHeight - newChromatogram.GetIntensities().Min();
        // FWHM is not recomputed when peaks are merged; the reported value
        // is the sum of the two constituent peaks' FWHM.
        double newFullWidthHalfMax = firstPeak.FullWidthHalfMax + secondPeak.FullWidthHalfMax;
        bool newIsFwhmDegenerate = firstPeak.IsFwhmDegenerate || secondPeak.IsFwhmDegenerate;
        // This new peak start should be the first start in the original chromatogram.
        int newStartIndex = Math.Min(firstPeak.StartIndex, secondPeak.StartIndex);
        // This new peak end should be the last end in the original chromatogram.
        int newEndIndex = Math.Max(firstPeak.EndIndex, secondPeak.EndIndex);

        return new PwizInferredChromatogramPeak(
            newStartIndex,
            newEndIndex,
            newChromatogram,
            newSmoothedChromatogram,
            newRetentionTimeStart,
            newRetentionTimeEnd,
            newArea,
            newRawArea,
            newBackgroundArea,
            newHeight,
            newRawHeight,
            newFullWidthHalfMax,
            newIsFwhmDegenerate);
    }

    public PwizInferredChromatogramPeak GetSlice(int startIndex, int endIndex)
    {
        // endIndex must lie inside the chromatogram and after startIndex, so a slice always holds
        // at least two points.
        if (endIndex >= PeakChromatogram.Length ||
            endIndex <= startIndex)
        {
            throw new ArgumentException("endIndex");
        }

        if (startIndex < 0 || startIndex >= endIndex)
        {
            throw new ArgumentException("startIndex");
        }

        // startIndex and endIndex are relative to this peak's own chromatogram, not the original
        // one.
        var newSlicedChromatogram = PeakChromatogram.GetSliceByIndex(startIndex, endIndex);
        var newSlicedSmoothedChromatogram = SmoothedChromatogram.GetSliceByIndex(startIndex, endIndex);

        // Retention time boundaries come from the sliced raw chromatogram.
        double newRetentionTimeStart = newSlicedChromatogram.FirstTime;
        double newRetentionTimeEnd = newSlicedChromatogram.LastTime;

        // The trapezoid area of the slice reflects the size of the peak.
        double newArea = newSlicedChromatogram.GetTrapezoidArea();
        double newRawArea = newArea;

        // Area that reflects how big the overall background is.
        double[] slicedIntenistyArray = newSlicedChromatogram.GetIntensities();

        double minimumPoint = slicedIntenistyArray.Min();
        // Apply the constant instrumental noise offset.
        newArea = newArea - minimumPoint;
        double newBackgroundArea = minimumPoint;
        double newApexHeight = newSlicedChromatogram.GetApexHeight();
        double newRawHeight = newApexHeight - minimumPoint;
        double newFullWidthHalfMax = newSlicedChromatogram.GetFullWidthHalfMax();
        // A freshly computed slice is always reported as non-degenerate regardless of what
        // GetFullWidthHalfMax found.
        bool newIsFwhmDegenerate = false;

        // The index range is relative to the passed in Peaks
        var newPeakStart = this.StartIndex + startIndex;

        // The index range is relative to the passed in Peaks
        var newPeakEnd = StartIndex + endIndex;

        PwizInferredChromatogramPeak newPeak = new(
            newPeakStart,
            newPeakEnd,
            newSlicedChromatogram,
            newSlicedSmoothedChromatogram,
            newRetentionTimeStart,
            newRetentionTimeEnd,
            newArea,
            newRawArea,
            newBackgroundArea,
            newApexHeight,
            newRawHeight,
            newFullWidthHalfMax,
            newIsFwhmDegenerate);

        return newPeak;
    }

    /// <summary>
    /// Slope is in intensity per index step, not per minute.
    /// </summary>
    public double GetBaselineSlope()
    {
        if (_baselineEstimator == null)
        {
            _baselineEstimator = SetupBaselineEstimator();
        }
        return _baselineEstimator.Slope;
    }

    public ITimeScanIntensityData PeakChromatogram { get; }
    public ITimeScanIntensityData SmoothedChromatogram { get; }
    public double RetentionTimeStart { get; }
    public double RetentionTimeEnd { get; }
    public double Area { get; }
    public double RawArea { get; }
    public double BackgroundArea { get; }
    public double Height { get; }
    public double RawHeight { get; }
    public double FullWidthHalfMax { get; }
    public bool IsFwhmDegenerate { get; }

    /// <summary>
    /// Signal to noise ratio acciented to the peak.
    /// </summary>
    public double SignalToNoise { get; }
    public int StartIndex { get; }
    public int EndIndex { get; }

    /// <summary>
    /// Line over point index: Slope per index, Intercept at index 0.
    /// </summary>
    private record SlopeIntercept(double Slope, double Intercept);

    private double GetSignalToNoise()
    {
        // Index 0 and the last index give the line's endpoint values, i.e. the first and last
        // smoothed intensities.
        double minimumBaseline = EstimateBaseline(0);
        int apexIndex = SmoothedChromatogram.GetApexIndex();
        double height = SmoothedChromatogram.GetIntensities()[apexIndex];
        double apexBaseline = EstimateBaseline(apexIndex);
        double lastBaseline = EstimateBaseline(PeakChromatogram.Length - 1);
        // Choose the smallest baseline that could be the noise level.
        double minBaseline = Math.Min(minimumBaseline, lastBaseline);
        // Height and baselines are both taken from the smoothed chromatogram, so the ratio is apex
        // rise over the baseline's rise at the apex. A flat baseline (equal end intensities) makes
        // the denominator zero, giving an infinite or NaN ratio rather than an exception.
        double signalToNoise = (height - minBaseline) / (apexBaseline - minBaseline);
        return signalToNoise;
    }

    private double EstimateBaseline(int index)
    {
        if (_baselineEstimator == null)
        {
            _baselineEstimator = SetupBaselineEstimator();
        }
        // y = mx + b
        double baseline = (_baselineEstimator.Slope * index) + _baselineEstimator.Intercept;
        return baseline;
    }

    private SlopeIntercept SetupBaselineEstimator()
    {
        double[] intensityArray = SmoothedChromatogram.GetIntensities();
        int x1 = 0;
        // The x range comes from the raw chromatogram's length but indexes the smoothed
        // intensities; both must have the same length or this reads the wrong point or throws.
        int x2 = PeakChromatogram.Length - 1;
        double y1 = intensityArray[x1];
        double y2 = intensityArray[x2];
        return GetSlopeIntercept(x1, x2, y1, y2);
    }

    private SlopeIntercept GetSlopeIntercept(double x1, double x2, double y1, double y2)
    {
        /* b is necessary to form the linear equation:
         * y = mx + b
         * You need slope (m)
         * m = (y2 - y1) / (x2 - x1)
         *
         * Then use one of the points
         * b = y1 - (m * x1)
        */

        // The baseline is estimated as the line connecting the first and last
        // points of the peak. When a peak lands on the edge for instance,
        // the baseline is given an artificially high estimate.
        double m = (y2 - y1) / (x2 - x1);
        double b = y1 - (m * x1);
        return new SlopeIntercept(m, b);
    }

    public override string ToString()
    {
        // Times are shown with two decimals, S/N with one and height rounded to a whole number.
        return $"{RetentionTimeStart:f2} min-{RetentionTimeEnd:f2} min ({SignalToNoise:f1} S/N) ({Height:f0} Intensity)";
    }
}
