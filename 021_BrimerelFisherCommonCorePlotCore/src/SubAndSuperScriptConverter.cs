using System;
using System.Collections.Generic;
using System.Linq;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Converts special unicode sub/superscripts into a simple format used for resizing the characters in the label
    /// </summary>
    internal static class SubAndSuperScriptConverter
    {
        /// <summary>
        /// Groups consecutive characters of the same style into regions with the script characters
        /// replaced by plain ones. Example: "x²₃" gives "x" Normal, "2" Superscript, "3" Subscript.
        /// Empty text gives an empty list.
        /// </summary>
        public static List<ConvertedTextRegion> Regions(string text)
        {
            var regions = new List<ConvertedTextRegion>();

            //need to seed with the first character to prevent a bad initial state
            if (text.Length > 0)
            {
                // The first character sets the starting style, so the loop only compares against a
                // real style and never emits an empty leading region.
                var converted = text[0];
                var currentStyle = ConvertToSuperOrSubscript(ref converted);
                var currentList = new List<char>(text.Length) { converted };

                //can not start iteration at index 0
                for (int i = 1; i < text.Length; i++)
                {
                    var baseChar = text[i];
                    var nextState = ConvertToSuperOrSubscript(ref baseChar);

                    //style has changed, must create a new text region
                    if (nextState != currentStyle)
                    {
                        // The list is copied into a new string before Clear, so the emitted region
                        // is unaffected by reuse of the buffer.
                        regions.Add(new(new string(currentList.ToArray()), currentStyle));

                        currentList.Clear();
                        currentList.Add(baseChar);
                        currentStyle = nextState;
                    }
                    else
                    {
                        currentList.Add(baseChar);
                    }
                }

                //drop all remaining characters into a region
                regions.Add(new(new string(currentList.ToArray()), currentStyle));
            }

            return regions;
        }

        //supercript use the same delimiter in .NET, but don't over lap
        //https://codepoints.net/superscript_and_subscript_characters
        //https://codepoints.net/superscripts
        //https://codepoints.net/subscripts

        internal static bool IsSuperScript(char character) => character == '⁰' || character == 'ⁱ' || character == '¹' || character == '²'
            || character == '³' || (character >= '⁴' && character <= '⁹') || character == '⁺' || character == '⁻' || character == '⁼'
            || character == '⁽' || character == '⁾' || character == 'ⁿ';

        /// <summary>
        /// Converts a superscript character to its normal equivalent
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        internal static char SuperScriptToDigit(char ch) => ch switch
        {
            '⁰' => '0',
            'ⁱ' => 'i',
            '¹' => '1',
            '²' => '2',
            '³' => '3',
            '⁴' => '4',
            '⁵' => '5',
            '⁶' => '6',
            '⁷' => '7',
            '⁸' => '8',
            '⁹' => '9',
            '⁺' => '+',
            '⁻' => '-',
            '⁼' => '=',
            '⁽' => '(',
            '⁾' => ')',
            'ⁿ' => 'n',
            _ => ch,
        };

        /// <summary>
        /// Converts a subscript character to its normal equivalent
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        internal static char SubScriptToDigit(char ch) => ch switch
        {
            '₀' => '0',
            '₁' => '1',
            '₂' => '2',
            '₃' => '3',
            '₄' => '4',
            '₅' => '5',
            '₆' => '6',
            '₇' => '7',
            '₈' => '8',
            '₉' => '9',
            '₊' => '+',
            '₋' => '-',
            '₌' => '=',
            '₍' => '(',
            '₎' => ')',
            'ₐ' => 'a',
            'ₑ' => 'e',
            'ₒ' => 'o',
            'ₓ' => 'x',
            'ₔ' => 'ə',
            'ₕ' => 'h',
            'ₖ' => 'k',
            'ₗ' => 'l',
            'ₘ' => 'm',
            'ₙ' => 'n',
            'ₚ' => 'p',
            'ₛ' => 's',
            'ₜ' => 't',
            _ => ch,
        };

        /// <summary>
        /// These two ranges cover the subscript digits and signs and the subscript letters;
        /// characters here with no mapping in SubScriptToDigit pass through unchanged but are still
        /// styled as subscript.
        /// </summary>
        internal static bool IsSubScript(char ch) => (ch >= '\x2080' && ch <= '\x208E') || (ch >= '\x2090' && ch <= '\x209C');

        ///<summary>Convert if possiable</summary>
        ///<returns>The style of the character before it was converted</returns>
        internal static TextSectionStyle ConvertToSuperOrSubscript(ref char toConvert)
        {
            if (IsSuperScript(toConvert))
            {
                toConvert = SuperScriptToDigit(toConvert);
                return TextSectionStyle.Superscript;
            }
            else if (IsSubScript(toConvert))
            {
                toConvert = SubScriptToDigit(toConvert);
                return TextSectionStyle.Subscript;
            }

            return TextSectionStyle.Normal;
        }
    }

    /// <summary>
    /// Encapsulates information about how a region of text is stylized
    /// </summary>
    internal class ConvertedTextRegion
    {
        public ConvertedTextRegion(string plainText, TextSectionStyle style)
        {
            PlainText = plainText;
            DetectedStyle = style;
        }

        public TextSectionStyle DetectedStyle { get; }
    
        public int Length { get => PlainText.Length; }

        public string PlainText { get; }
    }
}
