/*
 * Declares the contracts between search-result readers and the FDR step. A generator turns result
 * files into result sets of forward and decoy hit hashes. Hits are wrapped with local and global
 * confidences at each aggregation level. A q-value calculator ranks scored forward hits against
 * bare decoy scores, and wrappers are later turned back into extended hits through the generator
 * that can handle their result file. Only interfaces and enums are declared, so all behaviour
 * lives in implementers.
 */
using TopDownProteomics.Chemistry;

namespace Welveza.Reporting;

/// <summary>
/// The level at which hits are grouped before q-values are computed.
/// </summary>
public enum AggregationLevel
{
    Protein,
    Entry,
    Isoform,
    Proteoform,
    ProteinGroup
}

/// <summary>
/// Which way a score runs: Normal and LowerIsBetter favour small values, Inverted and MoreIsBetter large ones.
/// </summary>
public enum ScoreDirection
{
    /// <summary>
    /// ScoreTypeDto.Wrap copies this value into a table column, so renumbering or inserting members
    /// can change what existing rows mean.
    /// </summary>
    Normal,
    Inverted,
    MoreIsBetter,
    LowerIsBetter
}

public interface IScoreType
{
    string Name { get; }
    string Description { get; }
    string Keyword { get; }
    string Format { get; }
    /// <summary>
    /// Both ranges are plain numbers; which end counts as better follows ScoreDirection.
    /// </summary>
    double BadValueRange { get; }
    double GoodValueRange { get; }
    bool IsLogScale { get; }
    ScoreDirection ScoreDirection { get; }
}

public interface IResultParameter
{
    string GroupName { get; }
    string SearchName { get; }
    string Name { get; }
    string Value { get; }
}

public interface IMatchingIon
{
    string IonTypeId { get; }
    double ObservedMz { get; }
    double TheoreticalMz { get; }
    int Charge { get; }
    int IonNumber { get; }
    int CleavageSiteIndex { get; }
    bool IsDeltaM { get; }
    /// <summary>
    /// Nullable, so callers must handle an ion whose match carries no ppm shift value.
    /// </summary>
    double? AppliedPpmShift { get; }
}

/// <summary>
/// The ids of one hit: its score for the decoy comparison, the proteoform, isoform and entry it
/// names, and the files it came from.
/// </summary>
public interface IHitHash
{
    double ScoreForDecoy { get; }
    int ChemicalProteoformId { get; }
    int BiologicalProteoformId { get; }
    int IsoformId { get; }
    int EntryId { get; }
    bool IsCharacterized { get; }
    string DataFileName { get; }
    string ResultFileName { get; }
    int HitId { get; }
}

public interface IResultSetSummary
{
    string Name { get; }
    bool IsActive { get; }
}

public interface IResultSet : IResultSetSummary
{
    ICollection<IHitHash> ForwardHits { get; }
    ICollection<IHitHash> DecoyHits { get; }
    /// <summary>
    /// Parameters may be null, unlike the other collections here, so check it before enumerating.
    /// </summary>
    ICollection<IResultParameter>? Parameters { get; }
    IList<IScoreType> ScoreTypes { get; }
    /// <summary>
    /// An index into ScoreTypes; nothing in the contract bounds it to that list's count.
    /// </summary>
    int DefaultScoreIndex { get; }
    IList<bool> ScoreVisibilityFlags { get; }
}

public interface IResultSetGeneratorOutput
{
    IEnumerable<IResultSet> ResultSets { get; }
    IEnumerable<string> DataFilePaths { get; }
}

/// <summary>
/// A local (p-value, q-value) or global (merged q-value) confidence of a hit at one aggregation level.
/// </summary>
public interface IQualitativeConfidence
{
    AggregationLevel AggregationLevel { get; }
    int ExternalId { get; set; }
    /// <summary>
    /// Local confidences fill Pvalue and Qvalue and global ones fill GlobalQvalue, so the other
    /// values can stay null.
    /// </summary>
    double? Pvalue { get; set; }
    double? Qvalue { get; set; }
    double? GlobalQvalue { get; set; }
}

public interface IMinimalHitWrapper
{
    IHitHash HitHash { get; }
    ICollection<IQualitativeConfidence> QualitativeConfidences { get; }
    int ProteoformHash { get; }
    int IsoformAccession { get; }
    int EntryAccession { get; }
    double ScoreForDecoy { get; }
    /// <summary>
    /// Accepts null for currentBest, so a first comparison needs no seed value.
    /// </summary>
    bool IsBetterThan(IMinimalHitWrapper? currentBest);
    /// <summary>
    /// Named to create a confidence, add it to QualitativeConfidences and return it; the global
    /// variant below carries only the merged q-value.
    /// </summary>
    IQualitativeConfidence CreateAndAddLocalQualitativeConfidence(double pValue, double qValue, AggregationLevel aggregationLevel);
    IQualitativeConfidence CreateAndAddGlobalQualitativeConfidence(double globalQValue, AggregationLevel aggregationLevel);
}

public interface IDecoyScore
{
    AggregationLevel AggregationLevel { get; }
    double Score { get; }
}

public interface IFdrResult
{
    IResultSet ResultSet { get; }
    ICollection<IMinimalHitWrapper> Wrappers { get; }
    ICollection<IMinimalHitWrapper> DecoyWrappers { get; }
    ICollection<IDecoyScore> DecoyScores { get; }
}

public interface IHitExtendedInfo
{
    IHitHash HitHash { get; }
    ICollection<IQualitativeConfidence> QualitativeConfidences { get; }
    double? ObservedPrecursorMass { get; }
    MassType ObservedPrecursorMassType { get; }
    ICollection<IMatchingIon> MatchingFragmentIons { get; }
    double[] Scores { get; }
    ICollection<int> PrecursorScanNumbers { get; }
    ICollection<int> FragmentScanNumbers { get; }
}

/// <summary>
/// Turns search result files into result sets for the FDR, and hits of record back into full hits.
/// </summary>
public interface IResultSetGenerator
{
    Task<IEnumerable<string>> GetAllEntryAccessions(CancellationToken cancellationToken, IProgress<double> progress);
    Task<IResultSetGeneratorOutput> Generate(IAccessionMapper mapper, Func<string, int> matchingFragmentFilter,
        string tdReportPath, CancellationToken cancellationToken, IProgress<double> progress, bool useEmpiricalPScoreForFDR = false);
    /// <summary>
    /// Lets a caller choose among generators by result file before calling ConvertWrappersToHits
    /// with that same file.
    /// </summary>
    bool CanHandleResultFile(string resultFileName);
    Task<IEnumerable<IHitExtendedInfo>> ConvertWrappersToHits(string resultFileName, IEnumerable<IMinimalHitWrapper> wrappers);
}

public interface IHitScorePair<T>
{
    T Hit { get; }
    double Score { get; }
}

public interface IQValueCalculatorResult<T>
{
    T Hit { get; }
    double QValue { get; }
    double PValue { get; }
    int Rank { get; }
}

public interface IQValueCalculatorResultSet<T>
{
    IEnumerable<IQValueCalculatorResult<T>> Results { get; }
    double DependencyCorrection { get; }
}

public interface IQValueCalculator
{
    /// <summary>
    /// Generic over the hit type. Forward hits carry their score through IHitScorePair while decoys
    /// are bare scores, and each result pairs the hit back with its p-value, q-value and rank. The
    /// correction is off unless requested, and its value is reported on the result set.
    /// </summary>
    IQValueCalculatorResultSet<T> CalculateQValues<T>(IEnumerable<IHitScorePair<T>> forwardHits, IEnumerable<double> decoyScores, bool applyDependencyCorrection = false);
}
