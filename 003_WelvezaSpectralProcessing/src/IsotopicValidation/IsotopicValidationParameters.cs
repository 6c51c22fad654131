namespace Welveza.SpectralProcessing.IsotopicValidation;


/// <summary>
/// Named parameter set for isotope validation; the static strings are the keys used with
/// SetParameter.
/// </summary>
public class IsotopicValidationParameters : ParametersBase
{
    public static string MaxPpmError = "MaxPpmError";
    public static string SubsPpmError = "SubsPpmError";
    public static string MinPeakInt = "MinPeakInt";
    public static string IntensityClusterTolerance = "IntensityClusterTolerance";
    public static string IntensityClusterMinFoundPeaksRatio = "IntensityClusterMinFoundPeaksRatio";
    public static string MaxAllowedIntensityScalar = "MaxAllowedIntensityScalar";

    public IsotopicValidationParameters(double maxPpmError, double subsPpmError, double minPeakInt, double intensityClusterTolerance = 0.35, double intensityClusterMinFoundPeaksRatio = 0.50, double maxAllowedIntensityScalar = 2)
    {
        // Constructor values are forced in, overwriting anything already stored under these keys.
        SetParameter(MaxPpmError, maxPpmError, force: true);
        SetParameter(SubsPpmError, subsPpmError, force: true);
        SetParameter(MinPeakInt, minPeakInt, force: true);

        SetParameter(IntensityClusterTolerance, intensityClusterTolerance, force: true);
        SetParameter(IntensityClusterMinFoundPeaksRatio, intensityClusterMinFoundPeaksRatio, force: true);
        SetParameter(MaxAllowedIntensityScalar, maxAllowedIntensityScalar, force: true);
    }

    public override void EnsureDefaultValues()
    {
        // Non-forced defaults fill only keys that are still unset, so values set by the
        // constructor survive.
        SetParameter(MaxPpmError, 10, force: false);
        SetParameter(SubsPpmError, 4, force: false);
        SetParameter(MinPeakInt, 100, force: false);
        
        SetParameter(IntensityClusterTolerance, 0.35, force: false);
        SetParameter(IntensityClusterMinFoundPeaksRatio, 0.50, force: false);
        SetParameter(MaxAllowedIntensityScalar, 2, force: false); 
    }
}
