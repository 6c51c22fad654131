/*
 * A matched theoretical fragment that also supplies a hex color code for drawing it.
 */
using Welveza.Results;

namespace Welveza.Diagrams
{
    public interface IMatchedTheoreticalFragmentColor : IMatchedTheoreticalFragment
    {
        string GetHexColorCode();
    }
}
