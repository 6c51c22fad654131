// Stands in for the TopDownProteomics package (chemical formulas: parse, combine, mass).
using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDownProteomics.Chemistry
{
    /// <summary>
    /// An immutable chemical formula: element counts, merged by element symbol, kept in Hill order
    /// (C, H, then the rest alphabetically; alphabetical throughout when there is no carbon).
    /// Counts may be negative (a formula difference); zero counts are dropped.
    /// </summary>
    public class ChemicalFormula : IHasMass
    {
        private readonly IReadOnlyList<IEntityCardinality<IElement>> _elements;

        /// <summary>The formula without any element.</summary>
        public static ChemicalFormula Empty { get; } = new ChemicalFormula(Array.Empty<IEntityCardinality<IElement>>());

        public ChemicalFormula(IEnumerable<IEntityCardinality<IElement>> elements)
        {
            var counts = new Dictionary<string, (IElement Element, int Count)>();
            foreach (var item in elements)
            {
                string key = item.Entity.Symbol;
                counts[key] = counts.TryGetValue(key, out var existing)
                    ? (existing.Element, existing.Count + item.Count)
                    : (item.Entity, item.Count);
            }

            bool hasCarbon = counts.TryGetValue("C", out var carbon) && carbon.Count != 0;
            _elements = counts.Values
                .Where(x => x.Count != 0)
                .OrderBy(x => HillRank(x.Element.Symbol, hasCarbon))
                .ThenBy(x => BaseSymbol(x.Element.Symbol), StringComparer.Ordinal)
                .ThenBy(x => x.Element.Symbol, StringComparer.Ordinal)
                .Select(x => (IEntityCardinality<IElement>)new EntityCardinality<IElement>(x.Element, x.Count))
                .ToArray();
        }

        /// <summary>H2O from the provider's hydrogen and oxygen.</summary>
        public static ChemicalFormula Water(IElementProvider elementProvider)
        {
            return new ChemicalFormula(new IEntityCardinality<IElement>[]
            {
                new EntityCardinality<IElement>(elementProvider.GetElement("H".AsSpan()), 2),
                new EntityCardinality<IElement>(elementProvider.GetElement("O".AsSpan()), 1),
            });
        }

        /// <summary>
        /// Parses formulas such as "C6H12O6", "C2H5OH", "H-1" or "[13C2]C4H12O6": an element symbol (a capital
        /// letter and any lower-case letters) followed by an optional signed count (1 when absent);
        /// "[13C2]" pins an element to the isotope of mass number 13. Whitespace between parts is skipped.
        /// An element that appears more than once is summed. An empty text gives <see cref="Empty"/>.
        /// </summary>
        public static ChemicalFormula ParseString(ReadOnlySpan<char> formula, IElementProvider elementProvider)
        {
            var elements = new List<IEntityCardinality<IElement>>();
            int i = 0;

            while (i < formula.Length)
            {
                char c = formula[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                int? isotopeNumber = null;
                bool bracket = c == '[';
                if (bracket)
                {
                    i++;
                    int numberStart = i;
                    while (i < formula.Length && char.IsDigit(formula[i])) i++;
                    if (i == numberStart)
                        throw new FormatException($"Expected a mass number at position {i} of chemical formula '{formula.ToString()}'.");
                    isotopeNumber = int.Parse(formula.Slice(numberStart, i - numberStart));
                }

                if (i >= formula.Length || !char.IsUpper(formula[i]))
                    throw new FormatException($"Expected an element symbol at position {i} of chemical formula '{formula.ToString()}'.");

                int symbolStart = i++;
                while (i < formula.Length && char.IsLower(formula[i])) i++;
                var symbol = formula.Slice(symbolStart, i - symbolStart);

                int countStart = i;
                if (i < formula.Length && (formula[i] == '-' || formula[i] == '+')) i++;
                int digitStart = i;
                while (i < formula.Length && char.IsDigit(formula[i])) i++;
                if (i == digitStart && digitStart != countStart)
                    throw new FormatException($"Expected a count at position {i} of chemical formula '{formula.ToString()}'.");
                int count = i == countStart ? 1 : int.Parse(formula.Slice(countStart, i - countStart));

                if (bracket)
                {
                    if (i >= formula.Length || formula[i] != ']')
                        throw new FormatException($"Expected ']' at position {i} of chemical formula '{formula.ToString()}'.");
                    i++;
                }

                IElement element = elementProvider.GetElement(symbol, isotopeNumber)
                    ?? throw new FormatException($"Unknown element '{symbol.ToString()}' in chemical formula '{formula.ToString()}'.");
                elements.Add(new EntityCardinality<IElement>(element, count));
            }

            return elements.Count == 0 ? Empty : new ChemicalFormula(elements);
        }

        /// <summary>The element counts, in Hill order.</summary>
        public IReadOnlyCollection<IEntityCardinality<IElement>> GetElements() => _elements;

        /// <summary>Sum of both formulas.</summary>
        public ChemicalFormula Add(ChemicalFormula other) => new ChemicalFormula(_elements.Concat(other._elements));

        /// <summary>Every count multiplied by <paramref name="multiplier"/> (-1 negates the formula).</summary>
        public ChemicalFormula Multiply(int multiplier)
            => new ChemicalFormula(_elements.Select(x => new EntityCardinality<IElement>(x.Entity, x.Count * multiplier)));

        /// <summary>Mass from the elements' isotopes (see <see cref="Element"/> for the two kinds of mass).</summary>
        public double GetMass(MassType massType)
        {
            double mass = 0.0;
            foreach (var item in _elements)
                mass += Element.GetMass(item.Entity.Isotopes, massType) * item.Count;
            return mass;
        }

        public override string ToString() => ChemistryUtility.GetChemicalFormulaString(this);

        private static int HillRank(string symbol, bool hasCarbon)
        {
            if (!hasCarbon) return 2;
            string baseSymbol = BaseSymbol(symbol);
            return baseSymbol == "C" ? 0 : baseSymbol == "H" ? 1 : 2;
        }

        /// <summary>The symbol without a leading mass number ("13C" gives "C").</summary>
        internal static string BaseSymbol(string symbol) => symbol.TrimStart('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
    }
}
