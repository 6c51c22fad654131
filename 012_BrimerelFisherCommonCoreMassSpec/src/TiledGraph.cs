using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Handles drawing. Await call to draw method.
    /// </summary>
    public abstract class TiledGraph
    {
        //*****************************************************
        //          Data Members
        //*****************************************************

        //font size is in points!
        //wpf came in a little smaller.
        private const double PointSize8 = 0.111;
        /// <summary>
        /// Default maximum font size, in the same inch units as PointSize8; 12 points is 12 / 72 of
        /// an inch.
        /// </summary>
        private const double PointSize12 = 0.167;

        private Tile _tile;
        private Rectangle _rectangleRegion;
        private TextBlock _headingTextBlock;
        private Border _border;

        protected Font GraphFont { get; set; }
        
        //*****************************************************
        //          Properties
        //*****************************************************

        /// <summary>
        /// Gets or sets the rectangle region.
        /// </summary>
        /// <value>The rectangle region.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Rectangle RectangleRegion
        {
            get => _rectangleRegion;
            set => _rectangleRegion = value;
        }

        /// <summary>
        /// Gets or sets the heading text block.
        /// </summary>
        /// <value>The heading.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TextBlock Heading
        {
            get => _tile.Heading;
            set => _tile.Heading = value;
        }

        /// <summary>
        /// Gets or sets the width of the plot border.
        /// </summary>
        public int BorderWidth
        {
            // Border settings are kept on the Border that wraps the main tile rather than on this
            // class.
            get => _border.Width;
            set => _border.Width = value;
        }

        /// <summary>
        /// Gets or sets the color of the plot border.
        /// </summary>
        public Color BorderColor
        {
            get => _border.Color;
            set => _border.Color = value;
        }

        /// <summary>
        /// Gets or sets whether to paint the plot border.
        /// </summary>
        public bool PaintBorder
        {
            get => _border.PaintBorder;
            set => _border.PaintBorder = value;
        }

        /// <summary>
        /// Gets or sets the color of the plot background.
        /// </summary>
        public Color PlotBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the gradient fill of the plot background.
        /// </summary>
        public bool PlotBackgroundGradientFill { get; set; }

        /// <summary>
        /// Gets or sets the second color of the plot background gradient fill.
        /// </summary>
        public Color PlotBackgroundGradientColor { get; set; }

        /// <summary>
        /// Gets or sets the direction of the plot background gradient fill.
        /// </summary>
        public LinearGradientMode PlotBackgroundGradientMode { get; set; }

        //*****************************************************
        //          Methods
        //*****************************************************


        /// <summary>
        /// Sets the "top header" block for the main tile.
        /// </summary>
        /// <param name="textBlock">The new top header</param>
        public void SetTopHeader(TextBlock textBlock)
        {
            _tile.Heading = textBlock;
        }

        /// <summary>
        /// Sets the textblock to display on the bottom of the main tile.
        /// </summary>
        /// <param name="textBlock">The new bottom header</param>
        public void SetBottomHeader(TextBlock textBlock)
        {
            _tile.Footer = textBlock;
        }

        /// <summary>
        /// Sets the right header on the main tile.
        /// </summary>
        /// <param name="textBlock">Right header</param>
        public void SetRightHeader(TextBlock textBlock, bool toTop, bool toBottom)
        {
            _tile.SetRight(textBlock, toTop, toBottom);
        }

        /// <summary>
        /// Sets the left header on the main tile.
        /// </summary>
        /// <param name="textBlock">New Left header.</param>
        public void SetLeftHeader(TextBlock textBlock, bool toTop, bool toBottom)
        {
            _tile.SetLeft(textBlock, toTop, toBottom);
        }

        /// <summary>
        /// Sets the frame border to display around the plot.
        /// </summary>
        /// <param name="color">Color of Border.</param>
        public void SetBorderAttributes(bool paintBorder, Color color, bool isActive)
        {
            _border.PaintBorder = paintBorder;
            _border.Color = color;
            _border.IsActive = isActive;
        }

        /// <summary>
        /// size of tile of fixed size characters. i.e. 80x10
        /// </summary>
        protected void SetTileSize(int width, int height)
        {
            _tile.SetSize(width, height);
        }

        public void SetTileMinDrawingSize(int minWidth, int minHeight)
        {
            _tile.SetMinDrawingSize(minWidth, minHeight);
        }

        /// <summary>
        /// GraphFont and the heading block are still null when the tile is built, so the tile
        /// starts with no font and no heading; Tile.Draw creates its font when drawing.
        /// </summary>
        protected TiledGraph()
        {
            _tile = new Tile(60, 
                20, 
                50, 
                10,
                PointSize8,
                PointSize12,
                GraphFont, 
                _headingTextBlock, 
                new DrawnRectangle(),
                null);
            // The border wraps the tile, and drawing the border is the only way this class draws
            // the tile.
            _border = new Border(2, _tile);
        }

        /// <summary>
        /// Sets DrawnRectangle to draw within this tile.
        /// </summary>
        protected void SetContained(DrawnRectangle containedGraph)
        {
            _tile.SetDrawing(containedGraph);
        }

        protected void CopyFrom(TiledGraph toCopy, DrawnRectangle containedGraph)
        {
            if (toCopy == null)
            {
                throw new ArgumentNullException("toCopy");
            }

            // A fresh tile and border are built for the copy, so later changes to either graph do
            // not alter the other's tile settings; text blocks stay shared through the tile copy.
            _tile = new Tile(toCopy._tile, containedGraph);
            _border = new Border(2, _tile);

            _rectangleRegion = toCopy._rectangleRegion;
            // Border width is not copied, so the copy keeps a border width of 2.
            PaintBorder = toCopy.PaintBorder;
            BorderColor = toCopy.BorderColor;

            PlotBackgroundColor = toCopy.PlotBackgroundColor;
            PlotBackgroundGradientColor = toCopy.PlotBackgroundGradientColor;
            PlotBackgroundGradientFill = toCopy.PlotBackgroundGradientFill;
            PlotBackgroundGradientMode = toCopy.PlotBackgroundGradientMode;

            Font copyFrom = toCopy.GraphFont;
            if (copyFrom != null)
            {
                // The font is cloned so the copy and the source can each dispose their own font.
                GraphFont = (Font) copyFrom.Clone();
            }
        }

        protected void SetFontLimits(string faceName, double minFontSize, double maxFontSize)
        {
            _tile.FontName = faceName;
            _tile.SetFontSizes(minFontSize, maxFontSize);
            // GraphFont is fixed at 11 points; the tile sizes its own font within the limits given
            // here.
            GraphFont = new Font(faceName, 11);
        }

        protected void DrawTiledGraph(Graphics graphics)
        {
            // Region and colours are pushed to the border and tile right before drawing, so
            // property changes apply on the next draw.
            _border.RectangleRegion = RectangleRegion;
            InitTileColors();
            _border.Draw(graphics);
        }

        private void InitTileColors()
        {
            _tile.GradientColor = PlotBackgroundGradientColor;
            _tile.BackgroundGradientFill = PlotBackgroundGradientFill;
            _tile.BackgroundColor = PlotBackgroundColor;
            _tile.BackgroundGradientMode = PlotBackgroundGradientMode;
        }

        public void CenterSideHeadings(bool centered)
        {
            _tile.CenterLeftBlock = centered;
            _tile.CenterRightBlock = centered;
        }
    }
}
