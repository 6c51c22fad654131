namespace Welveza.I2MS;

using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;

/// <summary>
/// This type fans each call out to every wrapped aggregator in array order, so one rejection can be
/// tallied by several aggregators at once.
/// </summary>
public class MultipleThresholdAggregator(params IThresholdAggregator[] aggregators) : IThresholdAggregator
{
    private readonly IThresholdAggregator[] _aggregators = aggregators;

    /// <inheritdoc/>
    public void Increment(ThresholdEvent thresholdEvent, int amount = 1)
    {
        foreach (var aggregator in _aggregators)
        {
            aggregator.Increment(thresholdEvent, amount);
        }
    }

    /// <inheritdoc/>
    public void Increment(ThresholdEvent thresholdEvent, ISingleIon rejectedIon, int amount = 1)
    {
        foreach (var aggregator in _aggregators)
        {
            aggregator.Increment(thresholdEvent, rejectedIon, amount);
        }
    }

    /// <inheritdoc/>
    public void Increment(ThresholdEvent thresholdEvent, RejectedIon rejectedIon, int amount = 1)
    {
        foreach (var aggregator in _aggregators)
        {
            aggregator.Increment(thresholdEvent, rejectedIon, amount);
        }
    }
}

/// <summary>
/// An aggregator of and state for threshold events.
/// </summary>
public interface IThresholdAggregator
{
    /// <summary>
    /// Increment event.
    /// </summary>
    /// <param name="thresholdEvent">The event.</param>
    /// <param name="amount">The number to increment by.</param>
    void Increment(ThresholdEvent thresholdEvent, int amount = 1);

    /// <summary>
    /// Increment event
    /// </summary>
    /// <param name="thresholdEvent">The event</param>
    /// <param name="rejectedIon">The Ion</param>
    /// <param name="amount">The number to increment by.</param>
    void Increment(ThresholdEvent thresholdEvent, ISingleIon rejectedIon, int amount = 1);

    /// <summary>
    /// Increment event
    /// </summary>
    /// <param name="thresholdEvent">The event</param>
    /// <param name="rejectedIon">The Ion</param>
    /// <param name="amount">The number to increment by.</param>
    void Increment(ThresholdEvent thresholdEvent, RejectedIon rejectedIon, int amount = 1);
}

/// <summary>
/// Custom attribute for events
/// </summary>
/// <remarks>Used to create meaningful CSV/XLSX headers</remarks>
[AttributeUsage(AttributeTargets.Field)]
public class ThresholdAttribute : System.Attribute
{
    public string Name { get; set; }

    public string Description { get; set; }

    public string Parameter { get; set; }

    public static string GetName(ThresholdEvent thresholdEvent)
    {
        return GetAttributeValue<string>(thresholdEvent, att => att.Name ?? Enum.GetName(typeof(ThresholdEvent), thresholdEvent) ?? "Unknown");
    }

    public static string GetDescription(ThresholdEvent thresholdEvent)
    {
        return GetAttributeValue<string>(thresholdEvent, att => att.Description ?? Enum.GetName(typeof(ThresholdEvent), thresholdEvent) ?? "Unknown");
    }

    public static string GetParameter(ThresholdEvent thresholdEvent)
    {
        // Null for the members whose attribute sets no Parameter.
        return GetAttributeValue<string>(thresholdEvent, att => att.Parameter);
    }

    private static T GetAttributeValue<T>(ThresholdEvent thresholdEvent, Func<ThresholdAttribute, T> func)
    {
        var name = Enum.GetName(typeof(ThresholdEvent), thresholdEvent);
        if (name != null)
        {
            FieldInfo? field = typeof(ThresholdEvent).GetField(name);
            if (field != null &&
                Attribute.GetCustomAttribute(field, typeof(ThresholdAttribute)) is ThresholdAttribute thresAttr)
            {
                return func(thresAttr);
            }
        }

        // Every enum member must carry ThresholdAttribute. Without it, or for a value that is not
        // defined, GetName and GetDescription throw instead of falling back.
        throw new Exception("Error accessing custom Threshold Attribute.");
    }
}

/// <summary>
/// Tracks the number of thresholds met
/// </summary>
public class ThresholdAggregator(bool diagnosticMode = true) : IThresholdAggregator
{
    private ThresholdEvent _firstChargeAssigningThresholdEvent = ThresholdEvent.FailedMinimumCharge;
    /// <summary>
    /// The tally array is fixed at 100 slots, so an event whose integer value is 100 or more throws
    /// when incremented.
    /// </summary>
    private int[] _agg = new int[100];
    public ConcurrentBag<RejectedIon> RejectedIons { get; init; } = new();
    public bool DiagnosticMode { get; } = diagnosticMode;

    /// <inheritdoc/>
    public void Increment(ThresholdEvent thresholdEvent, int amount = 1)
        => Interlocked.Add(ref _agg[(int)thresholdEvent], amount);

    /// <inheritdoc/>
    public void Increment(ThresholdEvent thresholdEvent, ISingleIon rejectedIon, int amount = 1)
    {
        Increment(thresholdEvent, amount);
        // Rejected ions are kept only in diagnostic mode, but the count is always tallied.
        if (DiagnosticMode)
            RejectedIons.Add(new RejectedIon(rejectedIon, thresholdEvent));
    }

    /// <inheritdoc/>
    public void Increment(ThresholdEvent thresholdEvent, RejectedIon rejectedIon, int amount = 1)
    {
        Increment(thresholdEvent, amount);
        if (DiagnosticMode)
        {
            // This overwrites the event on the passed instance, so the same object is reused and
            // not copied.
            rejectedIon.RejectionEvent = thresholdEvent;
            RejectedIons.Add(rejectedIon);
        }
    }

    /// <summary>
    /// Get the tally for a event
    /// </summary>
    /// <param name="thresholdEvent">The event</param>
    /// <returns>The number of Ions that passed or failed the event</returns>
    public int GetCount(ThresholdEvent thresholdEvent) => _agg[(int)thresholdEvent];

    /// <summary>
    /// Whether the event is at or after the first charge-assigning event.
    /// </summary>
    /// <param name="thresholdEvent">The event</param>
    /// <returns>True if the event happened after Charge detection</returns>
    public bool GetIsChargeAssignment(ThresholdEvent thresholdEvent)
    {
        // The result depends on enum declaration order: everything declared from
        // FailedMinimumCharge on counts as charge assignment.
        return (int)thresholdEvent >= (int)_firstChargeAssigningThresholdEvent;
    }

    /// <summary>
    /// Get the number of ions that didn't make it to the end
    /// </summary>
    /// <returns>Number of Ions filtered</returns>
    public int GetTotalIonsFiltered()
    {
        var total = 0;
        // The loop skips slot 0 and the last slot: IonCreated and ChargeAssigned are no filtered ions.
        for (var i = 1; i < _agg.Length - 1; i++)
            total += _agg[i];
        return total;
    }

    public ThresholdAggregator Clone()
    {
        // The new bag holds the same ion objects, so a RejectedIon changed in one aggregator shows
        // in the clone as well.
        var agg = new ThresholdAggregator(this.DiagnosticMode) { RejectedIons = this.CloneBag(RejectedIons) };
        Array.Copy(_agg,agg._agg,_agg.Length);
        return agg;
    }

    private ConcurrentBag<T> CloneBag<T>(ConcurrentBag<T> bag)
    {
        var bag2 = new ConcurrentBag<T>();
        foreach (var item in bag)
        {
            bag2.Add(item);
        }
        return bag2;
    }
}
