using System.Collections.Generic;
using System.ComponentModel;
using BrimerelFisher.CommonCore.Data;

namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Describes the features common to a GraphBase or XYGraphBase plotter.
/// </summary>
public interface IPlotterBase
{
    /// <summary>
    /// Gets or sets the floating point display precision
    /// </summary>
    [DefaultValue(2)]
    int Precision { get; set; }

    /// <summary>
    /// Gets a list of Trace Colors displayed with index position for each trace;
    /// </summary>
    List<PlotColor> TraceColors { get; set; }

    /// <summary>
    /// Gets a list of Trace Thicknesses displayed with index position for each trace;
    /// </summary>
    List<float> TraceThickness { get; set; }

    /// <summary>
    /// Gets a list of Trace DashStyles displayed with index position for each trace;
    /// </summary>
    List<PlotDashStyle> TraceDashStyle { get; set; }

    /// <summary>
    /// Gets or sets a flag indicating that normalization should use a specified value or not
    /// </summary>
    [DefaultValue(false)]
    bool FixedNormalization { get; set; }

    /// <summary>
    /// Gets or sets the value to use if FixedNormalization is true.
    /// </summary>
    [DefaultValue(100)]
    double FixedNormalizationValue { get; set; }

    /// <summary>
    /// If true, overlay multiple scans, otherwise just use the current (highest) scan.
    /// </summary>
    [DefaultValue(false)]
    bool Overlay { get; set; }

    /// <summary>
    /// Gets or sets the skew - the angle in which all other dimensions are drawn parallel with the Y axis.
    /// </summary>
    double Skew { get; set; }

    /// <summary>
    /// Gets or sets the Elevation - the angle in which the floor is rotated towards the viewer.
    /// </summary>
    double Elevation { get; set; }

    /// <summary>
    /// Gets or sets a flag indicating that a rectangle should be rendered behind the whole PlotChart, useful when making a high resolution TIFF for printing.
    /// </summary>
    bool DrawBackdrop { get; set; }

    /// <summary>
    /// If <b>true</b>, draw vertical text, otherwise normal
    /// </summary>
    [DefaultValue(false)]
    bool RotateText { get; set; }

    /// <summary>
    /// Gets or sets the Text to display on the X Axis.
    /// </summary>
    string XAxisName { get; set; }

    /// <summary>
    /// Gets or sets the Text to display on the Y Axis.
    /// </summary>
    string YAxisName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating how the intensity values will be normalized.
    /// </summary>
    /// <remarks>
    /// The normal mode determines the basic treatment of intensity
    /// Percent base means that even in the preview area, the PlotChart would use the data from
    /// the entire range to calculate one hundred percent to use.
    /// If the preview area changes, the 100% level may change as well.
    /// </remarks>
    NormalMode NormalMode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the method used to determine the base peak in each plot
    /// </summary>
    BaseMode BaseMode { get; set; }

    /// <summary>
    /// Gets or sets a value that controls autoscaling using percentages
    /// </summary>
    bool PercentYScale { get; set; }

    /// <summary>
    /// If <b>true</b> assume all traces have the same intensity.
    /// </summary>
    bool ScaleAllSame { get; set; }

    /// <summary>
    /// Places a text block in the given header position. The toTop and toBottom flags control where
    /// it is moved.
    /// </summary>
    void SetHeading(HeadingManager.HeaderPosition headerPosition, TextBlock textBlock, bool toTop, bool toBottom);

    /// <summary>
    /// The attributes on these members set how they appear in a property grid. A DefaultValue
    /// attribute does not set the value itself.
    /// </summary>
    [Category("Graph-Properties")]
    [Description("Box peak label text")]
    [DefaultValue(false)]
    [RefreshProperties(RefreshProperties.Repaint)]
    bool BoxText { get; set; }

    /// <summary>
    /// A percentage, so 5 hides labels for peaks below 5% of the base.
    /// </summary>
    [Category("Graph-Properties")]
    [Description("Threshold (%) for peak labels")]
    double LabelThreshold { get; set; }

    [Category("Graph-Properties")]
    [Description("Maximum label offset")]
    [DefaultValue(3.5)]
    double OffsetAmt { get; set; }

    [Category("Graph-Properties")]
    [Description("Flag: label permitted to be offset")]
    [DefaultValue(true)]
    bool IsOffset { get; set; }

    [Category("Graph-Properties")]
    [Description("Sets the color of automatic peak labeling text")]
    PlotColor ApexLabelTextColor { get; set; }

    [Category("Graph-Properties")]
    [Description("Color of automatic peak labeling joining lines and boxes")]
    PlotColor ApexLabelLineColor { get; set; }

    /// <summary>
    /// A default of zero gives the thinnest line.
    /// </summary>
    [Category("Graph-Properties")]
    [Description("Thickness of automatic peak labeling joining lines and boxes")]
    [DefaultValue(0)]
    float ApexLabelLineThickness { get; set; }

    [Category("Graph-Properties")]
    [Description("Smoothing of automatic peak labeling joining lines")]
    [DefaultValue(false)]
    bool ApexLabelJoiningLineSmoothed { get; set; }

    /// <summary>
    /// This description is the same text as the smoothing setting, but this property controls
    /// blending.
    /// </summary>
    [Category("Graph-Properties")]
    [Description("Smoothing of automatic peak labeling joining lines")]
    [DefaultValue(false)]
    bool ApexLabelJoiningLineBlended { get; set; }

    [Category("Graph-Properties")]
    [Description("smoothing (anti-alias) of connected line style traces.")]
    [DefaultValue(true)]
    bool SmoothConnectedLines { get; set; }
}
