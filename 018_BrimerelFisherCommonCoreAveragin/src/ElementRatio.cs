/*
 * Holds one element of an averagine: its symbol and its average count, plus the atomic weight and
 * integer count that Averagines fills in while building a table. Ordering and equality look only
 * at the atomic weight, and heavier elements sort first.
 */
using System;
using System.Runtime.Serialization;

namespace BrimerelFisher.CommonCore.Averagine
{
    [Serializable]
    public class ElementRatio : IComparable
    {
        #region Private member variables
        /// <summary>
        /// [OptionalField] lets binary data that lacks the version still load.
        /// </summary>
        [OptionalField]
        internal uint m_VersionID = 1;
        internal string m_Element;
        internal double m_Occurence;
        internal double m_AtomicWeight;
        /// <summary>
        /// Whole-atom count for the mass currently being matched in CalcMonoIsoComp.
        /// </summary>
        internal int m_IntOccurences;
        #endregion

        #region Read-only accessors

        public string Element
        {
            get { return m_Element; }
        }

        public double Occurrence
        {
            get { return m_Occurence; }
        }

        internal double AtomicWeight
        {
            get { return m_AtomicWeight; }
        }

        internal int IntOccurences
        {
            get { return m_IntOccurences; }
            set { m_IntOccurences = value; }
        }

        #endregion

        #region Constructors
        public ElementRatio(string element, double occurrences)
        {
            m_Element = element;
            m_Occurence = occurrences;
        }

        /// <summary>
        /// Leaves every field at its default.
        /// </summary>
        internal ElementRatio()
        { }
        #endregion

        #region Helper methods
        /// <summary>
        /// The order is reversed, so List.Sort puts heavier elements first. A null value or a value
        /// of another type compares as 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            int retVal = 0;
            var elem = obj as ElementRatio;
            if (elem != null)
            {
                if (m_AtomicWeight < elem.m_AtomicWeight)
                {
                    retVal = 1;
                }
                else if (m_AtomicWeight > elem.m_AtomicWeight)
                {
                    retVal = -1;
                }
            }
            return retVal;
        }

        /// <summary>
        /// True for any two ratios with equal atomic weight, whatever their symbols.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ElementRatio))
            {
                return false;
            }

            return CompareTo(obj) == 0;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region Operator overloads
        /// <summary>
        /// A null left operand equals only null; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(ElementRatio ratio1, ElementRatio ratio2)
        {
            if (ReferenceEquals(ratio1, null))
            {
                return ReferenceEquals(ratio2, null);
            }
            return ratio1.Equals(ratio2);
        }

        public static bool operator !=(ElementRatio ratio1, ElementRatio ratio2)
        {
            return !(ratio1 == ratio2);
        }

        /// <summary>
        /// ratio1 must not be null, since CompareTo is called on it.
        /// </summary>
        public static bool operator <(ElementRatio ratio1, ElementRatio ratio2)
        {
            return ratio1.CompareTo(ratio2) < 0;
        }

        public static bool operator >(ElementRatio ratio1, ElementRatio ratio2)
        {
            return ratio1.CompareTo(ratio2) > 0;
        }
        #endregion
    }
}
