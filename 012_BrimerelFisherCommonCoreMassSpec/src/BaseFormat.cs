/*
 * Turns a double into compact scientific-notation text for axis labels: Format writes it with the
 * "E" format at the requested digits, then copies the mantissa, drops a '+' sign and leading
 * exponent zeros, and drops the 'E' when the exponent is zero. It also records how many zeros end
 * the mantissa in TrailingZeros. The axis label formatter in this program builds one per value and
 * reads both the text and TrailingZeros.
 */
using System;
using System.Globalization;

namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    public class BaseFormat
    {
        private const int MaxCharaterCount = 20;
        private char[] _baseArray = new char[MaxCharaterCount];

        /// <summary>
        /// Returns the held array itself, so writing into it changes what ValueAsString returns.
        /// </summary>
        public char[] Value()
        {
            return _baseArray;
        }

        public string ValueAsString()
        {
            return new string(_baseArray);
        }

        public BaseFormat(double baseValue, int digits)
        {
            Format(baseValue, digits);
        }

        /// <summary>
        /// Uses two digits after the mantissa's decimal point.
        /// </summary>
        public BaseFormat(double baseValue)
        {
            Format(baseValue, 2);
        }

        private void Format(double baseValue, int digits)
        {
            // Stays 100 when the value is treated as zero or the formatted text has no 'E'.
            TrailingZeros = 100;
            string formatter = "E" + digits.ToString();
            int returnIndex = 0;
            char []returnArray = new char[MaxCharaterCount];
            // Any magnitude below 1e-50 prints as the single character "0".
            if (Math.Abs(baseValue) < 0.00000000000000000000000000000000000000000000000001)
            {
                returnArray[returnIndex++] = '0';
            }
            else
            {
                int readIndex = 0;
                // With digits 2, 1234.5 formats as "1.23E+003".
                char[] baseChars = baseValue.ToString(formatter, new NumberFormatInfo ()).ToCharArray();
                int charArrayLength = baseChars.Length;
                // The output never holds more characters than the formatted text
                returnArray = new char[Math.Max(MaxCharaterCount, charArrayLength)];
                while (readIndex < charArrayLength && baseChars[readIndex] != 'E')
                {
                    returnArray[returnIndex++] = baseChars[readIndex++];
                }

                if(readIndex < charArrayLength)
                {
                    //Trailing zeros?
                    int countBack = readIndex -1;
                    // Counts zeros just before 'E': "1.50" gives 1, "1.23" gives 0.
                    for (; countBack >= 0 && baseChars[countBack] == '0'; countBack--);
                    TrailingZeros = readIndex - countBack -1;

                    returnArray[returnIndex++] = baseChars[readIndex++];

                    if (readIndex < charArrayLength)
                    {
                        //Stating with E, we have a sign for sure...
                        char sign = baseChars[readIndex];
                        // A '+' is dropped and a '-' is kept, so "E-005" keeps its sign.
                        if (sign == '+')
                        {
                            readIndex++;
                        }
                        else if (sign == '-')
                        {
                            returnArray[returnIndex++] = sign;
                            readIndex++;
                        }
                    }

                    //Skip zeros because we don't need them
                    //Should only be two zeros but does not hurt to be paranoid
                    if(readIndex < charArrayLength && baseChars[readIndex] == '0')
                        readIndex++;
                    if (readIndex < charArrayLength && baseChars[readIndex] == '0')
                        readIndex++;
                    //If the last exponent digit is also zero,
                    //drop it together with the exponent marker
                    if (readIndex < charArrayLength && baseChars[readIndex] == '0')
                    {
                        // For "1.50E+000" all three exponent digits are zero; stepping back over
                        // the copied 'E' leaves "1.50".
                        readIndex++;
                        returnIndex--;
                    }
                    //Rest just copy over...
                    for (; readIndex < charArrayLength; readIndex++)
                        returnArray[returnIndex++] = baseChars[readIndex];
                }
            }
            // Trims the result to exactly the characters written.
            _baseArray = new char[returnIndex];
            for (int i = 0; i < returnIndex; i++)
            {
                _baseArray[i] = returnArray[i];
            }
        }
        public int TrailingZeros { get; set; }
    }
}
