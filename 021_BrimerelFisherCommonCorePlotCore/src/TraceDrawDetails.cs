namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// This class holds on to interim details that are gathered during the different parts of the
/// drawing process for a single trace. Info that doesn't need to be cached between draw calls, but does
/// need to be communicated between several methods in a drawing sequence should be placed here.
/// </summary>
internal class TraceDrawDetails
{
    /// <summary>
    /// Set in one drawing step and read in a later step of the same draw; it is not kept across
    /// draws.
    /// </summary>
    public bool HasOnlyNegativeGoingPeakLabels { get; set; }
}
