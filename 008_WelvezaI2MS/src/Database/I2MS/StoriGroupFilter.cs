/*
 * Plain mutable filter record for a StoriGroup. The constructor sets every property, and
 * StoriGroupFilterDto.Wrap can copy it into a database row.
 */
namespace Welveza.I2MS.Database.I2MS;

public class StoriGroupFilter : IStoriGroupFilter
{
	public StoriGroupFilter(int storiGroupId, string type, bool isInclude, double start, double end)
	{
		StoriGroupId = storiGroupId;
		Type = type;
		IsInclude = isInclude;
		Start = start;
		End = end;
	}

	public int StoriGroupId { get; set; }

	public string Type { get; set; }

	public bool IsInclude { get; set; }

	public double Start { get; set; }

	public double End { get; set; }
}
