using System;

namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// A label placed in data coordinates, then converted to pixel X and Y for drawing.
/// </summary>
public interface ILabel
{
    /// <summary>
    /// Gets   Priority for drawing
    /// </summary>
    double Priority { get; set; }

    /// <summary>
    /// Gets or sets x - where to draw text
    /// </summary>
    int X { get; set; }

    /// <summary>
    /// Gets or sets y - where to draw text
    /// </summary>
    int Y { get; set; }

    /// <summary>
    /// Gets or sets flag to indicate if X ever negative
    /// </summary>
    bool HasNegatives { get; set; }

    /// <summary>
    /// Gets or sets a value indicating which part of the error bar the x value is anchored to
    /// </summary>
    XAnchor XAnchor { get; set; }

    /// <summary>
    /// Gets or sets a value indicating which part of the error bar the y value is anchored to.
    /// </summary>
    YAnchor YAnchor { get; set; }

    /// <summary>
    /// Gets or sets a value indicating if the label is above the PlotChart.
    /// </summary>
    bool AboveGraph { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether rectangle part of a "box" label should be drawn
    /// </summary>
    bool Boxed { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether label is to be drawn rotated
    /// </summary>
    bool Rotated { get; set; }

    /// <summary>
    /// Gets how far along the X axis the label would like to be drawn.
    /// </summary>
    double Position { get; set; }

    /// <summary>
    /// Gets how far along the Y axis the label would like to be drawn.
    /// </summary>
    double Intensity { get; set; }

    /// <summary>
    /// The pointer flags decide whether a line is drawn from the label to EndPosition and
    /// EndIntensity.
    /// </summary>
    bool HasPointerLine { get; set; }

    bool ValidPointerLine { get; set; }

    bool AutoPointerPlacement { get; set; }

    bool AutoPointerEndHeight { get; set; }

    /// <summary>
    /// Gets the end position of the pointer, if any.
    /// </summary>
    double EndPosition { get; set; }

    /// <summary>
    /// The end of the location where the pointer should end.  Can end up being equal to Intensity.
    /// </summary>
    double EndIntensity { get; set; }

    /// <summary>
    /// Pixel coordinates of the pointer end, filled in by Convert.
    /// </summary>
    int XEnd { get; set; }
    int YEnd { get; set; }

    /// <summary>
    /// The trace number associated with this annotation, a value of -1 means drawn onto the graph.
    /// </summary>
    int Trace { get; set; }

    /// <summary>
    /// When false, the label is skipped when labels are drawn.
    /// </summary>
    bool CanDraw { get; set; }

    /// <summary>
    /// Caller data passed on to the text drawing call.
    /// </summary>
    object ClientData { get; set; }

    /// <summary>
    /// If <b>true</b> the element can be moved within its plot region by dragging it.
    /// </summary>
    bool Draggable { get; set; }

    /// <summary>
    /// If <b>true</b> the element can be selected by clicking on it.
    /// </summary>
    bool Selectable { get; set; }

    /// <summary>
    /// When true, the pointer line is left out of collision tests.
    /// </summary>
    bool NoCollisionTestsOnPointerLine { get; set; }

    /// <summary>
    /// Returns whether the label clears an absolute intensity threshold.
    /// </summary>
    bool PassesThreshold(double absoluteThreshold);

    /// <summary>
    /// Convert from arbitrary coordinate systems to screen pixel coordinates
    /// </summary>
    void Convert(double intensityToPixel, double startIntensity, int bottom, double positionToPixel, double startRange, int left, Amplify amplify);

    /// <summary>
    /// The annotation group that owns this label.
    /// </summary>
    IAnnotations Parent { get; set; }
}
