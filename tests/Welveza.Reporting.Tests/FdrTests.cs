using MathNet.Numerics;
using Welveza.Reporting;
using Welveza.Reporting.Statistics;
using Xunit;

namespace Welveza.Reporting.Tests;

public class FdrTests
{
    private record Hit(double ScoreForDecoy, int ChemicalProteoformId, int BiologicalProteoformId, int IsoformId,
        int EntryId, bool IsCharacterized, string DataFileName, string ResultFileName, int HitId) : IHitHash;

    private static Hit H(int id, double score, int bio, int iso, int entry) => new(score, bio, bio, iso, entry, true, "a.raw", "a.pufdb", id);

    // Forward: h1 (10) and h2 (5) share isoform 1 / entry 1, h3 (1) is isoform 2 / entry 2.
    // Decoys 4 and 0.5 are two isoforms of one entry.
    private static readonly Hit H1 = H(1, 10, 1, 1, 1), H2 = H(2, 5, 2, 1, 1), H3 = H(3, 1, 3, 2, 2);

    private static IResultSetGeneratorOutput Output()
    {
        var resultSet = new ResultSet("search", true, new List<IHitHash> { H1, H2, H3 },
            new List<IHitHash> { H(10, 4, 10, 10, 10), H(11, 0.5, 11, 11, 10) }, true,
            new List<IScoreType>(), 0, 0, new List<bool>());
        return new ResultSetGeneratorOutput(new[] { resultSet }, new[] { "a.raw" });
    }

    private static Dictionary<(int, AggregationLevel, bool), double?> Confidences(IFdrResult result) =>
        result.Wrappers.SelectMany(w => w.QualitativeConfidences.Select(c => (w.HitHash.HitId, c)))
            .ToDictionary(x => (x.HitId, x.c.AggregationLevel, x.c.IsGlobal()), x => x.c.IsGlobal() ? x.c.GlobalQvalue : x.c.Qvalue);

    [Fact]
    public void EmpiricalFdr_GivesLocalAndGlobalQValuesPerLevel_AndFiltersOnCutoff()
    {
        // Empirical q = (decoys >= score + 1) / (decoys + 1) * forwards / rank, then the running minimum from the bottom.
        // Proteoform/Protein (3 forwards, decoys 4 and 0.5): 10 -> min(1/3*3/1, 0.5) = 0.5; 5 -> 1/3*3/2 = 0.5; 1 -> 2/3*3/3.
        // Isoform (best per isoform 10 and 1, decoys 4 and 0.5): 10 -> 1/3*2/1; 1 -> 2/3*2/2: both 2/3.
        // Entry (10 and 1; the decoy entry keeps its best, 4): 10 -> 1/2*2/1 = 1; 1 -> 2/2*2/2 = 1.
        var results = new FdrCalculator(new EmpiricalQValueCalculator(), HitAggregateType.Max)
            .CalculateFdr(Output(), false, 1.0, CancellationToken.None, null).ToList();
        var result = Assert.Single(results);
        var c = Confidences(result);
        const double twoThirds = 2.0 / 3;
        foreach (var global in new[] { false, true })
        {
            foreach (var level in new[] { AggregationLevel.Proteoform, AggregationLevel.Protein })
            {
                Assert.Equal(0.5, c[(1, level, global)]!.Value, 9);
                Assert.Equal(0.5, c[(2, level, global)]!.Value, 9);
                Assert.Equal(twoThirds, c[(3, level, global)]!.Value, 9);
            }
            Assert.Equal(twoThirds, c[(1, AggregationLevel.Isoform, global)]!.Value, 9);
            Assert.Equal(twoThirds, c[(3, AggregationLevel.Isoform, global)]!.Value, 9);
            Assert.Equal(1, c[(1, AggregationLevel.Entry, global)]!.Value, 9);
            Assert.Equal(1, c[(3, AggregationLevel.Entry, global)]!.Value, 9);
            // h2 is not the best hit of its isoform or entry.
            Assert.False(c.ContainsKey((2, AggregationLevel.Isoform, global)));
            Assert.False(c.ContainsKey((2, AggregationLevel.Entry, global)));
        }
        // Two decoy scores per level, but one at Entry level (both decoys are of one entry).
        Assert.Equal(7, result.DecoyScores.Count);

        var filtered = new FdrCalculator(new EmpiricalQValueCalculator(), HitAggregateType.Max)
            .CalculateFdr(Output(), false, 0.5, CancellationToken.None, null).Single();
        Assert.Equal(new[] { 1, 2 }, filtered.Wrappers.Select(w => w.HitHash.HitId).OrderBy(x => x));
    }

    [Fact]
    public void NoopFdr_GivesZeroQValues_SoEveryHitPassesAZeroCutoff()
    {
        var result = new FdrCalculator(new NoopQValueCalculator(), HitAggregateType.Max)
            .CalculateFdr(Output(), false, 0, CancellationToken.None, null).Single();
        Assert.Equal(3, result.Wrappers.Count);
        Assert.All(result.Wrappers.SelectMany(w => w.QualitativeConfidences),
            q => Assert.Equal(0, q.IsGlobal() ? q.GlobalQvalue!.Value : q.Qvalue!.Value));
    }

    [Fact]
    public void EnhancedAndGammaFdr_ScoreEachLevelAgainstItsDecoys()
    {
        // The gamma fit needs two different decoy scores at every level, so the decoys are of two entries here.
        var resultSet = new ResultSet("s", true, new List<IHitHash> { H1, H2, H3 }, new List<IHitHash> { H(10, 4, 10, 10, 10), H(11, 0.5, 11, 11, 11) },
            true, new List<IScoreType>(), 0, 0, new List<bool>());
        var result = new FdrCalculator(new EnhancedQValueCalculator(), HitAggregateType.Max)
            .CalculateFdr(new ResultSetGeneratorOutput(new[] { resultSet }, Array.Empty<string>()), false, 1.0, CancellationToken.None, null).Single();
        Assert.Equal(2.0 / 3, Confidences(result)[(3, AggregationLevel.Proteoform, false)]!.Value, 9);

        // The gamma calculator gets each level's best scores against that level's decoy scores.
        var gamma = new FdrCalculator(new GammaQValueCalculator(), HitAggregateType.Max)
            .CalculateFdr(new ResultSetGeneratorOutput(new[] { resultSet }, Array.Empty<string>()), false, 1.0, CancellationToken.None, null).Single();
        var direct = new GammaQValueCalculator().CalculateQValues(Pairs(("1", 10), ("3", 1)), new[] { 4, 0.5 }).Results.ToList();
        Assert.Equal(direct[0].QValue, Confidences(gamma)[(1, AggregationLevel.Isoform, false)]!.Value, 12);
        Assert.Equal(direct[1].QValue, Confidences(gamma)[(3, AggregationLevel.Isoform, false)]!.Value, 12);
    }

    [Fact]
    public void WithoutDecoys_EveryLocalConfidenceIsMinusOne()
    {
        var resultSet = new ResultSet("s", true, new List<IHitHash> { H1 }, new List<IHitHash>(), true, new List<IScoreType>(), 0, 0, new List<bool>());
        var result = new FdrCalculator(new EmpiricalQValueCalculator(), HitAggregateType.Max)
            .CalculateFdr(new ResultSetGeneratorOutput(new[] { resultSet }, Array.Empty<string>()), false, 1, CancellationToken.None, null).Single();
        var local = Assert.Single(result.Wrappers).QualitativeConfidences.Where(q => !q.IsGlobal()).ToList();
        Assert.Equal(4, local.Count);
        Assert.All(local, q => { Assert.Equal(-1, q.Pvalue); Assert.Equal(-1, q.Qvalue); });
    }

    [Theory]
    [InlineData(HitAggregateType.Max, 5)]
    [InlineData(HitAggregateType.Sum, 8)]
    [InlineData(HitAggregateType.Average, 4)]
    public void DecoyScoreOfAGroup_FollowsTheAggregateType(HitAggregateType type, double expected)
    {
        // Two decoys (5 and 3) of one entry: the Entry level stores one decoy score.
        var resultSet = new ResultSet("s", true, new List<IHitHash> { H1 }, new List<IHitHash> { H(10, 5, 10, 10, 10), H(11, 3, 11, 11, 10) },
            true, new List<IScoreType>(), 0, 0, new List<bool>());
        var result = new FdrCalculator(new EmpiricalQValueCalculator(), type)
            .CalculateFdr(new ResultSetGeneratorOutput(new[] { resultSet }, Array.Empty<string>()), false, 1, CancellationToken.None, null).Single();
        Assert.Equal(expected, Assert.Single(result.DecoyScores, d => d.AggregationLevel == AggregationLevel.Entry).Score);
    }

    private static IEnumerable<IHitScorePair<string>> Pairs(params (string, double)[] hits) => hits.Select(h => new HitScorePair<string>(h.Item1, h.Item2));

    [Fact]
    public void Empirical_TiesCountAgainstTheHit_AndDependencyCorrectionIsHarmonic()
    {
        // One forward at 4 with a decoy at 4: the decoy passes, (1 + 1) / (1 + 1) = 1.
        var tie = new EmpiricalQValueCalculator().CalculateQValues(Pairs(("a", 4)), new[] { 4.0 }).Results.Single();
        Assert.Equal(1, tie.QValue);
        // Three forwards above the only decoy: p = 1/2 each; the best q is 1/2 * 3/3, times 1 + 1/2 + 1/3 with correction.
        var set = new EmpiricalQValueCalculator().CalculateQValues(Pairs(("a", 9), ("b", 8), ("c", 7)), new[] { 1.0 }, true);
        Assert.Equal(11.0 / 6, set.DependencyCorrection, 12);
        Assert.Equal(0.5 * 11.0 / 6, set.Results.Last().QValue, 9);
        Assert.Equal(new[] { 1, 2, 3 }, set.Results.Select(r => r.Rank));
    }

    [Fact]
    public void MergeAndCorrect_CountsConsumedEntriesAcrossSearches_AndSkipsRepeats()
    {
        // x is found by both searches. x: 0.01 * (1 + 1 equal head) / 1; y: 0.02 * (2 + 1 queued) / 2;
        // z: 0.03 * (2 + 2 finished) / 3.
        var merged = QValueUtility.MergeAndCorrectQValues(new List<IList<IHitScorePair<string>>>
        {
            Pairs(("x", 0.01), ("y", 0.02)).ToList(),
            Pairs(("x", 0.01), ("z", 0.03)).ToList()
        }).ToDictionary(p => p.Hit, p => p.Score);
        Assert.Equal(3, merged.Count);
        Assert.Equal(0.02, merged["x"], 12);
        Assert.Equal(0.03, merged["y"], 12);
        Assert.Equal(0.04, merged["z"], 12);
    }

    [Fact]
    public void Gamma_FitIsTheMaximumLikelihoodOne_AndPValuesAreItsUpperTail()
    {
        var decoys = new[] { 0.5, 1.0, 2.0, 4.0, 6.0 };
        var mean = decoys.Average();
        var s = Math.Log(mean) - decoys.Average(Math.Log);
        var fit = GammaQValueCalculator.FitGammaDistributionMaximumLikelihood(decoys.Sum(), decoys.Sum(Math.Log), decoys.Length);
        // The likelihood equations: mean = shape / rate and ln(shape) - digamma(shape) = s.
        Assert.Equal(mean, fit.Shape / fit.Rate, 9);
        Assert.Equal(s, Math.Log(fit.Shape) - SpecialFunctions.DiGamma(fit.Shape), 8);

        var results = new GammaQValueCalculator(1e-10, 1e-7).CalculateQValues(Pairs(("a", 3), ("b", 8)), decoys).Results.ToList();
        Assert.Equal(new[] { "b", "a" }, results.Select(r => r.Hit));
        Assert.Equal(1 - fit.CumulativeDistribution(8), results[0].PValue, 6);
        Assert.Equal(results[1].PValue * 2 / 2, results[1].QValue, 12);
        Assert.Equal(results[0].PValue * 2 / 1, results[0].QValue, 12);

        // Enhanced: a hit below the best decoy (6) keeps the empirical q; above it, the smaller of the two.
        var empirical = new EmpiricalQValueCalculator().CalculateQValues(Pairs(("a", 3), ("b", 8)), decoys).Results.ToList();
        var gammaCorrected = new GammaQValueCalculator(1e-10, 1e-7).CalculateQValues(Pairs(("a", 3), ("b", 8)), decoys, true).Results.ToList();
        var enhanced = new EnhancedQValueCalculator().CalculateQValues(Pairs(("a", 3), ("b", 8)), decoys).Results.ToList();
        Assert.Equal(empirical[1].QValue, enhanced[1].QValue);
        Assert.Equal(Math.Min(empirical[0].QValue, gammaCorrected[0].QValue), enhanced[0].QValue);
        Assert.Throws<TopDownException>(() => new EnhancedQValueCalculator().CalculateQValues(Pairs(("a", 3)), Array.Empty<double>()));
        // One positive decoy gives no gamma fit: the empirical q-values stand.
        Assert.Equal(new EmpiricalQValueCalculator().CalculateQValues(Pairs(("a", 3), ("b", 8)), [6.0]).Results.Select(r => r.QValue),
            new EnhancedQValueCalculator().CalculateQValues(Pairs(("a", 3), ("b", 8)), [6.0]).Results.Select(r => r.QValue));
    }
}
