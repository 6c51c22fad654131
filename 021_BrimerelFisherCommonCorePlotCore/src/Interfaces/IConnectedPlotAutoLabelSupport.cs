namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Allows a connected plot to expose methods for annotating on the fly, as the lines are drawn
/// </summary>
public interface IConnectedPlotAutoLabelSupport
{
    /// <summary>
    /// Allow the points in the trace property bag to calculate values to display
    /// </summary>
    void CreateAutomaticLabel(int lastPlottedX, int lastPlottedY, int lastApexY, int peakToLabel, ref int label, double intensity, bool negativePeak);
}
