/*
 * Turns a hit's extended report info, plus foreign keys passed in by the caller, into one row of
 * the Hit table. From the info, Wrap copies only the decoy score and the observed precursor mass
 * and its type. Id stays zero, so the AutoIncrement key is assigned on insert.
 */
using SQLite;
using TopDownProteomics.Chemistry;

namespace Welveza.Dto;

[Table("Hit")]
class MinimalHitDto
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    [Indexed]
    public int ResultSetId { get; set; }
    [Indexed]
    public int DataFileId { get; set; }
    [Indexed]
    public int ChemicalProteoformId { get; set; }
    [Indexed]
    public bool IsCharacterized { get; set; }
    public double ScoreForDecoy { get; set; }
    /// <summary>
    /// Nullable, so a hit with no observed precursor mass is stored as NULL rather than zero.
    /// </summary>
    public double? ObservedPrecursorMass { get; set; }
    public MassType ObservedPrecursorMassType { get; set; }

    public static MinimalHitDto Wrap(Reporting.IHitExtendedInfo info, bool isCharacterized, int resultSetId, 
        int dataFileId, int chemicalProteoformId)
    {
        return new()
        {
            ResultSetId = resultSetId,
            DataFileId = dataFileId,
            ChemicalProteoformId = chemicalProteoformId,
            IsCharacterized = isCharacterized,
            ScoreForDecoy = info.HitHash.ScoreForDecoy,
            ObservedPrecursorMass = info.ObservedPrecursorMass,
            ObservedPrecursorMassType = info.ObservedPrecursorMassType
        };
    }
}
