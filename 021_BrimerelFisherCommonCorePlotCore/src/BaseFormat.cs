using System;
using System.Globalization;

namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Basic formatter out to about 20 decimal places.
    /// </summary>
    public class BaseFormat
    {
        /// <summary>
        /// Size of the buffer that holds the formatted characters.
        /// </summary>
        private const int MaxCharacterCount = 20;

        /// <summary>
        /// Exposes the array directly.  Best to avoid this if possible.
        /// </summary>
        /// <returns>The array.</returns>
        public char[] Value()
        {
            return _baseArray;
        }

        /// <summary>
        /// Converts the array to a string type.
        /// </summary>
        /// <returns>The char[] as a string.</returns>
        public string ValueAsString()
        {
            return new string(_baseArray);
        }

        /// <summary>
        /// Count of the trailing zeros.
        /// </summary>
        public int TrailingZeros { get; set; }

        /// <summary>
        /// The formatted characters.
        /// </summary>
        private char[] _baseArray = new char[MaxCharacterCount];

        /// <summary>
        /// Constructs a BaseFormat structure from a given double value. (rewrites)
        /// </summary>
        /// <param name="baseValue">Value to format.</param>
        /// <param name="digits">Places shown.</param>
        /// <param name="format">The formatting info to use for the format of placeholder values.  InvariantCulture is optional.</param>
        public BaseFormat(double baseValue, int digits, IFormatProvider format = null)
        {
            Format(baseValue, digits, format ?? CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Constructs a BaseFormat structure from a given double value. (rewrites)
        /// </summary>
        /// <param name="baseValue">Value to format.</param>
        /// <param name="format">The formatting info to use for the format of placeholder values.  InvariantCulture is optional.</param>
        public BaseFormat(double baseValue, IFormatProvider format = null)
        {
            Format(baseValue, 2, format ?? CultureInfo.InvariantCulture);
        }

        private void Format(double baseValue, int digits, IFormatProvider formatProvider)
        {
            // Stays at 100 when there is no exponent part, for example for 0. Taking the Math.Min
            // of counts then ignores such values.
            this.TrailingZeros = 100;
            
            // Exponential format with the requested number of decimal digits
            string format = "E" + digits;

            int outLength = 0;
            char[] outBuffer = new char[MaxCharacterCount];

            // Zero is written as a plain "0" with no mantissa digits or exponent.
            if (baseValue == 0.0)
            {
                outBuffer[outLength++] = '0';
            }
            else
            {
                var formatPosition = 0;

                // In other words, format the string and output it into a char array
                var formattedOutput = baseValue.ToString(format, formatProvider).ToCharArray();

                var formattedOutputLength = formattedOutput.Length;

                // The output never holds more characters than the formatted text
                outBuffer = new char[Math.Max(MaxCharacterCount, formattedOutputLength)];

                // Copy the mantissa
                while (formatPosition < formattedOutputLength && formattedOutput[formatPosition] != 'E')
                {
                    outBuffer[outLength++] = formattedOutput[formatPosition++];
                }

                if (formatPosition < formattedOutputLength)
                {
                    int formatTrailingZeroPosition = formatPosition - 1;

                    // Counts zeros directly before the 'E'. For "1.20E+003" this gives 1; for
                    // "5.00E+003" it gives 2.
                    while (formatTrailingZeroPosition >= 0 && formattedOutput[formatTrailingZeroPosition] == '0')
                    {
                        formatTrailingZeroPosition--;
                    }
                    this.TrailingZeros = formatPosition - formatTrailingZeroPosition - 1; // the trailing zero count
                    outBuffer[outLength++] = formattedOutput[formatPosition++];

                    if (formatPosition < formattedOutputLength)
                    {
                        switch (formattedOutput[formatPosition])
                        {
                            case '+':
                                // A positive exponent sign is left out
                                formatPosition++;
                                break;

                            case '-':
                                outBuffer[outLength++] = formattedOutput[formatPosition];
                                formatPosition++;
                                break;
                        }
                    }

                    // The first two leading exponent zeros are dropped, so "E+003" becomes "E3"
                    // and "E-005" becomes "E-5".
                    if (formatPosition < formattedOutputLength && formattedOutput[formatPosition] == '0')
                    {
                        formatPosition++; // Skip a leading zero of the exponent
                    }

                    if (formatPosition < formattedOutputLength && formattedOutput[formatPosition] == '0')
                    {
                        formatPosition++; // Skip a leading zero of the exponent
                    }

                    // A zero exponent drops the exponent marker as well
                    if (formatPosition < formattedOutputLength && formattedOutput[formatPosition] == '0')
                    {
                        formatPosition++;
                        outLength--;
                    }

                    // Append the remaining exponent digits
                    while (formatPosition < formattedOutputLength)
                    {
                        outBuffer[outLength++] = formattedOutput[formatPosition++];
                    }
                }
            }

            // The buffer is trimmed to the characters actually written, so ValueAsString has no
            // trailing null characters.
            this._baseArray = new char[outLength]; // resize
            for (int i = 0; i < outLength; i++)
            {
                _baseArray[i] = outBuffer[i];
            }
        }
    }
}
