/*
 * Holds read-only settings for extracting a chromatogram: the trace type, optional m/z ranges and
 * scan filter rules, all fixed at construction.
 */
namespace Welveza.SpectralProcessing;

public class ChromatogramParameters : IChromatogramParameters
{
    
    /// <summary>
    /// Overloads given an MS level wrap it in a new ScanFilterRules, defaulting to level 1;
    /// MzRanges stays unassigned here.
    /// </summary>
    public ChromatogramParameters(ChromatogramTraceType traceType, int msLevel = 1)
    {
        TraceType = traceType;
        ScanFilter = new ScanFilterRules(msLevel);
    }
    
    public ChromatogramParameters(Range<double>[] mzRanges, ChromatogramTraceType traceType, int msLevel = 1)
    {
        MzRanges = mzRanges;
        TraceType = traceType;
        ScanFilter = new ScanFilterRules(msLevel);
    }

    /// <summary>
    /// Overloads given filter rules store them as passed; here an omitted filter leaves ScanFilter
    /// null.
    /// </summary>
    public ChromatogramParameters(ChromatogramTraceType traceType, IScanFilterRules? scanFilter = null)
    {
        TraceType = traceType;
        ScanFilter = scanFilter;
    }
    
    public ChromatogramParameters(Range<double>[] mzRanges, ChromatogramTraceType traceType, IScanFilterRules scanFilter)
    {
        MzRanges = mzRanges;
        TraceType = traceType;
        ScanFilter = scanFilter;
    }
    public Range<double>[] MzRanges { get; }
    public ChromatogramTraceType TraceType { get; }
    public IScanFilterRules? ScanFilter { get; }
}
