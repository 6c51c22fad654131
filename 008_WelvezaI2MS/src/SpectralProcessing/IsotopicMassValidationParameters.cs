
/*
 * Four named settings for the isotopic mass validator. The validator turns both ppm tolerances
 * into m/z as value × m/z × 1e-6 and widens each cluster ratio s to s·(1 + t)/(1 − t).
 */
namespace Welveza.I2MS.SpectralProcessing;
public class IsotopicMassValidationParameters : ParametersBase
{
    public IsotopicMassValidationParameters(double maxPpmError, double subsPpmError, double minPeakInt, double intensityClusterTolerance = 0.35) 
    {
        SetParameter(MaxPpmError, maxPpmError, true);
        SetParameter(SubsPpmError, subsPpmError, true);
        SetParameter(MinPeakInt, minPeakInt, true);
        SetParameter(IntensityClusterTolerance, intensityClusterTolerance, true);
    }

    public static string MaxPpmError = "MaxPpmError";
    public static string SubsPpmError = "SubsPpmError";
    public static string MinPeakInt = "MinPeakInt";
    public static string IntensityClusterTolerance = "IntensityClusterTolerance";

    /// <summary>
    /// Defaults are 10 and 4 ppm, an intensity floor of 100 and tolerance 0.35, passed with false
    /// where the constructor passes true.
    /// </summary>
    public override void EnsureDefaultValues()
    {
        SetParameter(MaxPpmError, 10, false);
        SetParameter(SubsPpmError, 4, false);
        SetParameter(MinPeakInt, 100, false);
        SetParameter(IntensityClusterTolerance, 0.35, false);
    }
}
