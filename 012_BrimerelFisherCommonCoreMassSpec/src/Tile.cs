/*
 * Lays out a rectangular tile around a contained drawing: a heading above, a footer below,
 * optional side text blocks, and the drawing in the space left in the middle. Sizing is based on
 * characters. Draw derives a character height from the tile's pixel size and its width and height
 * in characters, and clamps it between the minimum and maximum font sizes converted to pixels. It
 * builds DrawFont from that height and measures a test character to turn each block's
 * character-unit size into pixels. Headings and side blocks are dropped when they would leave less
 * than the minimum drawing size. The setters only store values; nothing is laid out until Draw
 * runs.
 */
using System;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    internal class Tile : DrawnRectangle
    {
        /// <summary>
        /// Assumed ratio of character height to width, used to estimate a character's width from
        /// its height and back.
        /// </summary>
        private const double CharAspectRatio = 1.4; 
        private int _tileHeightInCharacters;
        private int _tileWidthInCharacters;
        /// <summary>
        /// Font size limits are fractions of an inch: Draw multiplies them by dots per inch to get
        /// pixel limits, so 0.20 at 96 DPI caps a character at 19 pixels.
        /// </summary>
        private double _maxFontSize = 0.20;
        /// <summary>
        /// When one of these is set, that side block extends to the tile's top or bottom edge, and
        /// the heading or footer is trimmed to end at the block.
        /// </summary>
        private bool _drawLeftToTop;
        private bool _drawLeftToBottom;
        private bool _drawRightToTop;
        private bool _drawRightToBottom;
        private double _minimumFontSize;
        /// <summary>
        /// The minimum drawing size is counted in characters and multiplied by the measured
        /// character size in Draw.
        /// </summary>
        private int _minDrawingHeight;
        private int _minDrawingWidth;
        private string _fontName = "Arial"; // Default font
        /// <summary>
        /// When true, heading and footer are kept even if they leave less than the minimum drawing
        /// height.
        /// </summary>
        private bool _forceHeading;
        /// <summary>
        /// The contained drawing, placed in whatever area is left after headings and side blocks.
        /// </summary>
        private DrawnRectangle _drawnRectangle;
        private bool _centerRightBlock;
        private bool _centerLeftBlock;

        public TextBlock Heading { get; set; }
        public TextBlock Footer { get; set; }
        public TextBlock LeftHeading { get; set; }
        public TextBlock RightHeading { get; set; }

        public string FontName
        {
            get => _fontName;
            set => _fontName = value;
        }

        public bool CenterRightBlock
        {
            get => _centerRightBlock;
            set => _centerRightBlock = value;
        }

        public bool CenterLeftBlock
        {
            get => _centerLeftBlock;
            set => _centerLeftBlock = value;
        }

        public Tile(int numberOfCharactersAcross,
            int numberOfCharactersDown,
            int minWidth,
            int minHeight,
            double minFontSize,
            double maxFontSize,
            Font inFont,
            TextBlock heading,
            DrawnRectangle newDrawnRectangle, //i.e. the plot to be drawn inside this Tile
            TextBlock footer)
        {
            SetSize(numberOfCharactersAcross, numberOfCharactersDown);
            SetMinDrawingSize(minWidth, minHeight);
            SetFontSizes(minFontSize, maxFontSize);
            // This font is replaced by CreateFont on every Draw, so it matters only before the
            // first draw.
            DrawFont = inFont;

            SetHeading(heading);
            SetFooter(footer);
            SetDrawing(newDrawnRectangle);

            SetLeft(null, false, false);
            SetRight(null, false, false);

            SetForceHeading(false);
        }

        /// <summary>
        /// Copies sizing, font limits, font and text blocks from another tile but places a
        /// different drawing inside. The text blocks are shared by reference, so changing one
        /// changes it in both tiles. FontName and the centering flags are not copied. With a null
        /// tile nothing is set, and every field keeps its initial value.
        /// </summary>
        public Tile(Tile tile, DrawnRectangle drawnRectangle)
        {
            if (tile != null)
            {
                SetSize(tile._tileWidthInCharacters, tile._tileHeightInCharacters);
                SetMinDrawingSize(tile._minDrawingWidth, tile._minDrawingHeight);
                SetFontSizes(tile._minimumFontSize, tile._maxFontSize);
                DrawFont = tile.DrawFont;

                SetHeading(tile.Heading);
                SetFooter(tile.Footer);
                SetDrawing(drawnRectangle);
                SetLeft(tile.LeftHeading, tile._drawLeftToTop, tile._drawLeftToBottom);
                SetRight(tile.RightHeading, tile._drawRightToTop, tile._drawRightToBottom);
                SetForceHeading(tile._forceHeading);
            }
        }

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
            // Clamping to at least one character keeps the divisions in GetPixelsDownChar from
            // dividing by zero.
            _tileWidthInCharacters = Math.Max(1, charsAcross);
            _tileHeightInCharacters = Math.Max(1, charsDown);
        }

        public void SetFontSizes(double minSize, double maxSize)
        {
            // The minimum is at least 0.01, and the maximum is raised to the minimum if smaller,
            // so the pixel limits in Draw are never inverted.
            _minimumFontSize = Math.Max(0.01, minSize);
            _maxFontSize = Math.Max(_minimumFontSize, maxSize);
        }

        public void SetMinDrawingSize(int minWidth, int minHeight)
        {
            _minDrawingHeight = Math.Max(1, minHeight);
            _minDrawingWidth = Math.Max(1, minWidth);
        }

        public override void Draw(Graphics g)
        {
            // Uses the tile's own region as the clip rectangle passed on to every block and to the
            // drawing.
            Draw(g, RectangleRegion);
        }

        public override void Draw(Graphics graphics, Rectangle rectangle)
        {
            if (graphics == null)
            {
                return;
            }

            bool isHeadingDrawn = true;
            bool isFooterDrawn = true;
            bool areSideHeadingsDrawn = true;

            //global uses of Draw() pass Graphics in pixel units to every
            //object, but, if PageUnit conversion is needed, it's safer to
            //not assume Graphics is in pixel units everywhere, grab info 
            //to convert here.
            float projectedResolution = (graphics.PageUnit == GraphicsUnit.Pixel)? graphics.DpiX : 100f;
            // With 96 DPI and limits of 0.111 and 0.167 these come to 10 and 16 pixels; non-pixel
            // page units assume 100 per inch.
            int minCharacterWidth = (int)(_minimumFontSize * projectedResolution);
            int maxCharacterWidth = (int)(_maxFontSize * projectedResolution);

            int oldTileHeightInPixels = RectangleRegion.Height;
            int oldTileWidthInPixels = RectangleRegion.Width;

            int pixelsDownChar = GetPixelsDownChar(oldTileHeightInPixels,
                minCharacterWidth,
                oldTileWidthInPixels,
                maxCharacterWidth);

            // The font is rebuilt on each draw so that it follows the tile's current size.
            CreateFont(graphics, pixelsDownChar);

            // The measured test character gives the pixel size of one character cell in the new
            // font, which converts every block's character-unit size below.
            SizeF sizeAsFloat = graphics.MeasureString(Resource1.TestCharacter, DrawFont);
            Size singleChar = new Size((int)sizeAsFloat.Width, (int) sizeAsFloat.Height);

            int topHeadingHeight = GetBlockHeight(Heading, singleChar);
            int bottomFootingHeight = GetBlockHeight(Footer, singleChar);
             
            // Side block heights are measured even when side blocks end up hidden, because the
            // centering step below uses them.
            int leftHeadingHeight = GetBlockHeight(LeftHeading, singleChar);
            int rightHeadingHeight = GetBlockHeight(RightHeading, singleChar);

            int leftHeadingWidth = GetLeftWidth(singleChar);
            int rightHeadingWidth = GetRightWidth(singleChar);

            int totalHeadingHeight = topHeadingHeight + bottomFootingHeight;
            // Example: a region 400 pixels high, characters 16 pixels high and a minimum drawing
            // height of 10 leave 240 spare pixels. A heading plus footer of 240 or more is
            // dropped, both together, unless forcing is on.
            if (!_forceHeading && totalHeadingHeight >=
                RectangleRegion.Height - (_minDrawingHeight * singleChar.Height))
            {
                isHeadingDrawn = false;
                topHeadingHeight = 0;
                bottomFootingHeight = 0;
            }

            int totalSideHeadingWidth = leftHeadingWidth + rightHeadingWidth;
            // Side blocks follow the same test across the width, with no forcing option.
            areSideHeadingsDrawn = totalSideHeadingWidth < RectangleRegion.Width - (_minDrawingWidth * singleChar.Width);
            if (!areSideHeadingsDrawn)
            {
                leftHeadingWidth = 0;
                rightHeadingWidth = 0;
            }

            // Edges are passed as left, top, right and bottom, with the bottom edge inclusive, so
            // a 30-pixel heading ends at Top + 29.
            Rectangle headingPlotRectangle = DrawnRectangle.CreateRectangle(RectangleRegion.Left,
                RectangleRegion.Top,
                Math.Max(RectangleRegion.Right, 0),
                RectangleRegion.Top + topHeadingHeight - 1 );

            Rectangle footerPlotRectangle = DrawnRectangle.CreateRectangle(RectangleRegion.Left,
                RectangleRegion.Bottom - bottomFootingHeight + 1,
                RectangleRegion.Right,
                RectangleRegion.Bottom);

            Rectangle leftPanelRectangle = DrawnRectangle.CreateRectangle(RectangleRegion.Left,
                headingPlotRectangle.Bottom,
                RectangleRegion.Left + leftHeadingWidth - 1,
                footerPlotRectangle.Top);

            Rectangle rightPanelRectangle = DrawnRectangle.CreateRectangle(RectangleRegion.Right - rightHeadingWidth + 1,
                headingPlotRectangle.Bottom,
                RectangleRegion.Right,
                footerPlotRectangle.Top);

            // The drawing area sits one pixel inside the heading, footer and side panels. It is
            // fixed here, before the corner and centering adjustments, so those adjustments only
            // move the text blocks.
            Rectangle drawContentsRectangle = DrawnRectangle.CreateRectangle(
                leftPanelRectangle.Right + 1,
                headingPlotRectangle.Bottom + 1,
                rightPanelRectangle.Left - 1,
                footerPlotRectangle.Top - 1);

            // Extending a side panel to the top edge takes the corner from the heading, whose left
            // edge moves to the panel's right edge; the next three cases do the same for the other
            // corners.
            if (_drawLeftToTop)
            {
                leftPanelRectangle = DrawnRectangle.UpdateTop(leftPanelRectangle, RectangleRegion.Top);
                headingPlotRectangle = DrawnRectangle.UpdateLeft(headingPlotRectangle, leftPanelRectangle.Right);
            }
            if (_drawLeftToBottom)
            {
                leftPanelRectangle = DrawnRectangle.UpdateBottom(leftPanelRectangle, RectangleRegion.Bottom);
                footerPlotRectangle = DrawnRectangle.UpdateLeft(footerPlotRectangle, leftPanelRectangle.Right);
            }
            if (_drawRightToTop)
            {
                rightPanelRectangle = DrawnRectangle.UpdateTop(rightPanelRectangle, RectangleRegion.Top);
                headingPlotRectangle = DrawnRectangle.UpdateRight(headingPlotRectangle, rightPanelRectangle.Left);
            }
            if (_drawRightToBottom)
            {
                rightPanelRectangle = DrawnRectangle.UpdateBottom(rightPanelRectangle, RectangleRegion.Bottom);
                footerPlotRectangle = DrawnRectangle.UpdateRight(footerPlotRectangle, rightPanelRectangle.Left);
            }
            // Centering pushes the block's top down by half the spare height: a 300-pixel panel
            // holding a 100-pixel block moves down 100. A block taller than its panel is left at
            // the top.
            if (CenterRightBlock)
            {
                int deltaRightHeading = (rightPanelRectangle.Height - rightHeadingHeight) / 2;
                if (deltaRightHeading > 0)
                {
                    rightPanelRectangle = DrawnRectangle.UpdateTop(rightPanelRectangle, rightPanelRectangle.Top + deltaRightHeading);
                }
            }

            if (CenterLeftBlock)
            {
                int deltaLeftHeading = (leftPanelRectangle.Height - leftHeadingHeight) / 2;
                if (deltaLeftHeading > 0)
                {
                    leftPanelRectangle = DrawnRectangle.UpdateTop(leftPanelRectangle, leftPanelRectangle.Top + deltaLeftHeading);
                }
            }

            //It is desirable to allow the drawn rectangle to peek underneath
            //the heading and footer. Skipping drawing these areas will allow
            //whatever was underneath to remain visible, rather than the 
            //map mode coloring all areas behind nondrawn items.
            if (isHeadingDrawn)
            {
                if (Heading != null)
                {
                    DrawBlock(Heading, graphics, headingPlotRectangle, rectangle);
                }

                if (Footer != null)
                {
                    DrawBlock(Footer, graphics, footerPlotRectangle, rectangle);
                }
            }

            // Do before drawing the plot because side headings,
            // especially precursors, can overlay the plot.
            if (areSideHeadingsDrawn)
            {
                DrawSidePanels(graphics, leftPanelRectangle, rightPanelRectangle, rectangle);
            }

            if (_drawnRectangle != null)
            {
                // The drawing receives its region and the tile's font just before Repair, so any
                // region it had before is overwritten on each draw.
                _drawnRectangle.RectangleRegion = drawContentsRectangle;
                _drawnRectangle.DrawFont = DrawFont;
                _drawnRectangle.Repair(graphics, rectangle);
            }
        }

        private void DrawSidePanels(Graphics graphics,
            Rectangle leftRect,
            Rectangle rightRect,
            Rectangle rectangle)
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

        /// <summary>
        /// The width is the block's character-unit width times the measured character width,
        /// truncated; no block means zero width.
        /// </summary>
        private int GetRightWidth(Size singleChar)
        {
            int result;
            if (RightHeading != null)
            {
                result = (int) (RightHeading.Size.Width*singleChar.Width);
            }
            else
            {
                result = 0;
            }
            return result;
        }

        private int GetLeftWidth(Size singleChar)
        {
            int result;
            if (LeftHeading != null)
            {
                result = (int) (LeftHeading.Size.Width*singleChar.Width);
            }
            else
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Despite their names, the min and max arguments are pixel heights. Example: a 600 by 400
        /// tile of 60 by 20 characters with limits 10 and 16 first gets 20 pixels per row. That
        /// implies 14-pixel-wide characters, and 60 of them need 840 pixels, more than 600. The
        /// height is then recomputed from the width as 1.4 times 10, giving 14, inside both limits.
        /// </summary>
        private int GetPixelsDownChar(int iTileHeight, int minFontSize, int iTileWidth, int maxFontSize)
        {
            int charSizeHeight = iTileHeight/_tileHeightInCharacters;
            if (charSizeHeight < minFontSize)
            {
                charSizeHeight = minFontSize;
            }

            // The width is at least one pixel, so the width test below cannot divide by zero.
            int charWidth = Math.Max(1, (int)(charSizeHeight / CharAspectRatio));

            if (iTileWidth/charWidth < _tileWidthInCharacters)
            {
                charSizeHeight = (int)(CharAspectRatio * (iTileWidth / _tileWidthInCharacters));
                if (charSizeHeight < minFontSize)
                {
                    charSizeHeight = minFontSize;
                }
            }
            // The maximum is applied last and overrides the minimum.
            if (charSizeHeight > maxFontSize)
            {
                charSizeHeight = maxFontSize;
            }
            return charSizeHeight;
        }

        /// <summary>
        /// Converts the pixel height to points at 72 per inch: 14 pixels at 96 DPI gives 10.5,
        /// truncated to 10. Non-pixel page units assume 100 per inch, and the size never drops
        /// below 1 point.
        /// </summary>
        private void CreateFont(Graphics graphics, int iPixelsDownChar)
        {
            int pointSize;
            if (graphics.PageUnit == GraphicsUnit.Pixel)
            {
                pointSize = (int)(iPixelsDownChar * 72.0 / graphics.DpiX);
            }
            else
            {
                pointSize = (int)(iPixelsDownChar * 72.0 / 100.0);
            }
            DrawFont = new Font(_fontName, Math.Max(1, pointSize));
        }

        /// <summary>
        /// The height is the block's character-unit height times the character height, scaled by
        /// FontScale when it is positive. A block of height 2 with 16-pixel characters and scale
        /// 1.5 takes 48 pixels.
        /// </summary>
        private static int GetBlockHeight(TextBlock block,
            Size rSingleChar)
        {
            if (block == null)
            {
                return 0;
            }

            SizeF blockSizeF = block.Size;
            double scale = block.FontScale > 0 ? block.FontScale : 1.0;
            return (int)(blockSizeF.Height * rSingleChar.Height * scale);
        }

        private void DrawBlock(TextBlock block,
            Graphics graphics,
            Rectangle headingRect,
            Rectangle rectangle)
        {
            // The block is given its rectangle and a font each time it is drawn.
            block.RectangleRegion = headingRect;

            double scale = block.FontScale > 0 ? block.FontScale : 1.0;
            // A FontScale other than 1 draws with a temporary font scaled from DrawFont, which is
            // disposed once Repair returns; otherwise the block shares the tile's font.
            if (DrawFont != null && scale != 1.0)
            {
                using (Font scaledFont = new Font(DrawFont.Name, (float)(DrawFont.Size * scale)))
                {
                    block.DrawFont = scaledFont;
                    block.Repair(graphics, rectangle);
                }
            }
            else
            {
                block.DrawFont = DrawFont;
                block.Repair(graphics, rectangle);
            }
        }
    }
}
