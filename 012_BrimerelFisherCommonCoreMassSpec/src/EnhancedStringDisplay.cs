using System.Drawing;
using System.Text;
using System;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Draws legend or formula text row by row. Element counts become subscripts, bracketed isotope
    /// numbers become superscripts, and text in angle brackets is drawn small; it can also measure
    /// without drawing.
    /// </summary>
    internal class EnhancedStringDisplay : StringDisplay
    {
        public const char SmallTextBeginMarker = '<';
        public const char SmallTextEndMarker = '>';

        /// <summary>
        /// The parse state to use during looking for element numbers
        /// </summary>
        private enum ParseState
        {
            /// <summary>
            /// Default state
            /// </summary>
            None,

            /// <summary>
            /// We are handling an isotope number
            /// </summary>
            IsotopeNumber,

            /// <summary>
            /// We have found an element
            /// </summary>
            FoundElement,

            /// <summary>
            /// We have found number of elements
            /// </summary>
            ElementCount,

            /// <summary>
            /// We have found text.
            /// </summary>
            LegendText,
        }

        /// <summary>
        /// Textmodes
        /// </summary>
        public enum TextMode
        {
            NormalScript,

            SuperScript,

            SubScript,

            LowScript
        }

        private readonly bool _isCenter;
        private readonly bool _isFormula;
        private readonly bool _isRotated;
        private readonly bool _isTopAligned;
        private readonly Font _subscriptSuperFont;
        /// <summary>
        /// The default of 270 degrees draws rotated text reading bottom to top.
        /// </summary>
        private float _angle = 270.0f;
        private Font _currentFont;
        private int _length;
        private bool _measureOnly;

        public EnhancedStringDisplay(string fullString, string splitString, Graphics graphics, int xwidth, int distancey, int startRow, bool draw, bool isYclipped, int yclipPoint, bool isCenter,
                                     bool isRotated, bool isFormula, Font superFont, bool isTopAligned)
            : base(fullString, splitString, graphics, xwidth, distancey, startRow, draw, isYclipped, yclipPoint)

        {
            this._isCenter = isCenter;
            this._isFormula = isFormula;
            this._subscriptSuperFont = superFont;
            this._isRotated = isRotated;
            this._isTopAligned = isTopAligned;
        }

        public float Angle
        {
            set
            {
                this._angle = value;
            }
        }

        /// <summary>
        /// Measures the stirng exactly.
        /// </summary>
        /// <param name="graphics">Graphics device</param>
        /// <param name="text">The text.</param>
        /// <param name="font">The font.</param>
        /// <returns>a size</returns>
        public static SizeF MeasureStringExact(Graphics graphics, string text, Font font)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new SizeF(0, 0);
            }

            // Measures through character ranges to get the glyph bounds, which are tighter than
            // MeasureString, whose result includes padding. The 10000 layout box only has to be
            // large enough not to wrap.
            var charRanges = new[] { new CharacterRange(0, text.Length) };
            var textRect = new RectangleF(0, 0, 10000, 10000);
            using (var stringFormat = new StringFormat())
            {
                stringFormat.SetMeasurableCharacterRanges(charRanges);
                var stringRanges = graphics.MeasureCharacterRanges(text, font, textRect, stringFormat);
                var stringBounds = stringRanges[0].GetBounds(graphics);

                return new SizeF(stringBounds.Width, stringBounds.Height);
            }
        }

        public override void Display(string text, Brush brush)
        {
            // Rows counts every line, including ones skipped before the start row or clipped.
            this.Rows++;

            if (this._shouldDraw && this.Rows >= this._currentRow)
            {
                // Clipping compares magnitudes, so it also works for negative coordinates used in
                // rotated layout.
                if (!this._yclip || (this._yclip && Math.Abs(this.Ystart) <= Math.Abs(this._yclipPoint)))
                {
                    var start = this.Xstart;
                    this._currentFont = this.StringFont;
                    // In measure mode only the widest line is recorded in _length; nothing is
                    // drawn.
                    if (this._measureOnly)
                    {
                        var tempLength = this.GetStringLength(text);
                        this._length = Math.Max(tempLength, this._length);
                    }
                    else
                    {
                        if (this._isCenter)
                        {
                            // Centering uses the formatted formula width when the text is a
                            // formula, not the plain string width.
                            start += (this._width - this.GetStringLength(text)) / 2;
                        }

                        if (this._isFormula)
                        {
                            if (this._isRotated)
                            {
                                // Rotated formulas advance along the Y coordinate, because the
                                // text runs vertically.
                                this.WriteFormula(this.Ystart, text, brush);
                            }
                            else
                            {
                                this.WriteFormula(start, text, brush);
                            }
                        }
                        else
                        {
                            this._currentFont = this.StringFont;

                            if (this._isRotated)
                            {
                                using (var format = new StringFormat())
                                {
                                    format.LineAlignment = StringAlignment.Near;
                                    format.Alignment = StringAlignment.Near;
                                    // The transform is reset after each draw so later drawing on
                                    // the shared Graphics is not rotated.
                                    this._graphics.TranslateTransform(this.Xstart, this.Ystart);
                                    this._graphics.RotateTransform(this._angle);
                                    this._graphics.DrawString(text, this._currentFont, brush, 0, 0, format);
                                    this._graphics.ResetTransform();
                                }
                            }
                            else
                            {
                                using (var format = new StringFormat())
                                {
                                    format.LineAlignment = StringAlignment.Center;
                                    format.Alignment = StringAlignment.Near;
                                    // A zero-size rectangle with centered line alignment centers
                                    // the text vertically on Ystart.
                                    var rect = new Rectangle(start, this.Ystart, 0, 0);
                                    this._graphics.DrawString(text, this._currentFont, brush, rect, format);
                                }
                            }
                        }
                    }

                    // Advances only for rows that were drawn or measured.
                    this.Ystart += this._ydistance;
                }
            }
        }

        /// <summary>
        /// Gets the length of the string.
        /// </summary>
        /// <param name="toMeasure">To measure.</param>
        /// <returns>The length of the string</returns>
        public int GetStringLength(string toMeasure)
        {
            // Forces measure mode so WriteFormula computes a width without drawing, then restores
            // the caller's mode.
            var holdMeasure = this._measureOnly;
            this._measureOnly = true;
            int iLength;
            if (this._isFormula)
            {
                iLength = this.WriteFormula(0, toMeasure, Brushes.Black);
            }
            else
            {
                iLength = (int)this._graphics.MeasureString(toMeasure, this._currentFont).Width;
            }

            this._measureOnly = holdMeasure;

            // Rotated formulas advance by subtracting, which gives a negative width; Abs makes it
            // usable as a length.
            return Math.Abs(iLength);
        }

        /// <summary>
        /// The length of the string
        /// </summary>
        /// <returns>current length.</returns>
        internal int GetLength()
        {
            this._measureOnly = true;
            // Runs the normal display pass with a null brush; nothing is drawn because measure
            // mode is on, and this leaves the widest line in _length.
            this.DisplaySplit(null);
            // Resets to false rather than to the earlier value.
            this._measureOnly = false;
            return this._length;
        }

        /// <summary>
        /// Handles looking for element counts in a string
        /// </summary>
        /// <param name="halfGap">The desired gap between elements</param>
        /// <param name="start">The starting graphic point</param>
        /// <param name="partText">The string we have found so far.</param>
        /// <param name="brush">The brush used to convert to graphic.</param>
        /// <param name="index">The index into the total string</param>
        /// <param name="parseState">The Current Parse state</param>
        /// <param name="ch">The character we are to check.</param>
        /// <returns>The new start position</returns>
        private int HandleParseStateElementCount(int halfGap, int start, StringBuilder partText, Brush brush, ref int index, ref ParseState parseState, char ch)
        {
            // Consumes digits. A non-digit is left unconsumed for the None state to handle on the
            // next pass.
            if (char.IsDigit(ch))
            {
                partText.Append(ch);
                index++;
            }
            else
            {
                // done
                start += halfGap / 2;
                start = this.WritePartFormula(start, TextMode.SubScript, partText.ToString(), brush);
                partText.Length = 0;
                parseState = ParseState.None;
            }

            return start;
        }

        /// <summary>
        /// Handles looking for element counts in a string
        /// </summary>
        /// <param name="halfGap">The desired gap between elements</param>
        /// <param name="start">The starting graphic point</param>
        /// <param name="partText">The string we have found so far.</param>
        /// <param name="brush">The brush used to convert to graphic.</param>
        /// <param name="index">The index into the total string</param>
        /// <param name="parseState">The Current Parse state</param>
        /// <param name="character">The character we are to check.</param>
        /// <param name="gap">When true we have found a gap</param>
        /// <returns>The new start position</returns>
        private int HandleParseStateFoundElement(int halfGap, int start, StringBuilder partText, Brush brush, ref int index, ref ParseState parseState, char character, ref bool gap)
        {
            // The character that ends the element is not consumed; it is handled again in the next
            // state, and a digit switches to ElementCount.
            if (char.IsLetter(character))
            {
                partText.Append(character);
                index++;
            }
            else
            {
                if (gap)
                {
                    start += halfGap;
                }

                start = this.WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);
                partText.Length = 0;
                // Sets gap so the next element or subscript is spaced from this one.
                gap = true;

                parseState = char.IsDigit(character) ? ParseState.ElementCount : ParseState.None;
            }

            return start;
        }

        /// <summary>
        /// Handles looking for Isotope Numbers in a string
        /// </summary>
        /// <param name="halfGap">The desired gap between elements</param>
        /// <param name="start">The starting graphic point</param>
        /// <param name="partText">The string we have found so far.</param>
        /// <param name="brush">The brush used to convert to graphic.</param>
        /// <param name="index">The index into the total string</param>
        /// <param name="parseState">The Current Parse state</param>
        /// <param name="ch">The character we are to check.</param>
        /// <param name="gap">When true we have found a gap</param>
        /// <returns>The new start position</returns>
        private int HandleparseStateIsotopeNumber(int halfGap, int start, StringBuilder partText, Brush brush, ref int index, ref ParseState parseState, char ch, ref bool gap)
        {
            if (char.IsDigit(ch))
            {
                partText.Append(ch);
                index++;
            }
            else
            {
                if (gap)
                {
                    start += halfGap;
                }

                // A superscript is followed directly by its element, with no gap.
                gap = false;
                start = this.WritePartFormula(start, TextMode.SuperScript, partText.ToString(), brush);
                partText.Length = 0;

                // The closing bracket is consumed here; any other terminator is processed again in
                // the None state.
                if (ch == ']')
                {
                    index++;
                }

                parseState = ParseState.None;
            }

            return start;
        }

        /// <summary>
        /// Handles looking for Legend Text in a string
        /// </summary>
        /// <param name="halfGap">The desired gap between elements</param>
        /// <param name="start">The starting graphic point</param>
        /// <param name="partText">The string we have found so far.</param>
        /// <param name="brush">The brush used to convert to graphic.</param>
        /// <param name="index">The index into the total string</param>
        /// <param name="parseState">The Current Parse state</param>
        /// <param name="character">The character we are to check.</param>
        /// <param name="gap">When true we have found a gap</param>
        /// <param name="angleBrackets">When a second one is found stop parsing.</param>
        /// <returns>The new start position</returns>
        private int HandleParseStateLegendText(int halfGap, int start, StringBuilder partText, Brush brush, ref int index, ref ParseState parseState, char character, ref bool gap,
                                               ref int angleBrackets)
        {
            // look for the second bracket
            if (character == SmallTextBeginMarker)
            {
                angleBrackets++;
            }
            else if (character == SmallTextEndMarker)
            {
                angleBrackets--;
            }

            // Nested angle brackets are counted; only the bracket that balances the opening one
            // ends the small text, and it is not appended.
            if (angleBrackets <= 0)
            {
                // done
                ++index;

                if (gap)
                {
                    start += halfGap;
                }

                gap = false;
                start = this.WritePartFormula(start, TextMode.LowScript, partText.ToString(), brush);
                partText.Length = 0;
                parseState = ParseState.None;
            }
            else
            {
                partText.Append(character);
                ++index;
            }

            return start;
        }

        /// <summary>
        /// Handles the default parse state
        /// </summary>
        /// <param name="halfGap">The desired gap between elements</param>
        /// <param name="text">The string to parse</param>
        /// <param name="start">The starting graphic point</param>
        /// <param name="partText">The string we have found so far.</param>
        /// <param name="brush">The brush used to convert to graphic.</param>
        /// <param name="index">The index into the total string</param>
        /// <param name="parseState">The Current Parse state</param>
        /// <param name="character">The character we are to check.</param>
        /// <param name="gap">When true we have found a gap</param>
        /// <param name="angleBrackets">When a second one is found stop parsing.</param>
        /// <returns>The new start position</returns>
        private int HandlePaseStateNone(int halfGap, string text, int start, StringBuilder partText, Brush brush, ref int index, ref ParseState parseState, char character, ref bool gap,
                                        ref int angleBrackets)
        {
            // The bracket is consumed; the digits that follow form the isotope superscript.
            if (character == '[')
            {
                parseState = ParseState.IsotopeNumber;
                index++;
            }
            else if (char.IsLetter(character))
            {
                // The letter is not consumed here; FoundElement appends it.
                parseState = ParseState.FoundElement;
            }
            else if (character == ' ')
            {
                // Leading spaces are dropped, but spaces inside text already collected are kept.
                if (partText.Length == 0)
                {
                    index++;
                }
                else
                {
                    partText.Append(character);
                    index++;
                }
            }
            else if (character == '=' || character == ':' || character == ',' || character == ';' || character == ')')
            {
                // Flushes pending text first so the punctuation is drawn as its own normal-script
                // piece.
                start = this.WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);
                partText.Length = 0;
                partText.Append(character);
                index++;

                if (character == '=')
                {
                    // insert a space around the = sign
                    start += halfGap;
                }

                gap = false;
                bool isCloseBracket = character == ')';
                // Looks ahead one character. A space is drawn together with the punctuation, and a
                // digit after ')' starts a group count, drawn as a subscript.
                character = index < text.Length ? text[index] : '\0';
                if (character == ' ')
                {
                    partText.Append(character);
                    index++;
                }
                else if (isCloseBracket && char.IsDigit(character))
                {
                    parseState = ParseState.ElementCount;
                    gap = true;
                }

                start = this.WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);
                partText.Length = 0;
            }
            else if (character == SmallTextBeginMarker)
            {
                parseState = ParseState.LegendText;
                angleBrackets = 1;
                index++;

                // Flushes the text before '<' so the small text that follows starts at the current
                // position.
                start = this.WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);
                partText.Length = 0;
            }
            else
            {
                partText.Append(character);
                index++;
            }

            return start;
        }

        /// <summary>
        /// THis method deals wiht Single or subscipt superscript type things
        /// </summary>
        /// <param name="text">Text to process</param>
        /// <param name="start">The position to start at</param>
        /// <param name="partText">a string to store part results</param>
        /// <param name="brush">The brush to use in drawing</param>
        /// <returns>a new position</returns>
        private int ProcessThreeArrowSubscriptFormat(string text, int start, StringBuilder partText, Brush brush)
        {  // show text using subscript superscript string
            // Expects the form "base>>>low/>" with "<<<high/<" somewhere in it. With no ">>>" the
            // whole text is drawn as normal script; if "/>" or "/<" is missing, IndexOf returns -1
            // and Substring throws.
            var subscriptOpen = text.IndexOf(">>>", 0, StringComparison.CurrentCulture);
            if (subscriptOpen < 0)
            {
                return this.WritePartFormula(start, TextMode.NormalScript, text, brush);
            }

            partText.Length = 0;
            partText.Append(text.Substring(0, subscriptOpen));

            var scriptsStart = this.WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);
            var subscriptClose = text.IndexOf("/>", subscriptOpen, StringComparison.CurrentCulture);
            partText.Length = 0;
            partText.Append(text.Substring(subscriptOpen + 3, subscriptClose - subscriptOpen - 3));
            var subscriptEnd = this.WritePartFormula(scriptsStart, TextMode.LowScript, partText.ToString(), brush);

            var superscriptOpen = text.IndexOf("<<<", 0, StringComparison.CurrentCulture);
            var superscriptClose = text.IndexOf("/<", superscriptOpen, StringComparison.CurrentCulture);
            partText.Length = 0;
            partText.Append(text.Substring(superscriptOpen + 3, superscriptClose - superscriptOpen - 3));
            // The superscript starts at the same x as the subscript, scriptsStart, so the two are stacked;
            // the end position is the wider of the two.
            var superscriptEnd = this.WritePartFormula(scriptsStart, TextMode.SuperScript, partText.ToString(), brush);

            partText.Length = 0;

            start = Math.Max(subscriptEnd, superscriptEnd);
            return start;
        }

        /// <summary>
        /// Takes a string of elements and Parses and writes it out formatted
        /// eg. element counts of CH2O2 are written as subscripts.
        /// </summary>
        /// <param name="startPixel">The horizontal position to begin.</param>
        /// <param name="text">String to display</param>
        /// <param name="brush">font brush to use</param>
        /// <returns>final horizontal position.</returns>
        private int WriteFormula(int startPixel, string text, Brush brush)
        {
            var partText = new StringBuilder(300);
            int halfGap;
            bool gap = false;
            var parseState = ParseState.None;

            int index = 0;
            int angleBrackets = 0;

            this._currentFont = this.StringFont;

            // measure a sample bit of text so we know how much to space the subscript/superscripts
            if (this._subscriptSuperFont is not null)
            {
                // Half the width of a sample character in the small font sets the spacing; without
                // a small font a fixed 4 pixels is used.
                var sizeF = this._graphics.MeasureString(Resource1.TestCharacter, this._subscriptSuperFont);
                halfGap = (int)(sizeF.Width / 2.0);
            }
            else
            {
                halfGap = 4;
            }

            if (this._isRotated)
            {
                // Rotated text advances toward smaller coordinates, so the gap is negated.
                halfGap = -halfGap;

            }

            // Empty text returns the start unchanged, after the current font has been reset.
            if (string.IsNullOrEmpty(text))
            {
                return startPixel;
            }

            if (text.Contains("<<<"))
            {
                startPixel = this.ProcessThreeArrowSubscriptFormat(text, startPixel, partText, brush);
            }
            else
            {
                // Each handler either consumes a character or changes state, so the loop ends;
                // text left over when it ends is flushed afterwards.
                while (index < text.Length)
                {
                    var ch = text[index];
                    switch (parseState)
                    {
                        case ParseState.None:
                            startPixel = this.HandlePaseStateNone(halfGap, text, startPixel, partText, brush, ref index, ref parseState, ch, ref gap, ref angleBrackets);
                            break;

                        case ParseState.IsotopeNumber:
                            startPixel = this.HandleparseStateIsotopeNumber(halfGap, startPixel, partText, brush, ref index, ref parseState, ch, ref gap);
                            break;

                        case ParseState.FoundElement:
                            startPixel = this.HandleParseStateFoundElement(halfGap, startPixel, partText, brush, ref index, ref parseState, ch, ref gap);
                            break;

                        case ParseState.ElementCount:
                            startPixel = this.HandleParseStateElementCount(halfGap, startPixel, partText, brush, ref index, ref parseState, ch);
                            break;

                        case ParseState.LegendText:
                            startPixel = this.HandleParseStateLegendText(halfGap, startPixel, partText, brush, ref index, ref parseState, ch, ref gap, ref angleBrackets);
                            break;

                    }
                }

                startPixel = this.WriteRemainingString(halfGap, startPixel, partText, brush, parseState, gap);
            }

            return startPixel;
        }

        /// <summary>
        /// THis routine writes out a part of a formatted formula in the font for the given mode
        /// </summary>
        /// <param name="start">Start horizontally</param>
        /// <param name="mode">Text mode </param>
        /// <param name="text">string to output</param>
        /// <param name="brush">brush to use to output</param>
        /// <returns>final horizontal pos</returns>
        private int WritePartFormula(int start, TextMode mode, string text, Brush brush)
        {
            // Horizontal text uses the current row's Ystart as its baseline; the value passed in
            // as start is the x position.
            int startx = this.Ystart;
            int half = 0;

            switch (mode)
            {
                case TextMode.SuperScript:
                    if (this._isRotated)
                    {
                        if (this._isTopAligned)
                        {
                            half = 0;
                        }
                        else
                        {
                            // Negative offsets raise superscripts above the line. The offsets
                            // scale with row spacing; for example, a distance of 20 gives -7
                            // horizontally and -5 rotated.
                            half = -this._ydistance / 4;
                        }
                    }
                    else
                    {
                        if (this._isTopAligned)
                        {
                            half = 0;
                        }
                        else
                        {
                            half = -(int)(this._ydistance * 0.35);
                        }
                    }

                    // The small font is used for every mode except normal; it is reset to
                    // StringFont after drawing.
                    this._currentFont = this._subscriptSuperFont;
                    break;

                case TextMode.SubScript:
                    if (this._isRotated)
                    {
                        if (this._isTopAligned)
                        {
                            half = (int)(this._ydistance / 4.5);
                        }
                        else
                        {
                            half = (int)(this._ydistance / 8.5);
                        }
                    }
                    else
                    {
                        if (this._isTopAligned)
                        {
                            half = (int)(this._ydistance / 5.0);
                        }
                        else
                        {
                            half = 0;
                        }
                    }

                    this._currentFont = this._subscriptSuperFont;
                    break;

                case TextMode.LowScript:
                    if (this._isTopAligned)
                    {
                        half = this._ydistance / 5;
                    }
                    else
                    {
                        half = 0;
                    }

                    this._currentFont = this._subscriptSuperFont;
                    break;
            }

            this._currentFont ??= this.StringFont;
            SizeF stringSize = MeasureStringExact(this._graphics, text, this._currentFont);

            if (!this._measureOnly)
            {
                if (this._isRotated)
                {
                    using (var format = new StringFormat())
                    {
                        format.LineAlignment = StringAlignment.Near;
                        format.Alignment = StringAlignment.Near;
                        // When rotated, the script offset is applied across the text direction, on
                        // X, and start moves along it.
                        this._graphics.TranslateTransform(this.Xstart + half, start);
                        this._graphics.RotateTransform(this._angle);
                        this._graphics.DrawString(text, this._currentFont, brush, 0, 0, format);
                        this._graphics.ResetTransform();
                    }
                }
                else
                {
                    using (var format = new StringFormat())
                    {
                        format.LineAlignment = StringAlignment.Center;
                        format.Alignment = StringAlignment.Near;
                        var rect = new Rectangle(start, startx + half, 0, 0);
                        this._graphics.DrawString(text, this._currentFont, brush, rect, format);
                    }
                }

            }

            // Restores the normal font so later pieces and measurements are not left in the small
            // font.
            this._currentFont = this.StringFont;
            if (this._isRotated)
            {
                // Rotated text advances downward in coordinates, so the width is subtracted.
                return (int)(start - stringSize.Width);
            }

            return (int)(start + stringSize.Width);
        }

        /// <summary>
        /// Write out the remaining part of a formula
        /// </summary>
        /// <param name="halfGap">The desired gap between elements</param>
        /// <param name="start">Start position for text</param>
        /// <param name="partText">String to draw</param>
        /// <param name="brush">Brush to use</param>
        /// <param name="parseState">Current Parsing state</param>
        /// <param name="gap">Current Gap size in pixels</param>
        /// <returns>Next start position</returns>
        private int WriteRemainingString(int halfGap, int start, StringBuilder partText, Brush brush, ParseState parseState, bool gap)
        {

            // Flushes text still pending when the input ended, using the script style of the state
            // it ended in.
            if (partText.Length != 0)
            {
                switch (parseState)
                {
                    case ParseState.None:
                    case ParseState.FoundElement:
                        if (gap)
                        {
                            start += halfGap;
                        }

                        start = this.WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);
                        break;

                    case ParseState.ElementCount:
                        if (gap)
                        {
                            start += halfGap / 2;
                        }

                        start = this.WritePartFormula(start, TextMode.SubScript, partText.ToString(), brush);
                        break;

                    case ParseState.IsotopeNumber:
                        if (gap)
                        {
                            start += halfGap;
                        }

                        start = this.WritePartFormula(start, TextMode.SuperScript, partText.ToString(), brush);
                        break;

                    case ParseState.LegendText:
                        if (gap)
                        {
                            start += halfGap;
                        }

                        start = this.WritePartFormula(start, TextMode.LowScript, partText.ToString(), brush);
                        break;

                }
            }

            return start;
        }
    }
}
