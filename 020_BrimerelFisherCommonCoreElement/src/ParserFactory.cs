namespace BrimerelFisher.CommonCore.Element;

/// <summary>
/// Creates a class implementing IParser  e.g. AminoAcidParser (to parse a peptide sequence)
/// </summary>
public class ParserFactory
{
    /// <summary>
    /// Each call returns a new parser bound to the given element table.
    /// </summary>
    public IPeptideParser CreatePeptideParser(IElementTable elements)
    {
        return new AminoAcidParser(elements);
    }
}
