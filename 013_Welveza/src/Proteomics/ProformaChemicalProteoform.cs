/*
 * Immutable holder for a proteoform written as a ProForma string, together with its precomputed
 * monoisotopic and average masses and a modifications flag. Nothing here checks that these values
 * agree.
 */
namespace Welveza.Proteomics;

public class ProformaChemicalProteoform : IProformaChemicalProteoform
{
    public ProformaChemicalProteoform(string proforma, double monoisotopicMass, double averageMass,
        bool hasModifications)
    {
        Proforma = proforma;
        MonoisotopicMass = monoisotopicMass;
        AverageMass = averageMass;
        HasModifications = hasModifications;
    }

    public string Proforma { get; }

    public double MonoisotopicMass { get; }
    public double AverageMass { get; }
    public bool HasModifications { get; }
}
