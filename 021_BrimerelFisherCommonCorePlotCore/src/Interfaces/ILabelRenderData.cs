using System;

namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Collects data that describes the environment for rendering a label.
/// </summary>
/// <remarks>
/// Object parameter is ILabel.ClientData  here used for context.DrawString.
/// </remarks>
public interface ILabelRenderData
{
    /// <summary>
    /// Font and drawing context used to draw the label.
    /// </summary>
    PlotFont DrawFont { get; set; }
    IPlotRender Context { get; set; }

    /// <summary>
    /// Gets the margin in pixels between a point item and an adjacent elbow labeling character (Rainier: 3)
    /// </summary>
    int MarginPixels { get; }

    /// <summary>
    /// Gets the adjustment to a margin
    /// </summary>
    int MarginAdjustment { get; }

    /// <summary>
    /// Gets the adjustments from a peak center to a peak location.
    /// </summary>
    int PeakCenterAdjust { get; }
}
