namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <remarks>
/// Just an interface to support DrawtextKeybased.
/// </remarks>
public interface IPeakPen
{
    /// <summary>
    /// Returns the pen for a peak index. Check IsInitialized before calling.
    /// </summary>
    PlotPen GetPen(int index);

    bool IsInitialized { get; }
}
