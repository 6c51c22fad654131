/*
 * Holds one summary row per threshold event. Create stores the enum member's name as Id and its
 * numeric value as Order, so rows can be sorted by enum value. Each row also carries the display
 * text, the supplied count and whether the event belongs to charge assignment.
 */
using SQLite;

namespace Welveza.I2MS.Database.Dto;

[Table("ThresholdAggregate")]
internal class ThresholdAggregateDto
{
	public string Id { get; set; }

	public string Name { get; set; }

	public string Description { get; set; }

	public string Parameter { get; set; }

	public int Order { get; set; }

	public int Count { get; set; }

	public bool IsChargeAssignment { get; set; }

	public static ThresholdAggregateDto Create(ThresholdEvent thresholdEvent, string name, string description, string parameter, int count, bool isChargeAssignment)
	{
		return new ThresholdAggregateDto
		{
			Id = Enum.GetName(typeof(ThresholdEvent), thresholdEvent),
			Name = name,
			Description = description,
			Parameter = parameter,
			Order = (int)thresholdEvent,
			Count = count,
			IsChargeAssignment = isChargeAssignment
		};
	}
}
