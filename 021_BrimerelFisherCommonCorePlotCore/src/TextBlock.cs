using System;
using System.Text;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    ///  The Message Group object is used to store strings that will be drawn on the bottom of the graph
    /// </summary>
    public class TextBlock : DrawnRectangle
    {
        /// <summary>
        /// The keyword must be immediately following the 
        /// cooresponding Message Number
        /// </summary>
        public const int UpToBefore = -1000;

        /// <summary>
        /// The keyword must be immediately following the 
        /// cooresponding Message Number
        /// </summary>
        public const int RightAlign = -1001;

        /// <summary>
        /// The keyword must be immediately following the 
        /// cooresponding Message Number
        /// </summary>
        public const int CenterAlign = -1002;

        /// <summary>
        /// Line counts are in units of one character height; the reflowed count is the base count
        /// plus the lines added by wrapping.
        /// </summary>
        private double _lineCount;
        private double _reflowLineCount;
        private double _columns;
        private LegendItemList _standardLegendItems;
        private LegendItemList _reflowList;

        /// <summary>
        /// If declared, will be invoked by PerformLateCreation.
        /// </summary>
        public Create LateCreate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TextBlock"/> is underlined.
        /// </summary>
        /// <value><c>true</c> if underline; otherwise, <c>false</c>.</value>
        public bool Underline { get; set; }

        /// <summary>
        /// Gets or sets the color of the underline.
        /// 
        /// </summary>
        /// <value>The color of the underline.</value>
        public PlotColor UnderlineColor { get; set; }

        /// <summary>
        /// Gets or sets the size of the block in terms of the single character size of the font.  
        /// It is usually best to hard code this to a maximum of the messages to print instead of calculating the size, 
        /// since usually you will change the contents more often thank the the layout.
        /// </summary>
        /// <value>The height of the message group (in terms of a single character lines).</value>
        public PlotSize Size {
            get {
                // After a successful reflow the reported height includes the wrapped lines, while
                // InitialSize always gives the configured height.
                if (!_reflowList.IsEmpty) {
                    return new PlotSize(_columns, _reflowLineCount);
                }
                return new PlotSize(_columns, _lineCount);
            }
            set {
                _columns = value.Width;
                // Setting the size resets the reflow height to match, dropping lines added by an
                // earlier Flow until Flow runs again.
                _reflowLineCount = _lineCount = value.Height;
            }
        }

        /// <summary>
        /// Gets or sets the initial size of the block in terms of the single character size of the font.  
        /// </summary>
        /// <value>The initial height of the message group (in terms of a single character lines).</value>
        public PlotSize InitialSize {
            get { return new PlotSize(_columns, _lineCount); }
        }


        /// <summary>
        /// Gets or sets the font scale.
        /// </summary>
        /// <value>The font scale.  This is the scaling factor to apply to the font size at drawing time.</value>
        public double FontScale { get; set; }

        public bool PermitReflow { get; set; }

        /// <summary>
        /// Gets the height of the label in pixels.
        /// </summary>
        /// <param name="singleChar">The single char.</param>
        /// <returns>PlotSize.</returns>
        public PlotSize InitialPixelSize(PlotSize singleChar) {
            // A zero or negative font scale is treated as 1 so the size never collapses to zero.
            double correctedFontScale = (FontScale > 0) ? FontScale : 1.0;
            PlotSize ctSize = InitialSize;
            // Character counts are multiplied by the character size in pixels, for example 3 lines
            // by 14 pixels at scale 1.5 gives 63.
            int height = (int)(ctSize.Height * singleChar.Height * correctedFontScale);
            return new PlotSize((int)(ctSize.Width * singleChar.Width * correctedFontScale), height);
        }

        /// <summary>
        /// Gets the height of the label in pixels.
        /// </summary>
        /// <param name="singleChar">The single char.</param>
        /// <returns>PlotSize.</returns>
        public PlotSize PixelSize(PlotSize singleChar) {
            double correctedFontScale = (FontScale > 0) ? FontScale : 1.0;
            PlotSize ctSize = Size;
            int height = (int)(ctSize.Height * singleChar.Height * correctedFontScale);
            return new PlotSize((int)(ctSize.Width * singleChar.Width * correctedFontScale), height);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBlock"/> class.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="lines">The lines.</param>
        /// <param name="inFont">The font.</param>
        public TextBlock(float columns, float lines, PlotFont inFont = null) {
            UnderlineColor = PlotColor.Black;
            _columns = columns;
            _lineCount = lines;

            DrawFont = inFont;
        }
        
        /// <summary>
        /// Draws the text and underline.
        /// </summary>
        /// <param name="graphics">The graphics device to use to drawn.</param>
        override public void Draw(Interfaces.IPlotRender graphics) {
            if (null == graphics) {
                return;
            }

            if (null == DrawFont) {
                return;
            }

            // The reflowed copy is drawn when Flow has filled it; otherwise the items as added are
            // drawn.
            DrawAllMessages(_reflowList.IsEmpty ? _standardLegendItems : _reflowList, graphics, true);
            if (Underline) {
                PlotPen pen = new PlotPen(new PlotSolidColorBrush(UnderlineColor), 1);
                // The underline runs along the bottom edge of the rectangle, across its whole
                // width.
                graphics.DrawLine(pen, new PlotPoint(RectangleRegion.Left, RectangleRegion.Bottom),
                                    new PlotPoint(RectangleRegion.Right, RectangleRegion.Bottom));
            }
        }

        /// <summary>
        /// Performs the late creation.
        /// After construction, but prior to being drawn, call PerformLateCreation().
        /// This is meant for cases where the construction of messages or other controls cannot be done at the time of the
        /// construction of the parent.
        /// </summary>
        public void PerformLateCreation() {
            if (null != LateCreate) {
                LateCreate(this);
            }
        }

        /// <summary>
        /// Draws all the messages.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="graphics">The graphics.</param>
        /// <param name="render">if set to <c>true</c> draw them.</param>
        /// <returns>The total number of lines.</returns>
        private int DrawAllMessages(LegendItemList list, Interfaces.IPlotRender graphics, bool render) {
            int linesAdded = 0;
            // Messages are reset before each pass so a layout pass and a draw pass start from the
            // same state.
            list.ResetMessages();

            // The width and height of "O" serve as the character unit for all positions, gaps and
            // line lengths, truncated to whole pixels.
            PlotSize avgCharSize = EnhancedStringDisplay.MeasureStringExact(graphics, "O", DrawFont);
            PlotSize singleChar = new PlotSize((int)avgCharSize.Width, (int)avgCharSize.Height);
            TextRotate textRotate = new TextRotate();
            textRotate.SetAlignment(TextRotate.Xalign.Left, TextRotate.YAlign.Top);
            int messageXpos = RectangleRegion.Left;
            // Starting previousY at the top makes an item on the first row respect the running X
            // position.
            int previousY = RectangleRegion.Top;

            for (LegendNode node = list.FirstLegendNode; node != null; node = node.Next) {
                DrawMessage(graphics, ref singleChar, textRotate, ref messageXpos, node, ref previousY, render, ref linesAdded);
            }
            return linesAdded;
        }

        /// <summary>
        /// Sets the size.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="lineCount">The line count.</param>
        public void SetSize(float columns, float lineCount) {
            ClearMessages();
            _columns = columns;
            _lineCount = lineCount;
        }

        /// <summary>
        /// Adds the specified string to the drawing location.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="x">The relative horizontal position.</param>
        /// <param name="y">The relative vertical position.</param>
        /// <param name="color">The color.</param>
        /// <param name="clip">if set to <c>true</c> [clip].</param>
        public void Add(string text, double x, double y, PlotColor color, bool clip = false) {
            if (null == text) {
                throw new ArgumentNullException("text");
            }
            _standardLegendItems.LinkAtEndOfList(new LegendItem {
                Text = text,
                X = x,
                Y = y,
                Gap = 0,
                Color = color,
                IsTextClipped = clip
            });
        }


        /// <summary>
        /// Adds the specified string after the last added string. 
        /// </summary>
        /// <param name="gapRight">The Right offset in multiples of a space.</param>
        /// <param name="length">The length.</param>
        /// <param name="color">The color.</param>
        /// <param name="thickness">The thickness.</param>
        /// <param name="style">The style.</param>
        /// <param name="symbol">The symbol.</param>
        public void Append(double gapRight, double length, PlotColor color, int thickness, PlotDashStyle style, Symbol symbol) {
            // Positioned after the previous item, so its X and Y come from the list rather than
            // from arguments.
            _standardLegendItems.SetRelativePosition(new LegendItem {
                Text = string.Empty,
                Gap = gapRight,
                Color = color,
                IsTextClipped = false,
                IsLine = true,
                Thickness = thickness,
                LineLength = length,
                LineStye = style,
                Symbol = symbol
            });
        }

        /// <summary>
        /// Adds the specified X.
        /// </summary>
        /// <param name="x">The relative horizontal position.</param>
        /// <param name="y">The relative vertical position.</param>
        /// <param name="length">The length.</param>
        /// <param name="color">The color.</param>
        /// <param name="thickness">The thickness.</param>
        /// <param name="style">The style.</param>
        public void Add(double x, double y, double length, PlotColor color, int thickness, PlotDashStyle style) {
            Add(x, y, length, color, thickness, style, new Symbol(Symbol.SymbolType.None));
        }

        /// <summary>
        /// Adds the specified X.
        /// </summary>
        /// <param name="x">The relative horizontal position.</param>
        /// <param name="y">The relative vertical position.</param>
        /// <param name="length">The length.</param>
        /// <param name="color">The color.</param>
        /// <param name="thickness">The thickness.</param>
        /// <param name="style">The style.</param>
        /// <param name="symbol">The symbol.</param>
        public void Add(double x, double y, double length, PlotColor color, int thickness, PlotDashStyle style, Symbol symbol) {
            _standardLegendItems.LinkAtEndOfList(new LegendItem {
                Text = string.Empty,
                X = x,
                Y = y,
                Gap = 0,
                Color = color,
                IsTextClipped = false,
                IsLine = true,
                Thickness = thickness,
                LineLength = length,
                LineStye = style,
                Symbol = symbol
            });
        }

        /// <summary>
        /// Adds the specified string after the last added string. 
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="gapRight">The gap right.</param>
        /// <param name="color">The color.</param>
        /// <param name="clip">if set to <c>true</c> [clip].</param>
        public void Append(string text, double gapRight, PlotColor color, bool clip = false) {
            if (null == text) {
                throw new ArgumentNullException("text");
            }
            _standardLegendItems.SetRelativePosition(new LegendItem {
                Text = text,
                Gap = gapRight,
                Color = color,
                IsTextClipped = clip
            });
        }

        private void DrawMessage(Interfaces.IPlotRender graphics, ref PlotSize singleChar, TextRotate textRotate, ref int messageXpos, LegendNode legendNode, ref int previousY, bool render, ref int linesAdded) {
            LegendItem legendItem = legendNode.Item;
            // Y is given in character lines from the top, for example line 2 with 14-pixel
            // characters is 28 pixels below Top.
            int messageY = legendItem.YToPixels((int)singleChar.Height) + RectangleRegion.Top;

            if (legendItem.IsLine) {
                messageXpos = DrawMessageLine(graphics, legendNode, singleChar, messageXpos, messageY, ref previousY, textRotate, render, ref linesAdded);
            } else {
                messageXpos = DrawMessageText(graphics, textRotate, legendNode, singleChar, messageXpos, messageY, ref previousY, render, ref linesAdded);
            }
        }

        private int DrawMessageText(Interfaces.IPlotRender graphics, TextRotate textRotate, LegendNode legendNode, PlotSize singleChar, int messageXposition, int messageYPosition, ref int previousY, bool render, ref int linesAdedd) {
            const int minClipChars = 5;
            LegendItem message = legendNode.Item;
            int messageWidth = message.MessageWidth((int)singleChar.Width, graphics, DrawFont, textRotate);
            // Reflow is requested only when not rendering, so the measuring pass from Flow is the
            // one that wraps items.
            int leftAlignedMessageX = GetAlignedMessageX(graphics, legendNode, ref singleChar, messageXposition, messageYPosition, previousY, textRotate, !render, ref linesAdedd);
            messageXposition = leftAlignedMessageX + messageWidth;
            // draw it if it's all visable
            if ((((leftAlignedMessageX + messageWidth - 1) <= RectangleRegion.Right) && ((messageYPosition + singleChar.Height - 1) <= RectangleRegion.Bottom))) {
                if (render) {
                    textRotate.DrawRotatedString(graphics, message.Text, DrawFont, 0,
                      leftAlignedMessageX, messageYPosition, message.Color);
                }
            } else {
                // Only clipped items whose row fits vertically are trimmed; non-clipped overflow
                // and rows below the bottom are not drawn.
                if (((leftAlignedMessageX + messageWidth - 1) > RectangleRegion.Right) && ((messageYPosition + singleChar.Height - 1) <= RectangleRegion.Bottom) && message.IsTextClipped) {
                    // left aligned but doesn't fit, so trim text characters until it fits
                    string newMessage = string.Empty;
                    // Trimming starts by dropping five characters and adding " ...", then removes
                    // one more character per try until it fits.
                    int steppedDownLength = message.Text.Length - minClipChars;
                    // Text of five characters or fewer skips the trim loop, and newMessage stays
                    // empty.
                    if (steppedDownLength >= 1) {
                        PlotSize bounds;
                        do {
                            StringBuilder sb = new StringBuilder(message.Text);
                            newMessage = sb.ToString(0, steppedDownLength) + " ...";

                            bounds = textRotate.MeasureRotatedString(graphics, newMessage, DrawFont, 0);
                            --steppedDownLength;
                            // Stops at one remaining character, which is then drawn even if it
                            // still overflows.
                            if (steppedDownLength <= 0) { break; }
                        } while ((leftAlignedMessageX + bounds.Width - 1) > RectangleRegion.Right);
                    } 
                    if (render) {
                        textRotate.DrawRotatedString(graphics, newMessage, DrawFont, 0,
                          leftAlignedMessageX, messageYPosition, message.Color);
                    }
                }
            }
            // The row is recorded so the next item on the same row is not placed to the left of
            // this one.
            previousY = messageYPosition;
            return messageXposition;
        }

        private int DrawMessageLine(Interfaces.IPlotRender graphics, LegendNode legendNode, PlotSize singleChar, int messageXpos,
                                    int messageYPos, ref int previousY, TextRotate textRotate, bool render, ref int linesAdded) {
            LegendItem message = legendNode.Item;
            PlotPen pen = new PlotPen(new PlotSolidColorBrush(message.Color), message.Thickness) { DashStyle = message.LineStye };
            int alignedMessageX = GetAlignedMessageX(graphics, legendNode, ref singleChar, messageXpos, messageYPos, previousY, textRotate, !render, ref linesAdded);
            messageXpos = alignedMessageX + message.LinePixels((int)singleChar.Width);
            // The line is drawn through the middle of the text row.
            int lineCenterYPos = (int)(messageYPos + singleChar.Height / 2d);
            if (render) {
                graphics.DrawLine(pen, new PlotPoint(alignedMessageX, lineCenterYPos), new PlotPoint(messageXpos, lineCenterYPos));

                // A clone is drawn so that setting the diameter does not change the symbol stored
                // on the item.
                Symbol plotSymbol = message.Symbol.Clone() as Symbol;
                if (null != plotSymbol &&
                    plotSymbol.Shape != Symbol.SymbolType.None) {
                    // The symbol sits at the midpoint of the line, one character width across.
                    int symbolX = (alignedMessageX + messageXpos) / 2;
                    PlotSolidColorBrush fillBrush = new PlotSolidColorBrush(plotSymbol.FillColor);
                    // The outline uses the fill colour, so the symbol appears in one colour.
                    PlotPen outlinePen = new PlotPen(fillBrush, 1);
                    using (BrimerelFisher.CommonCore.PlotCore.Interfaces.IRenderPen renderPen = graphics.CreatePen(outlinePen)) {
                        plotSymbol.Diameter = (int)singleChar.Width;
                        plotSymbol.Draw(graphics, renderPen, fillBrush, symbolX, lineCenterYPos);
                    }
                }
            }
            previousY = messageYPos;
            return messageXpos;
        }

        private int GetAlignedMessageX(Interfaces.IPlotRender graphics, LegendNode legendNode, ref PlotSize singleChar, int messageXpos, int messageY, int previousY,
            TextRotate textRotate, bool reflow, ref int linesAdded) {
            LegendItem message = legendNode.Item;
            int messageXPosition = messageXpos;
            LegendItemAlignment legendItemAlignment = message.LegendItemAlignment;
            if (legendItemAlignment != LegendItemAlignment.AfterPrevious) {
                messageXPosition = CalcualtePositionBasedOnMessageGroup(graphics, legendNode, singleChar, textRotate, legendItemAlignment, reflow, ref linesAdded);
                // An aligned item is never placed left of the drawing surface's origin.
                messageXPosition = Math.Max(0, messageXPosition);
                // On the same row an aligned item cannot overlap what is already drawn, so it
                // moves right if needed.
                if (messageY == previousY) { messageXPosition = Math.Max(messageXpos, messageXPosition); }
            } else {
                // Items after the previous one just add their gap, in character widths, to the
                // running X.
                messageXPosition += message.GapPixels((int)singleChar.Width);
            }
            return messageXPosition;
        }
        
        private int CalcualtePositionBasedOnMessageGroup(Interfaces.IPlotRender graphics, LegendNode legendNode, PlotSize singleChar,
                TextRotate textRotate, LegendItemAlignment legendItemAlignment, bool reflow, ref int linesAdded) {
            int rectangleWidth = RectangleRegion.Width;
            LegendItem message = legendNode.Item;
            int groupWidth = message.MessageWidth((int)singleChar.Width, graphics, DrawFont, textRotate);
            // The group is this item plus the following AfterPrevious items; its total width
            // decides centre and right alignment.
            for (LegendNode testNode = legendNode.Next; testNode != null; testNode = testNode.Next) {
                LegendItem testMessage = testNode.Item;
                if (testMessage.LegendItemAlignment != LegendItemAlignment.AfterPrevious) {
                    break;
                }

                int charWidth = (int)singleChar.Width;
                int testMsgSize = testMessage.GapPixels(charWidth) + testMessage.MessageWidth(charWidth, graphics, DrawFont, textRotate);

                // When an item would push the group past the rectangle width, it is moved to a new
                // line and only the width before it counts.
                if (reflow && ((groupWidth + testMsgSize) > rectangleWidth)) {
                    LegendItemList.Reflow(testNode, legendItemAlignment);
                    ++linesAdded;
                    break;
                }
                groupWidth += testMsgSize;
            }

            int messageXPosition;

            switch (legendItemAlignment) {
                case LegendItemAlignment.Center:
                    // Centres the group, for example Left 0, Right 200 and width 60 give X 70.
                    messageXPosition = (RectangleRegion.Left + RectangleRegion.Right - groupWidth) / 2; 
                    break;

                case LegendItemAlignment.Right:
                    messageXPosition = RectangleRegion.Right - groupWidth;
                    break;
                default:
                    // Left alignment ignores the group width and uses the item's own X, in
                    // character widths from Left.
                    messageXPosition = message.XToPixels((int)singleChar.Width) + RectangleRegion.Left;
                    break;
            }
            return messageXPosition;
        }


        internal void Flow(Interfaces.IPlotRender plotRender)
        {
            if (PermitReflow)
            {
                // The wrapped layout is rebuilt from clones of the original items, so repeated
                // calls do not wrap already wrapped text.
                _reflowList.ClearMessages();
                for (LegendNode node = _standardLegendItems.FirstLegendNode; node != null; node = node.Next)
                {
                    _reflowList.LinkAtEndOfList(node.Item.Clone() as LegendItem);
                }
                // A measuring pass without rendering; its added line count enlarges the reported
                // height.
                int linesAdded = DrawAllMessages(_reflowList, plotRender, false);
                _reflowLineCount = _lineCount + linesAdded;
            }
        }

        public void ClearMessages() 
        { 
            _standardLegendItems.ClearMessages();
            // Both lists are cleared together so a stale reflowed list cannot be drawn instead of
            // new items.
            _reflowList.ClearMessages();
        }
    }
}
