namespace BrimerelFisher.CommonCore.Element
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Text;
    using BrimerelFisher.CommonCore.Element.Properties;

    /// <summary>
    /// CustomElements
    /// </summary>
    /// <exclude />
    /// <seealso cref="ElementTableBase" />
    [Serializable]
    public class CustomElements : ElementTableBase
    {
        /// <summary>
        /// The maximum elements
        /// </summary>
        private const int MaxElements = 728;

        /// <summary>
        /// The maximum isotopes
        /// </summary>
        private const int MaxIsotopes = 15;

        /// <summary>
        /// The maximum weight
        /// </summary>
        private const double MaxWeight = 1000.0;

        /// <summary>
        /// The minimum weight
        /// </summary>
        private const double MinWeight = 0.8;

        /// <summary>
        /// The maximum abundance
        /// </summary>
        private const double MaxAbundance = 100.0;

        /// <summary>
        /// The minimum rdb
        /// </summary>
        private const double MinRdb = -5.0;

        /// <summary>
        /// The maximum rdb
        /// </summary>
        private const double MaxRdb = 5.0;

        /// <summary>
        /// The input data
        /// </summary>
        private readonly List<ElementIsotopes> _inputData = new List<ElementIsotopes>(8 * 15);

        /// <summary>
        /// The element name
        /// </summary>
        private string[] _elementName;

        /// <summary>
        /// The weights
        /// </summary>
        private double[][] _weights;

        /// <summary>
        /// The abundances
        /// </summary>
        private double[][] _abundances;

        /// <summary>
        /// The element RDB
        /// </summary>
        private double[] _elementRdb;

        /// <summary>
        /// The show first isotope
        /// </summary>
        private bool[] _showFirstIsotope;

        /// <summary>
        /// The first characters
        /// </summary>
        private string _upperCaseFirstCharacters = string.Empty;

        /// <summary>
        /// The alpha character to element
        /// </summary>
        private readonly int[] _alphaCharToElement = new int[26];

        /// <summary>
        /// The second characters
        /// </summary>
        private string[] _secondCharacters;

        /// <summary>
        /// The average masses
        /// </summary>
        private double[] _averageMasses;

        /// <summary>
        /// The sorted masses
        /// </summary>
        private double[][] _sortedMasses;

        /// <summary>
        /// The sorted abundances
        /// </summary>
        private double[][] _sortedAbundances;

        /// <summary>
        /// The look up table
        /// </summary>
        private int[][] _lookUpTable;

        /// <summary>
        /// The look up single character table
        /// </summary>
        private int[] _lookUpSingleCharacterTable;

        /// <summary>
        /// The single character first element valid
        /// </summary>
        private bool[] _singleCharacterFirstElementValid;

        /// <summary>
        /// The sorted abundances with zeros
        /// </summary>
        private double[][] _sortedAbundancesWithZeros;

        /// <summary>
        /// The sorted masses with zeros
        /// </summary>
        private double[][] _sortedMassesWithZeros;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomElements" /> class.
        /// </summary>
        public CustomElements()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomElements" /> class.
        /// </summary>
        /// <param name="from">From.</param>
        /// <exception cref="System.ArgumentNullException">from</exception>
        public CustomElements(ElementTableBase from)
        {
            // Passing null is rejected up front, because the loop below reads several parallel
            // arrays from the source table.
            if (from == null)
            {
                throw new ArgumentNullException("from");
            }

            // Each row of the source table holds the isotope count in slot [0], so every copy
            // below starts at index 1 and is one shorter, to strip that count back out.
            for (int elementIndex = 0; elementIndex < from.Weights.Length; elementIndex++)
            {
                var local = new ElementIsotopes();

                var weight = new double[from.Weights[elementIndex].Length - 1];
                Array.ConstrainedCopy(from.Weights[elementIndex], 1, weight, 0, weight.Length);

                var abundances = new double[from.Abundances[elementIndex].Length - 1];
                Array.ConstrainedCopy(from.Abundances[elementIndex], 1, abundances, 0, abundances.Length);

                local.Abundances = abundances;
                local.Weights = weight;
                local.Name = from.ChemicalSymbol[elementIndex];
                local.RingDoubleBond = from.ElementRdb[elementIndex];
                local.ShowFirst = from.ShowFirstIsotope[elementIndex];

                this.AddElement(local);
            }

            // The parse tables are rebuilt from the copied input only after every element has been
            // added, because MakeParseTables sizes all arrays from the final element count.
            this.MakeParseTables();
        }

        /// <summary>
        /// Froms the file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>A CustomElements</returns>
        public static CustomElements FromFile(string fileName)
        {
            // if it is not there
            if (!File.Exists(fileName))
            {
                // A missing file, an empty file, a bad count or any malformed element block all
                // give null rather than a partial table.
                return null;
            }

            // The file holds the element count on its first line, then one block per element:
            // symbol, a skipped mass line, an optional "Common" line, an optional "RDB<value>"
            // line, the isotope count, and then one "weight abundance" line per isotope.
            var elements = new CustomElements();
            using (StreamReader sr = File.OpenText(fileName))
            {
                // How many elements
                string read = sr.ReadLine();
                if (read == null)
                {
                    return null;
                }

                int elementCount;
                if (!int.TryParse(read, NumberStyles.Integer, CultureInfo.InvariantCulture, out elementCount))
                {
                    return null;
                }

                // The count must lie in 1..728, so a zero or negative count is treated as a bad
                // file rather than as an empty table.
                if (elementCount <= 0 || elementCount > MaxElements)
                {
                    return null;
                }

                for (int elementNumber = 0; elementNumber < elementCount; elementNumber++)
                {
                    // ReadElement returns null on any read or range failure, and that null ends
                    // the whole load.
                    elements = ReadElement(sr, elements);
                    if (elements == null)
                    {
                        return null;
                    }
                }
            }

            // Will apply transformations
            // Also sets the first characters
           if (!elements.MakeParseTables())
           {
               return null;
           }

           // MakeParseTables returns false on bad symbols or duplicate symbols, and then null is
           // returned instead of the table.
           return elements;
        }

        /// <summary>
        /// Reads the element.
        /// </summary>
        /// <param name="sr">The sr.</param>
        /// <param name="elements">The elements.</param>
        /// <returns>A CustomElements</returns>
        private static CustomElements ReadElement(StreamReader sr, CustomElements elements)
        {
            // A new ElementIsotopes starts with its own default ShowFirst and RingDoubleBond, and
            // the optional lines below only override them when they are present.
            var thisElement = new ElementIsotopes();

            string read = sr.ReadLine();
            if (read == null)
            {
                return null;
            }

            // The symbol line is stored as read, with no trimming or case change, and
            // MakeParseTables later requires a one or two character symbol to start with 'A'..'Z'.
            thisElement.Name = read;

            // skip monoisotopic mass in element file
            if (sr.ReadLine() == null)
            {
                return null;
            }

            read = sr.ReadLine();
            if (read == null)
            {
                return null;
            }

            // Can use common isotope instead of first one
            if (string.Compare(read, "Common", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                thisElement.ShowFirst = false;
                read = sr.ReadLine();
                if (read == null)
                {
                    return null;
                }
            }

            // Can re-define the ring double bond
            if (string.Compare(read, 0, "RDB", 0, 3, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                // A bare "RDB" with nothing after it is rejected, so Substring(3) always has text
                // to parse.
                if (read.Length <= 3)
                {
                    return null;
                }

                double rdb;
                if (!double.TryParse(read.Substring(3), NumberStyles.Float, CultureInfo.InvariantCulture, out rdb))
                {
                    return null;
                }

                if (rdb < MinRdb || rdb > MaxRdb)
                {
                    return null;
                }

                thisElement.RingDoubleBond = rdb;
                read = sr.ReadLine();
                if (read == null)
                {
                    return null;
                }
            }

            // read how many isotopes
            int numberIsotopes;
            if (!int.TryParse(read, NumberStyles.Integer, CultureInfo.InvariantCulture, out numberIsotopes))
            {
                return null;
            }

            // Between 1 and 15 isotopes per element are accepted.
            if (numberIsotopes <= 0 || numberIsotopes > MaxIsotopes)
            {
                return null;
            }

            // Read the isotope weights and abundances
            double[] weights, abundances;
            if (!GetWeightsAbundances(sr, numberIsotopes, out weights, out abundances))
            {
                return null;
            }

            thisElement.Weights = weights;
            thisElement.Abundances = abundances;

            elements.AddElement(thisElement);
            return elements;
        }

        /// <summary>
        /// Gets the weights abundances.
        /// </summary>
        /// <param name="sr">The sr.</param>
        /// <param name="numIsotopes">The number isotopes.</param>
        /// <param name="weights">The weights.</param>
        /// <param name="abundances">The abundances.</param>
        /// <returns>A bool</returns>
        private static bool GetWeightsAbundances(StreamReader sr, int numIsotopes, out double[] weights, out double[] abundances)
        {
            weights = new double[numIsotopes];
            abundances = new double[numIsotopes];

            for (int isotope = 0; isotope < numIsotopes; isotope++)
            {
                string read = sr.ReadLine();
                if (read == null)
                {
                    return false;
                }

                // The line is split on the first space only, so the abundance part keeps any text
                // after it and fails to parse if it holds more than one value. Two spaces in a row
                // leave an empty abundance part, which also fails.
                string[] readSplit = read.Split(new[] { ' ' }, 2);
                if (readSplit.Length != 2)
                {
                    return false;
                }

                double weight;
                if (!double.TryParse(readSplit[0], NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
                {
                    return false;
                }

                // Weights outside 0.8..1000 reject the whole element.
                if (weight < MinWeight || weight > MaxWeight)
                {
                    return false;
                }

                weights[isotope] = weight;
                double abundance;
                if (!double.TryParse(readSplit[1], NumberStyles.Float, CultureInfo.InvariantCulture, out abundance))
                {
                    return false;
                }

                if (abundance < 0 || abundance > MaxAbundance)
                {
                    return false;
                }

                // Abundances are read as percentages in 0..100 and stored as fractions, so 98.93
                // becomes 0.9893. A zero abundance is allowed.
                abundances[isotope] = abundance / MaxAbundance;
            }

            return true;
        }

        /// <summary>
        /// Adds the element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>A bool</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public bool AddElement(ElementIsotopes element)
        {
            // Null elements throw, but a missing name, missing arrays or mismatched array lengths
            // only return false, so the caller must check the result.
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (string.IsNullOrEmpty(element.Name))
            {
                return false;
            }

            if (element.Weights == null || element.Abundances == null)
            {
                return false;
            }

            if (element.Weights.Length != element.Abundances.Length)
            {
                return false;
            }

            // Duplicates are not checked here. A repeated one or two character symbol is only
            // caught later, when CreateSecondLetterTable returns false.
            _inputData.Add(element);
            return true;
        }

        /// <summary>
        /// Replaces the element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>A bool</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public bool ReplaceElement(ElementIsotopes element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (string.IsNullOrEmpty(element.Name))
            {
                return false;
            }

            if (element.Weights == null || element.Abundances == null)
            {
                return false;
            }

            if (element.Weights.Length != element.Abundances.Length)
            {
                return false;
            }

            // Symbols are matched ignoring case in the current culture, so "CL" replaces "Cl".
            // When nothing matches, the element is appended instead.
            for (int index = 0; index < _inputData.Count; index++)
            {
                if (string.Compare(_inputData[index].Name, element.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    _inputData[index] = element;
                    return true;
                }
            }

            // add it
            _inputData.Add(element);
            return true;
        }

        /// <summary>
        /// Deletes the element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>A bool</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public bool DeleteElement(ElementIsotopes element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (string.IsNullOrEmpty(element.Name))
            {
                return false;
            }

            // Only the first element that matches the name, ignoring case, is removed.
            for (int index = 0; index < _inputData.Count; index++)
            {
                if (string.Compare(_inputData[index].Name, element.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    _inputData.RemoveAt(index);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Translates the internal data to parse tables.
        /// </summary>
        /// <returns>A bool</returns>
        public bool MakeParseTables()
        {
            // Every table is reallocated, so changes made through Add, Replace or Delete take
            // effect only after this call. The sorted tables and the average masses start out
            // empty here and are filled later.
            int elementCount = _inputData.Count;

            _elementName = new string[elementCount];
            _weights = new double[elementCount][];
            _abundances = new double[elementCount][];
            _elementRdb = new double[elementCount];
            _showFirstIsotope = new bool[elementCount];
            _sortedAbundances = new double[elementCount][];
            _averageMasses = new double[elementCount];
            _sortedMasses = new double[elementCount][];
            _sortedAbundancesWithZeros = new double[elementCount][];
            _sortedMassesWithZeros = new double[elementCount][];
            var upperCaseFirstCharacters = new StringBuilder(30);
            var firstChar = new bool[26];
            for (int element = 0; element < _inputData.Count; element++)
            {
                ElementIsotopes info = _inputData[element];
                _elementName[element] = info.Name;
                _elementRdb[element] = info.RingDoubleBond;
                _showFirstIsotope[element] = info.ShowFirst;

                int isotopeCount = info.Weights.Length;
                _weights[element] = new double[isotopeCount + 1];
                _abundances[element] = new double[isotopeCount + 1];

                // Count of isotopes goes into [0] of both abundances and weights
                _weights[element][0] = _abundances[element][0] = isotopeCount;
                for (int isotope = 0; isotope < isotopeCount; isotope++)
                {
                    _weights[element][isotope + 1] = info.Weights[isotope];
                    _abundances[element][isotope + 1] = info.Abundances[isotope];
                }

                // If 1 or 2 chars. Create uppercase of chemical symbol
                if (info.Name.Length < 3)
                {
                    var firstCharacter = info.Name[0] - 'A';
                    // A symbol that does not start with an upper case A..Z fails the whole build.
                    // A lower case first letter gives a negative or too large offset here.
                    if (firstCharacter < 0 || firstCharacter >= 26)
                    {
                        return false;
                    }

                    firstChar[firstCharacter] = true;
                }
            }

            // Walking the flags in order builds the first letters once each, in alphabetical
            // order. For example, the symbols C, Cl and H give "CH".
            for (int c = 0; c < firstChar.Length; c++)
            {
                if (firstChar[c])
                {
                    upperCaseFirstCharacters.Append((char)(c + 'A'));
                }
            }

            _upperCaseFirstCharacters = upperCaseFirstCharacters.ToString();
            // The second letter table depends on _upperCaseFirstCharacters being complete, so it
            // must be built after the loop above.
            return this.CreateSecondLetterTable();
        }

        /// <summary>
        /// Creates the second letter table.
        /// </summary>
        /// <returns>A bool</returns>
        private bool CreateSecondLetterTable()
        {
            // Both arrays are indexed by a letter's position in _upperCaseFirstCharacters, not by
            // its position in A..Z.
            _secondCharacters = new string[_upperCaseFirstCharacters.Length];
            _singleCharacterFirstElementValid = new bool[_upperCaseFirstCharacters.Length];
            Array.Clear(_alphaCharToElement, 0, _alphaCharToElement.Length);

            // get a list of all second characters. Those that start with '.' have a one character long.
            foreach (string element in _elementName)
            {
                if (element.Length < 3)
                {
                    // The first letter is always found here, because MakeParseTables added every
                    // one and two character symbol's first letter.
                    int i = IndexOf(_upperCaseFirstCharacters, element[0]);
                    if (element.Length > 1)
                    {
                        if (_secondCharacters[i] == null)
                        {
                            _secondCharacters[i] = new string(element[1], 1);
                        }
                        else
                        {
                            char check = element[1];
                            // Two symbols with the same two letters, such as two "Cl" entries,
                            // make the build fail.
                            if (IndexOf(_secondCharacters[i], check) != -1)
                            {
                                return false;
                            }

                            _secondCharacters[i] = _secondCharacters[i] + check;
                        }
                    }
                    else if (_secondCharacters[i] == null)
                    {
                        // "." marks that the first letter alone is a symbol. For example, C and Cl
                        // together give the second letters ".l" or "l.", depending on input order.
                        _secondCharacters[i] = ".";
                        _singleCharacterFirstElementValid[i] = true;
                    }
                    else
                    {
                        // A second one letter symbol with the same letter fails the build, just as
                        // a repeated two letter symbol does.
                        if (IndexOf(_secondCharacters[i], '.') != -1)
                        {
                            return false;
                        }

                        _secondCharacters[i] = _secondCharacters[i] + '.';
                        _singleCharacterFirstElementValid[i] = true;
                    }
                }
            }

            // build look up table
            _lookUpTable = new int[_upperCaseFirstCharacters.Length][];
            _lookUpSingleCharacterTable = new int[_upperCaseFirstCharacters.Length];
            for (int i = 0; i < _lookUpTable.Length; i++)
            {
                // Every first letter has at least one entry in _secondCharacters, so no row here
                // is null. The row values are filled later, in FillSingleCharacterFastLookup.
                _lookUpTable[i] = new int[_secondCharacters[i].Length];
            }

            // Fill in A-Z to element table
            this.FillSingleCharacterFastLookup();

            return true;
        }

        /// <summary>
        /// Gets the abundances.
        /// </summary>
        public override double[][] Abundances => _abundances;

        /// <summary>
        /// Gets the chemical symbol.
        /// </summary>
        public override string[] ChemicalSymbol => _elementName;

        /// <summary>
        /// Buildsthe isotope tables. These are sorted such that it uses Pascals triangle around the first isotope (the most abundant isotope)
        /// To reduce number of results tested after sorting
        /// </summary>
        /// <param name="index">Index of the element.</param>
        /// <param name="isotopeMass">The isotope mass.</param>
        /// <param name="isotopeAbundance">The isotope abundance.</param>
        /// <returns>
        /// The number of elements
        /// </returns>
        public override int SortedIsotopeAbundances(int index, out double[] isotopeMass, out double[] isotopeAbundance)
        {
            // The sorted tables are built on first use, so they are made before they are read.
            this.EnsureSortedAbundances(index);

            isotopeMass = this.SortedMasses[index];
            // The masses and abundances are taken from the same variant, with or without zero
            // abundance isotopes, so their lengths match.
            isotopeAbundance = this.PermitZeroAbundanceIsotopes
                                   ? _sortedAbundancesWithZeros[index]
                                   : _sortedAbundances[index];

            return isotopeMass.Length;
        }

        /// <summary>
        /// Ensures the sorted abundances.
        /// </summary>
        /// <param name="index">The index.</param>
        internal void EnsureSortedAbundances(int index)
        {
            // Lazy evaluation as usually this is not used
            if (_sortedAbundances[index] == null)
            {
                // This fills the sorted, average and zero-inclusive tables for this index only.
                CreateSortedIsotopeTable(index, _abundances, _averageMasses, _sortedAbundances, _sortedMasses, _sortedAbundancesWithZeros, _sortedMassesWithZeros, Weights);
            }
        }

        /// <summary>
        /// Gets the weights.
        /// </summary>
        public override double[][] Weights => _weights;

        /// <summary>
        /// Gets the element RDB.
        /// </summary>
        public override double[] ElementRdb => _elementRdb;

        /// <summary>
        /// Gets the sorted masses.
        /// </summary>
        public override double[][] SortedMasses
        {
            get
            {
                // The mass table returned follows PermitZeroAbundanceIsotopes, so it matches
                // whichever abundance table SortedIsotopeAbundances returns.
                if (!this.PermitZeroAbundanceIsotopes)
                {
                    return _sortedMasses;
                }

                return _sortedMassesWithZeros;
            }
        }

        /// <summary>
        /// Gets the show first isotope.
        /// </summary>
        public override bool[] ShowFirstIsotope => _showFirstIsotope;

        /// <summary>
        /// Gets the first characters.
        /// </summary>
        internal override string FirstCharacters => _upperCaseFirstCharacters;

        /// <summary>
        /// Gets the single character element.
        /// </summary>
        internal override bool[] SingleCharacterElement => _singleCharacterFirstElementValid;

        /// <summary>
        /// Gets the alpha character to element.
        /// </summary>
        internal override int[] AlphaCharToElement => _alphaCharToElement;

        /// <summary>
        /// Gets the second characters.
        /// </summary>
        internal override string[] SecondCharacters => _secondCharacters;

        /// <summary>
        /// Gets the look up element.
        /// </summary>
        internal override int[][] LookUpElement => _lookUpTable;

        /// <summary>
        /// Gets the look up singe character element.
        /// </summary>
        internal override int[] LookUpSingeCharacterElement => _lookUpSingleCharacterTable;

        /// <summary>
        /// Gets the average masses.
        /// </summary>
        public override double[] AverageMasses => _averageMasses;
    }

    /// <summary>
    /// CutoffCalculator
    /// </summary>
    /// <exclude />
    internal class CutoffCalculator
    {
        /// <summary>
        /// The low limit
        /// </summary>
        private double _lowLimit;

        /// <summary>
        /// Initializes a new instance of the <see cref="CutoffCalculator" /> class.
        /// </summary>
        /// <param name="lowLimit">The low limit.</param>
        public CutoffCalculator(double lowLimit)
        {
            _lowLimit = lowLimit;
        }

        /// <summary>
        /// Gets or sets the cutoff aggression.
        /// </summary>
        public double CutoffAggression { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [strict dynamic range].
        /// </summary>
        public bool StrictDynamicRange { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use threads if needed].
        /// </summary>
        public bool MayUseThreads { get; set; }

        /// <summary>
        /// Finds the cutoff.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="totalPossible">The total possible.</param>
        /// <param name="maxIonCombinations">The maximum ion combinations.</param>
        /// <param name="lowestLimit">The lowest limit.</param>
        /// <param name="highestLimit">The highest limit.</param>
        /// <param name="maxDynamicRange">The maximum dynamic range.</param>
        /// <returns>A Tuple of long,double</returns>
        public Tuple<long, double> FindCutoff(ElementList list, double totalPossible, long maxIonCombinations, ref double lowestLimit, ref double highestLimit, double maxDynamicRange)
        {
            long results;

            bool loop;
            int count = 0;

            // An aggression below 1 is raised to 1, so each divide step below lowers the limit by
            // at least a factor of 3.
            double aggression = Math.Max(1, this.CutoffAggression);

            bool useThreads = false;
            // This loop searches for the lower abundance limit that gives close to
            // maxIonCombinations results. A count that is too low lowers the limit and raises
            // highestLimit, and a count that is too high raises lowestLimit and bisects. It stops
            // after 50 passes at most.
            do
            {
                loop = false;
                // The counter may stop at 1.5 times the target, so for a target of 1000, counting
                // stops at 1500.
                long maxCount = maxIonCombinations * 3 / 2;
                var counter = new IsotopeCounter(useThreads);
                results = counter.GetIsotopeCount(list, _lowLimit, maxCount);
                if (results > maxCount)
                {
                    results = maxCount;
                }

                count++;

                // Once the results reach 95% of everything possible, the loop stops, because
                // lowering the limit further cannot add much.
                if (results < totalPossible * 0.95)
                {
                    // if we are finding too few
                    if (results < maxIonCombinations / 1.25)
                    {
                        // and not at the max dynamic range
                        if (_lowLimit >= maxDynamicRange)
                        {
                            // update high estimate
                            if (_lowLimit < highestLimit)
                            {
                                highestLimit = _lowLimit;
                            }

                            loop = true;

                            // The further short the result is, the larger the step. A result under
                            // 9% of the total and under 1/30 of the target divides the limit by 30
                            // times the aggression.
                            if (results < totalPossible * 0.09 && results < maxIonCombinations / 30)
                            {
                                _lowLimit /= 30 * aggression;
                            }
                            else if (results < totalPossible * 0.33 && results < maxIonCombinations / 10)
                            {
                                _lowLimit /= 10 * aggression;
                            }
                            else if (results < totalPossible * 0.9 && results < maxIonCombinations / 4)
                            {
                                // Threads are allowed only for the smaller final steps, where the
                                // counts are near the target and so are the most costly.
                                useThreads = this.MayUseThreads;
                                _lowLimit /= 4 * aggression;
                            }
                            else
                            {
                                useThreads = this.MayUseThreads;
                                _lowLimit /= 3 * aggression;
                            }

                            // If not going to work, try a little higher
                            if (_lowLimit < lowestLimit)
                            {
                                _lowLimit = (highestLimit + lowestLimit) / 2;
                            }
                        }
                        else
                        {
                            // The desired number is above the max dynamic range
                            if (this.StrictDynamicRange)
                            {
                                // so run the count at the maximum dynamic range
                                _lowLimit = maxDynamicRange;
                                maxCount = maxIonCombinations * 3 / 2;
                                var strictCounter = new IsotopeCounter(useThreads);
                                results = strictCounter.GetIsotopeCount(list, _lowLimit, maxCount);
                                if (results > maxCount)
                                {
                                    results = maxCount;
                                }
                            }
                        }
                    }
                    else if (results >= maxIonCombinations)
                    {
                        // update the the low estimate
                        if (_lowLimit > lowestLimit)
                        {
                            lowestLimit = _lowLimit;
                        }

                        // Too many results raise the lower bound and bisect between the bounds.
                        _lowLimit = (lowestLimit + highestLimit) / 2;
                        loop = true;
                    }
                }
            }
            while (loop && count < 50);

            return new Tuple<long, double>(results, _lowLimit);
        }
    }

    /// <summary>
    /// Distribution
    /// </summary>
    /// <exclude />
    internal class Distribution
    {
        /// <summary>
        /// The maximum ion combinations with strings
        /// </summary>
        private const int MaxIonCombinationsWithStrings = 65000;

        /// <summary>
        /// Gets or sets the optimizations.
        /// </summary>
        public DistributionOptimizations Optimizations { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Distribution" /> class.
        /// </summary>
        public Distribution()
        {
            this.Optimizations = new DistributionOptimizations();
        }

        /// <summary>
        /// Computes the distribution.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="publisher">The publisher.</param>
        public void ComputeDistribution(ElementList root, IDistributionPublisher publisher)
        {
            if (root != null)
            {
                double largestCombinedProbability = 1;
                double totalPossible = 1;
                if (this.AnalyzeElements(root, false, ref largestCombinedProbability, ref totalPossible))
                {
                    this.CombineElementTables(root, largestCombinedProbability, totalPossible, publisher);
                }
            }
        }

        /// <summary>
        /// Mosts the abundant mass.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <returns> A double</returns>
        private static double MostAbundantMass(ElementList root)
        {
            double mostAbundantMass = 0;
            for (ElementList list = root; list != null; list = list.Next)
            {
                // Only elements with allocated tables add to the mass. Slot [0] of _masses is
                // taken as that element's most abundant combination.
                if (list._tableElementsAllocated != 0)
                {
                    mostAbundantMass += list._masses[0];
                }
            }

            return mostAbundantMass;
        }

        /// <summary>
        /// Standards the maximum ion combinations.
        /// </summary>
        /// <param name="mostAbundantMass">The most abundant mass.</param>
        /// <param name="maxIonCombinations">The maximum ion combinations.</param>
        /// <param name="massAtMax">The mass at maximum.</param>
        /// <returns>A long</returns>
        private static long StandardMaxIonCombinations(double mostAbundantMass, long maxIonCombinations, double massAtMax)
        {
            // Below massAtMax, the limit is reduced in piecewise linear bands. At or above
            // massAtMax it is left unchanged. With massAtMax 100000 and a limit of 1200000, a mass
            // of 65000 lies halfway through the top band (30000..100000) and gives 300000 + 450000
            // = 750000.
            if (mostAbundantMass < massAtMax)
            {
                // The top band runs from 30% of massAtMax up to massAtMax and scales the limit
                // from 1/4 to the full value.
                double lessThanMass4 = (3 * massAtMax) / 10;
                if (mostAbundantMass > lessThanMass4)
                {
                    maxIonCombinations = (maxIonCombinations / 4) + (long)((maxIonCombinations * 0.75) * ((mostAbundantMass - lessThanMass4) / (massAtMax - lessThanMass4)));
                }
                else
                {
                    var lessThanMass3 = massAtMax / 10;
                    var diffMass34 = lessThanMass3 * 2;
                    if (mostAbundantMass > lessThanMass3)
                    {
                        // This band runs from 10% to 30% of massAtMax and scales the limit from
                        // 1/8 to 1/4.
                        maxIonCombinations = (maxIonCombinations / 8) + (long)((maxIonCombinations / 8.0) * ((mostAbundantMass - lessThanMass3) / diffMass34));
                    }
                    else
                    {
                        // lessThanMass2 is 3% of massAtMax. This band runs from 3% to 10% and
                        // scales the limit from 1/16 to 1/8.
                        var lessThanMass2 = lessThanMass4 / 10;
                        var diffMass23 = lessThanMass3 - lessThanMass2;
                        if (mostAbundantMass > lessThanMass2)
                        {
                            maxIonCombinations = (maxIonCombinations / 16) + (long)((maxIonCombinations / 16.0) * ((mostAbundantMass - lessThanMass2) / diffMass23));
                        }
                        else
                        {
                            // This band runs from 1% of massAtMax, over a width of 2%, so it
                            // reaches about 1/16 at 3%. Below 1%, the limit is a flat 1/32.
                            var lessThanMass1 = massAtMax / 100;
                            var diffMass13 = lessThanMass1 * 2;
                            if (mostAbundantMass > lessThanMass1)
                            {
                                maxIonCombinations = (maxIonCombinations / 32) + (long)((maxIonCombinations / 32.0) * ((mostAbundantMass - lessThanMass1) / diffMass13));
                            }
                            else
                            {
                                maxIonCombinations /= 32;
                            }
                        }
                    }
                }
            }

            return maxIonCombinations;
        }

        /// <summary>
        /// Combines the element tables.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="largestCombinedProbability">The largest combined probability.</param>
        /// <param name="totalPossible">The total possible.</param>
        /// <param name="publisher">The publisher.</param>
        private void CombineElementTables(ElementList root, double largestCombinedProbability, double totalPossible, IDistributionPublisher publisher)
        {
            double mostAbundantMass = MostAbundantMass(root);
            long maxIonCombinations = this.CalculateResultLimits(false, totalPossible, mostAbundantMass);

            var compound = new CompoundDistribution
                               {
                                   DynamicRangeLimit = this.Optimizations.DynamicRangeLimit,
                                   CutoffAggression = this.Optimizations.CutoffAggression,
                                   StrictDynamicRange = this.Optimizations.StrictDynamicRange,
                                   MayUseThreads = this.Optimizations.MayUseThreads,
                                   MergeIsotopesAtSimilarMass = this.Optimizations.FilterElementIsotopesAtSameMass,
                                   IncludeMonisotopicPeak = this.Optimizations.IncludeMonisotopicPeak,
                                   IsotopeMergeTolerance = this.Optimizations.IsotopeMergeTolerance
                               };

            // This overload sends its peaks to the publisher as they are made, instead of
            // returning an array.
            compound.CombineElements(root, totalPossible, largestCombinedProbability, maxIonCombinations, publisher);
        }

        /// <summary>
        /// Computes the distribution.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="descriptionsNeeded">if set to <c>true</c> [descriptions needed].</param>
        /// <returns>A DistributionResult</returns>
        public DistributionResult ComputeDistribution(ElementList root, bool descriptionsNeeded)
        {
            if (root != null)
            {
                double largestCombinedProbability = 1;
                double totalPossible = 1;
                if (this.AnalyzeElements(root, descriptionsNeeded, ref largestCombinedProbability, ref totalPossible))
                {
                    return this.CombineElementTables(root, descriptionsNeeded, largestCombinedProbability, totalPossible);
                }
            }

            // A null root, or a failed analysis, gives an empty result with zero ions and no scan.
            return new DistributionResult { NumberOfIonsCalculated = 0 };
        }

        /// <summary>
        /// Combines the element tables.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="descriptionsNeeded">if set to <c>true</c> [descriptions needed].</param>
        /// <param name="largestCombinedProbability">The largest combined probability.</param>
        /// <param name="totalPossible">The total possible.</param>
        /// <returns>A DistributionResult</returns>
        private DistributionResult CombineElementTables(ElementList root, bool descriptionsNeeded, double largestCombinedProbability, double totalPossible)
        {
            double mostAbundantMass = MostAbundantMass(root);
            long maxIonCombinations = this.CalculateResultLimits(descriptionsNeeded, totalPossible, mostAbundantMass);

            var compound = new CompoundDistribution
                               {
                                   DynamicRangeLimit = this.Optimizations.DynamicRangeLimit,
                                   CutoffAggression = this.Optimizations.CutoffAggression,
                                   StrictDynamicRange = this.Optimizations.StrictDynamicRange,
                                   MayUseThreads = this.Optimizations.MayUseThreads,
                                   MergeIsotopesAtSimilarMass = this.Optimizations.FilterElementIsotopesAtSameMass,
                                   IsotopeMergeTolerance = this.Optimizations.IsotopeMergeTolerance
                               };

            long numberOfIonsCalculated;
            SimulationResult[] result = compound.CombineElements(root, descriptionsNeeded, totalPossible, largestCombinedProbability, maxIonCombinations, out numberOfIonsCalculated);

            return new DistributionResult { Scan = result, NumberOfIonsCalculated = numberOfIonsCalculated };
        }

        /// <summary>
        /// Analyzes the elements.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="descriptionsNeeded">if set to <c>true</c> [descriptions needed].</param>
        /// <param name="largestCombinedProbability">The largest combined probability.</param>
        /// <param name="totalPossible">The total possible.</param>
        /// <returns>A bool</returns>
        private bool AnalyzeElements(ElementList root, bool descriptionsNeeded, ref double largestCombinedProbability, ref double totalPossible)
        {
            var analyze = new ElementDistribution
                              {
                                  PowerSeriesOptimization = this.Optimizations.ElementIsotopePowerSeriesOptimization,
                                  UseCutoffTable = this.Optimizations.ElementIsotopeCutoffTableOptimization,
                                  KeepAbundancesInCutoff = this.Optimizations.ElementIsotopeCutoffKeepAbundances,
                                  MaxIsotopeDynamicRange = this.Optimizations.DynamicRangeLimit
                              };

            // The absolute cutoff is only passed on when it is positive and below 1e-50. Otherwise
            // ElementDistribution keeps its own default.
            if (this.Optimizations.AbsoluteCutoff > 0 && this.Optimizations.AbsoluteCutoff < 1e-50)
            {
                analyze.AbsoluteCutoff = this.Optimizations.AbsoluteCutoff;
            }

            return analyze.CreateElementDistributions(root, descriptionsNeeded, ref totalPossible, ref largestCombinedProbability);
        }

        /// <summary>
        /// Calculates the result limits.
        /// </summary>
        /// <param name="descriptionsNeeded">if set to <c>true</c> [descriptions needed].</param>
        /// <param name="totalPossible">The total possible.</param>
        /// <param name="mostAbundantMass">The most abundant mass.</param>
        /// <returns>A long</returns>
        private long CalculateResultLimits(bool descriptionsNeeded, double totalPossible, double mostAbundantMass)
        {
            // calculate the maximum result limits
            long maxIonCombinations;
            // Results with text descriptions have a fixed cap of 65000. Below mass 10000 it falls
            // linearly, down to 13000 at mass 1000 and below. For example, mass 5500 gives 13000 +
            // 52000 * 0.5 = 39000.
            if (descriptionsNeeded)
            {
                //  low mass with high abundance will result in too many ion combinations
                maxIonCombinations = MaxIonCombinationsWithStrings;
                if (mostAbundantMass < 10000)
                {
                    if (mostAbundantMass > 1000)
                    {
                        maxIonCombinations = (maxIonCombinations / 5) + (long)((maxIonCombinations * 0.8) * ((mostAbundantMass - 1000) / 9000));
                    }
                    else
                    {
                        maxIonCombinations /= 5;
                    }
                }
            }
            else
            {
                // maximum number of peaks that may be computed.
                maxIonCombinations = this.Optimizations.MaxPatternPeaks;

                // As the mass increases, fewer of these results will be distinguishable so reduce the maximum to progressively lower values.
                maxIonCombinations = StandardMaxIonCombinations(mostAbundantMass, maxIonCombinations, this.Optimizations.ComputeFewerIonsBelowMass);
            }

            // if we throw away less than 10% don't bother cutting off the results
            if (totalPossible < maxIonCombinations - 10)
            {
                maxIonCombinations = (long)totalPossible + 5;
            }

            return maxIonCombinations;
        }
    }

    /// <summary>
    /// DistributionOptimizations
    /// </summary>
    /// <exclude />
    [Serializable]
    public class DistributionOptimizations
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DistributionOptimizations" /> class.
        /// </summary>
        public DistributionOptimizations()
        {
            // The defaults are: full limits from mass 100000, up to 1200000 peaks, a dynamic range
            // of 1e9 and a merge tolerance of 80. Other options start at their zero or false
            // defaults.
            this.ComputeFewerIonsBelowMass = 100000;
            this.MaxPatternPeaks = 1200000;
            this.DynamicRangeLimit = 1e9;
            this.IsotopeMergeTolerance = 80.0;
        }

        /// <summary>
        /// Gets or sets the dynamic range limit.
        /// </summary>
        public double DynamicRangeLimit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [filter element isotopes at same mass].
        /// </summary>
        public bool FilterElementIsotopesAtSameMass { get; set; }

        /// <summary>
        /// Gets or sets the isotope merge tolerance.
        /// </summary>
        public double IsotopeMergeTolerance { get; set; }

        /// <summary>
        /// Gets or sets the element isotope power series optimization.
        /// </summary>
        public int ElementIsotopePowerSeriesOptimization { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [element isotope cutoff table optimization].
        /// </summary>
        public bool ElementIsotopeCutoffTableOptimization { get; set; }

        /// <summary>
        /// Gets or sets the element isotope cutoff keep abundances.
        /// </summary>
        public int ElementIsotopeCutoffKeepAbundances { get; set; }

        /// <summary>
        /// Gets or sets the cutoff aggression.
        /// </summary>
        public double CutoffAggression { get; set; }

        /// <summary>
        /// Gets or sets the compute fewer ions below mass.
        /// </summary>
        public double ComputeFewerIonsBelowMass { get; set; }

        /// <summary>
        /// Gets or sets the maximum pattern peaks.
        /// </summary>
        public long MaxPatternPeaks { get; set; }

        /// <summary>
        /// Gets or sets the absolute cutoff.
        /// </summary>
        public double AbsoluteCutoff { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [strict dynamic range].
        /// </summary>
        public bool StrictDynamicRange { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use threads if beneficial].
        /// </summary>
        public bool MayUseThreads { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [include monisotopic peak].
        /// </summary>
        public bool IncludeMonisotopicPeak { get; set; }
    }

    /// <summary>
    /// DistributionResult
    /// </summary>
    /// <exclude />
    internal class DistributionResult
    {
        /// <summary>
        /// Gets or sets the number of ions calculated.
        /// </summary>
        public long NumberOfIonsCalculated { get; set; }

        /// <summary>
        /// Gets or sets the scan.
        /// </summary>
        public SimulationResult[] Scan { get; set; }
    }

    /// <summary>
    /// Defines an element. An element consists of an isotope abundance table
    /// </summary>
    /// <exclude />
    public class ElementList
    {
        /// <summary>
        /// The abundances
        /// </summary>
        internal double[] _abundances;

        /// <summary>
        /// The index
        /// </summary>
        internal int _index;

        /// <summary>
        /// The isotope abundances
        /// </summary>
        internal double[] _isotopeAbundances;

        /// <summary>
        /// The isotope masses
        /// </summary>
        internal double[] _isotopeMasses;

        /// <summary>
        /// The masses
        /// </summary>
        internal double[] _masses;

        /// <summary>
        /// The number of isotopes
        /// </summary>
        internal int _numberOfIsotopes;

        /// <summary>
        /// The table elements allocated
        /// </summary>
        internal int _tableElementsAllocated;

        /// <summary>
        /// The real isotope
        /// </summary>
        private int _realIsotope;

        /// <summary>
        /// The data source
        /// </summary>
        private readonly IElementTable _myElements;

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementList" /> class.
        /// </summary>
        /// <param name="old">The old.</param>
        public ElementList(ElementList old)
        {
            // A null source leaves every field at its default, including a null element table.
            if (old != null)
            {
                this.CopyFrom(old);
                // The element table is shared, not copied, and CopyFrom does not copy Next,
                // SharedData or Simulated.
                _myElements = old._myElements;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementList" /> class.
        /// </summary>
        /// <param name="abundanceData">The abundance data.</param>
        /// <exception cref="System.ArgumentException">Must have abundance data</exception>
        public ElementList(IElementTable abundanceData)
        {
            if (abundanceData == null)
            {
                throw new ArgumentException(Resources.NullAbundanceData);
            }

            _myElements = abundanceData;

            // _index is still 0 here, so this reads the average mass of element 0. The sorted
            // average table may still be empty at this point.
            this.AverageAtomicMass = _myElements.AverageMasses[_index];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementList" /> class.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="elementIndex">Index of the element.</param>
        /// <param name="quantity">The quantity.</param>
        internal ElementList(IElementTable elements, int elementIndex, int quantity)
        {
            _myElements = elements;
            _index = elementIndex;
            this.Quantity = quantity;
            // This uses the sorted isotope order, so index 0 is the first isotope of the sorted
            // table rather than of the input order.
            _numberOfIsotopes = elements.SortedIsotopeAbundances(_index, out _isotopeMasses, out _isotopeAbundances);

            this.IsotopeMnemonic = _myElements.ChemicalSymbol[elementIndex];

            this.AverageAtomicMass = elements.AverageMasses[elementIndex];
        }

        /// <summary>
        /// Gets the average atomic mass.
        /// </summary>
        public double AverageAtomicMass { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [fixed isotope].
        /// </summary>
        public bool FixedIsotope { get; private set; }

        /// <summary>
        /// Gets the isotope mnemonic.
        /// </summary>
        public string IsotopeMnemonic { get; private set; }

        /// <summary>
        /// Gets the isotope nominal mass.
        /// </summary>
        public int IsotopeNominalMass => (int)Math.Truncate(this.AverageAtomicMass + 0.5d);

        /// <summary>
        /// Gets the key.
        /// </summary>
        public string Key
        {
            get
            {
                if (this.FixedIsotope)
                {
                    // A fixed isotope key carries its rounded mass, so "[13]C2" and "C2" stay
                    // distinct.
                    int mass = (int)(_isotopeMasses[0] + 0.5d);
                    return "[" + mass + "]" + this.IsotopeMnemonic + this.Quantity;
                }
                else
                {
                    // The 40 character buffer holds the symbol plus the decimal quantity.
                    var arr = new char[40];
                    int i = 0;
                    for (; i < this.IsotopeMnemonic.Length; i++)
                    {
                        arr[i] = this.IsotopeMnemonic[i];
                    }

                    // Itoa base 10.
                    int value = this.Quantity;
                    int index;
                    do
                    {
                        // The digits are written least significant first, so a quantity of 12
                        // comes out as "21" after the symbol. A negative quantity gives characters
                        // that are not digits.
                        arr[i++] = (char)((value % 10) + '0');
                        index = value / 10;
                        value = index;
                    }
                    while (index != 0);

                    return new string(arr, 0, i);
                }
            }
        }

        /// <summary>
        /// Gets the monoisotopic mass.
        /// </summary>
        public double MonoisotopicMass
        {
            get
            {
                double result = 0;
                for (ElementList list = this; list != null; list = list.Next)
                {
                    // Isotope 0 of each sorted table is used, so this sum covers the whole chain
                    // from this node onward.
                    result += list.Quantity * list.GetIsotopeMass(0);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the monoisotopic peak.
        /// </summary>
        public PatternPoint MonoisotopicPeak
        {
            get
            {
                double mass = 0;
                double abundance = 1;
                for (ElementList list = this; list != null; list = list.Next)
                {
                    mass += list.Quantity * list.GetIsotopeMass(0);
                    // The abundance is the product of each first isotope abundance raised to its
                    // count. For example, 0.99 raised to 10 gives about 0.904.
                    abundance *= Math.Pow(list.GetIsotopeAbundance(0), list.Quantity);
                }

                return new PatternPoint { Mass = mass, Abundance = abundance };
            }
        }

        /// <summary>
        /// Gets the next.
        /// </summary>
        public ElementList Next { get; internal set; }

        /// <summary>
        /// Gets the number of isotopes.
        /// </summary>
        public int NumberOfIsotopes => _numberOfIsotopes;

        /// <summary>
        /// Gets the quantity.
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// Gets the count.
        /// </summary>
        internal int Count
        {
            get
            {
                ElementList next = this;
                int count = 0;

                for (; next != null; next = next.Next)
                {
                    count++;
                }

                return count;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [shared data].
        /// </summary>
        internal bool SharedData { get; set; }

        /// <summary>
        /// Gets or sets the simulated.
        /// </summary>
        internal List<SimulatedIsotope>[] Simulated { get; set; }

        /// <summary>
        /// Creates the isotope of element.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="elementIndex">Index of the element.</param>
        /// <param name="isotopeNominalMass">The isotope nominal mass.</param>
        /// <returns>A bool</returns>
        /// <exception cref="System.ArgumentException">Must have an element data</exception>
        public bool CreateIsotopeOfElement(IElementTable elements, int elementIndex, int isotopeNominalMass)
        {
            if (elements == null)
            {
                throw new ArgumentException(Resources.NullElements);
            }

            _index = elementIndex;
            // The symbol comes from the table given at construction, not from the elements
            // argument. That argument is only null-checked.
            this.IsotopeMnemonic = _myElements.ChemicalSymbol[elementIndex];

            _numberOfIsotopes = 1;

            // calculate isotopes
            double[] masses;
            int count;
            double[] ignoreAbundances;
            _myElements.SortedIsotopeAbundances(_index, out masses, out ignoreAbundances);
            count = masses.Length;

            for (int i = 0; i < count; i++)
            {
                // Masses are truncated after adding 0.2, so 12.9 and above counts as 13, and a
                // mass of 13.85 still matches 13. Only the first match is used.
                if (isotopeNominalMass == (int)(masses[i] + 0.2))
                {
                    _isotopeMasses = new double[1];
                    _isotopeMasses[0] = masses[i];
                    this.AverageAtomicMass = masses[i];
                    // The position in the sorted table is kept, so that RealIsotope maps the
                    // single slot back to it.
                    _realIsotope = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the abundance of an isotope.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>A double</returns>
        public double GetIsotopeAbundance(int index)
        {
            return _isotopeAbundances[index];
        }

        /// <summary>
        /// Gets the mass of an isotope.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>A double</returns>
        public double GetIsotopeMass(int index)
        {
            return _isotopeMasses[index];
        }

        /// <summary>
        /// Initializes the specified quantity.
        /// </summary>
        /// <param name="quantity">The quantity.</param>
        /// <param name="singleIsotope">if set to <c>true</c> [single isotope].</param>
        public void Initialize(int quantity, bool singleIsotope)
        {
            this.Next = null;
            this.Quantity = quantity;

            _tableElementsAllocated = 0;

            _masses = null;
            _abundances = null;

            this.FixedIsotope = singleIsotope;
            if (this.FixedIsotope)
            {
                // A fixed isotope has one abundance of 1.0. Its mass and number of isotopes come
                // from CreateIsotopeOfElement, which should run first.
                _isotopeAbundances = new double[1];
                _isotopeAbundances[0] = 1.0d;
            }
            else
            {
                _numberOfIsotopes = _myElements.SortedIsotopeAbundances(_index, out _isotopeMasses, out _isotopeAbundances);
            }
        }

        /// <summary>
        /// Realsotopes the specified isotope number.
        /// </summary>
        /// <param name="isotopeNumber">The isotope number.</param>
        /// <returns>An int</returns>
        public int RealIsotope(int isotopeNumber)
        {
            if (this.FixedIsotope)
            {
                return _realIsotope;
            }

            return isotopeNumber;
        }

        /// <summary>
        /// Whether this objects contents are the same as other object
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// <c>true</c> if the contents are the same, <c>false</c> otherwise.
        /// </returns>
        /// <exception cref="System.ArgumentException">Null element list</exception>
        public bool Same(ElementList other)
        {
            if (other == null)
            {
                throw new ArgumentException(Resources.NullElementList);
            }

            // Lists match when they share an element index and are either both unfixed or both
            // fixed, with average masses within 0.1.
            return _index == other._index
                            && ((!other.FixedIsotope && !this.FixedIsotope)
                                || (other.FixedIsotope && this.FixedIsotope
                                    && Math.Abs(this.AverageAtomicMass - other.AverageAtomicMass) < 0.1));
        }

        /// <summary>
        /// Calculates the stats.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="charge">The charge.</param>
        /// <param name="averageIsotope">The average isotope.</param>
        /// <param name="largestIsotope">The o largest isotope.</param>
        /// <returns> A string</returns>
        internal static string CalculateStats(ElementList elements, int charge, out double averageIsotope, out double largestIsotope)
        {
            // Each unit of positive charge removes one electron mass of 0.0005484, so charge +2
            // starts from -0.0010968.
            averageIsotope = -charge * 0.0005484;
            largestIsotope = -charge * 0.0005484;
            var sb = new StringBuilder();
            for (; elements != null; elements = elements.Next)
            {
                // Nodes without isotope masses are skipped entirely, both from the text and from
                // the sums.
                if (elements._isotopeMasses != null)
                {
                    if (sb.Length != 0)
                    {
                        sb.Append(" ");
                    }

                    averageIsotope += elements.AverageAtomicMass * elements.Quantity;
                    largestIsotope += elements._isotopeMasses[0] * elements.Quantity;

                    // Note sure why, but mono isotopic masses actually only have isotopic precision
                    // so use the displayed precision
                    if (elements.FixedIsotope)
                    {
                        int mass = (int)(elements._isotopeMasses[0] + 0.5d);
                        sb.Append("[" + mass + "]");
                    }

                    sb.Append(elements.IsotopeMnemonic);

                    // A quantity of 1 is left out of the formula text, so it reads "CH4" rather
                    // than "C1H4".
                    if (elements.Quantity > 1)
                    {
                        sb.Append(elements.Quantity);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Calculates the stats fast.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="charge">The charge.</param>
        /// <param name="averageIsotope">The average isotope.</param>
        /// <param name="largestIsotope">The largest isotope.</param>
        internal static void CalculateStatsFast(ElementList elements, int charge, out double averageIsotope, out double largestIsotope)
        {
            averageIsotope = -charge * 0.0005484;
            largestIsotope = -charge * 0.0005484;
            for (; elements != null; elements = elements.Next)
            {
                if (elements._isotopeMasses != null)
                {
                    averageIsotope += elements.AverageAtomicMass * elements.Quantity;
                    largestIsotope += elements._isotopeMasses[0] * elements.Quantity;
                }
            }
        }

        /// <summary>
        /// Finds the minimum maximum.
        /// </summary>
        /// <param name="numbers">The numbers.</param>
        /// <param name="filled">The number of members filled.</param>
        /// <returns>A Tuple of minimum, maximum, or null when nothing is filled</returns>
        internal static Tuple<double, double> FindMinMax(double[] numbers, int filled)
        {
            // Zero filled entries give null so callers can skip this element. The scan leaves out
            // slot 0, because the minimum and maximum start from it.
            if (filled == 0)
            {
                return null;
            }

            double minimum = numbers[0];
            double maximum = numbers[0];

            for (int j = filled - 1; j > 0; j--)
            {
                if (numbers[j] > maximum)
                {
                    maximum = numbers[j];
                }

                if (numbers[j] < minimum)
                {
                    minimum = numbers[j];
                }
            }

            return new Tuple<double, double>(minimum, maximum);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        internal void Clear()
        {
            this.Next = null;
            this.AverageAtomicMass = 0;
            this.IsotopeMnemonic = null;
            // -1 marks that no element is chosen. The table reference is kept, so the node can be
            // reused with SetToElement.
            _index = -1;
            this.Quantity = 1;
            _numberOfIsotopes = 0;
            _isotopeAbundances = null;
            _isotopeMasses = null;
            _tableElementsAllocated = 0;
            _masses = null;
            _abundances = null;

            this.FixedIsotope = false;
        }

        /// <summary>
        /// Copies from.
        /// </summary>
        /// <param name="old">The old.</param>
        internal void CopyFrom(ElementList old)
        {
            this.AverageAtomicMass = old.AverageAtomicMass;
            this.IsotopeMnemonic = old.IsotopeMnemonic;
            _index = old._index;
            this.Quantity = old.Quantity;
            _numberOfIsotopes = old._numberOfIsotopes;
            // The arrays are shared by reference, so changing them in one list also changes them
            // in the other.
            _isotopeMasses = old._isotopeMasses;
            _isotopeAbundances = old._isotopeAbundances;
            _tableElementsAllocated = old._tableElementsAllocated;
            _masses = old._masses;
            _abundances = old._abundances;

            this.FixedIsotope = old.FixedIsotope;
        }

        /// <summary>
        /// Finds the minimum and maximum of an array.
        /// </summary>
        /// <returns>
        /// A Tuple of double,double
        /// </returns>
        internal Tuple<double, double> FindMinMax()
        {
            bool first = true;
            double min = 0;
            double max = 0;
            for (ElementList next = this; next != null; next = next.Next)
            {
                var minmax = FindMinMax(next._masses, next._tableElementsAllocated);
                if (minmax != null)
                {
                    if (first)
                    {
                        first = false;
                        min = minmax.Item1;
                        max = minmax.Item2;
                    }
                    else
                    {
                        // The sum of each node's smallest and largest mass bounds the mass range
                        // of any combination. Nodes with no tables add nothing.
                        min += minmax.Item1;
                        max += minmax.Item2;
                    }
                }
            }

            return new Tuple<double, double>(min, max);
        }

        /// <summary>
        /// Generates the isotope abundances.
        /// </summary>
        /// <returns>A int</returns>
        internal int GenerateIsotopeAbundances()
        {
            return _myElements.SortedIsotopeAbundances(_index, out _isotopeMasses, out _isotopeAbundances);
        }

        /// <summary>
        /// Sets to element.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="i">The i.</param>
        internal void SetToElement(IElementTable elements, int i)
        {
            _index = i;
            _numberOfIsotopes = elements.SortedIsotopeAbundances(_index, out _isotopeMasses, out _isotopeAbundances);
            // The symbol is read from this node's own table, while the isotopes and average mass
            // come from the elements argument, so both should be the same table.
            this.IsotopeMnemonic = _myElements.ChemicalSymbol[i];

            this.AverageAtomicMass = elements.AverageMasses[_index];
        }

        /// <summary>
        /// Converts to array.
        /// </summary>
        /// <returns>An array of ElementList objects</returns>
        internal ElementList[] ToArray()
        {
            var array = new ElementList[this.Count];
            int i = 0;
            ElementList next = this;
            for (; next != null; next = next.Next)
            {
                array[i++] = next;
            }

            return array;
        }
    }
}
