/*
 * Lays out a graph as a Tile wrapped in a Border. The constructor builds the tile with an Arial 12
 * font and an empty DrawnRectangle as its drawing, then wraps it in a border of width 2. Border
 * and heading settings pass straight through to the border and the tile. Background color,
 * gradient color, fill flag and gradient mode stay on the graph and reach the tile only when
 * DrawTiledGraph runs. Subclasses supply the contained drawing through SetContained or CopyFrom,
 * and size the tile through SetTileSize and SetFontLimits.
 */
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore;

public abstract class TiledGraph
{
    public enum LinearGradientMode
    {
        /// <summary>
        /// No gradient
        /// </summary>
        None = 0,

        /// <summary>
        /// Gradient from left to right
        /// </summary>
        Horizontal = 1,

        /// <summary>
        /// Gradient from top to bottom
        /// </summary>
        Vertical = 2,

        /// <summary>
        /// Gradient from top-left to bottom-right
        /// </summary>
        Diagonal = 3
    }

    private const double PointSize12 = 0.167;
    private const double PointSize8 = 0.111;
    private Border _border;
    private TextBlock _headingTextBlock;
    private PlotRectangle _rectangleRegion = null;
    private Tile _tile;
    public PlotColor PlotBackgroundColor { get; set; } = PlotColor.White;

    protected TiledGraph()
    {
        // GraphFont is assigned before the tile is built because the Tile constructor receives it
        // as an argument.
        GraphFont = new PlotFont("Arial", 12);
        _tile = new Tile(
            60, 20, 50, 
            10, PointSize8, PointSize12,
            GraphFont, _headingTextBlock, 
            new DrawnRectangle(),
            null);

        _border = new Border(2, _tile);
    }

    public PlotColor BorderColor
    {
        get => _border.Color;
        set => _border.Color = value;
    }

    public int BorderWidth
    {
        get => _border.Width;
        set => _border.Width = value;
    }

    /// <summary>
    /// The tile's top heading, as SetTopHeader sets it.
    /// </summary>
    public TextBlock Heading
    {
        get => _tile.Heading;
        set => _tile.Heading = value;
    }

    public bool PaintBorder
    {
        get => _border.PaintBorder;
        set => _border.PaintBorder = value;
    }

    public PlotColor PlotBackgroundGradientColor { get; set; }

    public bool PlotBackgroundGradientFill { get; set; }

    public LinearGradientMode PlotBackgroundGradientMode { get; set; }

    public PlotRectangle RectangleRegion
    {
        get => _rectangleRegion;
        set => _rectangleRegion = value;
    }

    public PlotFont GraphFont { get; protected set; }

    /// <summary>
    /// Only a PlotSolidColorBrush changes anything; any other brush type, or null, leaves
    /// PlotBackgroundColor as it was.
    /// </summary>
    public void SetBackground(PlotBrush background)
    {
        if (background is PlotSolidColorBrush solid)
        {
            PlotBackgroundColor = solid.Color;
        }
    }

    /// <summary>
    /// One flag drives both side headings, so this method cannot center them independently.
    /// </summary>
    public void CenterSideHeadings(bool centered)
    {
        _tile.CenterLeftBlock = centered;
        _tile.CenterRightBlock = centered;
    }

    public void SetBorderAttributes(bool paintBorder, PlotColor color, bool isActive)
    {
        _border.PaintBorder = paintBorder;
        _border.Color = color;
        _border.IsActive = isActive;
    }

    public void SetBottomHeader(TextBlock textBlock)
    {
        _tile.Footer = textBlock;
    }

    public void SetLeftHeader(TextBlock textBlock, bool toTop, bool toBottom)
    {
        _tile.SetLeft(textBlock, toTop, toBottom);
    }

    public void SetRightHeader(TextBlock textBlock, bool toTop, bool toBottom)
    {
        _tile.SetRight(textBlock, toTop, toBottom);
    }

    public void SetTileMinDrawingSize(int minWidth, int minHeight)
    {
        _tile.SetMinDrawingSize(minWidth, minHeight);
    }

    public void SetTopHeader(TextBlock textBlock)
    {
        _tile.Heading = textBlock;
    }

    /// <summary>
    /// Replaces this graph's tile with one built from the source tile around containedGraph. The
    /// border is rebuilt after the tile so that it frames the new tile and not the old one, and it
    /// starts at width 2 as in the constructor. The region, border flag and color, background
    /// settings and font are then taken from the source.
    /// </summary>
    protected void CopyFrom(TiledGraph toCopy, DrawnRectangle containedGraph)
    {
        _tile = new Tile(toCopy._tile, containedGraph);
        _border = new Border(2, _tile);

        _rectangleRegion = toCopy._rectangleRegion;

        PaintBorder = toCopy.PaintBorder;
        BorderColor = toCopy.BorderColor;
        PlotBackgroundColor = toCopy.PlotBackgroundColor;
        PlotBackgroundGradientColor = toCopy.PlotBackgroundGradientColor;
        PlotBackgroundGradientFill = toCopy.PlotBackgroundGradientFill;
        PlotBackgroundGradientMode = toCopy.PlotBackgroundGradientMode;
        GraphFont = toCopy.GraphFont.Clone();
    }

    /// <summary>
    /// The region is pushed to the border and the background settings to the tile on every call, so
    /// changes to those properties take effect at the next draw.
    /// </summary>
    internal void DrawTiledGraph(IPlotRender graphics)
    {
        _border.RectangleRegion = RectangleRegion;
        InitTileColors();

        _border.Draw(graphics);
    }

    protected void SetContained(DrawnRectangle containedGraph)
    {
        _tile.SetDrawing(containedGraph);
    }

    /// <summary>
    /// The face name and size limits go to the tile, while GraphFont becomes that face at a fixed
    /// size of 11 whatever the limits are.
    /// </summary>
    protected void SetFontLimits(string faceName, double minFontSize, double maxFontSize)
    {
        // for now we set the fonts of the tiled graph 
        _tile.FontName = faceName;
        _tile.SetFontSizes(minFontSize, maxFontSize);
        GraphFont = new PlotFont(faceName, 11);
    }

    protected void SetTileSize(int width, int height)
    {
        _tile.SetSize(width, height);
    }

    /// <summary>
    /// Copies the graph-level background settings onto the tile; it is private and is called from
    /// DrawTiledGraph just before the border draws.
    /// </summary>
    private void InitTileColors()
    {
        _tile.GradientColor = PlotBackgroundGradientColor;
        _tile.BackgroundGradientFill = PlotBackgroundGradientFill;
        _tile.BackgroundColor = PlotBackgroundColor;
        _tile.BackgroundGradientMode = PlotBackgroundGradientMode;
    }
}
