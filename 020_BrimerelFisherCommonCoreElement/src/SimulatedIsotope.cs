using System;
using System.Text;
using BrimerelFisher.CommonCore.Element.Properties;

namespace BrimerelFisher.CommonCore.Element
{
    #pragma warning disable 661, 659
    /// <summary>
    /// Data structure used to hold details of a simulated isotope.
    /// </summary>
    public struct SimulatedIsotope
    {
        /// <summary>
        /// The byte and short fields limit the ranges: element and isotope indexes from 0 to 255
        /// and quantity from -32768 to 32767.
        /// </summary>
        private readonly byte _elementIndex;
        private readonly byte _isotopeIndex;
        private readonly short _quantity;

        /// <summary>
        /// An index to the element relevant to the table passed to the SimulationDefinition structure which owns this instance of SimulatedIsotope .
        /// </summary>
        public byte ElementIndex => _elementIndex;

        /// <summary>
        /// A zero-based index to the isotope in the SortedMasses and Abundances for the element indicated by .
        /// </summary>
        public byte IsotopeIndex => _isotopeIndex;

        /// <summary>
        /// The number of this isotope being simulated.
        /// </summary>
        public short Quantity => _quantity;

        /// <summary>
        /// Simulated Isotope Equality operator.
        /// </summary>
        /// <param name="left"> 
        /// The left param. 
        /// </param>
        /// <param name="right"> 
        /// The right param. 
        /// </param>
        /// <returns> 
        /// The Equality operator. 
        /// </returns>
        public static bool operator ==( SimulatedIsotope left,  SimulatedIsotope right )
        {
            return left.Equals( right );
        }

        /// <summary>
        /// Simulated Isotope Inequality operator.
        /// </summary>
        /// <param name="left"> 
        /// The left param. 
        /// </param>
        /// <param name="right"> 
        /// The right param. 
        /// </param>
        /// <returns> 
        /// The Equality operator. 
        /// </returns>
        public static bool operator !=( SimulatedIsotope left,  SimulatedIsotope right )
        {
            return !left.Equals( right );
        }

        /// <summary>
        /// Combines the three fields of the simulated isotope to generate a hash code.
        /// Allows for large numbers of isotopes, elements and quantities.
        /// </summary>
        /// <returns> 
        /// The hash code 
        /// </returns>
        public override int GetHashCode()
        {
            // Example: isotope 1, element 6, quantity 12 gives 1000000 + 60000 + 12 = 1060012.
            // Quantities of 10000 or more overlap the element part, which only affects how hashes
            // spread, not equality.
            return ( ( _isotopeIndex * 1000000 ) + ( _elementIndex * 10000 ) + _quantity );
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SimulatedIsotope"/> struct.
        /// </summary>
        /// <param name="isotope">
        /// The isotope.
        /// </param>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <param name="quant">
        /// The quantity.
        /// </param>
        internal SimulatedIsotope(int isotope, int element, int quant)
        {
            // The casts drop high bits without a check, so an isotope or element index above 255,
            // or a quantity outside the short range, wraps silently.
            _isotopeIndex = (byte)isotope;
            _elementIndex = (byte)element;
            _quantity = (short)quant;
        }

        /// <summary>
        /// Gets the nominal mass.
        /// </summary>
        /// <param name="elementTable">
        /// The element table.
        /// </param>
        /// <returns>
        /// The nominal mass.
        /// </returns>
        public int NominalMass(IElementTable elementTable)
        {
            int nominalMass = 0;

            if (null == elementTable)
            {
                throw new ArgumentNullException(nameof(elementTable), Resources.ArgumentNullError);
            }

            double[] iso = elementTable.SortedMasses[_elementIndex];
            if (null != iso)
            {
                // Adding 0.2 before truncating gives the integer mass; for example, 34.96885
                // becomes 35, where truncating alone would also give 34.
                nominalMass = (int)(iso[_isotopeIndex] + 0.2);
            }

            return nominalMass;
        }

        /// <summary>
        /// Gets the chemical symbol.
        /// </summary>
        /// <param name="elementTable">
        /// The element table.
        /// </param>
        /// <returns>
        /// The chemical symbol.
        /// </returns>
        public string ChemicalSymbol(IElementTable elementTable)
        {
            if (null == elementTable)
            {
                throw new ArgumentNullException(nameof(elementTable), Resources.ArgumentNullError);
            }

            return elementTable.ChemicalSymbol[_elementIndex];
        }

        /// <summary>
        /// Returns a string representation of this isotope and quantity pair.
        /// </summary>
        /// <param name="myElements"> The element data retrieved from the definition </param>
        /// <returns>Returns a string</returns>
        public string ToString(IElementTable myElements)
        {
            return ToString(myElements, false);
        }

        internal string ToString(IElementTable myElements, bool formatHtml)
        {
            // A null table or a zero quantity gives an empty string rather than a formula such as
            // "C0".
            if (null != myElements && _quantity != 0)
            {
                string chemicalSymbol = myElements.ChemicalSymbol[_elementIndex];

                double[] iso = myElements.SortedMasses[_elementIndex];
                if (null != iso)
                {
                    double massIndex = iso[_isotopeIndex];
                    var formula = new StringBuilder();
                    // Mass labels are left out only for the most abundant isotope, and only when
                    // the table does not ask to show it; any other isotope always carries its
                    // nominal mass, as in "[13]C2".
                    if (myElements.ShowFirstIsotope[_elementIndex] || IsotopeIndex != 0)
                    {
                        // The HTML form puts the nominal mass in superscript and the count in
                        // subscript; the plain form puts the mass in brackets before the symbol.
                        string format = formatHtml ? "<sup>{0:d}</sup>{1}<sub>{2:d}</sub>" : "[{0:d}]{1}{2:d}";
                        formula.AppendFormat(format, (int)(massIndex + 0.2), chemicalSymbol, _quantity);
                    }
                    else
                    {
                        string format = formatHtml ? "{0}<sub>{1:d}</sub>" : "{0}{1:d}";
                        formula.AppendFormat(format, chemicalSymbol, _quantity);
                    }
                    return formula.ToString();
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">
        /// The object.
        /// </param>
        /// <returns>
        /// The specified <see cref="object"/> is equal to this instance.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (!(obj is SimulatedIsotope))
            {
                return false;
            }

            SimulatedIsotope other = (SimulatedIsotope)obj;
            // Compares the same three fields that GetHashCode uses, so equal values always hash
            // the same.
            return _elementIndex == other._elementIndex && _quantity == other._quantity && _isotopeIndex == other._isotopeIndex;
        }
   }
}
