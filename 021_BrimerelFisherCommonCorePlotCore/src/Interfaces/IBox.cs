/*
 * Declares an integer rectangle by its four edge coordinates.
 */
namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

public interface IBox
{
    int Left { get; set; }
    int Right { get; set; }
    int Top { get; set; }
    int Bottom { get; set; }
}
