/*
 * Flattens a search hit into a Hit row. Ids link the row to its search instance, its chemical
 * proteoform and an optional matching precursor, while mass differences and ion counts are copied
 * directly. Five named scores are pulled from the hit's score dictionary into double columns. The
 * proteoform, precursor, fragments, full dictionary and Quad likelihood are marked Ignore, so a
 * hit read back from the table carries only the flat columns.
 */
using System.Collections.Generic;

using Quadruple;

using Welveza.Results;
using Welveza.SpectralProcessing;
using Welveza.Search;

using SQLite;

namespace Welveza.Dto;

[SQLite.Table("Hit")]
internal class HitDto : IHit
{
    /// <summary>
    /// Narrows the Quad to double. A missing name yields 0 rather than an error; for example, a hit
    /// without "CScore" stores a CScore of 0.
    /// </summary>
    static double TryGetScore(IHit hit, string scoreName)
    {
        return hit.Scores.TryGetValue(scoreName, out Quad score)
            ? (double)score
            : 0;
    }

    /// <summary>
    /// The ids come from the caller rather than from the hit. The Quad likelihood is rebuilt from
    /// the double read for "LambdaLikelihood".
    /// </summary>
    public static HitDto Wrap(IHit hit, int searchInstanceId, int chemicalProteoformId, int? matchingPrecursorId, bool isDecoy)
    {
        return new HitDto
        {
            SearchInstanceId = searchInstanceId,
            Proteoform = hit.Proteoform,
            ChemicalProteoformId = chemicalProteoformId,
            MatchingPrecursor = hit.MatchingPrecursor,
            MatchingPrecursorId = matchingPrecursorId,
            IsDecoy = isDecoy,
            MatchedTheoreticalFragments = hit.MatchedTheoreticalFragments,
            MassDifferenceDaltons = hit.MassDifferenceDaltons,
            MassDifferencePpm = hit.MassDifferencePpm,
            MatchedTheoreticalFragmentsCount = hit.MatchedTheoreticalFragmentsCount,
            NTerminalIonsCount = hit.NTerminalIonsCount,
            CTerminalIonsCount = hit.CTerminalIonsCount,
            ProbabilityScore = TryGetScore(hit, "PScore"),
            EmpiricalPScore = TryGetScore(hit, "EmpiricalPScore"),
            ExpectedValueScore = TryGetScore(hit, "EValue"),
            ProteoformLevel = TryGetScore(hit, "ProteoformLevel"),
            LikelihoodQuad = (Quad)TryGetScore(hit, "LambdaLikelihood"),
            CScore = TryGetScore(hit, "CScore"),
            Scores = hit.Scores
        };
    }

    [SQLite.PrimaryKey]
    [SQLite.AutoIncrement]
    public int Id { get; set; }


    public int SearchInstanceId { get; set; }

    public int ChemicalProteoformId { get; set; }

    public int? MatchingPrecursorId { get; set; }

    public bool IsDecoy { get; set; }

    [SQLite.Ignore]
    public ICandidateProteoform Proteoform { get; set; }

    [SQLite.Ignore]
    public IInferredNeutralMass MatchingPrecursor { get; set; }

    [SQLite.Ignore]
    public IReadOnlyCollection<IMatchedTheoreticalFragment> MatchedTheoreticalFragments { get; set; }

    public double MassDifferenceDaltons { get; set; }

    public double MassDifferencePpm { get; set; }

    public int MatchedTheoreticalFragmentsCount { get; set; }

    public int NTerminalIonsCount { get; set; }

    public int CTerminalIonsCount { get; set; }

    public double ProbabilityScore { get; set; }

    public double EmpiricalPScore { get; set; }

    public double ExpectedValueScore { get; set; }

    public double ProteoformLevel { get; set; }

    /// <summary>
    /// Not a column, so this value exists only on the in-memory object.
    /// </summary>
    [SQLite.Ignore]
    public Quad LikelihoodQuad { get; set; }

    public double CScore { get; set; }

    /// <summary>
    /// The dictionary itself is not a column. Only ProbabilityScore, EmpiricalPScore,
    /// ExpectedValueScore, ProteoformLevel and CScore are stored.
    /// </summary>
    [SQLite.Ignore]
    public IDictionary<string, Quad> Scores { get; set; }

    /// <summary>
    /// Wrap does not set this and it is not a column, so it stays false unless a caller sets it.
    /// </summary>
    [SQLite.Ignore]
    public bool IsDeltaM { get; set; }
}
