/*
 * Adds subtraction and per-element counting to ChemicalFormula.
 */
using TopDownProteomics.Chemistry;

namespace Welveza.Tools;

public static class ChemicalFormulaUtility
{
    public static ChemicalFormula Subtract(this ChemicalFormula chemicalFormula1, ChemicalFormula chemicalFormula2)
    {
        return chemicalFormula1.Add(chemicalFormula2.Multiply(-1));
    }

    public static int GetElementCount(this ChemicalFormula chemicalFormula, IElement element)
    {
        // Elements match by reference; an absent element gives 0, and SingleOrDefault throws when
        // several entries match.
        return chemicalFormula.GetElements().SingleOrDefault(e => e.Entity == element)?.Count ?? 0;
    }
}
