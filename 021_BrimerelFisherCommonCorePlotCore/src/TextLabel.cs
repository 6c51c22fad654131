using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

#pragma warning disable CS1591
namespace BrimerelFisher.CommonCore.PlotCore
{
    //-------------------------------------------------------------------------
    public class TextLabel : LabelList<PeakLabel>
    {
        //* PublicNotSealed Defaults
        private readonly double _formulaExtraHeight = .125; //* extra pct to show superscripts/subscripts
        /// <summary>
        /// Height fraction removed from the bounding box for each small-text line; 0.25 of a 16 px
        /// line is 4 px.
        /// </summary>
        private readonly double _smallTextReduceHeight = .25; //* less to allow space for small text
        /// <summary>
        /// Small and formula text is drawn at three quarters of the label font size, so a 12 pt
        /// font gives 9 pt small text.
        /// </summary>
        private readonly float _smallFontReduction = .75f; //* reduction of font size for formulas and small text

        //-------------------------------------------------------------------------
        public TextLabel()
        {
            AutoSpaceForRotatedLabels = true;
            RotatedLabelSpace = 8;
            Margin = 0.4;
            TextColor = PlotColor.Black; //* Default color is black
            LineColor = PlotColor.DarkOliveGreen;
            PermitShift = true;
        }

        //-------------------------------------------------------------------------
        public TextLabel(TextLabel textLabel)
        {
            AutoSpaceForRotatedLabels = true;
            RotatedLabelSpace = 8;
            Margin = 0.4;
            TextColor = PlotColor.Black; //* Default color is black
            LineColor = PlotColor.DarkOliveGreen;

            if (textLabel == null)
            {
                return;
            }

            Bold = textLabel.Bold;
            Italic = textLabel.Italic;
            FontScale = textLabel.FontScale;
            FontSize = textLabel.FontSize;
            FontFamily = textLabel.FontFamily;

            // Each label is copied into a new PeakLabel and re-inserted by priority. Small-text
            // lines already carry their angle brackets, so they are not wrapped again.
            for (LabelNode<PeakLabel> listLabel = textLabel.Labels; listLabel != null; listLabel = listLabel.Next)
            {
                Insert(new PeakLabel(listLabel.Label), listLabel.Label.Priority);
            }
            // Shared label attributes are copied after the labels, and the values assigned below
            // then override whatever that copy set.
            CopyLabelAttributes(textLabel);

            Rotate = textLabel.Rotate;
            LineColor = textLabel.LineColor;
            TextColor = textLabel.TextColor;
            LineThickness = textLabel.LineThickness;
            Margin = textLabel.Margin;
            Trace = textLabel.Trace;

            //* Default to true
            AutoSpaceForRotatedLabels = textLabel.AutoSpaceForRotatedLabels;
            RotatedLabelSpace = textLabel.RotatedLabelSpace;

            // The readonly sizing fractions can only be taken from the source here in the
            // constructor.
            _formulaExtraHeight = textLabel._formulaExtraHeight;
            _smallTextReduceHeight = textLabel._smallTextReduceHeight;
            _smallFontReduction = textLabel._smallFontReduction;
        }

        //* Public Properties

        /// <summary>
        /// Gets or sets a value indicating if adjacent points in polar form can
        /// be connected using a circular arc (more attractive) instead
        /// of a polyline (which is simpler).
        /// Under Development.
        /// </summary>
        public bool SmoothJoiningLine { get; set; } = false;

        /// <summary>
        /// Gets or sets the text color.
        /// </summary>
        public PlotColor TextColor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TextLabel"/> is bold.
        /// </summary>
        public bool Bold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TextLabel"/> is italic.
        /// </summary>
        public bool Italic { get; set; }

        /// <summary>
        /// Gets or sets the scale of the font.
        /// </summary>
        public FontScale FontScale { get; set; }

        /// <summary>
        /// Gets or sets the font family.
        /// </summary>
        public string FontFamily { get; set; }

        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        public double FontSize { get; set; }

        //-------------------------------------------------------------------------
        /// <summary>
        /// Add a new label
        /// </summary>
        public void Add(char[][] lineList, int lineCount, int x, int y, double priority)
        {
            // A null or empty line array adds nothing, even when lineCount is positive.
            if (lineList == null || lineList.Length == 0)
            {
                return;
            }

            // The array has lineCount slots, but only the first min(lineList.Length, lineCount)
            // are filled. Any remaining slots stay null until AddNewLabel turns them into empty
            // strings.
            string[] strList = new string[lineCount];
            int numLines = Math.Min(lineList.Length, lineCount);
            StringBuilder sb = new StringBuilder();
            for (int line = 0; line < numLines; line++)
            {
                sb.Clear();
                for (int character = 0; character < lineList[line].Length; character++)
                {
                    // Each row is read as a C-style buffer, so text stops at the first NUL and
                    // anything after it is dropped.
                    if (lineList[line][character] == '\0')
                    {
                        break;
                    }
                    sb.Append(lineList[line][character]);
                }
                strList[line] = sb.ToString();
            }

            // New labels are centred horizontally on x and rest their bottom edge on y.
            var label = new PeakLabel
            {
                LineList = strList,
                Lines = lineCount,
                X = x,
                Y = y,
                Priority = priority,
                XAnchor = XAnchor.CenterX,
                YAnchor = YAnchor.BottomY,
                TextAlign = TextAlign.AlignCentre
            };
            AddNewLabel(label);
        }

        //-------------------------------------------------------------------------
        /// <summary>
        /// Add a new label
        /// </summary>
        public void AddNewLabel(PeakLabel label)
        {
            // EnsureCapacity runs first so that SmallText can be indexed for every line in the
            // loop.
            label.EnsureCapacity();
            // The loop is bounded by both the array length and Lines, so a Lines value larger than
            // the array cannot overrun it.
            for (int line = 0, lineCount = Math.Min(label.LineList.Length, label.Lines); line < lineCount; line++)
            {
                if (label.LineList[line] == null)
                {
                    label.LineList[line] = string.Empty;
                }

                if (label.SmallText[line])
                {
                    // Small-text lines are wrapped in angle brackets, the marker that small print
                    // is drawn from. Adding a label twice wraps the text twice.
                    label.LineList[line] = '<' + label.LineList[line] + '>';
                }
            }

            // Labels are kept in priority order, and that order decides which label wins when two
            // collide.
            Insert(label, label.Priority);
        }

        /// <summary>
        /// Determine the maximum number of lines that any above-graph label contains
        /// </summary>
        /// <returns></returns>
        public int MaxLinesAbove()
        {
            // Returns 0 when there are no labels or when no label is above the graph.
            int maxLines = 0;

            // Look for the max number of lines to prevent overlap when colour mapping.
            for (LabelNode<PeakLabel> listLabel = Labels; listLabel != null; listLabel = listLabel.Next)
            {
                PeakLabel label = listLabel.Label;

                if (label.AboveGraph && label.Lines > maxLines)
                {
                    maxLines = label.Lines;
                }
            }

            return maxLines;
        }

        /// <summary>
        /// Get the max number of characters in any label's line
        /// </summary>
        /// <returns>the max number of characters in any label's line</returns>
        public int MaxLineLength()
        {
            // Each line's string length is counted, including any angle brackets added for small
            // text. An empty list gives 0.
            int maxLength = 0;
            for (LabelNode<PeakLabel> listLabel = Labels; listLabel != null; listLabel = listLabel.Next)
            {
                PeakLabel label = listLabel.Label;
                for (int line = 0; line < label.Lines; line++)
                {
                    if (label.LineList[line].Length > maxLength)
                    {
                        maxLength = label.LineList[line].Length;
                    }
                }
            }
            return maxLength;
        }

        //***************************************
        /// <summary>
        /// This is the standard draw method required by the DrawnRectangle.
        /// It will draw all Peak Labels that are not collision-blocked.
        /// </summary>
        /// <param name="graphics">IPlotRender facilitating drawing</param>
        public override void Draw(IPlotRender graphics)
        {
            InternalDraw(graphics, false, false);
        }

        /// <summary>
        /// This is similar to the standard drawing method, except that this
        /// method will not actually draw any labels, but it returns a list
        /// of all labels that are collision-blocked. This is useful to
        /// determine the full set of blocked labels with different zoom levels.
        /// </summary>
        /// <param name="graphics">The IPlotRender implementation.</param>
        public void TestDraw(IPlotRender graphics)
        {
            InternalDraw(graphics, true, false);
        }

        /// <summary>
        /// This method will draw only peak labels that have the "Flagged"
        /// property set. Other peaks will not be drawn. Use the TestDraw
        /// method first to see what labels are blocked and then mark a few
        /// of them for drawing by this method.
        /// </summary>
        /// <param name="graphics">The graphics implementation.</param>
        public void DrawFlagged(IPlotRender graphics)
        {
            InternalDraw(graphics, false, true);
        }

        /// <summary>
        /// This method is called by the three public methods above to draw
        /// the peak labels or perform the test-only behaviour or flag-only
        /// drawing behaviour.
        /// </summary>
        /// <param name="graphics">The graphics implementation.</param>
        /// <param name="testOnly">True for test-only behaviour, false for all labels.</param>
        /// <param name="flaggedOnly">False for all labels, true for flag-only behaviour.</param>
        private void InternalDraw(IPlotRender graphics, bool testOnly, bool flaggedOnly)
        {
            // Nothing can be measured or drawn without a font, so all three draw modes do nothing
            // until DrawFont is set.
            if (DrawFont == null)
            {
                return;
            }

            // A clash box made here is temporary and is cleared at the end, so each draw starts
            // with no recorded collisions.
            bool needToDisposeClashBox = false;
            if (ClashBox == null)
            {
                ClashBox = new ClashBox();
                needToDisposeClashBox = true;
            }

            //* Set up a no collision condition if there is no collision tile
            if (Collision == null)
            {
                // Without a collision tile there are no coordinates to test against, so collision
                // testing is switched off. This setting stays after the draw returns.
                TestCollision = false;
            }

            // The x range stays 0..0 when collision testing is off.
            int clash_box_begin = 0, clash_box_end = 0;
            if (TestCollision && Collision != null)
            {
                GenericRange<int> coordinateRange = Collision.Coordinates;
                clash_box_begin = coordinateRange.Low;
                clash_box_end = coordinateRange.High;
            }

            // Get the text colour of this label type.
            PlotBrush textBrush = new PlotSolidColorBrush(TextColor);
            PlotStringFormat format = new PlotStringFormat();
            // Bold, italic, scale and family are applied to a copy of the font; DrawFont itself is
            // left unchanged.
            PlotFont drawnFont = ReStyleFont(DrawFont);

            // The size of a single "O" is used as the unit for margins and line height.
            PlotSize fixedCharWidthAndHeight = graphics.MeasureStringExact("O", drawnFont);

            // The small font takes its size from the restyled font, so scaling such as Larger also
            // enlarges small text.
            PlotFont smallFont = new PlotFont(drawnFont.Face, (drawnFont.Size * _smallFontReduction));

            RenderTextLabel labelRenderer = new RenderTextLabel
            {
                FormulaExtraHeight = _formulaExtraHeight,
                SingleChar = fixedCharWidthAndHeight,
                SmallTextReduceHeight = _smallTextReduceHeight,
                SplitAt = "\r",
                StringFormat = format,
                TextBrush = textBrush,
                SmallFont = smallFont,
            };
            // Every pen without its own brush falls back to LineColor, at a width from
            // LineThickness scaled for this graphics target.
            PlotColor lineColorLocal = LineColor;

            // Set up the line etc pens to draw the label
            PlotPen labelLinePen = LineBrush != null ? new PlotPen(LineBrush, DrawnRectangle.GetPenWidth(graphics, LineThickness)) : new PlotPen(new PlotSolidColorBrush(lineColorLocal), DrawnRectangle.GetPenWidth(graphics, LineThickness));
            PlotPen labelLineDownPen = LineDownBrush != null ? new PlotPen(LineDownBrush, DrawnRectangle.GetPenWidth(graphics, LineThickness)) : new PlotPen(new PlotSolidColorBrush(lineColorLocal), DrawnRectangle.GetPenWidth(graphics, LineThickness));
            PlotPen labelElbowPen = ElbowBrush != null ? new PlotPen(ElbowBrush, DrawnRectangle.GetPenWidth(graphics, LineThickness)) : new PlotPen(new PlotSolidColorBrush(lineColorLocal), DrawnRectangle.GetPenWidth(graphics, LineThickness));
            PlotPen labelElbowDownPen = ElbowDownBrush != null ? new PlotPen(ElbowDownBrush, DrawnRectangle.GetPenWidth(graphics, LineThickness)) : new PlotPen(new PlotSolidColorBrush(lineColorLocal), DrawnRectangle.GetPenWidth(graphics, LineThickness));
            PlotPen labelBoxPen = BoxBrush != null ? new PlotPen(BoxBrush, DrawnRectangle.GetPenWidth(graphics, LineThickness)) : new PlotPen(new PlotSolidColorBrush(lineColorLocal), DrawnRectangle.GetPenWidth(graphics, LineThickness));

            RenderLabel drawLabel = new RenderLabel
            {
                Attributes = (TextLabel)this, //* we used to copy this to a new PeakLabels, but we can get the attributes by casting.
                TraceNumber = Trace, //* this is an attribute of the line, not the label
                TraceCollision = Collision,
                RectangleRegion = RectangleRegion,
                Rotate = Rotate, //* set in Attributes, but used here
                DrawFont = drawnFont,
                ClashBoxList = ClashBox,
                Context = graphics,
                DrawFlaggedOnly = flaggedOnly,
                XStartPoint = clash_box_begin,
                XEndPoint = clash_box_end,
                TestOnly = testOnly,
                LinePen = labelLinePen,
                LineDownPen = labelLineDownPen,
                ElbowPen = labelElbowPen,
                BoxPen = labelBoxPen,
                ElbowDownPen = labelElbowDownPen,
                AbsoluteThreshold = Threshold,
                LabelRenderer = labelRenderer,
            };
            // Initialize must run before RenderLabels, because it converts the margin from
            // character units to pixels. MarginPixels is saved so callers can read it later.
            drawLabel.Initialize(Margin, MaxShift, fixedCharWidthAndHeight);
            MarginPixels = drawLabel.MarginPixels;

            RenderLabels(drawLabel, labelRenderer);

            if (needToDisposeClashBox)
            {
                // user did not create a clash box - we have to ourselves
                // it will be created and destroyed in all draw events
                ClashBox = null;
            }
        }

        /// <summary>
        /// The bold and italic style is set first. Scaling then multiplies the styled size, and a
        /// FontFamily, if set, replaces the face last while keeping its style and weight.
        /// </summary>
        private PlotFont ReStyleFont(PlotFont font)
        {
            if (Bold)
            {
                font = Italic ? BoldItalicNewFont(font) : BoldNewFont(font);
            }
            else if (Italic)
            {
                font = ItalicNewFont(font);
            }
            // With FontScale.Specific the fixed FontSize replaces the computed size outright. For
            // example, Larger on a 10 pt font gives 11.5 pt.
            if (FontScale != FontScale.Default)
            {
                double size = font.Size;
                switch (FontScale)
                {
                    case FontScale.Smaller:
                        size *= 0.85;
                        break;
                    case FontScale.Larger:
                        size *= 1.15;
                        break;
                    case FontScale.ExtraLarge:
                        size *= 1.33;
                        break;
                    case FontScale.Specific:
                        size = FontSize;
                        break;

                }
                font = new PlotFont(font.Face, size);
            }
            if (!string.IsNullOrEmpty(FontFamily))
            {
                font = new PlotFont(new PlotTypeface(FontFamily, font.Face.Style, font.Face.Weight), font.Size);
            }
            return font;
        }

        private static PlotFont BoldNewFont(PlotFont original)
        {
            PlotTypeface originalTypeface = original.Face;
            PlotTypeface newTypeface = new PlotTypeface(originalTypeface.FontFamily, originalTypeface.Style, PlotFontWeights.Bold);
            return new PlotFont(newTypeface, original.Size);
        }

        private static PlotFont ItalicNewFont(PlotFont original)
        {
            var originalTypeface = original.Face;
            var newTypeface = new PlotTypeface(originalTypeface.FontFamily, PlotFontStyles.Italic, originalTypeface.Weight);
            return new PlotFont(newTypeface, original.Size);
        }

        private static PlotFont BoldItalicNewFont(PlotFont original)
        {
            // Builds the bold italic font in one step, so the original style and weight are both
            // replaced.
            return new PlotFont(new PlotTypeface(original.Face.FontFamily, PlotFontStyles.Italic, PlotFontWeights.Bold), original.Size);
        }

        private void RenderLabels(RenderLabel renderLabel, RenderTextLabel renderTextLabel)
        {
            // The reject list is rebuilt from the collision tile on every pass, before any label
            // is placed.
            renderLabel.CreateRejectList(Collision);

            for (LabelNode<PeakLabel> listLabel = Labels; listLabel != null; listLabel = listLabel.Next)
            {
                PeakLabel label = listLabel.Label;
                // Labels with no lines are skipped entirely.
                if (label.Lines > 0)
                {
                    renderTextLabel.LabelToDraw = label;
                    BoundingBox bb = renderLabel.DrawLabel(label);
                    // Drawn is raised only when a label was actually placed, so bb is not null,
                    // and only for labels that can be dragged or selected.
                    if (bb != null && (label.Draggable || label.Selectable))
                    {
                        Drawn?.Invoke(label, bb);
                    }
                }
            }
        }

        /// <summary>
        /// This method will calculate the bounding box of a text label with its current
        /// size and attributes as they are set. It uses the current font
        /// settings found in the DrawFont and SmallFont if available. If no DrawFont
        /// is set, no calculation can be performed (and you can just calculate the bounding
        /// box yourself if you need it before plotting.
        /// </summary>
        /// <param name="graphics">The graphics compatibility object</param>
        /// <returns></returns>
        public PlotSize CalculateExactBoundingBox(IPlotRender graphics)
        {
            // Returns a 0 x 0 size when either the graphics object or the font is missing.
            if (graphics == null)
            {
                return new PlotSize(0.0, 0.0);
            }
            if (DrawFont == null)
            {
                return new PlotSize(0.0, 0.0);
            }
            else
            {
                PlotFont smallFont = new PlotFont(DrawFont.Face, DrawFont.Size * _smallFontReduction);
                // Only the first label in the list is measured. An empty list gives a 0 x 0 size.
                if (Labels == null)
                {
                    return new PlotSize(0.0, 0.0);
                }
                bool rotate = Rotate || Labels.Label.Rotated;
                return CalculateBoundingBox(graphics, 0, Labels.Label, "\r", rotate, smallFont);
            }
        }

        /// <summary>
        /// This method will calculate the bounding box of a text label with its current
        /// size and attributes as they are set.
        /// This code is similar to the core drawing code inside RenderLabel and
        /// RenderTextLabel.
        /// </summary>
        private PlotSize CalculateBoundingBox(IPlotRender graphics, int marginPixels, PeakLabel label, string splitAtString, bool rotateThisLabel, PlotFont smallFont)
        {
            // Works like the draw path but only measures: take the widest line, multiply the line
            // height by the line count, then adjust for formula and small-text lines.
            PlotSize boundingBox = new PlotSize(0, 0);
            bool formulaPresent = false;
            bool smallTextPresent = false;

            int formulaCount = 0;
            int smallTextCount = 0;

            int maxWidth = -1;
            if (DrawFont == null || label == null)
            {
                return boundingBox;
            }
            int lines;
            PlotSize measure = new PlotSize();
            for (lines = 0; lines < label.Lines; lines++)
            {
                if (label.Formula != null && label.Formula[lines])
                {
                    measure = EnhancedStringDisplay.MeasureStringExact(graphics, label.LineList[lines], DrawFont);
                    formulaPresent = true;
                    formulaCount++;
                    EnhancedStringDisplay procStr = new EnhancedStringDisplay(label.LineList[lines], splitAtString, graphics, 0, 0, 0, false, false, 0, false, false, false, true, smallFont, false);
                    procStr.StringFont = DrawFont;
                    // The width of a formula line is measured with the small font, since scripts
                    // in the text change how wide it is.
                    measure.Width = procStr.GetStringLength(label.LineList[lines]);
                }
                else if (label.SmallText != null && label.SmallText[lines])
                {
                    measure = EnhancedStringDisplay.MeasureStringExact(graphics, label.LineList[lines], DrawFont);
                    smallTextPresent = true;
                    smallTextCount++;
                    EnhancedStringDisplay procStr = new EnhancedStringDisplay(label.LineList[lines], splitAtString, graphics, 0, 0, 0, false, false, 0, false, false, false, true, smallFont, false);
                    procStr.StringFont = DrawFont;
                    measure.Width = procStr.GetStringLength(label.LineList[lines]);
                }
                else
                {
                    measure = EnhancedStringDisplay.MeasureStringExact(graphics, label.LineList[lines], DrawFont);
                }
                // The widths are cut to whole pixels. The height comes from the last measured
                // line, so mixed line types are not averaged.
                if (measure.Width > maxWidth)
                {
                    maxWidth = (int)measure.Width;
                }
            }
            if (lines != 0)
            {
                // A label whose lines are all empty gives 0 x 0 rather than a margin-only box.
                if (maxWidth != 0)
                {
                    double charHeight = measure.Height;
                    boundingBox.Width = maxWidth + marginPixels;
                    // Example: 3 lines at 16 px with one formula line and no margin give 48 +
                    // (int)(16 * 0.125) = 50 px.
                    boundingBox.Height = (charHeight * lines) + marginPixels;
                    if (formulaPresent)
                    {
                        boundingBox.Height += formulaCount * (int)(charHeight * _formulaExtraHeight);
                    }
                    if (smallTextPresent)
                    {
                        boundingBox.Height -= smallTextCount * (int)(charHeight * _smallTextReduceHeight);
                    }
                    // For a rotated label the width and height are swapped, and the width is cut
                    // to an int in the process.
                    if (rotateThisLabel)
                    {
                        int temp = (int)boundingBox.Width;
                        boundingBox.Width = boundingBox.Height;
                        boundingBox.Height = temp;
                    }
                    // One pixel is added in each direction because the outline pen draws on the
                    // far edge.
                    boundingBox.Height++; // + 1 because of pen drawing
                    boundingBox.Width++;
                }
            }
            return boundingBox;
        }

        /// <summary>
        /// Returns a 3D array agranged by trace of all labels
        /// </summary>
        /// <returns></returns>
        public string[][][] GetLabelArray()
        {
            LabelNode<PeakLabel> listLabel = Labels;
            System.Collections.Generic.List<System.Collections.Generic.List<string[]>> unsortedLabelArray = new System.Collections.Generic.List<System.Collections.Generic.List<string[]>>();
            while (listLabel != null)
            {
                PeakLabel label = listLabel.Label;

                // The trace number is used directly as an index, so it must not be negative.
                int traceNum = label.Trace;

                string[] txtLabel = new string[label.Lines];

                //* Add lines to Label
                for (int line = 0; line < label.Lines; line++)
                {
                    txtLabel[line] = label.LineList[line];
                }

                // Check that unsortedLabelArray has enough dimensions if not add more
                // we need to add, if the list is too short, until it has the right size.
                if (unsortedLabelArray.Count <= traceNum)
                {
                    // The outer list grows so that every trace up to traceNum has a list, which
                    // stays empty if that trace has no labels.
                    unsortedLabelArray.Capacity = traceNum + 1;
                    for (int count = unsortedLabelArray.Count; count < unsortedLabelArray.Capacity; count++)
                    {
                        System.Collections.Generic.List<string[]> list = new System.Collections.Generic.List<string[]>();
                        unsortedLabelArray.Add(list);
                    }
                }

                // Find the appropriate slot in unsortedLabelArray
                System.Collections.Generic.List<string[]> rawData = unsortedLabelArray[traceNum];
                rawData.Add(txtLabel);
                listLabel = listLabel.Next;
            }

            // Copy the list of lists into the final array. We need to do this because array is whined about if
            // all the dimensions are not created. We could have empty spaces if there are no labels, so we need
            // to be able to create the array before we know how many dimensions there needs to be.
            string[][][] retArray = new string[unsortedLabelArray.Count][][];
            for (int count = 0; count < retArray.Length; count++)
            {
                retArray[count] = unsortedLabelArray[count].ToArray();
            }
            return retArray;
        }

        public enum TextAlign
        {
            AlignLeft = 0,
            AlignCentre = 1,
            AlignRight = 2
        }
    }
}
