/*
 * Lists linear gradient directions, with None meaning no gradient.
 */
namespace BrimerelFisher.CommonCore.PlotCore;

public enum PlotLinearGradientMode
{
    None,
    Horizontal,
    Vertical,
    Diagonal
}
