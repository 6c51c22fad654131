/*
 * Pairs a trace id with the peak data for that trace.
 */
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore;

internal class TraceLabels
{
    public int TraceId { get; set; }

    public ICentroidStreamAccess Peaks { get; set; }
}
