/*
 * Links a protein entry to an identifier in another database named by abbreviation.
 */
namespace Welveza.Proteomics
{
    public interface IProteinDatabaseCrossReference
    {
        IProteinEntry ProteinEntry { get; }
        string Abbreviation { get; }
        string Identifier { get; }
    }
}
