using System;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// This class contains the basic properties associated with the isotopes of an
    /// element.
    /// </summary>
    [Serializable]
    public class ElementIsotopes
    {
        private double[] _weights;
        private double[] _abundances;
        private bool _showFirst = true;

        /// <summary>
        /// The name of the element. This is a standard abbreviation such as Ag, Na,
        /// Be, and so on.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gives the live array with no copy; WeightsArray returns a copy instead.
        /// </summary>
        internal double[] Weights
        {
            get { return _weights; }
            set { _weights = value; }
        }

        /// <summary>
        /// An array of double values that are the masses of the isotopes of this element.
        /// </summary>
        public void WeightsArray(double[] isotopeWeights)
        {
            // A null argument leaves the current weights unchanged.
            if (isotopeWeights != null)
                _weights = isotopeWeights.Clone() as double[];
        }

        public double[] WeightsArray()
        {
            // Throws if no weights were ever set.
            return _weights.Clone() as double[];
        }

        /// <summary>
        /// Ring double bond.
        /// </summary>
        public double RingDoubleBond { get; set; }

        /// <summary>
        /// Indicates that the isotope has been chosen to show
        /// in the formula string.
        /// </summary>
        public bool ShowFirst
        {
            get{ return _showFirst; }
            set { _showFirst = value; }
        }

        /// <summary>
        /// Gives the live array with no copy, unlike AbundanceArray.
        /// </summary>
        internal double[] Abundances
        {
            get { return _abundances; }
            set { _abundances = value; }
        }

        /// <summary>
        /// An array of double values that are the fractional abundances of
        /// the individual isotope species of this element. This array should
        /// have the same number of elements as there are isotopes of this element.
        /// </summary>
        public void AbundanceArray(double[] isotopeAbundances)
        {
            // Null is ignored, and the stored copy stops later changes by the caller from
            // affecting it.
            if (isotopeAbundances != null)
                _abundances = isotopeAbundances.Clone() as double[];
        }

        public double[] AbundanceArray()
        {
            // Throws if no abundances were ever set.
            return _abundances.Clone() as double[];
        }

    }
}
