/*
 * Lists what may be shown to the right of a trace.
 */
namespace BrimerelFisher.CommonCore.PlotCore;

public enum RightOfTrace
{
    Blank,
    Axis,
    Scaling,
    TraceTitle,
    ScanIndex
}
