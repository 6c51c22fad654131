using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BrimerelFisher.CommonCore.Data;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// this class is responsible for loading information relative to each element
    /// as pulled from the element table file to be used later in calculations
    /// </summary>
    [Serializable]
    public abstract class ElementTableBase : IElementTable
    {
        /// <summary>
        /// The electron mass 0.00054857990946 amu is the exact value.
        /// </summary>
        public const double ElectronMass = 0.0005484;

        /// <summary>
        /// Gets or sets a value indicating whether [permit zero abundance isotopes].
        /// </summary>
        /// <value><c>true</c> if [permit zero abundance isotopes]; otherwise, <c>false</c>.</value>
        public bool PermitZeroAbundanceIsotopes { get; set; }

        public abstract int SortedIsotopeAbundances(int index, out double[] isotopeMasses, out double[] isotopeAbundances);

        public abstract double[][] Weights { get; }

        public abstract double[][] Abundances { get; }

        public abstract double[] ElementRdb { get; }

        public abstract double[] AverageMasses { get; }

        public abstract double[][] SortedMasses { get; }

        public abstract bool[] ShowFirstIsotope { get; }

        /// <summary>
        /// Gets a list of mnemonic codes for the elements. The IElementTable.FindElement method
        /// can be used to find the index of an element in this list using the element's mnemonic
        /// code.
        /// </summary>
        /// <value>List of Mnemonics
        /// </value>
        public abstract string[] ChemicalSymbol { get; }

        /// <summary>
        /// Recreate the element table file
        /// </summary>
        /// <param name="fileName">name of the file to create</param>
        /// <returns>True if the file was created</returns>
        public bool ToFile(string fileName)
        {
            // With no weights, nothing is created and false is returned, so an existing file is
            // left as it is.
            if (Weights == null)
            {
                return false;
            }

            var success = true;

            // This creates or overwrites the file before anything is checked, so a failure partway
            // through leaves a partly written file behind.
            var fileInfo = File.CreateText(fileName);

            try
            {
                fileInfo.WriteLine(Weights.Length);
                for (var i = 0; i < Weights.Length; i++)
                {
                    // Write out the name of the element
                    fileInfo.WriteLine(ChemicalSymbol[i]);

                    // the line that looks like "ElementSi"
                    fileInfo.WriteLine("Element" + ChemicalSymbol[i]);

                    // the line that looks like "Common"
                    if (!ShowFirstIsotope[i])
                    {
                        fileInfo.WriteLine("Common");
                    }

                    // The line that looks like "RDB 1.258"
                    if (ElementRdb[i] != 0)
                    {
                        fileInfo.WriteLine("RDB " + ElementRdb[i].ToString("F3", CultureInfo.InvariantCulture));
                    }

                    // A missing or too-short weights row stops the writing and makes the result
                    // false, but the rows already written stay in the file.
                    if (Weights[i] == null || Weights[i].Length < 2)
                    {
                        success = false;
                        break;
                    }

                    // Slot 0 of each weights and abundances row holds the isotope count, and the
                    // isotopes start at slot 1.
                    var count = (int)Weights[i][0];

                    // Write out the number of isotopes
                    fileInfo.WriteLine(count);

                    // Write out the weights and abundance for this element
                    for (var iso = 0; iso < count; iso++)
                    {
                        // Abundances are stored as fractions and written out as percentages, so
                        // 0.989 is written as 98.90000000.
                        fileInfo.WriteLine($"{Weights[i][iso + 1].ToString("F8", CultureInfo.InvariantCulture)} {(Abundances[i][iso + 1] * 100.0).ToString("F8", CultureInfo.InvariantCulture)}");
                    }
                }
            }
            finally
            {
                fileInfo.Close();
            }

            return success;
        }

        /// <summary>
        /// Finds the details for a given element
        /// </summary>
        /// <param name="symbol">The one or two character chemical symbol for the element</param>
        /// <returns>The isotopic breakdown for the element.   This method is not efficient
        /// for use in calculations, but rather intended for informational handling.</returns>
        public ElementIsotopes FindIsotopes(string symbol)
        {
            if (symbol == null)
            {
                throw new ArgumentNullException("symbol");
            }

            var index = FindElement(symbol);
            if (index >= 0)
            {
                var isotopeAbundances = Abundances[index];
                var isotopeWeights = Weights[index];
                // The count is read from the abundances row, and the weights row is assumed to
                // have at least as many entries.
                var count = (int)isotopeAbundances[0];
                var abundances = new double[count];
                var weights = new double[count];
                for (var iso = 0; iso < count; iso++)
                {
                    abundances[iso] = isotopeAbundances[iso + 1];
                    weights[iso] = isotopeWeights[iso + 1];
                }

                var isotopes = new ElementIsotopes
                {
                    Name = symbol,
                    Weights = weights,
                    Abundances = abundances,
                    RingDoubleBond = ElementRdb[index],
                    ShowFirst = ShowFirstIsotope[index]
                };
                return isotopes;
            }

            return null;
        }

        /// <summary>
        /// Finds the specified chemical symbol in the header of this element table.
        /// </summary>
        /// <param name="chemicalSymbol">A string of one or two characters.</param>
        /// <param name="chemicalSymbols">The chemical symbols to search.</param>
        /// <returns>The index of the chemical symbol within the table. If not found, returns -1</returns>
        internal static int InternalFindElement(string chemicalSymbol, string[] chemicalSymbols)
        {
            var found = -1;
            for (var i = 0; i < chemicalSymbols.Length; i++)
            {
                // The match ignores case, so "CL" and "cl" both find "Cl"; the first match in
                // table order wins.
                if (chemicalSymbol.Equals(chemicalSymbols[i], StringComparison.OrdinalIgnoreCase))
                {
                    found = i;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Finds the first instance of a character within a given string, or -1 if that character
        /// is not found.
        /// </summary>
        /// <param name="text">The string to search</param>
        /// <param name="c">The character to look for</param>
        /// <returns>The index of the given character within the string, or -1 if not found.</returns>
        internal static int IndexOf(string text, char c)
        {
            var len = text.Length;
            for (var i = 0; i < len; i++)
            {
                if (text[i] == c)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Fills the single character fast lookup arrays so we don't have to check again in later methods
        /// </summary>
        internal static void FillSingleCharacterFastLookup(string firstCharacters,
            bool[] singleCharacterElement, int[] alphaCharToElement, int[] lookUpSingeCharacterElement,
            string[] chemicalSymbol, string[] secondCharacters, int[][] lookUpElement)
        {
            // This uses the same shared static lock as the instance lookup, so table fills and
            // lookups from other threads cannot interleave.
            lock (OptimizationTableLock)
            {
                for (var localChar = 'A'; localChar <= 'Z'; localChar++)
                {
                    var outerIndex = IndexOf(firstCharacters, localChar);
                    // zero is the "invalid" value in those arrays, but it is also a perfectly valid
                    // array index, so always set the "element+1" rule so that everything can be treated as
                    // a valid value in the arrays, but then subtract one if it is valid.
                    if (outerIndex >= 0)
                    {
                        if (!singleCharacterElement[outerIndex])
                        {
                            // Writing 0 here marks a letter that is not an element on its own, and
                            // the single-character lookup then returns -1.
                            alphaCharToElement[localChar - 65] = 0;
                        }
                        else
                        {
                            var element = lookUpSingeCharacterElement[outerIndex];
                            if (element > 0)
                            {
                                alphaCharToElement[localChar - 65] = element; // +1
                            }
                            else
                            {
                                var chemicalSymbolString = new string(localChar, 1);
                                element = InternalFindElement(chemicalSymbolString, chemicalSymbol);
                                var innerIndex = IndexOf(secondCharacters[outerIndex], '.');
                                // The slot found by the '.' marker in the second-character list
                                // holds the lone-letter form of the element.
                                lookUpElement[outerIndex][innerIndex] = element + 1;
                                lookUpSingeCharacterElement[outerIndex] = element + 1;
                                alphaCharToElement[localChar - 65] = element + 1; // +1
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// struct to hold temporary information
        /// </summary>
        private struct TempIsotope
        {
            public double Mass;

            public double Abundance;
        }

        /// <summary>
        /// Create one sorted list for each element with optimized lists
        /// </summary>
        internal static void CreateSortedIsotopeTable(int index, double[][] isotopes, double[] averageMasses,
            double[][] sortedAbundances, double[][] sortedMasses,
            double[][] sortedAbundancesWithZeros, double[][] sortedMassesWithZeros, double[][] weights)
        {
            // Get information about the isotopes
            var numberOfIsotopes = (int)weights[index][0];

            // Create a sortable item
            var tempIsotopes = new TempIsotope[numberOfIsotopes];

            // Get a all isotopes
            var averageMass = GetAverageMass(weights[index], numberOfIsotopes, isotopes[index], tempIsotopes);

            // Sort the temporary array
            var comparer = new CompareAbundances();
            // Sorting is by descending abundance. This comparer never returns 0, so the order of
            // equal abundances is not stable.
            Array.Sort(tempIsotopes, 0, numberOfIsotopes, comparer);

            // Create double arrays of all values
            var masses = new double[numberOfIsotopes];
            var abundances = new double[numberOfIsotopes];

            for (var iso = 0; iso < numberOfIsotopes; iso++)
            {
                masses[iso] = tempIsotopes[iso].Mass;
                abundances[iso] = tempIsotopes[iso].Abundance;
            }

            // The "with zeros" arrays keep every isotope, including zero-abundance ones, in
            // descending-abundance order.
            sortedAbundancesWithZeros[index] = abundances;
            sortedMassesWithZeros[index] = masses;

            // Move the average into the array
            averageMasses[index] = averageMass;

            // Move only the non-zero values into a trimmed array
            var i = 0;
            var realSize = 0;
            // Because the array is sorted in descending order, counting stops at the first zero.
            // This gives the number of isotopes with positive abundance, as long as none are
            // negative.
            while (i < tempIsotopes.Length && tempIsotopes[i++].Abundance > 0.0)
            {
                realSize++;
            }

            // If some isotopes have zero abundance then trim the arrays, otherwise use them as they are
            if (realSize < masses.Length)
            {
                // trim the arrays
                var trimmedMasses = new double[realSize];
                var trimmedAbundances = new double[realSize];
                Array.Copy(masses, trimmedMasses, realSize);
                Array.Copy(abundances, trimmedAbundances, realSize);
                sortedMasses[index] = trimmedMasses;
                sortedAbundances[index] = trimmedAbundances;
            }
            else
            {
                sortedMasses[index] = masses;
                sortedAbundances[index] = abundances;
            }
        }

        /// <summary>
        /// Compares isotopes so that they sort by descending abundance
        /// </summary>
        private class CompareAbundances : IComparer<TempIsotope>
        {
            int IComparer<TempIsotope>.Compare(TempIsotope arg1, TempIsotope arg2)
            {
                var greaterThan = 1;
                if (arg1.Abundance > arg2.Abundance)
                {
                    greaterThan = -1;
                }

                return greaterThan;
            }
        }

        /// <summary>
        /// This fills the temporary isotope array and returns the abundance-weighted mean mass. For
        /// example, masses 12 and 13 with abundances 0.99 and 0.01 give 12.01.
        /// </summary>
        private static double GetAverageMass(double[] weights, int numberOfIsotopes, double[] isotopes, TempIsotope[] isotope)
        {
            double mass = 0;
            double sumIsotopes = 0;
            double sumMassTimesPercentOfIsotopes = 0;

            // calculate the average mass for the element
            for (var i = 0; i < numberOfIsotopes; i++)
            {
                // Pull out each weight and isotope
                var isotopeMass = weights[i + 1];
                var isotopeAbundance = isotopes[i + 1];

                // Fill sorted structure
                isotope[i].Mass = isotopeMass;
                isotope[i].Abundance = isotopeAbundance;

                // Sum
                sumMassTimesPercentOfIsotopes += isotopeMass * isotopeAbundance;
                sumIsotopes += isotopeAbundance;
            }

            // normalize average mass (handle the case where someone has turned off all isotopes)
            if (sumIsotopes > 0)
            {
                // If every abundance is zero, the average mass stays 0 instead of dividing by
                // zero.
                mass = sumMassTimesPercentOfIsotopes / sumIsotopes;
            }

            return mass;
        }

        /// <summary>
        /// Finds the element given the chemical symbol
        /// </summary>
        /// <param name="chemicalSymbol">The chemical symbol.</param>
        /// <returns>-1 if not found</returns>
        public int FindElement(string chemicalSymbol)
        {
            // A symbol of length 0 or 4 or more returns -1; three-character symbols go through a
            // separate dictionary cache.
            switch (chemicalSymbol.Length)
            {
                case 1:
                    return FindElement(chemicalSymbol[0]);
                case 2:
                    return FindElement(chemicalSymbol[0], chemicalSymbol[1]);
                case 3:
                    return FindLongElement(chemicalSymbol);
                default:
                    return -1;
            }
        }

        /// <summary>
        /// The internal find element.
        /// </summary>
        /// <param name="chemicalSymbol">
        /// The chemical symbol.
        /// </param>
        /// <returns>
        /// The internal find element 
        /// </returns>
        private int InternalFindElement(string chemicalSymbol)
        {
            var found = -1;
            for (var i = 0; i < ChemicalSymbol.Length; i++)
            {
                if (chemicalSymbol.Equals(ChemicalSymbol[i], StringComparison.OrdinalIgnoreCase))
                {
                    found = i;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Finds the element given the chemical symbol
        /// </summary>
        /// <param name="firstChar">The first character of the symbol.</param>
        /// <param name="secondChar">The second character of the symbol, or zero for none.</param>
        /// <returns>-1 if not found</returns>
        public int FindElement(char firstChar, char secondChar)
        {
            var outerIndex = IndexOf(FirstCharacters, firstChar);
            if (outerIndex >= 0)
            {
                int innerIndex;
                var charsInLookup = 1;
                // A second character of 0 means a one-letter symbol, which uses the '.' slot in
                // the second-character table.
                if (secondChar == 0x000)
                {
                    innerIndex = IndexOf(SecondCharacters[outerIndex], '.');
                    if (innerIndex < 0)
                    {
                        return -1;
                    }
                }
                else
                {
                    innerIndex = IndexOf(SecondCharacters[outerIndex], secondChar);
                    if (innerIndex == -1)
                    {
                        return -1;
                    }

                    charsInLookup = 2;
                }

                int index;
                lock (OptimizationTableLock)
                {
                    // The tables store the index plus 1, so 0 means not cached yet.
                    index = LookUpElement[outerIndex][innerIndex];
                }

                if (index > 0)
                {
                    // MUST do the subtraction outside the lock because the fastlookup may be hit and it
                    // already returns one less by convention
                    return index - 1;
                }

                var chemicalSymbol = new string(new[] { firstChar, secondChar }, 0, charsInLookup);
                index = InternalFindElement(chemicalSymbol);
                lock (OptimizationTableLock)
                {
                    // A miss is cached as well: index -1 is stored as 0, so the next call searches
                    // again.
                    LookUpElement[outerIndex][innerIndex] = index + 1;

                    // Set the single character element as well
                    if (secondChar == 0x000)
                    {
                        LookUpSingeCharacterElement[outerIndex] = index + 1;
                        // This assumes firstChar is an uppercase letter; a lowercase one would
                        // index outside the letter table.
                        AlphaCharToElement[firstChar - 'A'] = index + 1;
                    }
                }

                return index;
            }

            return -1;
        }

        private readonly Dictionary<string, int> _elementLookup = new Dictionary<string, int>();

        private int FindLongElement(string chemicalSymbol)
        {
            int index;

            lock (_elementLookup)
            {
                // Only successful lookups are cached, so unknown three-character symbols are
                // searched again on every call.
                if (!_elementLookup.TryGetValue(chemicalSymbol, out index))
                {
                    index = InternalFindElement(chemicalSymbol);
                    if (index < 0)
                    {
                        return index;
                    }

                    _elementLookup.Add(chemicalSymbol, index);
                }
            }

            return index;
        }

        public int FindElement(char firstChar)
        {
            if (firstChar >= 'A' && firstChar <= 'Z')
            {
                // Values stored in the table are the index plus 1, so an unset or invalid letter
                // comes back as -1. Lowercase letters map to the same table.
                return AlphaCharToElement[firstChar - 'A'] - 1;
            }

            if (firstChar >= 'a' && firstChar <= 'z')
            {
                return AlphaCharToElement[firstChar - 'a'] - 1;
            }

            return -1;
        }
        internal void FillSingleCharacterFastLookup()
        {
            lock (OptimizationTableLock)
            {
                for (var localChar = 'A'; localChar <= 'Z'; localChar++)
                {
                    var outerIndex = IndexOf(FirstCharacters, localChar);

                    // zero is the "invalid" value in those arrays, but it is also a perfectly valid
                    // array index, so always set the "element+1" rule so that everything can be treated as
                    // a valid value in the arrays, but then subtract one if it is valid.
                    if (outerIndex >= 0)
                    {
                        if (!SingleCharacterElement[outerIndex])
                        {
                            AlphaCharToElement[localChar - 'A'] = 0;
                        }
                        else
                        {
                            var element = LookUpSingeCharacterElement[outerIndex];
                            if (element > 0)
                            {
                                AlphaCharToElement[localChar - 'A'] = element; // +1
                            }
                            else
                            {
                                var chemicalSymbol = new string(localChar, 1);
                                element = InternalFindElement(chemicalSymbol);
                                var innerIndex = IndexOf(SecondCharacters[outerIndex], '.');
                                LookUpElement[outerIndex][innerIndex] = element + 1;
                                LookUpSingeCharacterElement[outerIndex] = element + 1;
                                AlphaCharToElement[localChar - 'A'] = element + 1; // +1
                            }
                        }
                    }
                }
            }
        }

        internal abstract string FirstCharacters { get; }

        internal abstract bool[] SingleCharacterElement { get; }

        internal abstract int[] AlphaCharToElement { get; }

        internal abstract string[] SecondCharacters { get; }

        internal abstract int[][] LookUpElement { get; }

        internal abstract int[] LookUpSingeCharacterElement { get; }

        private static readonly object OptimizationTableLock = new();
    }
}
