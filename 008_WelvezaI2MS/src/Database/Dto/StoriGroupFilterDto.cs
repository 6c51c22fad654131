/*
 * Persists a filter attached to a StoriGroup: a type string, whether the range is included or
 * excluded, and its Start and End bounds. Wrap copies every field from any filter implementation.
 * StoriGroupId is indexed for per-group lookups, and sqlite-net assigns Id.
 */
using SQLite;

namespace Welveza.I2MS.Database.Dto;

[Table("StoriGroupFilter")]
internal class StoriGroupFilterDto : IStoriGroupFilter
{
	[PrimaryKey]
	[AutoIncrement]
	public int Id { get; set; }

	[Indexed]
	public int StoriGroupId { get; set; }

	public string Type { get; set; }

	public bool IsInclude { get; set; }

	public double Start { get; set; }

	public double End { get; set; }

	public StoriGroupFilterDto(int storiGroupId, string type, bool isInclude, double start, double end)
	{
		StoriGroupId = storiGroupId;
		Type = type;
		IsInclude = isInclude;
		Start = start;
		End = end;
	}

	public static StoriGroupFilterDto Wrap(IStoriGroupFilter storiGroup)
	{
		return new StoriGroupFilterDto(storiGroup.StoriGroupId, storiGroup.Type, storiGroup.IsInclude, storiGroup.Start, storiGroup.End);
	}
}
