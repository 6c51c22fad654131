/*
 * A proteoform given as a ProForma string, with its monoisotopic and average masses.
 */
namespace Welveza.Proteomics
{
    public interface IProformaChemicalProteoform
    {
        string Proforma { get; }
        double MonoisotopicMass { get; }
        double AverageMass { get; }
        bool HasModifications { get; }
    }
}
