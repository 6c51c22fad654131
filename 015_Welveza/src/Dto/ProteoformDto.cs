/*
 * Stores a proteoform as a ProForma string together with both masses and a modified flag. The
 * first Wrap computes these values from a chemical proteoform and passes them to the second, which
 * only copies fields. A null isoform id is allowed.
 */
using TopDownProteomics.Chemistry;
using Welveza.Proteomics;
using Welveza.Tools;

namespace Welveza.Dto;

[Table("Proteoform")]
class ProteoformDto
{
    public static ProteoformDto Wrap(IChemicalProteoform proteoform, int? isoformId, ICoreInformationProvider informationProvider)
    {
        var mass = proteoform.GetProteoformMass(informationProvider);
        var proforma = proteoform.GetProFormaString();
        return Wrap(new ProformaChemicalProteoform(proforma,
            mass.GetMass(MassType.Monoisotopic),
            mass.GetMass(MassType.Average),
            proteoform.NTerminalModification != null ||
            proteoform.CTerminalModification != null ||
            proteoform.Modifications?.Count > 0
            ), isoformId);
    }
    public static ProteoformDto Wrap(IProformaChemicalProteoform proteoform, int? isoformId) => new()
    {
        IsoformId = isoformId,
        AverageMass = proteoform.AverageMass,
        MonoisotopicMass = proteoform.MonoisotopicMass,
        IsModified = proteoform.HasModifications,
        Sequence = proteoform.Proforma
    };

    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    [Indexed]
    public int? IsoformId { get; set; }

    public string? Sequence { get; set; }
    [Indexed]
    public double MonoisotopicMass { get; set; }
    [Indexed]
    public double AverageMass { get; set; }
    [Indexed]
    public bool IsModified { get; set; }
}
