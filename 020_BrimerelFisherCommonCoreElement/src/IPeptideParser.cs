/*
 * Parses an amino-acid string into an ElementList of its elements.
 */
using BrimerelFisher.CommonCore.Data;

namespace BrimerelFisher.CommonCore.Element;

public interface IPeptideParser
{
    ElementList Parse(string aminoAcids);
}
