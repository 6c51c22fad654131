using System.Diagnostics.CodeAnalysis;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A tile is a section of space, representing a particular size.
    /// </summary>
    internal class Tile : DrawnRectangle
    {
        /// <summary>
        /// A heading on the tile.
        /// </summary>
        public TextBlock Heading { get; set; }
        /// <summary>
        /// The footer on the tile.
        /// </summary>
        public TextBlock Footer { get; set; }
        /// <summary>
        /// Tiles can have a heading separate from the footer, on the left.
        /// </summary>
        public TextBlock LeftHeading { get; set; }
        /// <summary>
        /// Tiles can have a heading separate from the footer, on the right.
        /// </summary>
        public TextBlock RightHeading { get; set; }
        public string FontName
        {
            get { return _fontName; }
            set { _fontName = value; }
        }
        public bool CenterRightBlock
        {
            get { return _centerRightBlock; }
            set { _centerRightBlock = value; }
        }
        public bool CenterLeftBlock
        {
            get { return _centerLeftBlock; }
            set { _centerLeftBlock = value; }
        }

        /// <summary>
        /// Characters are treated as 1.4 times taller than they are wide.
        /// </summary>
        private const double CharAspectRatio = 1.4;

        /// <summary>
        /// Font sizes are fractions that Draw multiplies by 100 to get pixels, so 0.2 means 20 px
        /// per character.
        /// </summary>
        private double _maxFontSize = 0.2;

        private string _fontName = "Arial";

        private int _tileHeightInCharacters;
        private int _tileWidthInCharacters;
        private bool _drawLeftToTop;
        private bool _drawLeftToBottom;
        private bool _drawRightToTop;
        private bool _drawRightToBottom;
        private double _minimumFontSize;
        private int _minDrawingHeight;
        private int _minDrawingWidth;
        private bool _forceHeading;

        private DrawnRectangle _drawnRectangle;
        private bool _centerRightBlock;
        private bool _centerLeftBlock;

        //-------------------------------------------------------------------------
        /// <summary>
        // A tile is essentially a "drawnrectangle" with the ability to draw heading sections
        // at the top of the tile, outside the specified area of the drawing area
        /// </summary>
        public Tile(int numberOfCharactersAcross, int numberOfCharactersDown, int minWidth,
            int minHeight, double minFontSize, double maxFontSize, PlotFont inFont,
            TextBlock heading, DrawnRectangle newDrawnRectangle, TextBlock footer)
        {
            SetSize(numberOfCharactersAcross, numberOfCharactersDown);
            SetMinDrawingSize(minWidth, minHeight);
            SetFontSizes(minFontSize, maxFontSize);
            DrawFont = inFont;
            SetHeading(heading);
            SetFooter(footer);
            SetDrawing(newDrawnRectangle);
            SetLeft(null, false, false);
            SetRight(null, false, false);
            SetForceHeading(false);
        }

        //-------------------------------------------------------------------------
        /// <summary>
        // A tile is essentially a "drawnrectangle" with the ability to draw heading sections
        // at the top of the tile, outside the specified area of the drawing area.
        // This version of the constructor takes another tile and uses its attributes to
        // create the new tile.
        /// </summary>
        public Tile(Tile tile, DrawnRectangle drawing)
        {
            if (tile != null)
            {
                SetSize(tile._tileWidthInCharacters, tile._tileHeightInCharacters);
                SetMinDrawingSize(tile._minDrawingWidth, tile._minDrawingHeight);
                SetFontSizes(tile._minimumFontSize, tile._maxFontSize);
                DrawFont = tile.DrawFont;
                SetHeading(tile.Heading);
                SetFooter(tile.Footer);
                SetDrawing(drawing);
                SetLeft(tile.LeftHeading, tile._drawLeftToTop, tile._drawLeftToBottom);
                SetRight(tile.RightHeading, tile._drawRightToTop, tile._drawRightToBottom);
                SetForceHeading(tile._forceHeading);
            }
        }

        //-------------------------------------------------------------------------
        public void SetHeading(TextBlock heading)
        {
            Heading = heading;
        }

        public void SetFooter(TextBlock footer)
        {
            Footer = footer;
        }

        public void SetLeft(TextBlock left, bool toTop, bool toBottom)
        {
            LeftHeading = left;
            _drawLeftToTop = toTop;
            _drawLeftToBottom = toBottom;
        }

        public void SetRight(TextBlock right, bool toTop, bool toBottom)
        {
            RightHeading = right;
            _drawRightToTop = toTop;
            _drawRightToBottom = toBottom;
        }

        public void SetDrawing(DrawnRectangle newDrawnRectangle)
        {
            _drawnRectangle = newDrawnRectangle;
        }

        public void SetForceHeading(bool isHeadingForced)
        {
            _forceHeading = isHeadingForced;
        }

        public void SetSize(int charsAcross, int charsDown)
        {
            // The character grid is kept at 1 x 1 or larger, so GetPixelsDownChar never divides by
            // zero.
            _tileWidthInCharacters = System.Math.Max(1, charsAcross);
            _tileHeightInCharacters = System.Math.Max(1, charsDown);
        }

        public void SetFontSizes(double minSize, double maxSize)
        {
            // The minimum font size is at least 0.01, and the maximum is never below the minimum.
            _minimumFontSize = System.Math.Max(.01, minSize);
            _maxFontSize = System.Math.Max(_minimumFontSize, maxSize);
        }

        public void SetMinDrawingSize(int minWidth, int minHeight)
        {
            // A minimum drawing area of zero would always pass the space checks, so the minimum is
            // 1.
            _minDrawingHeight = System.Math.Max(1, minHeight);
            _minDrawingWidth = System.Math.Max(1, minWidth);
        }

        //-------------------------------------------------------------------------
        /// <summary>
        /// Tile drawing simply calls draw with the rectangle region defined for
        /// this tile the current rectangle region in the base class (Drawn
        /// Rectangle) is added to the margin size called SidePanel in the base class
        /// (Plot Drawing).
        /// </summary>
        public override void Draw(IPlotRender g)
        {
            Draw(g, RectangleRegion);
        }

        //-------------------------------------------------------------------------
        /// <summary>
        /// Draw the heading in an area that starts from the top of the tile's region.
        /// Draw the specified area in the middle according to our aspect ratio,
        /// and then if the font size is too large, draw smaller characters.
        /// If we still have space left after drawing the middle region, use
        /// the remaining space to draw the footer.
        /// </summary>
        public override void Draw(IPlotRender graphics, PlotRectangle rectangle)
        {
            if (graphics == null)
            {
                return;
            }

            bool drawBlocks = true;
            bool drawSides = true;

            // Calculate the pixel space surrounding the CharsAcross and
            // CharsDown specifications, including padding space. If the
            // irregular area is less than the SmallestDrawingArea, it
            // will not be drawn.
            int minFontPixelsDownChar = (int)(_minimumFontSize * 100.0);
            int maxFontPixelsDownChar = (int)(_maxFontSize * 100.0);
            // Get the middle of the tile that will be used to plot a chromatogram
            int tileHeight = RectangleRegion.Height;
            int tileWidth = RectangleRegion.Width;
            // The space available is measured from the tile's own RectangleRegion, not from the
            // rectangle passed in.
            int numPixelsDownChar = GetPixelsDownChar(tileHeight, minFontPixelsDownChar, tileWidth, maxFontPixelsDownChar);

            // Specify the font size that will be used by the children
            // of this tile. Adjust the font size to act on the screen resolution
            CreateFont(numPixelsDownChar);

            // Take the pixel sizes and divide by number of characters to get
            // the default size of a string in this tile.
            PlotSize singleChar = TextRotate.MeasureRotatedString(graphics, "O", DrawFont, 0, new PlotStringFormat());
            // Whole-pixel character sizes are used for all panel arithmetic below.
            PlotSize charWidthAndHeight = new PlotSize((int)singleChar.Width, (int)singleChar.Height);

            // Get the widths of the left and right panels, reserving this space before
            // we work on the other regions
            int leftWidth = GetLeftWidth(charWidthAndHeight);
            int rightWidth = GetRightWidth(charWidthAndHeight);

            // Adjust the rectangle across which we will draw to separate the
            // right and left panels, if any.
            int drawingRectangleLeft = (RectangleRegion.Left + leftWidth) - 1;
            // Calculate the area left for the plot region so that we can
            // determine how it should be aligned
            int drawingRectangleRight = (RectangleRegion.Right - rightWidth) + 1;

            // Calculate a variable for the left and right edges of the drawing area
            int leftEdge = RectangleRegion.Left;
            int rightEdge = RectangleRegion.Right;

            if (_drawLeftToBottom)
            {
                leftEdge = drawingRectangleLeft;
            }

            if (_drawRightToBottom)
            {
                rightEdge = drawingRectangleRight;
            }

            // Calculate a variable for the top edge of the drawing area
            int topEdge = RectangleRegion.Left;
            int botEdge = RectangleRegion.Right;

            if (_drawLeftToTop)
            {
                topEdge = drawingRectangleLeft;
            }

            if (_drawRightToTop)
            {
                botEdge = drawingRectangleRight;
            }

            int headingHeight = 0;
            PlotRectangle headingRect;
            if (Heading != null)
            {
                // The heading is placed first at its initial height. It is then flowed with that
                // rectangle, and its real height replaces the initial one.
                headingHeight = (int)Heading.InitialPixelSize(singleChar).Height;
                headingRect = DrawnRectangle.CreateRectangle(topEdge, RectangleRegion.Top,
                    System.Math.Max(botEdge, 0), (RectangleRegion.Top + headingHeight) - 1);
                Heading.RectangleRegion = headingRect;
                headingHeight = GetBlockHeight(Heading, charWidthAndHeight, graphics);
                headingRect = DrawnRectangle.CreateRectangle(topEdge, RectangleRegion.Top,
                    System.Math.Max(botEdge, 0), (RectangleRegion.Top + headingHeight) - 1);
            }
            else
            {
                // With no heading, the rectangle has zero height, so the drawing area starts at
                // Top.
                headingRect = DrawnRectangle.CreateRectangle(topEdge, RectangleRegion.Top, System.Math.Max(RectangleRegion.Right, 0), (RectangleRegion.Top + headingHeight) - 1);
            }

            int footerHeight = 0;
            PlotRectangle footerRect;
            if (Footer != null)
            {
                footerHeight = (int)Footer.InitialPixelSize(singleChar).Height;
                footerRect = DrawnRectangle.CreateRectangle(leftEdge, (RectangleRegion.Bottom - footerHeight) + 1, rightEdge, RectangleRegion.Bottom);
                Footer.RectangleRegion = footerRect;
                footerHeight = GetBlockHeight(Footer, charWidthAndHeight, graphics);
                footerRect = DrawnRectangle.CreateRectangle(leftEdge, (RectangleRegion.Bottom - footerHeight) + 1, rightEdge, RectangleRegion.Bottom);
            }
            else
            {
                footerRect = DrawnRectangle.CreateRectangle(RectangleRegion.Left, (RectangleRegion.Bottom - footerHeight) + 1, RectangleRegion.Right, RectangleRegion.Bottom);
            }

            int leftBlockHeight = GetBlockHeight(LeftHeading, charWidthAndHeight, graphics);
            int rightBlockHeight = GetBlockHeight(RightHeading, charWidthAndHeight, graphics);

            // Check the area of the tile that we are actually drawing into
            int tileAreaHeight = headingHeight + footerHeight;
            tileHeight = RectangleRegion.Height;
            int tileAreaWidth = leftWidth + rightWidth;
            tileWidth = RectangleRegion.Width;

            // These tile areas refer to the size of the available space after
            // removing headings, footers and iconized headings on the left and
            // right.
            int minDrawingWidth = (int)(_minDrawingWidth * charWidthAndHeight.Width);
            // The side panels are dropped when their total width would leave less than the minimum
            // number of characters across.
            if (tileAreaWidth >= (tileWidth - minDrawingWidth))
            {
                drawSides = false;
            }

            // Check whether the top and bottom boxes intersect
            int dTop = _drawLeftToTop ? RectangleRegion.Top : headingRect.Bottom;
            int dbot = _drawRightToTop ? RectangleRegion.Top : headingRect.Bottom;
            int eTop = _drawLeftToBottom ? RectangleRegion.Bottom : footerRect.Top;
            int ebot = _drawRightToBottom ? RectangleRegion.Bottom : footerRect.Top;

            PlotRectangle leftRect = DrawnRectangle.CreateRectangle(RectangleRegion.Left, dTop, drawingRectangleLeft, eTop);
            PlotRectangle rightRect = DrawnRectangle.CreateRectangle(drawingRectangleRight, dbot, RectangleRegion.Right, ebot);

            // Check whether the calculated drawing area is too small to be drawn
            int minDrawingHeight = (int)(_minDrawingHeight * charWidthAndHeight.Height);
            // If the heading and footer would take too much height, they are not drawn and the
            // plot uses the full height, unless headings are forced.
            if (!_forceHeading && tileAreaHeight >= (tileHeight - minDrawingHeight))
            {
                drawBlocks = false;
            }

            int drawingTop = headingRect.Bottom + 1;
            int drawingBottom = footerRect.Top - 1;
            if (!drawBlocks)
            {
                drawingTop = RectangleRegion.Top;
                drawingBottom = RectangleRegion.Bottom;
            }

            // The drawing area sits between the side panels, which are subtracted even when
            // drawSides is false.
            PlotRectangle drawingRect = DrawnRectangle.CreateRectangle(leftRect.Right + 1, drawingTop, rightRect.Left - 1, drawingBottom);

            // Adjustment for centering of side blocks
            if (CenterRightBlock)
            {
                // The side block moves down by half its spare height. It is not moved when the
                // block is taller than the panel.
                int centerOffset = (rightRect.Height - rightBlockHeight) / 2;
                if (centerOffset > 0)
                {
                    rightRect.UpdateTop(rightRect.Top + centerOffset);
                }
            }

            if (CenterLeftBlock)
            {
                int centerOffset = (leftRect.Height - leftBlockHeight) / 2;
                if (centerOffset > 0)
                {
                    leftRect.UpdateTop(leftRect.Top + centerOffset);
                }
            }

            // Draw the heading and footer blocks only if there is space left to draw them
            // based on the smallest drawing area not yielding a large enough region
            // Pass down the same font size as we used to draw ourselves.
            if (drawBlocks)
            {
                // Must pass down the in rectangle for headings and footers to be considered
                // far from the IrregularDrawingArea
                if (Heading != null)
                {
                    DrawBlock(Heading, graphics, headingRect, rectangle);
                }

                if (Footer != null)
                {
                    DrawBlock(Footer, graphics, footerRect, rectangle);
                }
            }

            // Draw the rotated left and right heading blocks, if any
            if (drawSides)
            {
                DrawSidePanels(graphics, leftRect, rightRect, rectangle);
            }

            // Draw the actual Drawn Rectangle
            if (_drawnRectangle != null)
            {
                // The child plot gets the same font as the tile, so its text scales with the tile.
                _drawnRectangle.RectangleRegion = drawingRect;
                _drawnRectangle.DrawFont = DrawFont;
                _drawnRectangle.Repair(graphics, rectangle);
            }
        }

        private void DrawSidePanels(IPlotRender graphics, PlotRectangle leftRect, PlotRectangle rightRect, PlotRectangle rectangle)
        {
            if (LeftHeading != null)
            {
                DrawBlock(LeftHeading, graphics, leftRect, rectangle);
            }

            if (RightHeading != null)
            {
                DrawBlock(RightHeading, graphics, rightRect, rectangle);
            }
        }

        //-------------------------------------------------------------------------

        private int GetRightWidth(PlotSize singleChar)
        {
            if (RightHeading != null)
            {
                // Width is in nominal character size, convert to pixels
                return (int)(RightHeading.Size.Width * singleChar.Width);
            }
            return 0;
        }

        //-------------------------------------------------------------------------
        private int GetLeftWidth(PlotSize singleChar)
        {
            if (LeftHeading != null)
            {
                // Width is in nominal character size, convert to pixels
                return (int)(LeftHeading.Size.Width * singleChar.Width);
            }
            return 0;
        }

        //-------------------------------------------------------------------------
        private int GetPixelsDownChar(int tileHeight, int minFontSize, int tileWidth, int maxFontSize)
        {
            // Calculate the height of the chars by simple division
            int numPixelsDownChar = tileHeight / this._tileHeightInCharacters;
            // Enforce a free selection of the minimum number of pixels
            if (numPixelsDownChar < minFontSize)
            {
                numPixelsDownChar = minFontSize;
            }
            // Using the aspect ration between height and width, check whether
            // this character will fit across or whether it will be squeezed out.
            int numPixelsAcrossChar = (int)(numPixelsDownChar / CharAspectRatio);
            // If the characters don't fit across, the height is taken from the width instead, then
            // limited to the minimum and maximum.
            if (numPixelsAcrossChar > 0 && tileWidth / numPixelsAcrossChar < this._tileWidthInCharacters)
            {
                numPixelsDownChar = (int)(CharAspectRatio * ((float)tileWidth / (float)this._tileWidthInCharacters));
                // Enforce a free selection of the minimum number of pixels
                if (numPixelsDownChar < minFontSize)
                {
                    numPixelsDownChar = minFontSize;
                }
            }
            // Check if the maximum size has been exceeded, keep it at the maximum
            if (numPixelsDownChar > maxFontSize)
            {
                numPixelsDownChar = maxFontSize;
            }
            return numPixelsDownChar;
        }

        //-------------------------------------------------------------------------
        /// <summary>
        /// This routine creates a font of a certain drawing position by taking the
        /// pixels and converting them by the aspect ratio, then using the current
        /// dpi to determine the size.
        /// </summary>
        private void CreateFont(int pixelsDownChar)
        {
            // Converts to points on a base of 100 px per inch: 20 px gives (int)14.4 = 14 pt. A
            // result of 0 falls back to 12 pt.
            int pointSize = (int)((pixelsDownChar * 72.0) / 100.0);
            // Assume we are drawing to the screen and create the
            // default drawing font to the font family and the dpi
            // of the OS.
            if (pointSize == 0)
                pointSize = 12;
            DrawFont = new PlotFont(_fontName, pointSize);

            // This is hard coded at a point size where we
            // correlate the point size with an actual dpi
            // Draw font in pixels = runicfont.sizeinpixels*dpi/72
            float actualDpi;
            // With no custom DPI the size is converted from 72 to 96 per inch, so 14 pt becomes
            // about 18.7. Otherwise the point size is used unchanged.
            if (this.RectangleRegion.CustomDpi == 0)
            {
                // we will be drawing to the screen
                actualDpi = (float)((DrawFont.Size * PlotRectangle.DefaultDpi) / 72.0);
            }
            else
            {
                actualDpi = (float)(DrawFont.Size);
            }
            DrawFont = new PlotFont(DrawFont.Face, actualDpi);
        }

        //-------------------------------------------------------------------------
        /// <summary>
        /// This routine will draw an individual block.
        /// </summary>
        private void DrawBlock(TextBlock block, IPlotRender graphics, PlotRectangle headingRect, PlotRectangle rectangle)
        {
            block.RectangleRegion = headingRect;

            // Set the Draw font at the proper size.
            // The tile has already changed the whole Ems scale
            // for the font family and adjusted it for dpi,
            // but we want to modify it if the headings are adjusted
            // in any way - we want to increase the size of the global font
            // for that block region alone
            // The pixel size of those should be adjusted accordingly
            double fontSizeRatioChange = block.FontScale > 0 ? block.FontScale : 1;
            if (fontSizeRatioChange != 1)
            {
                var fontForThisBlock = new PlotFont(DrawFont.Face,
                    (float)(DrawFont.Size * fontSizeRatioChange));
                block.DrawFont = fontForThisBlock;
                block.Repair(graphics, rectangle);
            }
            else
            {
                block.DrawFont = DrawFont;
                block.Repair(graphics, rectangle);
            }
        }

        /// <summary>
        /// Return the given blocks drawn size in pixels.
        /// </summary>
        /// <param name="block">The block whose (possibly text-dependent) size is required.</param>
        /// <param name="singleChar"></param>
        /// <param name="render"></param>
        private static int GetBlockHeight(TextBlock block, PlotSize singleChar, IPlotRender render)
        {
            if (block == null)
            {
                return 0;
            }

            // must do late creation to set up the lines for flow
            block.PerformLateCreation();
            block.Flow(render);

            return (int)block.PixelSize(new PlotSize(singleChar.Width, singleChar.Height)).Height;
        }
    }
}
