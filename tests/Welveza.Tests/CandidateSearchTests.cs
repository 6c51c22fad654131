/*
 * Tests the sliding candidate search: a stored sequence yields the sub-sequence whose mass matches
 * a target, a failing provider ends the producer with an error, and a target with no precursor
 * masses accepts any candidate. Small records stand in for the inferred masses and targets, and
 * the provider subclass feeds fixed sequences to the base class's per-candidate search.
 */
using TopDownProteomics.Chemistry;
using Welveza.Messaging;
using Welveza.Proteomics;
using Welveza.Search;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using Xunit;
using static Welveza.Tests.CoreInformationTests;

namespace Welveza.Tests;

public class CandidateSearchTests
{
    /// <summary>
    /// Only Value matters to these tests. Every other member returns a constant 1 or an empty
    /// charge-state list.
    /// </summary>
    private record Mass(double Value) : IInferredNeutralMass
    {
        double IMassIntensityPair.Mass => Value;
        public double Intensity => 1;
        public double Score => 1;
        public MassType MassType => MassType.Monoisotopic;
        public ICollection<IInferredChargeState> ChargeStates => new List<IInferredChargeState>();
        public double SumIntensity => 1;
    }

    /// <summary>
    /// Only the precursor masses are set; the fragment sets are always empty.
    /// </summary>
    private record Target(IList<IInferredNeutralMass> Precursors) : ITarget
    {
        public ICollection<IFragmentSet> FragmentSets => new List<IFragmentSet>();
    }

    /// <summary>Slides stored entries over the targets, as a database-backed provider does.</summary>
    private class EntryProvider(SlidingCandidateProteoformProvider.SlidingParameters parameters, string[] entries)
        : SlidingCandidateProteoformProvider(parameters)
    {
        /// <summary>
        /// Builds a candidate from each stored sequence and passes it with the targets to the base
        /// class's per-candidate overload, which does the matching.
        /// </summary>
        public override IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets, IMessenger messenger,
            CancellationToken cancellationToken = default, IProgress<double> progress = null)
            => entries.Select(Candidate).SelectMany(c => GetCandidates(c, targets, Info));

        /// <summary>
        /// Builds an unmodified candidate that spans the whole sequence, from index 0 to Length -
        /// 1, with its monoisotopic and average masses.
        /// </summary>
        public static ICandidateProteoform Candidate(string sequence)
        {
            var chemical = new ChemicalProteoform(sequence);
            var mass = ProteomicsUtilityExtended.GetUnmodifiedSequenceMass(sequence, Info);
            var isoform = new ProteinIsoform("P" + sequence, null, sequence, sequence);
            var biological = new BiologicalProteoform(isoform, chemical, null, 0, sequence.Length - 1);
            return CandidateProteoform.Create(new ResultChemicalProteoform(chemical, mass.GetMass(MassType.Monoisotopic),
                mass.GetMass(MassType.Average), biological), Info);
        }
    }

    /// <summary>
    /// A 10 ppm precursor tolerance, shared by all three tests.
    /// </summary>
    private static readonly SlidingCandidateProteoformProvider.SlidingParameters Parameters = new(Tolerance.Create(10, MassUnit.ppm), true);

    [Fact]
    public void SlidingFindsTheSubsequenceMatchingTheTarget()
    {
        var provider = new EntryProvider(Parameters, new[] { "PEPTIDEK", "GGGGAAAA" });
        var target = new Target(new List<IInferredNeutralMass> { new Mass(799.35996) });

        // Only one candidate comes out across both entries: GGGGAAAA gives nothing, and PEPTIDEK
        // gives only the part without its final K.
        var candidate = Assert.Single(provider.GetCandidates(new[] { target }, new Messenger()));
        Assert.Equal("PEPTIDE", candidate.Proteoform.Sequence);
        Assert.Equal(799.35996, candidate.GetMass(MassType.Monoisotopic), 4);
        Assert.Equal(7, candidate.Residues.Length);
    }

    [Fact]
    public void ProducerEndsWithTheProviderErrorInsteadOfWaitingForever()
    {
        // 'B' is no residue, so the base provider throws inside the producer's background task.
        var producer = new SlidingCandidateProteoformProducer(new EntryProvider(Parameters, new[] { "B" }),
            new SlidingCandidateProteoformProducer.Parameters(Tolerance.Create(10, MassUnit.ppm)), null, Info, new ParallelOptions());

        var run = Task.Run(() => producer.GetCandidateTargetSearchContexts(Array.Empty<ITargetSearchContextNew>(), 0).ToList());
        // WhenAny returns the run task only if it ends before the 30 second delay, so a producer
        // that hangs fails this check rather than blocking the suite.
        Assert.Same(run, Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(30))).Result);
        Assert.True(run.IsFaulted);
    }

    [Fact]
    public void TargetWithoutPrecursorsAcceptsEveryCandidate()
    {
        var provider = new EntryProvider(Parameters, Array.Empty<string>());
        var candidate = EntryProvider.Candidate("PEPTIDE");
        Assert.True(provider.IsCandidateValidForTarget(candidate, new Target(new List<IInferredNeutralMass>())));
        // 799.362 is 0.002 from the candidate's 799.35996, about 2.6 ppm, so it falls inside the
        // 10 ppm window.
        Assert.True(provider.IsCandidateValidForTarget(candidate, new Target(new List<IInferredNeutralMass> { new Mass(799.362) })));
        // 799.40 is about 0.04 away, roughly 50 ppm, so it falls outside the window.
        Assert.False(provider.IsCandidateValidForTarget(candidate, new Target(new List<IInferredNeutralMass> { new Mass(799.40) })));
    }
}
