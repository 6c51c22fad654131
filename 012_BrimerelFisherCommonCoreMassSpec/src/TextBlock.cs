namespace BrimerelFisher.CommonCore.MassSpecPlot {

    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Text;

    /// <summary>
    /// Will create a block of text takes alignment and length.
    /// </summary>
    public class TextBlock : DrawnRectangle {
        #region Members

        /// <summary>
        /// Marks an entry placed right after the previous entry. It is set by the Append methods.
        /// </summary>
        public const Int32 UpToBefore = -1000;

        /// <summary>
        /// Marks the first entry of a group drawn flush against the right edge.
        /// </summary>
        public const Int32 RightAlign = -1001;

        /// <summary>
        /// Marks the first entry of a group centred across the rectangle.
        /// </summary>
        public const Int32 CenterAlign = -1002;

        float _lineCount;

        float _columns;

        private Message _firstMessage;

        private Message _lastMessage;

        #endregion

        #region Public

        public Create LateCreate { get; set; }

        /// <summary>
        /// Should we underline the text
        /// </summary>
        public Boolean Underline { get; set; }

        /// <summary>
        /// Color to use to underline, if actually using
        /// underline.
        /// </summary>
        public Color UnderlineColor { get; set; }

        /// <summary>
        /// Returns the column and row size
        /// as a floating point.
        /// </summary>
        public SizeF Size {
            // Width is the column count and height is the row count, not pixel sizes.
            get => new SizeF(_columns, _lineCount);

            set {
                _columns = value.Width;
                _lineCount = value.Height;
            }
        }

        /// <summary>
        /// Scales the font relative to the rectangle's font scale
        /// </summary>
        public Double FontScale { get; set; }

        /// <summary>
        /// This is used to be set in the constructor.
        /// </summary>
        /// <param name="columns"> Is the columns in the rectangular region.</param>
        /// <param name="lines"> is the lines in the rectangular region. </param>
        /// <param name="inFont">The font to draw the text block with. </param>
        public TextBlock(Single columns, Single lines, Font inFont) {
            UnderlineColor = Color.Black;
            LateCreate = null;
            _columns = columns;
            _lineCount = lines;
            DrawFont = inFont;
        }

        /// <summary>
        /// Creates a text block without a font.
        /// </summary>
        /// <param name="columns">Is the columns in the rectangular region.</param>
        /// <param name="lines">Is the lines in the rectangular region </param>
        public TextBlock(Single columns, Single lines) {
            UnderlineColor = Color.Black;
            LateCreate = null;
            DrawFont = null;
            _columns = columns;
            _lineCount = lines;
        }

        /// <summary>
        /// Removes all messages.
        /// </summary>
        public void ClearMessages() {
            // Dropping both ends empties the list. Entries are linked only through Next.
            _firstMessage = null;
            _lastMessage = null;
        } //end ClearMessage

        /// <summary>
        /// Draws the text block within the drawn rectangle
        /// using the Drawfont.
        /// </summary>
        /// <param name="graphics"></param>
        public override void Draw(Graphics graphics) {
            if(graphics == null) {
                return;
            }

            // The callback runs before the font check, so it can set DrawFont or rebuild the
            // entries just before drawing.
            LateCreate?.Invoke(this);

            if(DrawFont == null) {
                return;
            }

            // Cached text widths are dropped before each draw, because the graphics or font may
            // have changed since the last measurement.
            ResetMessages();

            // All column and row positions are scaled by the size of one test character, cut to
            // whole pixels in the next step.
            SizeF singleCharSizeF = EnhancedStringDisplay.MeasureStringExact(graphics, Resource1.TestCharacter, DrawFont);

            Size singleChar = new Size((Int32)singleCharSizeF.Width, (Int32)singleCharSizeF.Height);

            using(TextRotate textRotate = new TextRotate()) {
                textRotate.SetAlignment(TextRotate.Xalign.Left, TextRotate.YAlign.Top);
                // The running x starts at the left edge and is passed from entry to entry, so
                // appended entries follow the one before them in list order.
                Int32 messageX = RectangleRegion.Left;
                Int32 previousY = RectangleRegion.Top;

                for(Message message = _firstMessage;message != null;message = message.Next) {
                    DrawMessage(graphics, ref singleChar, textRotate, ref messageX, message, ref previousY);
                }
            }

            if(Underline) {
                using(Pen pen = new Pen(UnderlineColor)) {
                    graphics.DrawLine(pen,
                                      RectangleRegion.Left,
                                      RectangleRegion.Bottom,
                                      RectangleRegion.Right,
                                      RectangleRegion.Bottom);
                }
            }
        } //end Draw

        /// <summary>
        /// Clears the messages and sets the size of the block.
        /// </summary>
        /// <param name="columns">Is the number of columns in the rectangular region.</param>
        /// <param name="lineCount">
        /// Is the number of lines it should split the rectangular region into.
        /// </param>
        public void SetSize(float columns, float lineCount) {
            // Changing the size also removes every entry.
            ClearMessages();
            _columns = columns;
            _lineCount = lineCount;
        }

        /// <summary>
        /// Adds a text to the Block.
        /// </summary>
        /// <param name="text">The character string to display.</param>
        /// <param name="x">Column to display the text string at.</param>
        /// <param name="y">Row to display the text string at.</param>
        /// <param name="color">Color to use on the display string.</param>
        /// <param name="clip"> If true will clip the text string if needed.</param>
        public void Add(String text,
                        Double x,
                        Double y,
                        Color color,
                        Boolean clip) {
            if(text == null) {
                throw new ArgumentNullException("text");
            }

            // Gap is ignored for entries with a fixed position.
            Message message = new Message { Next = null, Text = text, X = x, Y = y, Gap = 0, Color = color, IsTextClipped = clip };

            LinkAtEndOfList(message);
        }

        /// <summary>
        /// Appends to the end of the line of text a separator line,
        /// </summary>
        /// <param name="gapRight">
        /// Amount of blank space to leave before the line.
        /// </param>
        /// <param name="length">
        /// This is the length of the line, as a number of characters.
        /// </param>
        public void Append(Double gapRight, Double length, Color color, Int32 thickness, DashStyle style, Symbol symbol) {
            Message message = new Message {
                Next = null,
                Text = String.Empty,
                Gap = gapRight,
                Color = color,
                IsTextClipped = false,
                Thickness = thickness,
                IsLine = true,
                LineLength = length,
                LineStye = style,
                Symbol = symbol
            };

            SetRelativePosition(message);
        } //end Append

        public void Add(Double x, Double y, Double length, Color color, Int32 thickness, DashStyle style) {
            // With no symbol given, a None symbol is used, so only the line is drawn.
            Add(x, y, length, color, thickness, style, new Symbol(Symbol.SymbolType.None));
        } //End Add

        public void Add(Double x, Double y, Double length, Color color, Int32 thickness, DashStyle style, Symbol symbol) {
            Message message = new Message {
                Next = null,
                Text = String.Empty,
                X = x,
                Y = y,
                Gap = 0,
                Color = color,
                IsTextClipped = false,
                Thickness = thickness,
                IsLine = true,
                LineLength = length,
                LineStye = style,
                Symbol = symbol
            };

            LinkAtEndOfList(message);
        }

        /// <summary>
        /// Adds text to the end of the line.
        /// </summary>
        /// <param name="text"> The character string to display</param>
        /// <param name="gapRight">
        /// The amount of blank space to leave before the text.
        /// </param>
        /// <param name="color">Color to use when displaying the string.</param>
        /// <param name="clip">If true will clip the text string if needed.</param>
        public void Append(String text, Double gapRight, Color color, Boolean clip) {
            if(text == null) {
                throw new ArgumentNullException("text");
            }

            Message message = new Message { Next = null, Text = text, Gap = gapRight, Color = color, IsTextClipped = clip };

            SetRelativePosition(message);
        }

        /// <summary>
        /// Draws a single message, either a line or a text string.
        /// </summary>
        private void DrawMessage(Graphics graphics,
                                ref Size singleChar,
                                TextRotate textRotate,
                                ref Int32 messageXpos,
                                Message message,
                                ref Int32 previousY) {
            Int32 yMessage = message.YToPixels(singleChar.Height) + RectangleRegion.Top;

            if(message.IsLine) {
                messageXpos =
                    DrawMessageLine(graphics, message, singleChar, messageXpos, yMessage, ref previousY, textRotate);
            } else {
                messageXpos = DrawMessageText(graphics, textRotate, message, singleChar,
                                              messageXpos, yMessage, ref previousY);
            }
        } //end DrawMessage

        private void ResetMessages() {
            for(Message message = _firstMessage;message != null;message = message.Next) {
                message.Reset();
            }
        }

        private Int32 DrawMessageText(Graphics graphics, TextRotate textRotate, Message message, Size singleChar,
                                        Int32 messageXpos,
                                        Int32 yMessage,
                                        ref Int32 previousY) {
            if(DrawFont == null || message.Text == null) {
                return 0;
            }

            Int32 messageWidth = message.MessageWidth(singleChar.Width, graphics, DrawFont, textRotate);

            Int32 xMessage = GetAlignedMessageX(graphics, message, ref singleChar, messageXpos, yMessage, previousY, textRotate);

            // The next entry's running x is set even when this text is not drawn.
            messageXpos = xMessage + messageWidth;

            Int32 right = xMessage + messageWidth - 1;

            // Text is drawn only when its last pixel column and last pixel row both fit inside the
            // rectangle.
            if(right <= RectangleRegion.Right && (yMessage + singleChar.Height - 1) <= RectangleRegion.Bottom) {
                textRotate.DrawRotatedString(graphics, message.Text, DrawFont, 0, xMessage, yMessage, message.Color);
            } else if((xMessage + messageWidth - 1) > RectangleRegion.Right &&
                      (yMessage + singleChar.Height - 1) <= RectangleRegion.Bottom) {
                if(message.IsTextClipped) {
                    String textToDraw = String.Empty;
                    // Clipped text keeps all but the last five characters and adds " ...", then
                    // drops one character at a time until the shortened text ends at or before the
                    // right edge. Example: a 12 character string starts at 7 characters plus the
                    // ellipsis.
                    Int32 numberOfChar = message.Text.Length - 5;

                    // When the text has five characters or fewer, nothing is measured and the
                    // empty string is drawn, so short overflowing text never shows.
                    if(numberOfChar >= 1) {
                        Single right2;
                        do {
                            StringBuilder builder = new StringBuilder(message.Text);
                            textToDraw = builder.ToString(0, numberOfChar) + " ...";
                            SizeF sizeText = textRotate.MeasureRotatedString(graphics, textToDraw, DrawFont, 0);
                            numberOfChar--;
                            // The count is lowered before the width check, so the loop also stops
                            // once it would go below one character, and the last candidate is
                            // drawn even if it still overflows.
                            if(numberOfChar <= 0) {
                                break;
                            }

                            right2 = xMessage + sizeText.Width - 1;
                        } while(right2 > RectangleRegion.Right);
                    }
                    textRotate.DrawRotatedString(graphics, textToDraw, DrawFont, 0, xMessage, yMessage, message.Color);
                }
            }

            previousY = yMessage;
            return messageXpos;
        }

        private Int32 DrawMessageLine(Graphics graphics, Message message, Size singleChar,
                                        Int32 messageXpos,
                                        Int32 yMessage,
                                        ref Int32 previousY,
                                        TextRotate textRotate) {
            using(Pen pen = new Pen(message.Color, message.Thickness)) {
                pen.DashStyle = message.LineStye;
                Int32 xMessage = GetAlignedMessageX(graphics, message, ref singleChar, messageXpos, yMessage, previousY, textRotate);

                messageXpos = xMessage + message.LinePixels(singleChar.Width);

                // The line sits at the vertical middle of the character row.
                Int32 lineY = yMessage + singleChar.Height / 2;

                //draw the line
                graphics.DrawLine(pen, xMessage, lineY, messageXpos, lineY);

                //set up the symbol
                Symbol symbol = message.Symbol;

                // A clone is drawn so that setting its diameter to one character width does not
                // change the caller's symbol.
                if(symbol != null && symbol.Clone() is Symbol myLine && myLine.Shape != Symbol.SymbolType.None) {
                    // The symbol is centred on the middle of the line segment.
                    xMessage = (xMessage + messageXpos) / 2;

                    using(Brush brush = new SolidBrush(myLine.FillColor)) {
                        using(Pen symPen = new Pen(myLine.SymbolColor)) {
                            myLine.Diameter = singleChar.Width;
                            myLine.Draw(graphics, symPen, brush, xMessage, lineY);
                        }
                    }
                }
            }

            previousY = yMessage;
            return messageXpos;
        } //end DrawMessageLine

        private Int32 GetAlignedMessageX(Graphics graphics, Message message, ref Size singleChar, Int32 messageXpos, Int32 messageY,
                                            Int32 previousY, TextRotate textRotate) {
            Int32 messageX;

            // The special X values are large negative sentinels, so any real column is treated as
            // a fixed position.
            if(message.X == RightAlign || message.X == CenterAlign) {
                messageX = CalcualtePositionBasedOnMessageGroup(graphics, message, singleChar, textRotate);
                // A group wider than the rectangle would give a negative x, so it is held at zero.
                // Zero is an absolute pixel, not the rectangle's left edge.
                messageX = Math.Max(0, messageX);
                // On the same row, an aligned group is pushed right so it never overlaps the entry
                // drawn just before it.
                if(messageY == previousY) {
                    messageX = Math.Max(messageXpos, messageX);
                }
            } else if(message.X == UpToBefore) {
                // An appended entry starts where the previous entry ended, plus its gap in
                // character widths, whichever row it is on.
                messageX = messageXpos + message.GapPixels(singleChar.Width);
            } else {
                // Fixed positions are counted in character widths from the rectangle's left edge.
                // Example: X 3.5 with 8 pixel characters gives left plus 28.
                messageX = message.XToPixels(singleChar.Width) + RectangleRegion.Left;
            }

            return messageX;
        }

        private Int32 CalcualtePositionBasedOnMessageGroup(Graphics graphics, Message message, Size singleChar, TextRotate textRotate) {
            if(DrawFont == null) {
                return 0;
            }

            Int32 totalMessageWidth = message.MessageWidth(singleChar.Width, graphics, DrawFont, textRotate);

            Message nextMessageInGroup;

            for(nextMessageInGroup = message.Next;nextMessageInGroup != null;nextMessageInGroup = nextMessageInGroup.Next) {
                // Only the run of entries directly after this one that were appended with
                // UpToBefore belongs to its group; the first entry with any other X ends the run.
                if(Math.Abs(nextMessageInGroup.X - UpToBefore) > float.Epsilon) {
                    break;
                }

                totalMessageWidth += nextMessageInGroup.GapPixels(singleChar.Width);
                totalMessageWidth += nextMessageInGroup.MessageWidth(singleChar.Width, graphics, DrawFont, textRotate);
            }

            Int32 positionOfMessage;

            // RightAlign puts the whole group flush with the right edge, and any other value
            // reaching here centres it. Example: left 0, right 200, group width 60 gives 140 when
            // right-aligned and 70 when centred.
            if(Math.Abs(message.X - RightAlign) < float.Epsilon) {
                positionOfMessage = RectangleRegion.Right - totalMessageWidth;
            } else {
                positionOfMessage = (RectangleRegion.Left + RectangleRegion.Right - totalMessageWidth) / 2;
            }

            return positionOfMessage;
        }
        #region create
        /// <summary>
        /// New entries always go at the tail, so draw order is the order they were added.
        /// </summary>
        private void LinkAtEndOfList(Message message) {
            if(_lastMessage == null) {
                _lastMessage = message;
                _firstMessage = message;
            } else {
                _lastMessage.Next = message;
                _lastMessage = message;
            }
        }

        /// <summary>
        /// This is used to update the last available message if appended
        /// messages are used instead of absolute X position.
        /// </summary>
        /// <param name="message">
        /// Is the message that is just being added in chronological order
        /// </param>
        private void SetRelativePosition(Message message) {
            // An appended entry takes the previous entry's row and follows it. The first entry in
            // an empty block is placed at column 0, row 0.
            if(_lastMessage != null) {
                message.X = UpToBefore;
                message.Y = _lastMessage.Y;
                _lastMessage.Next = message;
                _lastMessage = message;
            } else {
                // The first entry keeps its own gap, but the gap is used only for UpToBefore
                // entries, so a fixed X of 0 ignores it.
                message.X = 0;
                message.Y = 0;
                _lastMessage = message;
                _firstMessage = message;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// This is the structure for the messages that are stored in the
        /// TextBlock.
        /// </summary>
        private class Message {
            #region Class Level Fields
            private Boolean _textWidthCalcualted;
            private Int32 _textWidth;
            #endregion

            #region Public
            /// <summary>
            /// This is the text string that will be displayed.
            /// </summary>
            public String Text { get; set; }

            /// <summary>
            /// The start column of the text.
            /// In number of characters.
            /// </summary>
            public Double X { get; set; }

            /// <summary>
            /// The starting row of the text.
            /// </summary>
            public Double Y { get; set; }

            /// <summary>
            /// Gap before the message, in number of characters.
            /// </summary>
            public Double Gap { get; set; }

            /// <summary>
            /// If true the text is shortened when it does not fit.
            /// </summary>
            public Boolean IsTextClipped { get; set; }

            public Color Color { get; set; }

            public Int32 Thickness { get; set; }

            public Boolean IsLine { get; set; }

            public Double LineLength { get; set; }

            public DashStyle LineStye { get; set; }

            public Symbol Symbol { get; set; }

            public Message Next { get; set; }
            #endregion
            #region Methods

            public Int32 LinePixels(Int32 singleCharWidth) {
                return (Int32)(LineLength * singleCharWidth);
            }

            public Int32 GapPixels(Int32 singleCharWidth) {
                return (Int32)(Gap * singleCharWidth);
            }

            public Int32 XToPixels(Int32 singleCharWidth) {
                return (Int32)(X * singleCharWidth);
            }

            public Int32 YToPixels(Int32 singleCharHeight) {
                return (Int32)(Y * singleCharHeight);
            }

            /// <summary>
            /// The width is measured once with the text unrotated and rounded to the nearest pixel.
            /// Reset clears the cache so the next call measures again.
            /// </summary>
            private Int32 TextWidth(Graphics graphics, Font font, TextRotate textRotate) {
                if(!_textWidthCalcualted) {
                    SizeF size = textRotate.MeasureRotatedString(graphics, Text ?? String.Empty, font, 0);

                    // Adding 0.5 before the cast rounds positive widths to the nearest pixel.
                    // Example: 41.6 becomes 42.
                    _textWidth = (Int32)(size.Width + 0.5);
                    _textWidthCalcualted = true;
                }
                return _textWidth;
            }
            public Int32 MessageWidth(Int32 singleCharWidth, Graphics graphics, Font font, TextRotate textRotate) {
                // A line's width is its length in characters times the character width, not a
                // measured width.
                return !IsLine
                    ? TextWidth(graphics, font, textRotate)
                    : LinePixels(singleCharWidth);
            }

            public void Reset() {
                _textWidthCalcualted = false;
            }
            #endregion
        } //end Message
    } //end TextBlock
}
