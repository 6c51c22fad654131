/*
 * Combines a base residue with one modification into a residue that keeps the base symbol. Name
 * and both masses are computed once in the constructor and stored, while GetChemicalFormula adds
 * the modification's formula to the base residue's formula on every call.
 */
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Biochemistry;

public class ModifiedResidue : IResidue
{
    private readonly IResidue _baseResidue;

    public ModifiedResidue(IResidue aminoAcid, IModification modification)
    {
        _baseResidue = aminoAcid ?? throw new ArgumentNullException(nameof(aminoAcid));
        Modification = modification ?? throw new ArgumentNullException(nameof(modification));
        // Example: modification name "Phospho" on base name "Serine" gives "(Phospho)Serine".
        Name = "(" + Modification.Name + ")" + _baseResidue.Name;
        // Each mass is base mass plus delta mass, for example 87.03203 + 79.96633 = 166.99836.
        MonoisotopicMass = _baseResidue.GetMass(MassType.Monoisotopic) +
                           Modification.GetDeltaMass(MassType.Monoisotopic);
        AverageMass = _baseResidue.GetMass(MassType.Average) +
                      Modification.GetDeltaMass(MassType.Average);
    }

    public IModification Modification { get; }
    public char Symbol => _baseResidue.Symbol;

    public string Name { get; }
    public double MonoisotopicMass { get; }
    public double AverageMass { get; }

    public double GetMass(MassType massType)
    {
        return massType == MassType.Monoisotopic
            ? MonoisotopicMass
            : AverageMass;
    }

    public string Formula =>
        throw new NotImplementedException("Can't get a proper formula without an element provider.");

    public ChemicalFormula GetChemicalFormula()
    {
        return Modification.GetChemicalFormula().Add(_baseResidue.GetChemicalFormula());
    }
}
