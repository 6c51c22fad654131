using Welveza.Proteomics;

namespace Welveza.Reporting;

/// <summary>
/// Maps an accession and a sequence found under it to the isoform of a reference database.
/// Initialize loads the reference before any lookup.
/// </summary>
public interface IAccessionMapper
{
    void Initialize(IEnumerable<string> accessionsToInclude, CancellationToken cancellationToken, IProgress<double> progress);
    IAccessionMapperIsoformInfo GetUpdatedProteinInformation(string accession, string sequence);
}

/// <summary>
/// Where a sequence sits in its reference isoform; EndIndex is inclusive.
/// </summary>
public interface IAccessionMapperIsoformInfo
{
    string Accession { get; }
    string UniprotId { get; }
    int TaxonId { get; }
    string IsoformSequence { get; }
    int StartIndex { get; }
    int EndIndex { get; }
    ICollection<IProteinFeature> AppliedSequenceFeatures { get; }
}
