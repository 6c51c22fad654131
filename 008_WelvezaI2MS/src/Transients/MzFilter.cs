/*
 * Subclasses FilterBase without adding members, so it behaves as its base.
 */
namespace Welveza.I2MS.Transients;

public class MzFilter:FilterBase
{
    public MzFilter()
    {
    }
}
