namespace BrimerelFisher.CommonCore.PlotCore;

/// <summary>
/// MinMax is an alias of AutoZero, so both names give the same value and cannot be told apart once
/// stored.
/// </summary>
public enum NormalMode
{
    PercentBase,

    /// <summary>
    /// The name GraphSplit uses for PercentBase.
    /// </summary>
    Percentage = PercentBase,
    Absolute,
    AutoZero,
    MinMax = AutoZero,
    LocalMaximum,
}
