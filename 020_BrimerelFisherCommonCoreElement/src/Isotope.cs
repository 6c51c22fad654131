namespace BrimerelFisher.CommonCore.Element
{
    using System;

    using Data;

    /// <summary>
    /// This is the less expensive form of Isotope, meant to be used
    /// in Formula.  This has the scanning limits of the element, but has none of the extra identifying
    /// the  ExtendedListElementis, like Charge State, which is stored in Formula.  This is a leaner object, and
    /// the expense of being incomplete when not hooked to the ExtendedListMolecule it is expected to be a part of.
    /// </summary>
    [Serializable]
    public class Isotope
    {
        /// <summary>
        /// Nominal Mass String, different from atomicMassString
        /// </summary>
        private readonly string _nominalMassString;

        /// <summary>
        /// does this Isotope have a Nominal Mass String
        /// </summary>
        private readonly bool _hasNominalMassString;

        /// <summary>
        /// This uses the absolute set of limits as its range, it would be easy enough
        ///  to model this class off of the more expensive ISotope class that contains all the information and only
        /// use this data sctructure for scanning.  But since the wasted space is minimal, I left it alone.
        /// </summary>
        private readonly string _symbol;

        /// <summary>
        /// The Double bond Equivalence of this element
        /// </summary>
        private readonly double _dbEquiv;

        /// <summary>
        /// The nominal mass of the isotope
        /// </summary>
        private readonly int _nominalMass;

        /// <summary>
        /// be able to operate on a percentage
        /// </summary>
        private bool _relativeLimitsUsed;

        /// <summary>
        /// The mass of the isotope
        /// </summary>
        private double _mass;

        /// <summary>
        /// The minimum of the acceptable range.
        /// </summary>
        private int _minimum;

        /// <summary>
        /// The minimum allowable percentage
        /// </summary>
        private double _percentLimitLow;

        /// <summary>
        /// The minimum allowable percentage
        /// </summary>
        private double _percentLimitHigh;

        /// <summary>
        /// The maximum of the acceptable range.
        /// </summary>
        private int _maximum;

        /// <summary>
        /// This is for the benefit of scans that want to use this class, but for legacy reasons
        /// don't access them as identifyed by class pointer.  By setting them free, they are marked for
        /// deletion and the respective objects themselves can be deleted when they are the proper enclosing element
        /// or molecule is deleted.
        /// </summary>
        internal bool _free;

        /// <summary>
        /// Lower limit applied to calculation
        /// </summary>
        private int _isotopeLowLimit;

        /// <summary>
        /// Upper limit applied to calculation
        /// </summary>
        private int _isotopeHighLimit;

        /// <summary>
        /// Gets a value indicating whether the element limits are absolute or relative
        /// </summary>
        public bool RelativeLimitsUsed
        {
            get { return _relativeLimitsUsed; }
            set { _relativeLimitsUsed = value; }
        }

        /// <summary>
        /// Gets the DoubleBondEquivalent of the Isotope.
        /// </summary>
        public double DoubleBondEquiv
        {
            get { return _dbEquiv; }
        }

        /// <summary>
        /// Gets the mass of the isotope.
        /// </summary>
        public double Mass
        {
            get { return _mass; }
            internal set { _mass = value; }
        }

        /// <summary>
        /// Gets the nominal mass of the given isotope.
        /// </summary>
        public int NominalMass
        {
            get { return _nominalMass; }
        }

        /// <summary>
        /// Gets or sets the minimum number of the element for calculations
        /// </summary>
        public int Min
        {
            get { return _minimum; }
            set { _minimum = value; }
        }

        /// <summary>
        /// Gets or sets the minimum number of the element for calculations
        /// </summary>
        public double PercentLimitLow
        {
            get { return _percentLimitLow; }
            set { _percentLimitLow = value; }
        }

        /// <summary>
        /// Gets or sets the minimum number of the element for calculations
        /// </summary>
        public double PercentLimitHigh
        {
            get { return _percentLimitHigh; }
            set { _percentLimitHigh = value; }
        }

        /// <summary>
        /// Gets or sets the minimum number of the element for calculations
        /// </summary>
        public int Max
        {
            get { return _maximum; }
            set { _maximum = value; }
        }

        /// <summary>
        /// Gets the symbol of the isotope.
        /// </summary>
        public string Symbol
        {
            get { return _symbol; }
        }

        /// <summary>
        /// Initializes a new instance of the Isotope class.
        /// </summary>
        public Isotope()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Isotope class.
        /// Isotopes can only be created from this class when there is a range specified.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="element">The element.</param>
        /// <param name="isotope">The isotope.</param>
        /// <param name="min">The minimum number of this isotope that can be in a formula.</param>
        /// <param name="max">The maximum number of this isotope that can be in a formula.</param>
        private Isotope(IElementTable elements, int element, int isotope, int min, int max)
        {
            this.RelativeLimitsUsed = false;
            _dbEquiv = elements.ElementRdb[element];
            // Weights[element] keeps its isotope count at slot 0 and masses from slot 1, so
            // isotope k is stored at k+1.
            _mass = elements.Weights[element][isotope + 1];
            _nominalMass = (int)Math.Round(_mass);
            _minimum = min;
            _maximum = max;
            // Slot 1 is taken as the first listed isotope; its nominal mass decides whether the
            // bracketed name is shown.
            int monoIsotopeMass = (int)Math.Round(elements.Weights[element][1]);
            _symbol = elements.ChemicalSymbol[element];
            _nominalMassString = CreateNominalMassString(monoIsotopeMass);
            _hasNominalMassString = _nominalMassString.Length > 0;
        }

        /// <summary>
        /// Gets a value indicating whether the nominal mass name of the isotope should be displayed on UI.
        /// </summary>
        internal bool HasNominalMassString
        {
            get { return _hasNominalMassString; }
        }

        /// <summary>
        /// Gets the nominal mass name of the isotope.
        /// </summary>
        internal string NominalMassString
        {
            get { return _nominalMassString; }
        }

        /// <summary>
        /// Gets the IsotopeLowLimit
        /// </summary>
        internal int IsotopeLowLimit
        {
            get { return _isotopeLowLimit; }
        }

        /// <summary>
        /// Gets the IsotopeHighLimit
        /// </summary>
        internal int IsotopeHighLimit
        {
            get { return _isotopeHighLimit; }
        }

        /// <summary>
        /// Creates the nominal mass name
        /// </summary>
        /// <param name="firstIsotopeNominalMass"> The nominal mass of the most abundant isotope</param>
        /// <returns>The nominal mass name</returns>
        internal string CreateNominalMassString(int firstIsotopeNominalMass)
        {
            char[] nominalMassChars = new char[30];
            char[] reverseAtoms = new char[10];
            int index = 0;
            // shows every isotope nominal name except virtual isotopes.
            // [D,T] Heavy hydrogens are not shown, too.
            bool showNominalMassName = true;
            // Hiding applies only to an element's first isotope when its nominal mass is covered
            // by the table; every other isotope always gets a bracketed name.
            if (_nominalMass == firstIsotopeNominalMass && firstIsotopeNominalMass < _elementHasIsotopeShown.Length)
            {
                showNominalMassName = _elementHasIsotopeShown[firstIsotopeNominalMass];
            }

            if (showNominalMassName)
            {
                nominalMassChars[index++] = '[';
                int atomsInReverse = 0;
                int temp = _nominalMass;

                do
                {
                    // This collects the decimal digits lowest first. For example, 79 gives {9,7}
                    // and the string becomes "[79]".
                    reverseAtoms[atomsInReverse++] = (char)( temp % 10 );
                    temp /= 10;
                }
                while (temp != 0);

                for (int i = 0; i < atomsInReverse; ++i)
                {
                    nominalMassChars[( index + atomsInReverse ) - 1 - i] = (char)( reverseAtoms[i] + '0' );
                }

                index += atomsInReverse;
                nominalMassChars[index++] = ']';
                return new string(nominalMassChars, 0, index);
            }
            return string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Isotope"/> class.
        /// Isotopes can only be created from this class when there is a range specified.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="element">The element.</param>
        /// <param name="isotope">The isotope.</param>
        /// <param name="min">The minimum percentage of this isotope that can be in a formula.</param>
        /// <param name="max">The maximum percentage of this isotope that can be in a formula.</param>
        private Isotope(IElementTable elements, int element, int isotope, double min, double max)
        {
            this.RelativeLimitsUsed = true;
            _dbEquiv = elements.ElementRdb[element];
            _mass = elements.Weights[element][isotope + 1];
            _nominalMass = (int)Math.Round(_mass);
            _percentLimitLow = min;
            _percentLimitHigh = max;
            _symbol = elements.ChemicalSymbol[element];
            int monoIsotopeNominalMass = (int)Math.Round(elements.Weights[element][1]);
            _nominalMassString = CreateNominalMassString(monoIsotopeNominalMass);
            _hasNominalMassString = _nominalMassString.Length > 0;
        }

        /// <summary>
        /// Initializes a new instance of the Isotope class.
        /// </summary>
        /// <param name="from">The from.</param>
        public Isotope(Isotope from)
        {
            // No empty memory copy
            if (from != null)
            {
                // _free and the cached limits are not copied; the copy starts with zero limits
                // until InitializeIsotopeLimits runs.
                _dbEquiv = from._dbEquiv;
                _mass = from._mass;
                _nominalMass = from._nominalMass;
                _relativeLimitsUsed = from._relativeLimitsUsed;
                _percentLimitLow = from._percentLimitLow;
                _percentLimitHigh = from._percentLimitHigh;
                _maximum = from._maximum;
                _minimum = from._minimum;
                _symbol = from._symbol;
                _nominalMassString = from._nominalMassString;
                _hasNominalMassString = from._hasNominalMassString;
            }
        }

        /// <summary>
        /// Searches a given Isotope pool for a given Isotope.
        /// </summary>
        /// <param name="elements">The isotope pool to search</param>
        /// <param name="symbol">The element symbol to look for.</param>
        /// <param name="nominalMass">The isotope nominal mass to look for.</param>
        /// <param name="min">The minimum value of the isotope range to add.</param>
        /// <param name="max">The maximum value of the isotope range to add.</param>
        /// <returns>The copy of the found isotope or NULL.</returns>
        public static Isotope FromSymbol(IElementTable elements, string symbol, int nominalMass, int min, int max)
        {
            if (elements == null)
            {
                return null;
            }

            if (symbol == null)
            {
                return null;
            }

            for (int element = 0; element < elements.ChemicalSymbol.Length; element++)
            {
                if (symbol.Equals(elements.ChemicalSymbol[element]))
                {
                    // A nominal mass of 0 picks the first listed isotope.
                    if (nominalMass == 0)
                    {
                        return new Isotope(elements, element, 0, min, max);
                    }
                    int lastIsotope = (int)elements.Weights[element][0];
                    for (int isotope = 1; isotope <= lastIsotope; isotope++)
                    {
                        // The match is on the rounded mass. The isotope index is passed as
                        // isotope-1 because the constructor adds 1 back.
                        if ((int)Math.Round(elements.Weights[element][isotope]) == nominalMass)
                        {
                            return new Isotope(elements, element, isotope - 1, min, max);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Searches a given Isotope pool for a given Isotope.
        /// </summary>
        /// <param name="elements">The isotope pool to search.</param>
        /// <param name="symbol">The element symbol to look for.</param>
        /// <param name="nominalMass">The isotope symbol to look for.</param>
        /// <param name="min">The minimum value of the isotope range to add.</param>
        /// <param name="max">The maximum value of the isotope range to add.</param>
        /// <returns>The copy of the found isotope or NULL.</returns>
        public static Isotope FromSymbol(IElementTable elements, string symbol, int nominalMass, double min, double max)
        {
            if (elements == null)
            {
                return null;
            }

            if (symbol == null)
            {
                return null;
            }

            for (int element = 0; element < elements.ChemicalSymbol.Length; element++)
            {
                if (symbol.Equals(elements.ChemicalSymbol[element]))
                {
                    if (nominalMass == 0)
                    {
                        return new Isotope(elements, element, 0, min, max);
                    }
                    int lastIsotope = (int)elements.Weights[element][0];
                    for (int isotope = 1; isotope <= lastIsotope; isotope++)
                    {
                        if ((int)Math.Round(elements.Weights[element][isotope]) == nominalMass)
                        {
                            return new Isotope(elements, element, isotope - 1, min, max);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Determines if two isotopes are the same.
        /// </summary>
        /// <param name="left">Left hand side of equal sign.</param>
        /// <param name="right">Right hand side of equal sign.</param>
        /// <returns>
        /// True if the isotopes are the same.
        /// </returns>
        public static bool operator ==(Isotope left, Isotope right)
        {
            // short circuit away most common possibility
            if (ReferenceEquals(left, null))
            {
                if (ReferenceEquals(right, null))
                {
                    return true;
                }

                return false;
            }

            if (ReferenceEquals(right, null))
            {
                return false;
            }

            // Identity is the symbol plus the nominal mass only; mass limits and exact mass do not
            // affect equality.
            return left._symbol == right._symbol && left._nominalMass == right._nominalMass;
        }

        /// <summary>
        /// Determines if two isotopes are not the same.
        /// </summary>
        /// <param name="left">Left hand side of not-equal sign.</param>
        /// <param name="right">Right hand side of not-equal sign.</param>
        /// <returns>
        /// True if the isotopes are not the same.
        /// </returns>
        public static bool operator !=(Isotope left, Isotope right)
        {
            // short circuit away most common possibility
            if (ReferenceEquals(left, null))
            {
                if (ReferenceEquals(right, null))
                {
                    return false;
                }

                return true;
            }

            if (ReferenceEquals(right, null))
            {
                return true;
            }

            return left._symbol != right._symbol || left._nominalMass != right._nominalMass;
        }

        /// <summary>
        /// Calculate the low limit based on the parent's mass.
        /// </summary>
        /// <param name="mass">The parent mass.</param>
        /// <returns>
        /// The low isotope limit
        /// </returns>
        public int GetIsotopeLowLimit(double mass)
        {
            if (_relativeLimitsUsed)
            {
                // Converts a mass percentage into a count, rounded up. For example, parent 1000 at
                // 10% with mass 12 gives ceil(8.33) = 9.
                return (int)Math.Ceiling(( mass * _percentLimitLow / 100.0 ) / _mass);
            }
            return _minimum;
        }

        /// <summary>
        /// Caches the values so the Min and max limits don't have to be calculated repeatedly
        /// in a particular calculation
        /// </summary>
        /// <param name="mass">
        /// The mass.
        /// </param>
        internal void InitializeIsotopeLimits(double mass)
        {
            if (_relativeLimitsUsed)
            {
                // The low bound rounds up and the high bound rounds down, so a narrow percent band
                // can give low > high, meaning no valid count.
                _isotopeLowLimit = (int)Math.Ceiling(( mass * _percentLimitLow / 100.0 ) / _mass);
                _isotopeHighLimit = (int)Math.Floor(( mass * _percentLimitHigh / 100.0 ) / _mass);
            }
            else
            {
                _isotopeLowLimit = _minimum;
                _isotopeHighLimit = _maximum;
            }
        }

        /// <summary>
        /// Calculate the high limit based on the parent's mass.
        /// </summary>
        /// <param name="mass">The parent's mass.</param>
        /// <returns>
        /// The high isotope limit
        /// </returns>
        public int GetIsotopeHighLimit(double mass)
        {
            if (_relativeLimitsUsed)
            {
                return (int)Math.Floor(( mass * _percentLimitHigh / 100.0 ) / _mass);
            }
            return _maximum;
        }

        /// <summary>
        /// Returns the hashcode for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // Consistent with == because equal isotopes share a nominal mass.
            return _nominalMass;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns>
        /// True if <paramref name="obj" /> is an <see cref="Isotope" /> with the same symbol and
        /// nominal mass as this instance; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Null or a non-Isotope argument is never equal.
            return this == (obj as Isotope);
        }

        /// <summary>
        /// Compare to masses.
        /// </summary>
        /// <param name="arg1">The mass to compare.</param>
        /// <param name="arg2">The mass to compare.</param>
        /// <returns>
        /// The result of comparing the nominal masses.
        /// </returns>
        internal static int CompareNominalMasses(Isotope arg1, Isotope arg2)
        {
            return arg1.NominalMass.CompareTo(arg2.NominalMass);
        }

        /// <summary>
        /// This is the set of element for which we show the nominalmasses.
        /// </summary>
        private static bool[] _elementHasIsotopeShown = new bool[]
                                                          {
                                                              true, // place holder
                                                              false, true, true, true, true, true, true, true, true,
                                                              true, // 1-10 [D,T] are not shown
                                                              true, false, true, false, true, false, true, true,
                                                              false, true, // 11-20
                                                              true, true, true, true, true, true, true, true, true,
                                                              true, // 21-30
                                                              false // 31
                                                          };
    }
}
