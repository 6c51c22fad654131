/*
 * Links a data file to a level with one row per pair, so a file can carry several levels.
 */
using SQLite;

namespace Welveza.Dto;

[SQLite.Table("LevelToDataFile")]
internal class LevelToDataFileDto
{
    public static LevelToDataFileDto Wrap(int dataFileId, int levelId)
    {
        return new LevelToDataFileDto
        {
            DataFileId = dataFileId,
            LevelId = levelId
        };
    }
    public int DataFileId { get; set; }


    public int LevelId { get; set; }
}
