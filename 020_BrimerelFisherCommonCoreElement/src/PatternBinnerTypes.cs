/*
 * Declares pattern-binning types: a group-publishing delegate carrying probability and mass
 * figures, buffering modes, pattern flags, and an interface creating and ending bins over a mass
 * range.
 */
using System;

namespace BrimerelFisher.CommonCore.Element;

internal delegate bool PublishGroup(ElementList list, double probabilitySpace, double massToDate, double limitOverProbabilitySpace);

public enum PatternBufferingMode
{
    Sorted,
    Unsorted,
    Pipelined
}

/// <summary>
/// Values combine bitwise as 1, 4, 8 and 16, leaving value 2 unassigned.
/// </summary>
[Flags]
public enum PatternFlags
{
    NotFlagged = 0,
    Excluded = 1,
    StartOfPattern = 1 << 2,
    PartOfPattern = 1 << 3,
    NotInPattern = 1 << 4,
}

internal interface IPatternBinner
{
    PatternBinner CreateBins(double minMass, double maxMass);
    void EndBinning(PatternBinner patternBinner);
}
