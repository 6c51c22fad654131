/*
 * Stores one scan info range against a StoriGroup. Wrap takes the group id as a separate argument
 * and copies the filter and bounds from the range. ScanFilter defaults to an empty string rather
 * than null.
 */
using Welveza.I2MS.Transients;
using SQLite;

namespace Welveza.I2MS.Database.Dto;

[Table("StoriGroupScanInfoRange")]
internal class StoriGroupScanInfoRangeDto : IScanInfoRange
{
	[PrimaryKey]
	[AutoIncrement]
	public int Id { get; set; }

	[Indexed]
	public int StoriGroupId { get; set; }

	public int Start { get; set; }

	public int End { get; set; }

	public string ScanFilter { get; set; } = string.Empty;

	public static StoriGroupScanInfoRangeDto Wrap(int storiGroupId, IScanInfoRange range)
	{
		return new StoriGroupScanInfoRangeDto
		{
			StoriGroupId = storiGroupId,
			ScanFilter = range.ScanFilter,
			Start = range.Start,
			End = range.End
		};
	}
}
