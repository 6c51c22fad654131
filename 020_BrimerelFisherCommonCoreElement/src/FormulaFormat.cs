/*
 * Converts formula text between a plain ASCII form, where superscript numbers sit in square
 * brackets and counts are ordinary digits, and a display form using Unicode superscript and
 * subscript digits. ToSimpleString turns superscript runs into bracketed digits and subscript runs
 * into plain digits. ToStringWithSubscripts goes the other way, also turning '.' into a space and
 * dropping counts of 0 or 1. Both rely on the two lookup tables holding digit n at index n.
 */
using System;
using System.Text;


namespace BrimerelFisher.CommonCore.Element
{
    public static class FormulaFormat
    {
        /// <summary>
        /// Index n holds the superscript for digit n; both methods convert between table position
        /// and ASCII digit by adding or subtracting '0', so the order must stay 0 to 9.
        /// </summary>
        private static readonly char[] Superscripts = new char[]
        {
            '⁰',
            '¹',
            '²',
            '³',
            '⁴',
            '⁵',
            '⁶',
            '⁷',
            '⁸',
            '⁹'
        };
        private static readonly char[] Subscripts = new char[]
       {
            '₀',
            '₁',
            '₂',
            '₃',
            '₄',
            '₅',
            '₆',
            '₇',
            '₈',
            '₉'
       };

        /// <summary>
        /// Converts to simple string.
        /// </summary>
        /// <param name="formula">The formula.</param>
        /// <returns>Returns the formula string.</returns>
        public static string ToSimpleString(string formula)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return string.Empty;
            }

            var result = new StringBuilder(formula.Length * 2);
            var i = 0;
            do
            {
                var ch = formula[i];
                var index = Array.IndexOf(Superscripts, ch);
                if (index >= 0)
                {
                    // A run of superscript digits becomes one bracketed group, so ¹³C turns into
                    // [13]C.
                    result.Append('[');
                    do
                    {
                        ++i;
                        result.Append((char)(index + '0'));
                        if (i < formula.Length)
                        {
                            ch = formula[i];
                            index = Array.IndexOf(Superscripts, ch);
                        }
                        else
                        {
                            break;
                        }
                    }
                    while (index >= 0);
                    result.Append(']');
                }
                else
                {
                    index = Array.IndexOf(Subscripts, ch);
                    if (index >= 0)
                    {
                        // Subscript runs become plain digits with no brackets: C₂H₆ turns into
                        // C2H6.
                        do
                        {
                            ++i;
                            result.Append((char)(index + '0'));
                            if (i < formula.Length)
                            {
                                ch = formula[i];
                                index = Array.IndexOf(Subscripts, ch);
                            }
                            else
                            {
                                break;
                            }
                        }
                        while (index >= 0);
                    }
                    else
                    {
                        // Any character outside both tables, such as a letter or '[', is copied as
                        // is.
                        ++i;
                        result.Append(ch);
                    }
                }
            } while (i < formula.Length);

            return result.ToString();
        }

        /// <summary>
        /// Converts to string with subscripts.
        /// </summary>
        /// <param name="formula">The formula.</param>
        /// <returns>Returns the formulat with subscripts.</returns>
        public static string ToStringWithSubscripts(string formula)
        {
            // Unlike ToSimpleString, which returns an empty string for null, this method rejects
            // null.
            if (formula == null)
            {
                throw new ArgumentNullException("formula");
            }

            var result = new StringBuilder(formula.Length * 2);
            var supBuilder = new StringBuilder(20);

            var i = 0;
            while (i < formula.Length)
            {
                var ch = formula[i];
                // A bracket group turns back into superscripts, so [13]C becomes ¹³C; the brackets
                // themselves are never output, and a missing ']' leaves the next character for the
                // following pass.
                if (ch == '[')
                {
                    // Just pull the superscripted numerals
                    ++i;
                    for (; i < formula.Length && char.IsDigit(formula[i]); ++i)
                    {
                        var numeral = formula[i] - '0';
                        // char.IsDigit also accepts non-ASCII decimal digits, whose offset from
                        // '0' falls outside 0–9; this check skips them.
                        if (numeral >= 0 && numeral < Superscripts.Length)
                        {
                            result.Append(Superscripts[numeral]);
                        }
                    }

                    if (i < formula.Length && formula[i] == ']')
                    {
                        ++i;
                    }
                }
                else if (ch == '.')
                {
                    // Replace the dot with a space to separate some formulas
                    result.Append(' ');
                    ++i;
                }
                else if (char.IsDigit(ch))
                {
                    // Pull out all the consecutive digits
                    supBuilder.Length = 0;

                    // to handle the problem of 10-300 so that the "0" doesn't disappear entirely
                    var value = 0;
                    // Consumes the whole digit run, leaving i on the first non-digit.
                    for (; i < formula.Length; i++)
                    {
                        var c = formula[i];

                        // Stop if we have a non digit
                        if (!char.IsDigit(c))
                        {
                            break;
                        }

                        var integer = c - '0';

                        // digit * ((power^digitCount-1) -(power^digitCount-2)... (power^0))
                        value = value * 10 + integer;

                        // build the same digits using subscripts
                        supBuilder.Append(Subscripts[integer]);
                    }

                    // Only output appended digits if 2 or more, set an else clause if 0 or 1 exponents should not be shown
                    if (value > 1)
                    {
                        // Counts of 0 or 1 are dropped, so H2O1 becomes H₂O, while 10 keeps both
                        // digits as ₁₀ because the whole value, not the last digit, is tested.
                        result.Append(supBuilder);
                    }
                }
                else
                {
                    // Letters and other symbols pass through unchanged.
                    ++i;
                    result.Append(ch);
                }
            }

            return result.ToString();
        }
    }
}
