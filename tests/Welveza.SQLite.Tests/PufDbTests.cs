/*
 * Writes a small PufDb result file that this test and the reporting tests share, then checks that
 * the targets stored in it read back with their masses, charges and scans. CreatePufDb writes a
 * FASTP database of three forward proteins and their reversed decoys. It builds one target per
 * forward protein, with a charge-2 precursor at the protein's monoisotopic mass and singly charged
 * b2 and b3 fragments. It then attaches one decoy hit and at least one forward hit to each target,
 * all matching the b2 fragment. The nested types implement the search and spectral interfaces with
 * fixed values. These tests do not compare values such as score 0.9 and intensity 1000.
 */
using Quadruple;
using SQLite;
using TopDownProteomics.Chemistry;
using Welveza.MassSpectrometry;
using Welveza.Reporting;
using Welveza.Reporting.Statistics;
using Welveza.Results;
using Welveza.Search;
using Welveza.Search.Fastp;
using Welveza.Search.PufDb;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using Xunit;
using static Welveza.SQLite.Tests.CoreInformationTests;

namespace Welveza.SQLite.Tests;

public class PufDbTests
{
    private record ChargeState(int Charge, double Intensity, double? MonoisotopicMz) : IInferredChargeState
    {
        /// <summary>
        /// The most abundant m/z reuses the monoisotopic m/z, and the average m/z is left null.
        /// </summary>
        public double? MostAbundantMz => MonoisotopicMz;
        public double? AverageMz => null;
        public double Score => 0.9;
        public double ScalingFactor => 1;
        public double? AppliedPpmShift => null;
    }

    // Classes, not records: the loader maps each mass object to its row.
    private class NeutralMass(double mass, int charge) : IInferredNeutralMass
    {
        public double Mass => mass;
        public double Intensity => 1000;
        public double Score => 0.9;
        public MassType MassType => MassType.Monoisotopic;
        /// <summary>
        /// Each mass carries exactly one charge state with m/z = mass / charge + proton. A
        /// precursor of mass 800 at charge 2 therefore sits at 400 plus one proton mass.
        /// </summary>
        public ICollection<IInferredChargeState> ChargeStates { get; } = new List<IInferredChargeState> { new ChargeState(charge, 1000, mass / charge + Proton) };
        public double SumIntensity => 1000;
    }

    private class FragmentSet(ICollection<IInferredNeutralMass> fragments, int scan) : IFragmentSetWithSource
    {
        public string FragmentationMethodId => "HCD";
        public ICollection<IInferredNeutralMass> Fragments => fragments;
        /// <summary>
        /// Each fragment set reports the single scan passed in; CreatePufDb passes 2.
        /// </summary>
        public ICollection<int> ScanNumbers => new[] { scan };
    }

    private class Target(NeutralMass precursor, FragmentSet fragmentSet) : ITargetWithSource
    {
        public IList<IInferredNeutralMass> Precursors => new List<IInferredNeutralMass> { precursor };
        /// <summary>
        /// Single() needs exactly one charge state, which NeutralMass always provides.
        /// </summary>
        public double Mz => precursor.ChargeStates.Single().MonoisotopicMz!.Value;
        /// <summary>
        /// Every target gives precursor scan 1, so all three targets share that scan.
        /// </summary>
        public ICollection<int> PrecursorScanNumbers => new[] { 1 };
        public ICollection<IFragmentSetWithSource> FragmentSets => new[] { fragmentSet };
        /// <summary>
        /// The explicit ITarget member returns the same fragment set, typed as IFragmentSet.
        /// </summary>
        ICollection<IFragmentSet> ITarget.FragmentSets => new IFragmentSet[] { fragmentSet };
    }

    private record Theoretical(IIonType IonType, int IonNumber, double TheoreticalMass, IInferredNeutralMass Observed) : IMatchedTheoreticalFragment
    {
        /// <summary>
        /// Each theoretical fragment reports one match: the observed mass it was built with.
        /// </summary>
        public IReadOnlyCollection<IMatchedObservedFragment> Matches => new[] { new Observed(this, Observed) };
        /// <summary>
        /// The cleavage site index is zero-based, so b2 gives index 1.
        /// </summary>
        public int CleavageSiteIndex => IonNumber - 1;
        /// <summary>
        /// The name is the lowercased ion-type id followed by the number; ion type B with number 2
        /// gives b2.
        /// </summary>
        public string Name => IonType.Id.ToLowerInvariant() + IonNumber;
    }

    private record Observed(IMatchedTheoreticalFragment MatchedTheoreticalFragment, IInferredNeutralMass MatchingFragment) : IMatchedObservedFragment
    {
        public double Mass => MatchingFragment.Mass;
        /// <summary>
        /// The difference is observed minus theoretical, and ppm divides by the observed mass.
        /// CreatePufDb builds the theoretical mass from the observed fragment, so both differences
        /// come out as 0.
        /// </summary>
        public double MassDifferenceDaltons => Mass - MatchedTheoreticalFragment.TheoreticalMass;
        public double MassDifferencePpm => MassDifferenceDaltons / Mass * 1e6;
        public bool IsDeltaM => false;
    }

    private record Hit(ICandidateProteoform Proteoform, IInferredNeutralMass MatchingPrecursor, IReadOnlyCollection<IMatchedTheoreticalFragment> MatchedTheoreticalFragments,
        IDictionary<string, Quad> Scores) : IHit
    {
        public double MassDifferenceDaltons => 0;
        public double MassDifferencePpm => 0;
        public int MatchedTheoreticalFragmentsCount => MatchedTheoreticalFragments.Count;
        /// <summary>
        /// Every match counts as N-terminal, which fits the b ions used here; the C-terminal count
        /// is 0.
        /// </summary>
        public int NTerminalIonsCount => MatchedTheoreticalFragments.Count;
        public int CTerminalIonsCount => 0;
    }

    private record TargetHits(ITarget Target, IEnumerable<IHit> Hits, IEnumerable<IHit> DecoyHits) : ITargetHitsPair;

    private record Search(string Name, ICollection<ISearchParameter> Parameters) : ISearch;

    private record Parameter(string Key, string Value) : ISearchParameter;

    private record DataFile(string Name, string? FilePath) : IInstrumentDataFile
    {
        public string Creator => "test";
        public DateTime CreationDate => new(2024, 1, 2);
        public string? Description => null;
    }

    /// <summary>
    /// The proton mass is used to turn neutral masses into charge-state m/z.
    /// </summary>
    private static readonly double Proton = Info.GetProtonMass();

    // b2 of PE, PEP and so on: residues + nothing (b ions carry no extra mass).
    private static double B(string sequence, int n) => sequence.Take(n).Sum(c => Info.GetResidue(c).GetMass(MassType.Monoisotopic));

    /// <summary>
    /// Three targets (scans 1 and 2 of run.raw), each with a forward and a decoy hit of a search.
    /// Forward P-scores 1e-10, 1e-8, 1e-3 and decoy P-scores 1e-4, 1e-2, 1e-1 give scores for the
    /// decoy comparison (-log10 P) of 10, 8, 3 and 4, 2, 1.
    /// </summary>
    internal static (string pufdb, string raw, List<ITarget> targets) CreatePufDb(TempFiles temp)
    {
        var fastp = temp.File("db.fastp");
        // Each decoy sequence is its forward sequence reversed; for example, PEPTIDE gives
        // EDITPEP.
        File.WriteAllText(fastp, ">sp|P1|One\nPEPTIDE\n>sp|P2|Two\nGGGGAAAAK\n>sp|P3|Three\nWWHHK\n" +
                                 ">sp|D1|Decoy one\nEDITPEP\n>sp|D2|Decoy two\nKAAAAGGGG\n>sp|D3|Decoy three\nKHHWW\n");
        // Candidates are keyed by accession number, so hits can be built for any forward or decoy
        // protein by name.
        var candidates = new FastpCandidateProvider(fastp, Info, new FastpCandidateProvider.Parameters(Tolerance.Create(10, MassUnit.ppm)))
            .GetCandidates(null, null).ToDictionary(c => c.Proteoform.BiologicalProteoform.Isoform.ProteinEntry.AccessionNumber);
        // B is the only ion type matched in any hit.
        var b = Info.GetIonTypes().Single(t => t.Id == "B");

        var raw = temp.File("run.raw");
        // The raw file is created empty; only its path and name are recorded with the results.
        File.WriteAllText(raw, "");
        // The PufDb goes into a results subfolder, which the reporting tests pass to the
        // result-set generator.
        var pufdb = Path.Combine(temp.Folder, "results", "run.pufdb");
        Directory.CreateDirectory(Path.GetDirectoryName(pufdb)!);
        new SQLitePufDbDatabaseAdmin(pufdb).CreateDatabase();

        var pairs = new List<ITargetHitsPair>();
        var targets = new List<ITarget>();
        foreach (var (forward, decoy, p, decoyP) in new[] { ("P1", "D1", 1e-10, 1e-4), ("P2", "D2", 1e-8, 1e-2), ("P3", "D3", 1e-3, 1e-1) })
        {
            var sequence = candidates[forward].Proteoform.Sequence;
            // b2 is the fragment every hit matches; b3 below is observed but matched by no hit.
            var fragment = new NeutralMass(B(sequence, 2), 1);
            // The precursor sits at the candidate's monoisotopic mass and is stored at charge 2.
            var precursor = new NeutralMass(candidates[forward].GetMass(MassType.Monoisotopic), 2);
            var target = new Target(precursor, new FragmentSet(new List<IInferredNeutralMass> { fragment, new NeutralMass(B(sequence, 3), 1) }, 2));
            targets.Add(target);
            // Forward and decoy hits on one target share the precursor and the b2 match. The
            // E-value is 10 times the P-score, and the C-score is 50 for every hit.
            IHit Hit(string accession, double pScore) => new Hit(candidates[accession], precursor,
                new[] { new Theoretical(b, 2, fragment.Mass, fragment) },
                new Dictionary<string, Quad> { ["PScore"] = pScore, ["EValue"] = pScore * 10, ["CScore"] = 50 });
            // A second, worse forward hit on the first target: only the best hit of a target counts.
            var hits = forward == "P1" ? new[] { Hit(forward, p), Hit("P3", 1e-5) } : new[] { Hit(forward, p) };
            // Each target gets exactly one decoy hit.
            pairs.Add(new TargetHits(target, hits, new[] { Hit(decoy, decoyP) }));
        }

        using var loader = new SQLitePufDbLoader(pufdb);
        // Wait blocks until the asynchronous load has written every pair, so Commit runs after the
        // last row. All pairs go under one search named search.
        loader.LoadSearchResults(pairs, new DataFile("run.raw", raw), new Search("search", new List<ISearchParameter> { new Parameter("tolerance", "10 ppm") })).Wait();
        loader.Commit();
        // Targets are returned in creation order (P1, P2, P3), which the read-back test compares
        // by index.
        return (pufdb, raw, targets);
    }

    [Fact]
    public async Task TargetsLoadedIntoAPufDbReadBackWithTheirMassesChargesAndScans()
    {
        using var temp = new TempFiles();
        var (pufdb, _, targets) = CreatePufDb(temp);

        using var reader = new SQLitePufDbReader(pufdb);
        // The loop below compares by index, so the targets must read back in the order they were
        // loaded.
        var read = (await reader.CreateTargets()).Cast<ITargetWithSource>().ToList();

        Assert.Equal(3, read.Count);
        for (var i = 0; i < 3; i++)
        {
            var expected = (ITargetWithSource)targets[i];
            Assert.Equal(expected.Mz, read[i].Mz, 9);
            Assert.Equal(new[] { 1 }, read[i].PrecursorScanNumbers);
            var precursor = Assert.Single(read[i].Precursors);
            Assert.Equal(expected.Precursors[0].Mass, precursor.Mass, 9);
            Assert.Equal(2, Assert.Single(precursor.ChargeStates).Charge);
            var set = Assert.Single(read[i].FragmentSets);
            Assert.Equal("HCD", set.FragmentationMethodId);
            Assert.Equal(new[] { 2 }, set.ScanNumbers);
            // The read fragment masses are sorted before comparing, because their order is not
            // relied on. The expected masses b2 and b3 are already ascending, since b3 adds a
            // residue.
            Assert.Equal(expected.FragmentSets.Single().Fragments.Select(f => f.Mass), set.Fragments.Select(f => f.Mass).OrderBy(m => m));
        }
    }
}
