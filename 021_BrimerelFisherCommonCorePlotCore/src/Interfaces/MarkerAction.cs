/*
 * Lists marker operations: add, remove all or by range, or none.
 */
namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

public enum MarkerAction
{
    Add,
    RemoveAll,
    RemoveOverlappingRange,
    RemoveContainedInRange,

    /// <summary>
    /// No action.
    /// </summary>
    None
}
