/*
 * Holds six isotopic-validation settings under string keys in the ParametersBase store. The
 * constructor writes every value it is given, and EnsureDefaultValues supplies a default for each
 * of the same keys.
 */
namespace Welveza.SpectralProcessing.IsotopicValidation;


public class IsotopicValidationParameters : ParametersBase
{
    /// <summary>
    /// These strings are the keys passed to SetParameter, not the values themselves.
    /// </summary>
    public static string MaxPpmError = "MaxPpmError";
    public static string SubsPpmError = "SubsPpmError";
    public static string MinPeakInt = "MinPeakInt";
    public static string IntensityClusterTolerance = "IntensityClusterTolerance";
    public static string IntensityClusterMinFoundPeaksRatio = "IntensityClusterMinFoundPeaksRatio";
    public static string MaxAllowedIntensityScalar = "MaxAllowedIntensityScalar";

    public IsotopicValidationParameters(double maxPpmError, double subsPpmError, double minPeakInt, double intensityClusterTolerance = 0.35, double intensityClusterMinFoundPeaksRatio = 0.50, double maxAllowedIntensityScalar = 2)
    {
        SetParameter(MaxPpmError, maxPpmError, overwriteValue: true);
        SetParameter(SubsPpmError, subsPpmError, overwriteValue: true);
        SetParameter(MinPeakInt, minPeakInt, overwriteValue: true);

        SetParameter(IntensityClusterTolerance, intensityClusterTolerance, overwriteValue: true);
        SetParameter(IntensityClusterMinFoundPeaksRatio, intensityClusterMinFoundPeaksRatio, overwriteValue: true);
        SetParameter(MaxAllowedIntensityScalar, maxAllowedIntensityScalar, overwriteValue: true);
    }

    /// <summary>
    /// Uses the same keys, passing overwriteValue false where the constructor passes true. The
    /// defaults 0.35, 0.50 and 2 match the constructor's optional arguments; the ppm errors default
    /// to 10 and 4 and the minimum peak intensity to 100.
    /// </summary>
    public override void EnsureDefaultValues()
    {
        SetParameter(MaxPpmError, 10, overwriteValue: false);
        SetParameter(SubsPpmError, 4, overwriteValue: false);
        SetParameter(MinPeakInt, 100, overwriteValue: false);
        
        SetParameter(IntensityClusterTolerance, 0.35, overwriteValue: false);
        SetParameter(IntensityClusterMinFoundPeaksRatio, 0.50, overwriteValue: false);
        SetParameter(MaxAllowedIntensityScalar, 2, overwriteValue: false); 
    }
}
