/*
 * Stores the decoy score of one hit as a DecoyHit row, linked by id to its result set, data file
 * and chemical proteoform. Wrap takes only ScoreForDecoy from the hash and takes the ids from its
 * arguments.
 */
using Welveza.Reporting;

using SQLite;

namespace Welveza.Dto;

[SQLite.Table("DecoyHit")]
internal class DecoyHitDto
{
    public static DecoyHitDto Wrap(IHitHash hitHash, int resultSetId, int dataFileId, int chemicalProteoformId)
    {
        return new DecoyHitDto
        {
            ResultSetId = resultSetId,
            DataFileId = dataFileId,
            ChemicalProteoformId = chemicalProteoformId,
            ScoreForDecoy = hitHash.ScoreForDecoy
        };
    }

    [SQLite.PrimaryKey]
    [SQLite.AutoIncrement]
    public int Id { get; set; }


    [SQLite.Indexed]
    public int ResultSetId { get; set; }


    [SQLite.Indexed]
    public int DataFileId { get; set; }


    [SQLite.Indexed]
    public int ChemicalProteoformId { get; set; }


    public double ScoreForDecoy { get; set; }
}
