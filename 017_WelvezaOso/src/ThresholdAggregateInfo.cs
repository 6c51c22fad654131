/*
 * Holds one threshold aggregate row, filled by column name from the ThresholdAggregate query, with
 * its Id read as a threshold event.
 */
using System;
using Welveza.I2MS;

namespace Welveza.Oso;

public class ThresholdAggregateInfo
{
    public string Id { get; set; }
    
    public string Name { get; set; }

    public string Description { get; set; }

    public int Count { get; set; }

    public bool IsChargeAssignment { get; set; }

    public string Parameter { get; set; }

    /// <summary>
    /// An Id that is null or names no ThresholdEvent member yields EventNotSetForThreshold.
    /// </summary>
    public ThresholdEvent Event => Enum.TryParse(Id, out ThresholdEvent result)
    ? result
    : ThresholdEvent.EventNotSetForThreshold;
}
