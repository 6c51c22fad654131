/*
 * Lists alignment of a string along a line: near, far or center.
 */
namespace BrimerelFisher.CommonCore.PlotCore;

public enum PlotStringAlignment
{
    Near,
    Far,
    Center
}
