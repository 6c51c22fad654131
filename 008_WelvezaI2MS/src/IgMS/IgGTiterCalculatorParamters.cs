/*
 * Declares the string keys for the titer calculator's settings and fills in defaults through
 * ParametersBase. The default windows abut (LC 22000 to 24200, standard 24200 to 24500, Fd 24500
 * to 30000) and are read only by CalculateTiter. CalculateTiter2 and CalculateTiter3 take their
 * windows as arguments and read at most the noise and cutoff keys.
 */
using TopDownProteomics;

namespace Welveza.I2MS.IgMS;

public class IgGTiterCalculatorParamters : ParametersBase
{
    public static string LCRegionLowMz = "LCRegionLowMz";
    public static string LCRegionHighMz = "LCRegionHighMz";
    public static string FdRegionLowMz = "FdRegionLowMz";
    public static string FdRegionHighMz = "FdRegionHighMz";
    public static string StdRegionLowMz = "StdRegionLowMz";
    public static string StdRegionHighMz = "StdRegionHighMz";

    public static string NoiseWindow = "NoiseWindow";
    public static string NosieRecalcDist = "NosieRecalcDist"; // How far it goes between recalcualting noise.

    public static string PercentCutOff = "PercentCutOff";

    public override void EnsureDefaultValues()
    {
        SetParameter(LCRegionLowMz, 22000, false);
        SetParameter(LCRegionHighMz, 24200, false);
        SetParameter(FdRegionLowMz, 24500, false);
        SetParameter(FdRegionHighMz, 30000, false);
        SetParameter(StdRegionLowMz, 24200, false);
        SetParameter(StdRegionHighMz, 24500, false);
        SetParameter(NoiseWindow, 1000, false);
        SetParameter(NosieRecalcDist, 1000, false);
        // A default of 0 percent makes the relative cutoff 0, so any positive intensity passes it.
        SetParameter(PercentCutOff, 0, false);
    }
}
