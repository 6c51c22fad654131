namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

public interface ICompositeLabelsAndMarkers
{
    /// <summary>
    /// Specify a peak labler for the Old Peak Detect system.
    /// </summary>
    /// <remarks>
    /// Peak labelers are provided by software based upon VB Classic.
    /// </remarks>
    void SetPeakLabelBuilder(IPeakLabelBuilder peakLabelBuilder);

    /// <summary>
    /// Specify an annotation to be displayed.
    /// </summary>
    /// <remarks>
    /// Use for NeutralLossHighlighter
    /// </remarks>
    void SetAnnotation(TextLabel detectedAnnotation);

    /// <summary>
    /// The graph plot that these labels and markers belong to.
    /// </summary>
    GraphPlotBase PlotBase { get; }
}
