/*
 * How a residue is shown: a one-character symbol, an optional longer symbol, and a name.
 */
namespace Welveza.Biochemistry
{
    public interface IResidueDisplay : IHasName
    {
        char Symbol { get; }
        string? ExtendedSymbol { get; }
    }
}
