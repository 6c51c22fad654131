/*
 * Bundles trace scaling settings and segment limits as a mutable struct, so each assignment makes
 * an independent copy.
 */
namespace BrimerelFisher.CommonCore.PlotCore;

internal struct ScalingInformation
{
    // Parameters for trace
    public NormalMode _normalMode;
    public double _scaleBase;
    public double _scaleMaxPercent;
    public double _scaleMaximum;
    public double _scaleMinPercent;
    public double _scaleMinimum;
    public BaseMode baseMode;

    // Parameters for scanribbon
    public double _segmentMin, _segmentMax;
}
