/*
 * Combines several result set generators behind the generator interface and passes each call to
 * its members in collection order. Accession lookup and generation merge the output of every
 * member, and duplicate accessions and data file paths are removed. The file check and hit
 * conversion use the first member that accepts the file name.
 */
using Welveza.Tools;

namespace Welveza.Reporting;

public class CompositeResultSetGenerator : IResultSetGenerator
{
    public CompositeResultSetGenerator(ICollection<IResultSetGenerator> generators) =>
        Generators = generators;

    public ICollection<IResultSetGenerator> Generators { get; }
    
    public async Task<IEnumerable<string>> GetAllEntryAccessions(CancellationToken cancellationToken, IProgress<double> progress)
    {
        HashSet<string> accessions = new HashSet<string>();

        foreach (var singleResultSetGenerator in Generators)
        {
            // Members are awaited one after another, and each is given the same cancellation token
            // and progress reporter.
            foreach (var a in await singleResultSetGenerator.GetAllEntryAccessions(cancellationToken, progress))
            {
                accessions.Add(a);
            }
        }

        return accessions;
    }

    public async Task<IResultSetGeneratorOutput> Generate(IAccessionMapper mapper, Func<string, int> matchingFragmentFilter,
        string tdReportPath, CancellationToken cancellationToken, IProgress<double> progress, bool useEmpiricalPScoreForFDR = false)
    {
        List<IResultSet> resultSets = new();
        HashSet<string> dataFilePaths = new();
        foreach(var s in Generators)
        {
            var d = await s.Generate(mapper, matchingFragmentFilter, tdReportPath, cancellationToken, progress, useEmpiricalPScoreForFDR);
            resultSets.AddRange(d.ResultSets);
            // Result sets are appended with duplicates kept, but paths go into a set, so a file
            // reported by two members appears once.
            dataFilePaths.AddRange(d.DataFilePaths);
        }

        return new ResultSetGeneratorOutput(resultSets, dataFilePaths);
    }

    public bool CanHandleResultFile(string resultFileName)
    {
        foreach (var g in Generators)
        {
            if (g.CanHandleResultFile(resultFileName))
            {
                return true;
            }
        }

        return false;
    }

    public async Task<IEnumerable<IHitExtendedInfo>> ConvertWrappersToHits(string resultFileName, IEnumerable<IMinimalHitWrapper> wrappers)
    {
        foreach (var g in Generators)
        {
            if (g.CanHandleResultFile(resultFileName))
            {
                // The first match wins, so a later member that also accepts this file is never
                // asked.
                return await g.ConvertWrappersToHits(resultFileName, wrappers);
            }
        }

        // This is also reached when the collection is empty.
        throw new TopDownException("No generator can handle this result file.");
    }
}
