/*
 * Holds a mutable pair of integer bounds, with no check that Min does not exceed Max.
 */
namespace Welveza.Tools;

public class IntRange
{
    public IntRange(int min, int max)
    {
        Min = min;
        Max = max;
    }
    public int Min { get; set; }
    public int Max { get; set; }
}
