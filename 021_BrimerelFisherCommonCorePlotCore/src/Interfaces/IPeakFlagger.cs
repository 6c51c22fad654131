namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Supports flagging of peaks
/// </summary>
public interface IPeakFlagger
{
    /// <summary>
    /// Chooses the pen for the flag character at index. The index is passed by reference, so the
    /// method may move it on.
    /// </summary>
    PlotPen GetDrawPen(PlotPen drawPen, char[] flagText, ref int index, int indexOfTallest, bool specialPenUsed);

    /// <summary>
    /// The pen used when no special flag applies.
    /// </summary>
    PlotPen RegularPen { get; }
}
