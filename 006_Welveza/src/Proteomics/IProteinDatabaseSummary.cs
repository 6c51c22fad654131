/*
 * Counts for a protein database: entries, SNPs and disulfide bonds, plus modification names.
 */
namespace Welveza.Proteomics
{
    public interface IProteinDatabaseSummary
    {
        int TotalEntries { get; }

        ICollection<string> Modifications { get; }

        int SnpCount { get; }

        int DisulfideBondCount { get; }
    }
}
