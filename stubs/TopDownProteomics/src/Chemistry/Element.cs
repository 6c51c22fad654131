// Stands in for the TopDownProteomics package (element data and its masses).
using System.Collections.Generic;
using System.Linq;

namespace TopDownProteomics.Chemistry
{
    /// <summary>A chemical element; its masses come from its isotopes.</summary>
    public class Element : IElement
    {
        public Element(int atomicNumber, string symbol, IReadOnlyCollection<IIsotope> isotopes)
            : this(atomicNumber, symbol, symbol, isotopes)
        {
        }

        public Element(int atomicNumber, string symbol, string name, IReadOnlyCollection<IIsotope> isotopes)
        {
            AtomicNumber = atomicNumber;
            Symbol = symbol;
            Name = name;
            Isotopes = isotopes;
        }

        public int AtomicNumber { get; }
        public string Symbol { get; }
        public string Name { get; }
        public IReadOnlyCollection<IIsotope> Isotopes { get; }

        public double GetMass(MassType massType) => GetMass(Isotopes, massType);

        /// <summary>
        /// Monoisotopic: mass of the most abundant isotope (the lighter one on a tie).
        /// Average: abundance-weighted mean of the isotope masses.
        /// </summary>
        internal static double GetMass(IReadOnlyCollection<IIsotope> isotopes, MassType massType)
        {
            if (isotopes == null || isotopes.Count == 0)
                return 0.0;

            if (massType == MassType.Monoisotopic)
            {
                IIsotope best = null;
                foreach (var isotope in isotopes)
                {
                    if (best == null || isotope.RelativeAbundance > best.RelativeAbundance
                        || (isotope.RelativeAbundance == best.RelativeAbundance && isotope.AtomicMass < best.AtomicMass))
                        best = isotope;
                }
                return best.AtomicMass;
            }

            double total = isotopes.Sum(x => x.RelativeAbundance);
            if (total <= 0)
                return isotopes.Average(x => x.AtomicMass);
            return isotopes.Sum(x => x.AtomicMass * x.RelativeAbundance) / total;
        }

        public override string ToString() => Symbol;
    }
}
