/*
 * Registers default limits for chromatogram peak picking under string keys through the base
 * class's SetParameter.
 */
namespace Welveza.SpectralProcessing.PeakPicking;

/// <summary>
/// Limits a picked chromatogram peak must meet. The static strings are parameter keys.
/// </summary>
public class PeakPickingParameters : ParametersBase
{
    public static string MinSignalToNoise = "MinSignalToNoise";
    public static string MinPeakHeight = "MinPeakHeight";
    public static string MinPeakWidth = "MinPeakWidth";
    public static string MinTimePointsPerPeak = "MinTimePointsPerPeak";
    public static string MaxNumberOfPeaks = "MaxNumberOfPeaks";
    public static string MaxTailingSignalToNoise = "MaxTailingSignalToNoise";

    /// <summary>
    /// Height and width default to 0.0, at least three time points make a peak, and at most 100
    /// peaks are kept.
    /// </summary>
    public override void EnsureDefaultValues()
    {
        SetParameter(MinSignalToNoise, 3.0, false);
        SetParameter(MinPeakHeight, 0.0, false);
        SetParameter(MinPeakWidth, 0.0, false);
        // This default and the next one are set as ints, the others as doubles.
        SetParameter(MinTimePointsPerPeak, 3, false);
        SetParameter(MaxNumberOfPeaks, 100, false);
        SetParameter(MaxTailingSignalToNoise, 5.0, false);
    }
}
