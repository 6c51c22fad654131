/*
 * Draws one line of text at a time, optionally centered, right-aligned or rotated, and can lay out
 * chemical-style formulas whose isotope numbers, element counts and bracketed legend text use a
 * smaller font raised or lowered against the line. Display advances Ystart by the line spacing
 * after each line it handles; formula text goes through WriteFormula, a character-by-character
 * state machine whose handlers collect runs in a shared StringBuilder and pass each run to
 * WritePartFormula, which draws it and returns the next start position. The same path only
 * measures while _measureOnly is set, which GetStringLength and GetLength switch on temporarily.
 */
using System;
using System.Text;
using BrimerelFisher.CommonCore.PlotCore.Interfaces;

namespace BrimerelFisher.CommonCore.PlotCore
{
    internal class EnhancedStringDisplay : StringDisplay
    {
        /// <summary>
        /// Vertical placement of a run: SuperScript holds isotope numbers, SubScript element
        /// counts, and LowScript bracketed legend text and the low part of the three-arrow format;
        /// all but NormalScript use the sub/superscript font when one was given.
        /// </summary>
        public enum TextMode
        {
            NormalScript,
            SuperScript,
            SubScript,
            LowScript,
        }

        /// <summary>
        /// Fractions of halfGap used to space formula runs; SmallGap is also the fraction of the
        /// line spacing that drops a top-aligned unrotated subscript.
        /// </summary>
        private const double SmallGap = .4;
        private const double MediumGap = .8;

        /// <summary>
        /// These bracket formula text drawn as LowScript; pairs may nest, and inner pairs stay in
        /// the drawn text.
        /// </summary>
        public const char SmallTextBeginMarker = '<';
        public const char SmallTextEndMarker = '>';

        private readonly bool _isCenter;
        private readonly bool _isRight;
        private readonly bool _isFormula;
        private readonly bool _isRotated;
        private readonly bool _isTopAligned;
        /// <summary>
        /// Font for super, sub and low runs; when null those runs use StringFont and halfGap falls
        /// back to 4 pixels.
        /// </summary>
        private readonly PlotFont _subscriptSuperFont;
        /// <summary>
        /// Font of the run being measured or drawn; WritePartFormula switches it for smaller runs
        /// and restores StringFont afterwards.
        /// </summary>
        private PlotFont _currentFont;
        /// <summary>
        /// Widest measured line; it is only ever raised, so it holds the maximum over every
        /// measuring pass on this instance.
        /// </summary>
        private int _length;
        private bool _measureOnly;
        /// <summary>
        /// Angle for rotated text, 270 unless set through Angle; unrotated text is always drawn at
        /// 0.
        /// </summary>
        private float _angle = 270;

        public EnhancedStringDisplay(string fullString, string splitString, IPlotRender graphics,
                             int xwidth, int distancey, int startRow, bool draw,
                             bool isYclipped, int yclipPoint, bool isCenter, bool isRight,
                             bool isRotated, bool isFormula, PlotFont superFont, bool isTopAligned)
            : base(fullString, splitString, graphics, xwidth, distancey, startRow, draw, isYclipped, yclipPoint)
        {
            this._isCenter = isCenter;
            this._isRight = isRight;

            this._isFormula = isFormula;
            this._subscriptSuperFont = superFont;

            this._isRotated = isRotated;
            this._isTopAligned = isTopAligned;
        }

        public float Angle
        {
            set => _angle = value;
        }

        public static PlotSize MeasureStringExact(IPlotRender graphics, string text, PlotFont font)
        {
            return graphics.MeasureStringExact(text, font);
        }

        public override void Display(string text, PlotBrush brush)
        {
            Rows++;
            // Rows counts every line offered, so lines before the starting row are skipped but
            // still counted; skipped or clipped lines return before Ystart advances.
            if (!_shouldDraw || Rows < _currentRow)
            {
                return;
            }
            // With clipping on, a line whose start lies farther from zero than the clip point is
            // dropped.
            if (_yclip && Math.Abs(Ystart) > Math.Abs(_yclipPoint))
            {
                return;
            }
            int xstart = Xstart;
            int ystart = Ystart;

            _currentFont = StringFont;
            if (_measureOnly)
            {
                // Measuring records the widest line without drawing or applying alignment.
                var len = this.GetStringLength(text);
                this._length = Math.Max(len, this._length);
            }
            else
            {
                // Centering moves the start by half the measured length, along y (increasing
                // ystart) when rotated since rotated text runs along y; right alignment moves only
                // unrotated text, by the full length.
                if (_isCenter)
                {
                    int length = GetStringLength(text);
                    if (_isRotated)
                    {
                        ystart += length / 2;
                    }
                    else
                    {
                        xstart -= length / 2;
                    }
                }
                else if (_isRight)
                {
                    int length = GetStringLength(text);
                    if (!_isRotated)
                    {
                        xstart -= length;
                    }
                }
                if (_isFormula)
                {
                    // Formula layout advances along y when rotated and along x otherwise, so the
                    // matching aligned coordinate is passed as its start.
                    WriteFormula(_isRotated ? ystart : xstart, text, brush);
                }
                else
                {
                    _currentFont = StringFont;
                    if (_isRotated)
                    {
                        var format = new PlotStringFormat
                        {
                            LineAlignment = PlotStringAlignment.Near,
                            Alignment = PlotTextAlignment.Left
                        };

                        // This path draws at the aligned start, so the centering and
                        // right-alignment changes made above apply to it.
                        TextRotate.DrawRotatedString(Graphics, text, _currentFont, _angle, xstart, ystart, brush, format);
                    }
                    else
                    {
                        var format = new PlotStringFormat
                        {
                            LineAlignment = _isTopAligned ? PlotStringAlignment.Far : PlotStringAlignment.Near,
                            Alignment = PlotTextAlignment.Left
                        };
                        TextRotate.DrawRotatedString(Graphics, text, _currentFont, 0, xstart, ystart, brush, format);
                    }
                }
            }
            // Moves to the next line in both drawing and measuring mode.
            Ystart += _ydistance;
        }


        public int GetStringLength(string toMeasure)
        {
            // Saving and restoring the flag lets this be called while drawing or inside a
            // measuring pass without changing the caller's mode.
            bool previousMeasureOnly = this._measureOnly;

            this._measureOnly = true;
            double length;
            if (this._isFormula)
            {
                // Laying out from 0 returns the end position; rotated layout moves toward negative
                // values, so the absolute value is the width. Example: a rotated formula 30 pixels
                // wide ends at -30 and measures 30.
                length = this.WriteFormula(0, toMeasure, PlotBrush.Black);
            }
            else
            {
                // Plain text is measured unrotated with the current font, which Display sets to
                // StringFont before calling.
                length = (int)TextRotate.MeasureRotatedString(Graphics, toMeasure, this._currentFont, 0,
                                           new PlotStringFormat()).Width;
            }

            this._measureOnly = previousMeasureOnly;
            return (int)Math.Abs(length);
        }

        internal int GetLength()
        {
            // No brush is passed since nothing is drawn; each line displayed feeds _length through
            // the measuring branch of Display.
            _measureOnly = true;
            DisplaySplit(null);
            _measureOnly = false;
            return _length;
        }

        private enum ParseState
        {
            None,
            IsotopeNumber,
            FoundElement,
            ElementCount,
            LegendText
        }

        private double WriteFormula(double startPixel, string text, PlotBrush brush)
        {
            var partText = new StringBuilder(300);
            bool gap = false;
            var parseState = ParseState.None;
            int halfGap;
            int angleBrackets = 0;

            int index = 0;
            _currentFont = StringFont;

            if (this._subscriptSuperFont != null)
            {
                // Half the width of an "O" in StringFont scales every gap between runs, so spacing
                // follows the font size.
                halfGap =
                    (int)
                    (TextRotate.MeasureRotatedString(Graphics, "O", _currentFont, 0,
                                                     new PlotStringFormat()).Width / 2);
            }
            else
            {
                halfGap = 4;
            }

            if (_isRotated)
            {
                // Rotated runs advance toward smaller positions, so the gap is negated to move the
                // same way.
                halfGap = -halfGap;
            }
            if (string.IsNullOrEmpty(text))
            {
                return startPixel;
            }

            // determine whether this has the custom formatting and substring using it:
            if (text.Contains("<<<"))
            {
                // there is what appears to be our custom format in place.
                // process as three separately formatted chunks:
                return this.ProcessThreeArrowSubscriptFormat(text, startPixel, partText, brush);
            }
            // Each pass either consumes the current character or only changes state, leaving index
            // so the next handler reads the same character; a handler doing neither would loop
            // forever. Example: "H2O" collects H as an element, writes it when 2 arrives, collects
            // 2 and writes it as a subscript when O arrives, and the final O is flushed after the
            // loop with a medium gap.
            while (index < text.Length)
            {
                char character = text[index];
                switch (parseState)
                {
                    case ParseState.None:
                        startPixel = this.HandleParseStateNone(halfGap, text, startPixel, partText, brush, ref index, ref parseState, character, ref gap, ref angleBrackets);
                        break;
                    case ParseState.IsotopeNumber:
                        startPixel = this.HandleParseStateIsotopeNumber(halfGap, startPixel, partText, brush, ref index, ref parseState, character, ref gap);
                        break;
                    case ParseState.FoundElement:
                        startPixel = this.HandleParseStateFoundElement(halfGap, startPixel, partText, brush, ref index, ref parseState, character, ref gap);
                        break;
                    case ParseState.ElementCount:
                        startPixel = this.HandleParseStateElementCount(halfGap, startPixel, partText, brush, ref index, ref parseState, character);
                        break;
                    case ParseState.LegendText:
                        startPixel = this.HandleParseStateLegendText(halfGap, startPixel, partText, brush, ref index, ref parseState, character, ref gap, ref angleBrackets);
                        break;
                }
            }
            // Flushes any run still being collected when the text ends, in the mode of the state
            // the loop stopped in.
            startPixel = WriteRemainingString(halfGap, startPixel, partText, brush, parseState, gap);
            return startPixel;

        }

        private double HandleParseStateNone(int halfGap, string text, double start, StringBuilder partText, PlotBrush brush, ref int index, ref ParseState parseState, char ch, ref bool gap, ref int angleBrackets)
        {
            // '[' opens an isotope number and is consumed; a superscript character or a letter
            // only changes state so that state's handler reads it.
            if (ch == '[')
            {
                parseState = ParseState.IsotopeNumber;
                index++;
            }
            else if (SubAndSuperScriptConverter.IsSuperScript(ch))
            {
                parseState = ParseState.IsotopeNumber;
            }
            else if (char.IsLetter(ch))
            {
                parseState = ParseState.FoundElement;
            }
            else if (ch == ' ')
            {
                // Spaces before any pending text are dropped; later ones stay in the run.
                if (partText.Length == 0)
                {
                    index++;
                }
                else
                {
                    partText.Append(ch);
                    index++;
                }
            }
            else if (ch == '=' || ch == ':' || ch == ',' || ch == ';' || ch == ')')
            {
                // A separator ends the pending run, which is written first; the separator, plus
                // one space directly after it, is then written as its own normal run.
                start = WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);
                partText.Length = 0;
                partText.Append(ch);
                index++;

                if (ch == '=')
                {
                    // Only '=' gets extra room before it.
                    start += halfGap * SmallGap;
                }
                gap = false;
                bool paren = ch == ')';
                if (index < text.Length)
                {
                    ch = text[index];
                    if (ch == ' ')
                    {
                        partText.Append(ch);
                        index++;
                    }
                    else if (paren && char.IsDigit(ch))
                    {
                        parseState = ParseState.ElementCount;
                        gap = true;
                    }
                }

                start = WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);
                partText.Length = 0;
            }
            else if (ch == SmallTextBeginMarker)
            {
                // Starting legend text flushes the pending normal run; the opening marker is
                // consumed and never drawn.
                parseState = ParseState.LegendText;
                angleBrackets = 1;
                index++;
                start = WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);
                partText.Length = 0;
            }
            else
            {
                partText.Append(ch);
                index++;
            }
            return start;
        }

        private double HandleParseStateIsotopeNumber(int halfGap, double start, StringBuilder partText, PlotBrush brush, ref int index, ref ParseState parseState, char ch, ref bool gap)
        {
            if (char.IsDigit(ch))
            {
                partText.Append(ch);
                index++;
            }
            else if (SubAndSuperScriptConverter.IsSuperScript(ch))
            {
                // Superscript characters are stored after conversion by SuperScriptToDigit, so the
                // run holds plain digits.
                partText.Append(SubAndSuperScriptConverter.SuperScriptToDigit(ch));
                index++;
            }
            else
            {
                // Any other character ends the number: it is written as superscript, a closing ']'
                // is consumed, and anything else is left for the None handler.
                if (gap)
                {
                    start += (halfGap * SmallGap);
                }

                gap = false;

                start = WritePartFormula(start, TextMode.SuperScript, partText.ToString(), brush);
                partText.Length = 0;
                if (ch == ']')
                {
                    index++;
                }
                parseState = ParseState.None;
            }
            return start;
        }

        private double HandleParseStateFoundElement(int halfGap, double start, StringBuilder partText, PlotBrush brush, ref int index, ref ParseState parseState, char character, ref bool gap)
        {
            // Letters and these punctuation marks extend the element run; anything else ends it.
            if (char.IsLetter(character) || "*:;,-#._".Contains(character))
            {
                partText.Append(character);
                index++;
            }
            else
            {
                if (gap)
                {
                    start += (halfGap * SmallGap);
                }

                start = WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);

                // Before a count, the start is pulled back by an amount chosen by the element's
                // last letter, tightening the space before the subscript; H moves back 0.1, T and
                // Y 1.3, P 2.
                if (char.IsDigit(character) || SubAndSuperScriptConverter.IsSubScript(character))
                {
                    int nchars = partText.Length;
                    char lastChar = ' ';
                    if (nchars >= 1)
                    {
                        lastChar = partText[partText.Length - 1];
                    }

                    switch (lastChar)
                    {
                        case 'B':
                        case 'D':
                        case 'J':
                        case 'O':
                        case 'S':
                        case 'U':
                        case 'V':
                            start--;
                            break;
                        case 'T':
                        case 'Y':
                            start -= 1.3D;
                            break;
                        case 'P':
                            start -= 2;
                            break;
                        default:
                            start -= .1;
                            break;
                    }
                }
                partText.Length = 0;
                // gap stays set through the following count, so the next element run is spaced
                // away from it.
                gap = true;

                parseState = (char.IsDigit(character) || SubAndSuperScriptConverter.IsSubScript(character)) ?
                    ParseState.ElementCount : ParseState.None;
            }
            return start;
        }

        private double HandleParseStateElementCount(int halfGap, double start, StringBuilder partText, PlotBrush brush, ref int index, ref ParseState parseState, char ch)
        {
            if (char.IsDigit(ch))
            {
                partText.Append(ch);
                index++;
            }
            else if (SubAndSuperScriptConverter.IsSubScript(ch))
            {
                partText.Append(SubAndSuperScriptConverter.SubScriptToDigit(ch));
                index++;
            }
            else
            {
                // The count is nudged by halfGap / 3.5 before being written as a subscript; with
                // halfGap 7 that is 2 pixels.
                start += halfGap / 3.5;

                start = WritePartFormula(start, TextMode.SubScript, partText.ToString(), brush);
                partText.Length = 0;

                parseState = ParseState.None;
            }
            return start;
        }

        private double HandleParseStateLegendText(int halfGap, double start, StringBuilder partText, PlotBrush brush, ref int index, ref ParseState parseState, char character, ref bool gap, ref int angleBrackets)
        {
            if (character == SmallTextBeginMarker)
            {
                angleBrackets++;
            }
            else if (character == SmallTextEndMarker)
            {
                angleBrackets--;
            }
            // Depth reaching zero means the matching end marker: it is consumed and the collected
            // text, nested markers included, is written as LowScript. Example: "<a<b>c>" writes
            // "a<b>c".
            if (angleBrackets <= 0)
            {
                index++;
                if (gap)
                {
                    start += (halfGap * SmallGap);
                }

                gap = false;

                start = WritePartFormula(start, TextMode.LowScript, partText.ToString(), brush);
                partText.Length = 0;

                parseState = ParseState.None;
            }
            else
            {
                partText.Append(character);
                index++;
            }
            return start;
        }


        private double WriteRemainingString(int halfGap, double start, StringBuilder partText, PlotBrush brush, ParseState parseState, bool gap)
        {
            // Gaps differ by mode: 0.8 × halfGap before normal text, halfGap / 2.5 before a count,
            // 0.4 × halfGap before superscript or legend text. Text ending inside an unclosed
            // legend still draws as LowScript.
            if (partText.Length != 0)
            {
                switch (parseState)
                {
                    case ParseState.None:
                    case ParseState.FoundElement:
                        if (gap)
                        {
                            start += (halfGap * MediumGap);
                        }

                        start = WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);
                        break;

                    case ParseState.ElementCount:
                        if (gap)
                        {
                            start += halfGap / 2.5;
                        }

                        start = WritePartFormula(start, TextMode.SubScript, partText.ToString(), brush);
                        break;

                    case ParseState.IsotopeNumber:
                        if (gap)
                        {
                            start += (halfGap * SmallGap);
                        }

                        start = WritePartFormula(start, TextMode.SuperScript, partText.ToString(), brush);
                        break;
                    case ParseState.LegendText:
                        if (gap)
                        {
                            start += (halfGap * SmallGap);
                        }

                        start = WritePartFormula(start, TextMode.LowScript, partText.ToString(), brush);
                        break;
                }
            }

            return start;
        }

        private double ProcessThreeArrowSubscriptFormat(string text, double start, StringBuilder partText, PlotBrush brush)
        {
            // Find the location of the three arrows after a digit or a paren or a brace, and see what happens if that is
            // surrounded by something that puts the preceding char in superscript...
            int indexOfThreeArrows = text.IndexOf(">>>", 0, StringComparison.CurrentCulture);
            if (indexOfThreeArrows < 0)
            {
                partText.Length = 0;
                partText.Append(text);
                // With no ">>>", the whole text is drawn as normal script.
                return this.WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);
            }
            partText.Length = 0;
            // Everything before ">>>" is drawn as normal text, including a "<<<" section that
            // appears earlier.
            partText.Append(text.Substring(0, indexOfThreeArrows));
            double endOfNormal = this.WritePartFormula(start, TextMode.NormalScript, partText.ToString(), brush);
            // The rest of the string is broken into a mode, and rest of string, for all the remaining mode changes:
            // these are either a high script mode, followed by the end of string or low script mode:
            int endIndexOfThreeArrows = text.IndexOf("/>", indexOfThreeArrows, StringComparison.CurrentCulture);
            // Low text runs from after ">>>" to "/>", or to the end of text when there is none.
            // Example: in "Ab>>>12/><<<3/<", Ab is normal, 12 is low and 3 is superscript.
            if (endIndexOfThreeArrows < 0)
            {
                endIndexOfThreeArrows = text.Length;
            }
            partText.Length = 0;
            partText.Append(text.Substring(indexOfThreeArrows + 3, endIndexOfThreeArrows - indexOfThreeArrows - 3));
            double endOfLow = this.WritePartFormula(endOfNormal, TextMode.LowScript, partText.ToString(), brush);
            int indexOfThreeHiArrows = text.IndexOf("<<<", 0, StringComparison.CurrentCulture);
            int endIndexOfThreeHiArrows = text.IndexOf("/<", indexOfThreeHiArrows, StringComparison.CurrentCulture);
            if (endIndexOfThreeHiArrows < 0)
            {
                endIndexOfThreeHiArrows = text.Length;
            }
            partText.Length = 0;
            partText.Append(text.Substring(indexOfThreeHiArrows + 3, endIndexOfThreeHiArrows - indexOfThreeHiArrows - 3));
            // The superscript part also starts at the end of the normal text, so it stacks with
            // the low part instead of following it; the result is the larger of the two end
            // positions.
            double endOfSuper = this.WritePartFormula(endOfNormal, TextMode.SuperScript, partText.ToString(), brush);
            partText.Length = 0;
            start = Math.Max(endOfLow, endOfSuper);
            return start;
        }

        private double WritePartFormula(double start, TextMode mode, string text, PlotBrush brush)
        {
            // ypos and Xstart are the line's fixed coordinates; start is the moving position along
            // the text, used as x when unrotated and as y when rotated.
            int ypos = Ystart;
            double offset = 0.0;
            // Each mode picks an offset as a fraction of the line spacing _ydistance, varying with
            // rotation and top alignment. Example: with spacing 20, an unrotated, non-top-aligned
            // superscript gets -20 × 0.35 = -7 and sits 7 pixels higher.
            switch (mode)
            {
                case TextMode.NormalScript:
                    if (!_isRotated && _isTopAligned)
                    {
                        offset = _ydistance * 0.1;
                    }
                    break;
                case TextMode.SuperScript:
                    if (_isRotated)
                    {
                        if (_isTopAligned)
                        {
                            offset = 0.0;
                        }
                        else
                        {
                            offset = -_ydistance / 4;
                        }
                    }
                    else
                    {
                        if (_isTopAligned)
                        {
                            offset = _ydistance * 0.1;
                        }
                        else
                        {
                            offset = -_ydistance * 0.35;
                        }
                    }
                    _currentFont = _subscriptSuperFont ?? StringFont;
                    break;
                case TextMode.SubScript:
                    if (_isRotated)
                    {
                        if (_isTopAligned)
                        {
                            offset = _ydistance / 4.5;
                        }
                        else
                        {
                            offset = _ydistance / 8.5;
                        }
                    }
                    else
                    {
                        if (_isTopAligned)
                        {
                            offset = _ydistance * SmallGap;
                        }
                        else
                        {
                            offset = 0.0;
                        }
                    }
                    _currentFont = _subscriptSuperFont ?? StringFont;
                    break;
                case TextMode.LowScript:
                    if (_isRotated)
                    {
                        if (_isTopAligned)
                        {
                            offset = _ydistance / 4;
                        }
                        else
                        {
                            offset = 0.0F;
                        }
                    }
                    else
                    {
                        if (_isTopAligned)
                        {
                            offset = _ydistance / 4;
                        }
                        else
                        {
                            offset = 0.0;
                        }
                    }
                    _currentFont = _subscriptSuperFont ?? StringFont;
                    break;
            }
            // The run is measured in both modes, since its width gives the advance returned.
            var actualSize = MeasureStringExact(Graphics, text, _currentFont);
            if (!_measureOnly)
            {
                // Rotated runs apply the offset to x because x is the direction across the line
                // there.
                if (_isRotated)
                {
                    var format = new PlotStringFormat
                    {
                        LineAlignment = PlotStringAlignment.Near,
                        Alignment = PlotTextAlignment.Left
                    };

                    TextRotate.DrawRotatedString(Graphics, text, _currentFont, _angle,
                        Xstart + (float)offset, (float)start, brush, format);
                }
                else
                {
                    var format = new PlotStringFormat
                    {
                        LineAlignment = _isTopAligned ? PlotStringAlignment.Far : PlotStringAlignment.Near,
                        Alignment = PlotTextAlignment.Left
                    };

                    TextRotate.DrawRotatedString(Graphics, text, _currentFont, 0,
                        (float)start, ypos + (float)offset, brush, format);
                }
            }
            // Restores the line font so a following normal run or plain measurement does not
            // inherit the smaller font.
            _currentFont = StringFont;
            // Rotated layout advances toward smaller positions, so the width is subtracted;
            // unrotated layout adds it.
            if (_isRotated)
            {
                return start - actualSize.Width;
            }
            return start + actualSize.Width;
        }
    }
}
