/*
 * Builds the chemical formula for an ion type's terminal shift from its four formula strings, and
 * tells whether an ion type has custom formulas. Each formula is parsed with the supplied element
 * provider and applied in a fixed order: add the base addition, subtract the base subtraction, add
 * the custom addition, subtract the custom subtraction. Null or empty strings are skipped.
 */
using System;
using TopDownProteomics.Chemistry;

namespace Welveza.MassSpectrometry;

public static class IonTypeUtility
{
    /// <summary>
    /// Get the shift formula of the terminal containing shift excluding custom shifts.
    /// </summary>
    /// <param name="elementProvider"></param>
    /// <returns></returns>
    public static ChemicalFormula GetTerminalShiftFormula(this IIonType ionType, IElementProvider elementProvider)
    {
        // Starting from the empty formula means an ion type with no formulas returns
        // ChemicalFormula.Empty. Example: a base addition of H2O and a base subtraction of H give
        // HO.
        var g = ChemicalFormula.Empty;

        // Parse formulas
        if (!string.IsNullOrEmpty(ionType.BaseAdditionFormula))
        {
            g = g.Add(ChemicalFormula.ParseString(ionType.BaseAdditionFormula.AsSpan(), elementProvider));
        }

        if (!string.IsNullOrEmpty(ionType.BaseSubtractFormula))
        {
            g = Subtract(g, ChemicalFormula.ParseString(ionType.BaseSubtractFormula.AsSpan(), elementProvider));
        }

        if (!string.IsNullOrEmpty(ionType.CustomAdditionFormula))
        {
            var gc = ChemicalFormula.ParseString(ionType.CustomAdditionFormula.AsSpan(), elementProvider);
            g = g.Add(gc);
        }

        if (!string.IsNullOrEmpty(ionType.CustomSubtractFormula))
        {
            var gc = ChemicalFormula.ParseString(ionType.CustomSubtractFormula.AsSpan(), elementProvider);
            g = Subtract(g, gc);
        }

        return g;
    }

    private static ChemicalFormula GetMinusFormula(ChemicalFormula chemicalFormula)
    {
        return chemicalFormula.Multiply(-1);
    }

    /// <summary>
    /// Subtract chemical formulas.
    /// </summary>
    /// <param name="chemicalFormula1"></param>
    /// <param name="chemicalFormula2"></param>
    /// <returns></returns>
    private static ChemicalFormula Subtract(ChemicalFormula chemicalFormula1, ChemicalFormula chemicalFormula2)
    {
        // Subtraction adds the second formula multiplied by -1.
        return chemicalFormula1.Add(GetMinusFormula(chemicalFormula2));
    }

    public static bool IsBaseIonType(this IIonType ionType)
    {
        // Only the custom formulas decide this: the type counts as base when both are null or
        // empty, whatever its base formulas hold.
        return string.IsNullOrEmpty(ionType.CustomAdditionFormula) &&
               string.IsNullOrEmpty(ionType.CustomSubtractFormula);
    }
}
