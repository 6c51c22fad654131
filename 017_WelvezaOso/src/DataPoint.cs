/*
 * A plain value type that holds one point's X and Y values and its index.
 */
namespace Welveza.Oso;

public struct DataPoint
{
    public double XValue;
    public double YValue;
    public int Index;
}
