using System.Collections;
using System.Drawing;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Class for maintaining the spectral plot legend
    /// </summary>
    public class Legend
    {
        #region Structures and enums 

        public enum TraceStyle
        {
            PointToPoint,
            Stick,
            Scatter
        }

        //Structure for passing both strings and draw information. Similar to draw parameters for marker.

        private struct LegendInfo
        {
            public string LegendText;
            public Color LegendTextColor;
            public Symbol LegendSymbol;
            public TraceStyle LineStyle;
        }

        #endregion

        private Color _borderColor;

        //Fields
        private int _height;
        private bool _legendBorderEnabled;
        /// <summary>
        /// Holds LegendInfo structs boxed as objects; Draw skips any other kind of item.
        /// </summary>
        private ArrayList m_legendArrayList = new ArrayList();
        private int _startX;
        private int _startY;
        private int _width;

        public int StartX
        {
            get => _startX;
            set => _startX = value;
        }

        public int StartY
        {
            get => _startY;
            set => _startY = value;
        }

        public int Width
        {
            get => _width;
            set => _width = value;
        }

        public int Height
        {
            get => _height;
            set => _height = value;
        }

        public Color BorderColor
        {
            get => _borderColor;
            set => _borderColor = value;
        }

        public bool LegendBorderEnabled
        {
            get => _legendBorderEnabled;
            set => _legendBorderEnabled = value;
        }

        public Legend(int x, int y, int width, int height, Color borderColor)
        {
            StartX = x;
            StartY = y;
            Width = width;
            Height = height;
            BorderColor = borderColor;
        }

        #region Public Methods

        /// <summary>
        /// Add legend text to the arraylist
        /// </summary>
        /// <param name="addText">The legend text</param>
        /// <param name="textColor"></param>
        /// <param name="labelSymbol"></param>
        /// <param name="lineStyle"></param>
        /// <returns></returns>
        public int AddLegendText(string addText, Color textColor, Symbol labelSymbol, TraceStyle lineStyle)
        {
            //Create the struct with the information needed to draw the legend color, line, and symbol.
            LegendInfo legendInfo = new LegendInfo
            {
                LegendText = addText,
                LegendTextColor = textColor,
                LegendSymbol = labelSymbol,
                LineStyle = lineStyle
            };
            //Fill the Arraylist with the structs of information.
            return m_legendArrayList.Add(legendInfo);
        }

        /// <summary>
        /// Clear the legend
        /// </summary>
        public void ClearLegend()
        {
            m_legendArrayList.Clear();
        }

        public void Draw(Graphics graphics)
        {
            const int leftLegendMargin = 10;
            const int textLineSpacing = 5;
            const int lineItemWidth = 20;
            const int spaceBeforeText = 10;

            if (graphics != null)
            {
                //Give 1 extra pixels in from all sides for better looking draw.
                Rectangle legendRectangle = new Rectangle(StartX + 1, StartY + 1, Width - 1, Height - 1);
                PointF curText = new PointF(StartX + leftLegendMargin, StartY + 1);
                SizeF stringSize = default;
                //Get the rectangle for the first text. Then if needed keep from overlapping.
                //Keep track of the biggest heigth of the multilined legends.
                using (Font textFont = new Font("Arial", (int)(Height / 2)))
                {
                    //Bring up the LegendInfo struct by converting each arraylist item from an ambiguous object.
                    for (int iterator = 0; iterator < m_legendArrayList.Count; iterator++)
                    {
                        object legendObject = m_legendArrayList[iterator];
                        if (legendObject is LegendInfo legendInfo)
                        {
                            //Measure the length of the text for message wrapping.
                            if (legendInfo.LegendText != null)
                            {
                                stringSize = EnhancedStringDisplay.MeasureStringExact(graphics, legendInfo.LegendText, textFont);
                                //If the text exceeds the end, set y to next line, and x to first column.
                                if (curText.X + stringSize.Width + (leftLegendMargin * 2) > StartX + Width)
                                {
                                    curText.X = StartX + leftLegendMargin;
                                    curText.Y += stringSize.Height + textLineSpacing;
                                    // Extends the border to the wrapped line's top; this is set as
                                    // an absolute Y, not as a height relative to StartY.
                                    legendRectangle.Height = (int)curText.Y;
                                }
                            }
                            //Make sure we have space for the color line.
                            if (legendInfo.LineStyle == TraceStyle.PointToPoint || legendInfo.LineStyle == TraceStyle.Stick)
                            {
                                DrawLine(graphics, legendInfo, textFont, curText);
                                // Moves past the 20 px line drawn by DrawLine so that the symbol
                                // centres on the line and the text follows it.
                                curText.X += lineItemWidth;
                            }
                            //Make sure we have space between the symbol and the text.
                            if (legendInfo.LegendSymbol != null)
                            {
                                // Draw the symbol either in the center of the line or to the left of the text.
                                DrawSymbol(graphics, legendInfo, textFont, curText);
                                if (legendInfo.LineStyle == TraceStyle.Scatter)
                                {
                                    curText.X += 5;
                                }
                            }
                            //Make sure we have space for the text
                            if (legendInfo.LegendText != null)
                            {
                                //Draw the legend text and update curText.
                                DrawText(graphics, legendInfo, textFont, curText);
                                //Update to move over for the center of the text.
                                curText.X += stringSize.Width + spaceBeforeText;
                            }
                        }
                    }
                }
                //Draw a box around the legend if selected.
                if (_legendBorderEnabled)
                {
                    using (Pen legendPen = new Pen(BorderColor, DrawnRectangle.GetPenWidth(graphics)))
                    {
                        graphics.DrawRectangle(legendPen, legendRectangle);
                    }
                }
            }
        }

        /// <summary>
        /// Draw the text portion of the legend
        /// </summary>
        /// <param name="graphics">All Graphics to draw.</param>
        /// <param name="info">Information of the legend.</param>
        /// <param name="textFont">Font being used.</param>
        /// <param name="textRect">Starting point to begin drawing the legend.</param>
        private static void DrawText(Graphics graphics, LegendInfo info, Font textFont, PointF textRect)
        {
            using (Brush lineLegendBrush = new SolidBrush(info.LegendTextColor))
            {
                graphics.DrawString(info.LegendText, textFont, lineLegendBrush, textRect);
            }
        }
        /// <summary>
        /// Draw the line that implies the color next to the legend.
        /// </summary>
        /// <param name="graphics">All Graphics to draw.</param>
        /// <param name="Info">Information of the legend.</param>
        /// <param name="textFont">Font being used.</param>
        /// <param name="textRect">Starting point to begin drawing the legend.</param>
        private static void DrawLine(Graphics graphics, LegendInfo Info, Font textFont, PointF textRect)
        {
            using (Pen lineLegendPen = new Pen(Info.LegendTextColor, DrawnRectangle.GetPenWidth(graphics)))
            {
                Point startLocation = new Point((int)textRect.X, (int)(textRect.Y + textFont.Height / 2.0));
                Point endLocation = new Point((int)textRect.X + 20, (int)(textRect.Y + textFont.Height / 2.0));
                graphics.DrawLine(lineLegendPen, startLocation, endLocation);
            }
        }
        /// <summary>
        /// Draw the symbol for the legend.
        /// </summary>
        /// <param name="graphics">All Graphics to draw.</param>
        /// <param name="info">Information of the legend.</param>
        /// <param name="textFont">Font being used.</param>
        /// <param name="textRect">Starting point to begin drawing the legend.</param>
        private static void DrawSymbol(Graphics graphics, LegendInfo info, Font textFont, PointF textRect)
        {
            using (Brush lineLegendBrush = new SolidBrush(Color.Black))
            {
                using (Pen lineLegendPen = new Pen(info.LegendTextColor, DrawnRectangle.GetPenWidth(graphics)))
                {
                    if (info.LineStyle == TraceStyle.PointToPoint || info.LineStyle == TraceStyle.Stick)
                    {
                        //Some magic number that works.
                        info.LegendSymbol.Diameter = 5;
                        info.LegendSymbol.Draw(graphics,
                                               lineLegendPen,
                                               lineLegendBrush,
                                               (int)textRect.X - 10,
                                               (int)(textRect.Y + (textFont.Height / 2.0)));
                    }
                    else
                    {
                        info.LegendSymbol.Draw(graphics,
                                               lineLegendPen,
                                               lineLegendBrush,
                                               (int)textRect.X,
                                               (int)(textRect.Y + (textFont.Height / 2.0)));
                        //Some magic number that works.
                        textRect.X = textRect.X + 5;
                    }
                }
            }
        }
        #endregion
    }
}
