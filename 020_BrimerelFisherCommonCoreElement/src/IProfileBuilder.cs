/*
 * Holds simulation results, scan settings, resolving power and an intensity threshold for building
 * a profile; callers set mass limits and results, then ask for a centroider threshold.
 */
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element;

public interface IProfileBuilder
{
    SimulationResult[] Pattern { get; set; }
    bool ExponentialScan { get; set; }
    Range ScanDataRange { get; }
    int ResolvingPower { get; set; }
    double IntensityThresholdPercentTheoryInternal { get; set; }

    void SetResults(ProfileResult result);
    void SetMassLimits(double low, double high);
    double CalculateCentroinderThreshold();
}
