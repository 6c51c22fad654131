/*
 * Chooses whether minimum and maximum values are percentages or absolute.
 */
namespace BrimerelFisher.CommonCore.PlotCore;

public enum MinMaxUnits
{
    Percentage,
    Absolute
}
