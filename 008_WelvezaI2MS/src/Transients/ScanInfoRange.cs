/*
 * Pairs a scan filter string with the inclusive first and last scan numbers it covers.
 */
namespace Welveza.I2MS.Transients;

public class ScanInfoRange(string scanFilter, int start, int end) : IScanInfoRange
{
    public string ScanFilter { get; } = scanFilter;

    public int Start { get; } = start;

    public int End { get; } = end;
}
