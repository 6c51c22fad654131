using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore.Renderers;

/// <summary>
/// Represents a rendering item for drawing figures with customizable appearance.
/// </summary>
public record FastFigureRender : RenderItem
{
    /// <summary>
    /// Gets or sets the brush of the render item. (from realtive to parent Clip)
    /// </summary>
    public PlotBrush? Brush { get; internal set; }

    /// <summary>
    /// Gets or sets the pen of the render item. (from realtive to parent Clip)
    /// </summary>
    public IPlotPen? Pen { get; set; }

    /// <summary>
    /// Gets or sets the points of the render item. (from realtive to parent Clip)
    /// </summary>
    public PlotPoint[]? Points { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to stroke the render item as a brush.
    /// </summary>
    public bool StrokeAsBrush { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to close the render item's figure.
    /// </summary>
    public bool CloseFigure { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="FastFigureRender"/> class.
    /// </summary>
    public FastFigureRender() { }
}

/// <summary>
/// Represents a renderer for a tile.
/// </summary>
public record TileRender : RenderItem
{
    /// <summary>
    /// Gets the brush for the tile.
    /// </summary>
    public required PlotSolidColorBrush Brush { get; init; }

    /// <summary>
    /// Gets the points for the tile. (from realtive to parent Clip)
    /// </summary>
    public required PlotPoint[] Points { get; init; }

    /// <summary>
    /// Gets the pen for the tile.
    /// </summary>
    public required PlotPen Pen { get; init; }
}

/// <summary>
/// Represents a section marker render item.
/// </summary>
public record SectionMarkerRender : RenderItem
{
    /// <summary>
    /// Gets the section to render.
    /// </summary>
    public required RenderSection Section { get; init; }
}

/// <summary>
/// Represents a string rendering in a plot.
/// </summary>
public record StringRender : RenderItem
{
    /// <summary>
    /// Gets the text to be rendered.
    /// </summary>
    /// <value>
    /// The text to be rendered.
    /// </value>
    public required string Text { get; init; }

    /// <summary>
    /// Gets the font used for rendering the text.
    /// </summary>
    /// <value>
    /// The font used for rendering the text.
    /// </value>
    public required PlotFont Font { get; init; }

    /// <summary>
    /// Gets the brush used for coloring the text.
    /// </summary>
    /// <value>
    /// The brush used for coloring the text.
    /// </value>
    public required PlotBrush Brush { get; init; }

    /// <summary>
    /// Gets the x-coordinate of the text position. (from realtive to parent Clip)
    /// </summary>
    /// <value>
    /// The x-coordinate of the text position.
    /// </value>
    public required double X { get; init; }

    /// <summary>
    /// Gets the y-coordinate of the text position. (from realtive to parent Clip)
    /// </summary>
    /// <value>
    /// The y-coordinate of the text position.
    /// </value>
    public required double Y { get; init; }
}

/// <summary>
/// The rotated string render record
/// </summary>
public record RotatedStringRender : RenderItem
{
    /// <summary>
    /// Gets the text to be rendered.
    /// </summary>
    public required string Text { get; init; }

    /// <summary>
    /// Gets the angle of rotation.
    /// </summary>
    public required float Angle { get; init; }

    /// <summary>
    /// Gets the font to be used for rendering.
    /// </summary>
    public required PlotFont Font { get; init; }

    /// <summary>
    /// Gets the x-coordinate of the rendering position. (from realtive to parent Clip)
    /// </summary>
    public required float X { get; init; }

    /// <summary>
    /// Gets the y-coordinate of the rendering position. (from realtive to parent Clip)
    /// </summary>
    public required float Y { get; init; }

    /// <summary>
    /// Gets the brush to be used for rendering.
    /// </summary>
    public required PlotBrush Brush { get; init; }

    /// <summary>
    /// Gets the format of the rendered string.
    /// </summary>
    public required PlotStringFormat Format { get; init; }
}

/// <summary>
/// Represents a clip region for render operations.
/// </summary>
public record ClipRegion : RenderItem
{
    /// <summary>
    /// Gets the rectangular region to clip. (from realtive to parent Clip)
    /// </summary>
    public required PlotRectangle Region { get; init; }
}

/// <summary>
/// An record object representing one item to be drawn. 
/// It has an associated <see cref="RenderCategory" />.
/// </summary>
public record RenderItem
{
    /// <summary>
    /// Returns everything in the category.
    /// </summary>
    public required RenderCategory Category { get; init; }
}

/// <summary>
/// Represents a custom path geometry, brush, and pen
/// </summary>
public record RenderPathGeometry : RenderItem
{
    /// <summary>
    /// Gets the brush associated with this render item.
    /// </summary>
    public required PlotBrush? Brush { get; init; }

    /// <summary>
    /// Gets the pen associated with this render item.
    /// </summary>
    public required IPlotPen? Pen { get; init; }

    /// <summary>
    /// Gets the geometry of the render path. (from realtive to parent Clip)
    /// </summary>
    public required PlotPathGeometry? Geometry { get; init; }
}

/// <summary>
/// draw a simple line segment
/// </summary>
public record RenderSimpleLine : RenderItem
{
    /// <summary>
    /// Required even though Pen in FastFigureRender and RenderPathGeometry is nullable: a simple
    /// line has no fill, so the pen is its only means of being drawn and must always be supplied at
    /// construction.
    /// </summary>
    public required IPlotPen Pen { get; init; }

    /// <summary>
    /// First end of the segment, taken relative to the parent clip like the coordinates of the
    /// other render items; swapping First and Second gives the same segment, only its drawing
    /// direction changes.
    /// </summary>
    public required PlotPoint First { get; init; }

    /// <summary>
    /// Second end of the segment. When it equals First the segment has zero length; the record does
    /// not reject that case, so a renderer receives it as is and decides whether anything is drawn.
    /// </summary>
    public required PlotPoint Second { get; init; }
}
