using System;
using System.Globalization;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// ElementQuantities stores each element name and qty from the string passed to the calculator
    /// </summary>
    public class ElementQuantities : IElementQuantities
    {
        /// <summary>
        /// Gets or sets the mnemonic code for the element (i.e. H, C, O, S, N, D, etc.).
        /// </summary>
        public string Mnemonic { get; set; }

        /// <summary>
        /// Gets or sets the minimum occurrence of the element.  This value may specify an
        /// exact number of occurrences or be a decimal for relative occurrences.
        /// </summary>
        public double MinOccurrence { get; set; }

        /// <summary>
        /// Gets or sets the maximum occurrence of the element.  This value may specify an
        /// exact number of occurrences or be a decimal for relative occurrences.
        /// </summary>
        public double MaxOccurrence { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the max element quantity is relative.
        /// </summary>
        public bool IsRelative { get; set; }

        /// <summary>
        /// Parses the formula string.
        /// Takes an array of (Mnemonic, min, max) strings and produces a parallel array
        /// of element sets (1 for Mnemonic, min, max if non-relative), 2 for relative case
        /// </summary>
        /// <param name="useSmartLimits">
        /// indicates whether to apply smart limits defaults
        /// </param>
        public static ElementQuantities[] ParseElementQuantities(string[] elements,
            bool useSmartLimits = false, double smartLimitMass = 0.0)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            // The ranges are computed once for the whole batch, even when smart limits are off; a
            // mass of zero or less leaves the fixed defaults (C 0-30, H 0-120, N 0-10, O 0-10, S
            // 0-2).
            var ranges = CalculateElementRangeForChnos(smartLimitMass);

            var results = new ElementQuantities[elements.Length];

            for (var i = 0; i < elements.Length; i++)
            {
                results[i] = ParseElementQuantity(elements[i], useSmartLimits, ranges);
            }

            return results;
        }

        /// <summary>
        /// Parses the formula string - treats the string as multi-line
        /// </summary>
        /// <param name="useSmartLimits">
        /// indicates whether to apply smart limits defaults
        /// </param>
        public static ElementQuantities[] ParseElementQuantities(string elements,
            bool useSmartLimits = false, double smartLimitMass = 0.0)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }
            // Both CR and LF split and empty entries are dropped, so "C 1 5\r\nH 2 8" gives
            // exactly two entries and blank lines are ignored.
            var results =
                ParseElementQuantities(elements.Split(new[] { '\n', '\r' },
                        StringSplitOptions.RemoveEmptyEntries), useSmartLimits,
                    smartLimitMass);
            return results;
        }

        /// <summary>
        /// Parses the element quantity string given for an element
        /// </summary>
        public static ElementQuantities ParseElementQuantity(string element)
        {
            // call the more complex method that can optionally apply "smart limits" to min
            // and max values based on the parsed element mnemonic
            return ParseElementQuantity(element, false, new ElementRanges());
        }

        /// <summary>
        /// Parses the element quantity.
        /// </summary>
        /// <exception cref="ArgumentException">Element string must have three values separated by spaces (name, min, max): " + element;
        /// or
        /// Max count for element:  + element.Mnemonic + " must be a floating point value, because the minimum was a floating point value
        /// or
        /// Max count for element:  + element.Mnemonic + " must be an integer, because the minimum was an integer
        /// or
        /// Minimum isotope count for element:  + element.Mnemonic + is not a valid number</exception>
        private static ElementQuantities ParseElementQuantity(string element, bool useSmartLimits, ElementRanges ranges)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // split into (Mnemonic, Min, Max)
            var elements = element.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (elements.Length != 3)
            {
                throw new ArgumentException("Element string must have three values separated by spaces (name, min, max): " + element);
            }

            var result = new ElementQuantities
            {
                Mnemonic = elements[0]
            };

            // parse the minimum and maximum into separate values
            ParseMinAndMax(elements, result);

            if (useSmartLimits)
            {
                // Smart limits replace both the min and the max, and they also clear the relative
                // meaning, since the range values are always whole counts.
                ApplySmartLimits(ranges, result);
            }

            return result;
        }

        /// <summary>
        /// Pull apart the Minimum and Maximum values and parse them into Integer or Floating point values
        /// </summary>
        private static void ParseMinAndMax(string[] elements, ElementQuantities elementQuantities)
        {
            // The minimum must be parsed first because it decides IsRelative, which sets the
            // format the maximum must have.
            ParseMinOccurrence(elements[1], elementQuantities);

            ParseMaxOccurrence(elements[2], elementQuantities);
        }

        /// <summary>
        /// Parse the maximum occurrence, asserts a floating point limit if minimum was a floating point, and an integer otherwise
        /// </summary>
        /// <exception cref="ArgumentException">
        /// Max count for element:  + element.Mnemonic + " must be a floating point value, because the minimum was a floating point value
        /// or
        /// Max count for element:  + element.Mnemonic + " must be an integer, because the minimum was an integer
        /// </exception>
        private static void ParseMaxOccurrence(string elementMax, ElementQuantities subsetElement)
        {
            if (subsetElement.IsRelative)
            {
                if (double.TryParse(elementMax, NumberStyles.Float,
                    CultureInfo.InvariantCulture, out var dblMax))
                {
                    subsetElement.MaxOccurrence = dblMax;
                    return;
                }

                throw new ArgumentException("Max count for element: "
                    + subsetElement.Mnemonic
                    + " must be a floating point value, because the minimum was a floating point value");
            }

            // When the minimum was an integer, a maximum like "5.5" is rejected rather than
            // truncated.
            if (int.TryParse(elementMax, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out var intMax))
            {
                subsetElement.MaxOccurrence = intMax;
                return;
            }

            throw new ArgumentException("Max count for element: "
                + subsetElement.Mnemonic + " must be an integer, because the minimum was an integer");
        }

        /// <summary>
        /// Parse the minimum occurrence, allow floating point and integer range and try it as integer first
        /// </summary>
        /// <exception cref="ArgumentException">Minimum isotope count for element:  + element.Mnemonic + is not a valid number</exception>
        private static void ParseMinOccurrence(string elementMin, ElementQuantities subsetElement)
        {
            // Integer is tried first, so "3" is an absolute count and only text such as "0.5" or
            // "1e2" becomes relative.
            if (int.TryParse(elementMin, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out var intMin))
            {
                subsetElement.IsRelative = false;
                subsetElement.MinOccurrence = intMin;
                return;
            }

            if (double.TryParse(elementMin, NumberStyles.Float,
                CultureInfo.InvariantCulture, out var dblMin))
            {
                subsetElement.IsRelative = true;
                subsetElement.MinOccurrence = dblMin;
                return;
            }

            throw new ArgumentException("Minimum isotope count for element: "
                 + subsetElement.Mnemonic + "is not a valid number");
        }

        /// <summary>
        /// Apply smart limits to CHNOS element count
        /// </summary>
        private static void ApplySmartLimits(ElementRanges ranges, ElementQuantities element)
        {
            // Mnemonics match case-sensitively, so "c" keeps its parsed limits.
            if (element.Mnemonic == "C")
            {
                element.MinOccurrence = ranges.LowC;
                element.MaxOccurrence = ranges.HighC;
                element.IsRelative = false;
            }

            if (element.Mnemonic == "H")
            {
                element.MinOccurrence = ranges.LowH;
                element.MaxOccurrence = ranges.HighH;
                element.IsRelative = false;
            }

            if (element.Mnemonic == "N")
            {
                element.MinOccurrence = ranges.LowN;
                element.MaxOccurrence = ranges.HighN;
                element.IsRelative = false;
            }

            if (element.Mnemonic == "O")
            {
                element.MinOccurrence = ranges.LowO;
                element.MaxOccurrence = ranges.HighO;
                element.IsRelative = false;
            }

            if (element.Mnemonic == "S")
            {
                element.MinOccurrence = ranges.LowS;
                element.MaxOccurrence = ranges.HighS;
                element.IsRelative = false;
            }
        }

        /// <summary>
        /// The element ranges.
        /// </summary>
        private struct ElementRanges
        {
            /// <summary>
            /// Gets or sets the low C ranges.
            /// </summary>
            public int LowC { get; set; }

            /// <summary>
            /// Gets or sets the high C ranges.
            /// </summary>
            public int HighC { get; set; }

            /// <summary>
            /// Gets or sets the low H ranges.
            /// </summary>
            public int LowH { get; set; }

            /// <summary>
            /// Gets or sets the high H ranges.
            /// </summary>
            /// <value>The high H.</value>
            public int HighH { get; set; }

            /// <summary>
            /// Gets or sets the low N ranges.
            /// </summary>
            public int LowN { get; set; }

            /// <summary>
            /// Gets or sets the high N ranges.
            /// </summary>
            public int HighN { get; set; }

            /// <summary>
            /// Gets or sets the low O ranges.
            /// </summary>
            public int LowO { get; set; }

            /// <summary>
            /// Gets or sets the high O ranges.
            /// </summary>
            public int HighO { get; set; }

            /// <summary>
            /// Gets or sets the low S ranges.
            /// </summary>
            public int LowS { get; set; }

            /// <summary>
            /// Gets or sets the high S ranges.
            /// </summary>
            public int HighS { get; set; }
        }

        /// <summary>
        /// The calculate element range for chnos.
        /// </summary>
        /// <param name="mass">The mass.</param>
        /// <returns>Returns new element range based on the chnos values.</returns>
        private static ElementRanges CalculateElementRangeForChnos(double mass)
        {
            var highS = 2;
            var lowH = 0;
            var highH = 120;
            var lowC = 0;
            var highC = 30;
            var lowN = 0;
            var highN = 10;
            var lowO = 0;
            var highO = 10;
            var lowS = 0;
            // Each count is the coefficient times mass / 110.9981, rounded half up. For a mass of
            // 500: C 11-71, H 16-101, N 2-10, O 2-11, S 0-0, and then S becomes 0-1.
            if (mass > 0)
            {
                // Use the mass formula from coefficient to calculate the estimated number of
                // each element to start with.
                lowC = (int)((2.4692 * mass / 110.9981) + 0.5);
                highC = (int)((15.80288 * mass / 110.9981) + 0.5);
                lowH = (int)((3.5 * mass / 110.9981) + 0.5);
                highH = (int)((22.400000000000002 * mass / 110.9981) + 0.5);
                lowN = (int)((.339425 * mass / 110.9981) + 0.5);
                // N and O get one extra allowed count on top of the rounded estimate.
                highN = (int)((2.17232 * mass / 110.9981) + 0.5) + 1;
                lowO = (int)((.369325 * mass / 110.9981) + 0.5);
                highO = (int)((2.36368 * mass / 110.9981) + 0.5) + 1;
                lowS = 0;
                highS = (int)((.06672 * mass / 110.9981) + 0.5);
                // Sulfur keeps at least one allowed atom even for small masses; below roughly 832
                // the rounded estimate is zero.
                if (highS == 0)
                {
                    highS = 1;
                }

                // Below 250 the N, O and S minimums are zero. Below 100 every minimum is also
                // zero, including C and H.
                if (mass < 250)
                {
                    lowO = 0;
                    lowS = 0;
                    lowN = 0;
                }

                if (mass < 100)
                {
                    lowO = 0;
                    lowS = 0;
                    lowN = 0;
                    lowC = 0;
                    lowH = 0;
                }
            }

            return new ElementRanges
            {
                LowC = lowC,
                HighC = highC,
                LowH = lowH,
                HighH = highH,
                LowN = lowN,
                HighN = highN,
                LowO = lowO,
                HighO = highO,
                LowS = lowS,
                HighS = highS
            };
        }
    }
}
