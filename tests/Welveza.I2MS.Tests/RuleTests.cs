/*
 * Tests the threshold tallies and the m/z and scan range filters. In the first test, a
 * MultipleThresholdAggregator passes every increment to two aggregators, one built with default
 * arguments and one with diagnosticMode false. The test then checks their counts, which of them
 * keeps rejected ions, where charge assignment begins among the events, and that a clone keeps its
 * own counts. The second test checks which values an include filter and an exclude filter let
 * through, including range endpoints and an empty range list.
 */
using Welveza.I2MS.Transients;
using Xunit;

namespace Welveza.I2MS.Tests;

/// <summary>The threshold tallies and filters the processing steps report through.</summary>
public class RuleTests
{
    [Fact]
    public void Threshold_events_tally_name_and_split_at_charge_assignment()
    {
        var first = new ThresholdAggregator();
        // This aggregator still counts events but keeps no rejected ions, as the empty
        // RejectedIons check below shows.
        var second = new ThresholdAggregator(diagnosticMode: false);
        IThresholdAggregator both = new MultipleThresholdAggregator(first, second);
        var ion = new SingleIon(1, 2, 3, 1200, 1e6);

        both.Increment(ThresholdEvent.IonCreated, 10);
        // The overload that takes an ion adds one to the count, so FailedMinimumSlope reads 1.
        both.Increment(ThresholdEvent.FailedMinimumSlope, ion);
        both.Increment(ThresholdEvent.FailedMinimumCharge, 2);

        Assert.Equal((10, 1, 2), (first.GetCount(ThresholdEvent.IonCreated), first.GetCount(ThresholdEvent.FailedMinimumSlope), first.GetCount(ThresholdEvent.FailedMinimumCharge)));
        Assert.Equal(10, second.GetCount(ThresholdEvent.IonCreated));
        // Rejected ions are kept only in diagnostic mode.
        Assert.Equal(ThresholdEvent.FailedMinimumSlope, Assert.Single(first.RejectedIons).RejectionEvent);
        Assert.Empty(second.RejectedIons);
        // Charge assignment starts at FailedMinimumCharge.
        Assert.False(first.GetIsChargeAssignment(ThresholdEvent.FailedMinimumSlope));
        Assert.True(first.GetIsChargeAssignment(ThresholdEvent.FailedMinimumCharge));
        // The clone is taken before the extra increment and still reads 10, so it holds its own
        // copy of the counts.
        var clone = first.Clone();
        first.Increment(ThresholdEvent.IonCreated);
        Assert.Equal(10, clone.GetCount(ThresholdEvent.IonCreated));

        // An event's name and parameter come from its attribute; a value with no member has none.
        Assert.Equal("Unknown Threshold", ThresholdAttribute.GetName(ThresholdEvent.Unknown));
        Assert.Equal("Transient Processor: MinimumTimeOfDeath", ThresholdAttribute.GetParameter(ThresholdEvent.FailedMinimumTimeOfDeath));
        // Assert.Throws needs exactly the base Exception type here, not a subclass.
        Assert.Throws<Exception>(() => ThresholdAttribute.GetName((ThresholdEvent)50));
    }

    [Fact]
    public void Filters_include_or_exclude_open_ranges()
    {
        var include = new MzFilter { IsIncludeFilter = true, Ranges = [new Range(1000, 2000), new Range(3000, 4000)] };
        var exclude = new ScanFilter { IsIncludeFilter = false, Ranges = [new Range(5, 10)] };
        // An include filter excludes 2500, which lies between the ranges, and also excludes 1000,
        // the lower bound of the first range.
        Assert.Equal([false, true, false, true], new[] { 1500.0, 2500, 3500, 1000 }.Select(include.Exclude));
        // Both 5 and 10 are kept, so a range does not contain either of its endpoints.
        Assert.Equal([false, true, false], new[] { 5.0, 7, 10 }.Select(exclude.Exclude));
        Assert.True(new MzFilter { IsIncludeFilter = true, Ranges = [] }.Exclude(1));
    }
}
