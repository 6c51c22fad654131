// Stands in for the TopDownProteomics package (formula text).
using System.Text;

namespace TopDownProteomics.Chemistry
{
    /// <summary>Chemistry helpers.</summary>
    public static class ChemistryUtility
    {
        /// <summary>
        /// Writes the formula in the form <see cref="ChemicalFormula.ParseString"/> reads: Hill order, counts of 1
        /// left out ("C2H6O"), negative counts signed ("H-1"), isotope-pinned elements in brackets ("[13C2]").
        /// </summary>
        public static string GetChemicalFormulaString(this ChemicalFormula formula)
        {
            var builder = new StringBuilder();
            foreach (var item in formula.GetElements())
            {
                string symbol = item.Entity.Symbol;
                bool isotope = symbol.Length > 0 && char.IsDigit(symbol[0]);
                if (isotope) builder.Append('[');
                builder.Append(symbol);
                if (item.Count != 1 || isotope) builder.Append(item.Count);
                if (isotope) builder.Append(']');
            }
            return builder.ToString();
        }
    }
}
