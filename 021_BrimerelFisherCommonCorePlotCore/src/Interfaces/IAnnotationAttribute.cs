namespace BrimerelFisher.CommonCore.PlotCore.Interfaces;

/// <summary>
/// Describes the properties that describe an annotation or "TextLabel"
/// </summary>
public interface IAnnotationAttribute
{
    /// <summary>
    /// The text of the annotation
    /// </summary>
    string AnnotationText { get; set; }

    /// <summary>
    /// Set to <b>true</b> if the endpoint of the pointer line is to be automatically placed at the top or bottom  edge of the
    /// label based upon label position.  If set to <b>false</b>, the endpoint is at the label X,Y anchor position.
    /// </summary>
    bool AutoPointerPlacement { get; set; }

    /// <summary>
    /// true if the text is to be boxed with a rectangle,false otherwise
    /// </summary>
    bool Boxed { get; set; }

    /// <summary>
    /// When true, existing annotations are cleared rather than this attribute being applied to one
    /// annotation.
    /// </summary>
    bool ClearAllAnnotations { get; set; }

    /// <summary>
    /// true if the annotation is a pointer
    /// </summary>
    bool IsPointer { get; set; }

    /// <summary>
    /// true if the annotation is to displayed just above the PlotChart.
    /// </summary>
    bool JustAboveTheGraph { get; set; }

    /// <summary>
    /// true will try not to overlap other labels
    /// </summary>
    bool LabelProtection { get; set; }

    /// <summary>
    /// Gets the color of the lines
    /// </summary>
    PlotColor LineColor { get; set; }

    /// <summary>
    /// Gets the thickness of the current pen using the standard MS measurement.
    /// </summary>
    float LineThickness { get; set; }

    /// <summary>
    /// true if the annotation is to be rotated vertically
    /// </summary>
    bool Rotated { get; set; }

    /// <summary>
    /// Gets how the textLabel text is anchored relative to its surrounding box.
    /// </summary>
    TextLabel.TextAlign TextAlignment { get; set; }

    /// <summary>
    /// Gets the color of the textLabel text.
    /// </summary>
    PlotColor TextColor { get; set; }

    /// <summary>
    /// How the annotation is anchored in the X direction
    /// </summary>
    XAnchor XAnchor { get; set; }

    /// <summary>
    /// How the annotation is anchored in the Y direction
    /// </summary>
    YAnchor YAnchor { get; set; }

    /// <summary>
    /// If <b>true</b> the element can be moved within its plot region by dragging it.
    /// </summary>
    bool Draggable { get; set; }

    /// <summary>
    /// If <b>true</b> the element can be selected by clicking on it.
    /// </summary>
    bool Selectable { get; set; }

    /// <summary>
    /// Elements describing individually formatted portions of the <see cref="AnnotationText"/>
    /// </summary>
    bool[] FormulaLine { get; set; }

    /// <summary>
    /// Whether or not to show in bold
    /// </summary>
    bool Bold { get; set; }
    /// <summary>
    /// whether or not to show in italic
    /// </summary>
    bool Italic { get; set; }

    /// <summary>
    /// Whether <see cref="FontSize"/> changes absolute or proportion with zoom level.
    /// </summary>
    FontScale FontScale { get; set; }

    /// <summary>
    /// The size of the font in points
    /// </summary>
    double FontSize { get; set; }

    /// <summary>
    /// The name of the font family
    /// </summary>
    string FontFamily { get; set; }

    /// <summary>
    /// Copies the attributes to another instance of this interface
    /// </summary>
    void CopyTo(IAnnotationAttribute that);
}
