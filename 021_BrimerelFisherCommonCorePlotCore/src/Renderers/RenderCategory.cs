/*
 * Lists kinds of rendering operations, from paths and lines to rectangles, tiles, text and
 * clipping.
 */
namespace BrimerelFisher.CommonCore.PlotCore.Renderers;

public enum RenderCategory
{
    PathGeometry,
    SimpleLine,
    GradientRectangle,
    FilledRectangle,
    OutlineRectangle,
    Section,
    RotatedString,
    FirstTile,
    NextTile,
    FastFigure,
    RectangleExact,
    Ellipse,
    Text,
    Clip,
    Lines
}
