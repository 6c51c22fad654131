/*
 * Lists paragraph text alignments: left, right, center or justified.
 */
namespace BrimerelFisher.CommonCore.PlotCore;

public enum PlotTextAlignment
{
    Left,
    Right,
    Center,
    Justify
}
