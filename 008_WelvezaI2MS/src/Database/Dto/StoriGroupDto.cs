/*
 * Row for one StoriGroup. Its primary key has no AutoIncrement, so the caller supplies Id. The
 * loader passes its running scan total as Offset.
 */
using SQLite;

namespace Welveza.I2MS.Database.Dto;

[Table("StoriGroup")]
internal class StoriGroupDto : IStoriGroup
{
	[PrimaryKey]
	public int Id { get; set; }

	public string FilePath { get; set; }

	public int ScanCount { get; set; }

	public int Offset { get; set; }

	public StoriGroupDto(int id, string filePath, int scanCount, int offset)
	{
		Id = id;
		FilePath = filePath;
		ScanCount = scanCount;
		Offset = offset;
	}
}
