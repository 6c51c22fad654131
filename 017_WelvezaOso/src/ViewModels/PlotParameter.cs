/*
 * Choices of quantity to plot, such as Slope, Charge, Mass or Lifetime.
 */
namespace Welveza.Oso.ViewModels
{
    public enum PlotParameter
    {
        Slope,
        RawCharge,
        Charge,
        mz,
        Mass,
        Lifetime,
        ScanNumber,
        RSquared,
        FcDistanceMz,
        FcDistanceDa
    }
}
