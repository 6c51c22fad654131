/*
 * Helpers that strip a formal charge's contribution from a modification's difference formula or
 * delta mass. One hydrogen or proton mass is subtracted per unit of charge, and missing inputs
 * raise exceptions instead of returning defaults.
 */
using System;
using Welveza.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.IO;
public abstract class GaravelliModification : ModificationBase
{
    protected ChemicalFormula GetChemicalFormula(IElementProvider elementProvider, string diffFormula, int formalCharge)
    {
        if (!string.IsNullOrEmpty(diffFormula) && diffFormula != "none")
        {
            var diffCf = ChemicalFormula.ParseString(diffFormula.AsSpan(), elementProvider);

            if (formalCharge != 0)
            {
                // Parsing "H" plus the charge and multiplying by -1 removes that many hydrogens.
                // For example, charge 2 yields H2, and -H2 is added to the difference formula.
                var chargediffCf = ChemicalFormula.ParseString(("H" + formalCharge).AsSpan(), elementProvider);
                return diffCf.Add(chargediffCf.Multiply(-1));
            }
            else
            {
                return diffCf;
            }
        }
        throw new TopDownException("Can't get chemical formula, no difference formula.");
    }
    protected double GetDeltaMass(MassType massType, double? monoMass, double? avgMass, int formalCharge)
    {
        // Example: monoMass 100.0 with formalCharge 1 returns 100.0 - 1.00727638 = 98.99272362,
        // while a negative charge adds proton mass.
        var chargeMass = GetProtonMass() * formalCharge;
        if (massType == MassType.Monoisotopic)
        {
            if (monoMass.HasValue)
            {
                return monoMass.Value - chargeMass;
            }
            else
            {
                throw new UnknownDeltaMassException(ModificationSetId, ModificationId);
            }
        }
        else if (massType == MassType.Average)
        {
            if (avgMass.HasValue)
            {
                return avgMass.Value - chargeMass;
            }
            else
            {
                throw new UnknownDeltaMassException(ModificationSetId, ModificationId);
            }
        }
        throw new TopDownException("Unknown mass type.");
    }
    protected string CreateDiffFormula(string diffFormula, int formalCharge)
    {
        if (diffFormula == null || diffFormula == "none")
        {
            throw new TopDownException("Can't create new difference formula, no difference formula to start from.");
        }

        if (formalCharge == 0)
        {
            return diffFormula;
        }
        // Expects space-separated element and count pairs. For example, "C 2 H 4 O 1" with a
        // nonzero charge finds "H " at index 4, reads "4" and returns "C 2 H 3 O 1".
        var index = diffFormula.IndexOf("H ");
        if (index < 0)
        {
            throw new TopDownException("Can't find hydrogen in formula string");
        }

        var endIndex = diffFormula.IndexOf(" ", index + 2);
        // When hydrogen is the last pair, there is no later space, so the count runs to the end of
        // the string.
        var subStr = diffFormula.Substring(index + 2, endIndex > 0 ? endIndex - index - 2 : diffFormula.Length - index - 2);
        var hModStr = "H " + subStr;
        var newHModStr = "H " + (Convert.ToInt32(subStr) - 1);
        return diffFormula.Replace(hModStr, newHModStr);
    }

    protected double GetProtonMass()
    {
        return 1.00727638;
    }
}
