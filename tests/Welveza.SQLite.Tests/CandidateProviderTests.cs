/*
 * Checks three candidate providers (a .fastp file, an APC SQLite database and a BrilaTra SQLite
 * database) against targets that each hold one precursor mass. Each provider returns the
 * proteoforms whose monoisotopic mass lies within 10 ppm of a precursor. Null or empty targets
 * give the default set instead. The tests also check how each source links a candidate back to its
 * isoform and protein entry. Info comes through the static import of CoreInformationTests.
 */
using SQLite;
using TopDownProteomics.Chemistry;
using Welveza.Proteomics;
using Welveza.Search;
using Welveza.Search.Apc;
using Welveza.Search.BrilaTra;
using Welveza.Search.Fastp;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using Xunit;
using static Welveza.SQLite.Tests.CoreInformationTests;

namespace Welveza.SQLite.Tests;

public class CandidateProviderTests
{
    // PEPTIDE: residues 781.34940 + water 18.01056 = 799.35996; phospho (+79.96633) on T gives 879.32629.
    internal const double Peptide = 799.35996, PhosphoPeptide = 879.32629;

    /// <summary>
    /// A minimal precursor: only its mass counts, and intensity, score and summed intensity are
    /// fixed at 1 with no charge states.
    /// </summary>
    internal record Mass(double Value) : IInferredNeutralMass
    {
        double IMassIntensityPair.Mass => Value;
        public double Intensity => 1;
        public double Score => 1;
        public MassType MassType => MassType.Monoisotopic;
        public ICollection<IInferredChargeState> ChargeStates => new List<IInferredChargeState>();
        public double SumIntensity => 1;
    }

    /// <summary>
    /// Carries the precursors only; there are no fragment sets.
    /// </summary>
    internal record Target(IList<IInferredNeutralMass> Precursors) : ITarget
    {
        public ICollection<IFragmentSet> FragmentSets => new List<IFragmentSet>();
    }

    /// <summary>
    /// Wraps one mass into the single target that the providers search around.
    /// </summary>
    private static ITarget[] TargetAt(double mass) => new ITarget[] { new Target(new List<IInferredNeutralMass> { new Mass(mass) }) };

    /// <summary>
    /// At 879.33 Da, 10 ppm is about 0.0088 Da, so PEPTIDE and its phospho form, about 80 Da apart,
    /// never match the same target.
    /// </summary>
    private static readonly ITolerance TenPpm = Tolerance.Create(10, MassUnit.ppm);

    [Fact]
    public void FastpGivesTheEntriesWithinTheTargetWindow()
    {
        using var temp = new TempFiles();
        var path = temp.File("db.fastp");
        File.WriteAllText(path, ">sp|P1|Plain\nPEPTIDE\n>sp|P2|Phospho\nPEPT[+79.966331]IDE\n>sp|P3|Other\nGGGGAAAA\n");
        var provider = new FastpCandidateProvider(path, Info, new FastpCandidateProvider.Parameters(TenPpm));

        // With null targets, all three entries come back.
        Assert.Equal(3, provider.GetCandidates(null, null).Count());
        // No targets at all fall back to the default range, as no precursors do.
        Assert.Equal(3, provider.GetCandidates(Array.Empty<ITarget>(), null).Count());

        // Only P2's phosphorylated PEPTIDE lies within 10 ppm of the phospho mass.
        var candidate = Assert.Single(provider.GetCandidates(TargetAt(PhosphoPeptide), null));
        Assert.Equal("PEPTIDE", candidate.Proteoform.Sequence);
        Assert.Equal("P2", candidate.Proteoform.BiologicalProteoform.Isoform.ProteinEntry.AccessionNumber);
        Assert.Equal(PhosphoPeptide, candidate.GetMass(MassType.Monoisotopic), 4);
        // The modification is on T, which is 0-based index 3 of PEPTIDE.
        Assert.Equal(3, Assert.Single(candidate.Proteoform.Modifications).Index);
    }

    [Fact]
    public void ApcLoadsEntriesAndCuratedProteoforms_AndGivesThemAsCandidates()
    {
        using var temp = new TempFiles();
        var path = temp.File("apc.sqlite");
        // Creates the schema before the loader writes to it.
        new SQLiteApcDatabaseAdmin(path).CreateDatabase();
        using (var loader = new SQLiteApcDatabaseLoader(path))
        {
            loader.LoadProteinEntries(new[] { Entry("P1", "MPEPTIDEK"), Entry("P2", "GGGGAAAA") });
            // PEPTIDE is the curated proteoform of P1, and P2 has none.
            loader.LoadCuratedProteoforms("P1", new IChemicalProteoform[] { new ChemicalProteoform("PEPTIDE") }, Info);
            // Commit runs before the loader is disposed, so the provider opened next reads the
            // loaded rows.
            loader.Commit();
        }

        using var provider = new SQLiteApcCandidateProvider(path, Info, new SQLiteApcCandidateProvider.Parameters(TenPpm));
        var candidate = Assert.Single(provider.GetCandidates(TargetAt(Peptide), null));
        Assert.Equal(Peptide, candidate.GetMass(MassType.Monoisotopic), 4);
        var isoform = candidate.Proteoform.BiologicalProteoform.Isoform;
        Assert.Equal(("P1", "MPEPTIDEK"), (isoform.ProteinEntry.AccessionNumber, isoform.Sequence));
        // PEPTIDE starts at 0-based index 1 of MPEPTIDEK.
        Assert.Equal(1, candidate.Proteoform.BiologicalProteoform.StartIndex);
        // A target 1 Da off is about 1250 ppm away, outside the 10 ppm window.
        Assert.Empty(provider.GetCandidates(TargetAt(Peptide + 1), null));
        // Empty targets give the curated proteoform only, not P2's entry.
        Assert.Single(provider.GetCandidates(Array.Empty<ITarget>(), null));

        // Isoforms with curated proteoforms are left out of the entries unless asked for.
        Assert.Equal(new[] { "P2" }, provider.GetProteinEntries().Select(e => e.AccessionNumber));
        using var all = new SQLiteApcCandidateProvider(path, Info, new SQLiteApcCandidateProvider.Parameters(TenPpm, filterIsoformsWithProteoforms: false));
        // With the filter off, both entries come back in load order.
        Assert.Equal(new[] { "MPEPTIDEK", "GGGGAAAA" }, all.GetProteinEntries().Select(e => e.Isoforms.Single().Sequence));

        // An injected connection stays open through the progress count and a whole enumeration,
        // and the accession filter counts through the entry table.
        using var conn = new SQLiteConnection(path);
        var parameters = new SQLiteApcCandidateProvider.Parameters(TenPpm);
        // Limits the provider to accession P1.
        parameters.SetParameter(SQLiteApcCandidateProvider.Parameters.ProtienEntryAccessionFilterKey, "P1");
        using var injected = new SQLiteApcCandidateProvider(conn, Info, parameters);
        // The first call passes a progress reporter, and the second runs on the same open
        // connection afterwards. Both must still find P1's proteoform.
        Assert.Single(injected.GetCandidates(TargetAt(Peptide), null, default, new Progress<double>()));
        Assert.Single(injected.GetCandidates(TargetAt(Peptide), null));
    }

    /// <summary>
    /// Builds an entry with one canonical isoform that shares the entry's accession, in the form
    /// the APC loader takes.
    /// </summary>
    private static IProteinEntry Entry(string accession, string sequence)
    {
        var entry = new ProteinEntry(accession, "G" + accession, "Protein " + accession);
        entry.Isoforms.Add(new ProteinIsoform(accession, entry, "Protein " + accession, sequence) { IsCanonical = true });
        return entry;
    }

    [Fact]
    public void BrilaTraReadsRESIDFormsWithModifications_AndTheirGeneInformation()
    {
        using var temp = new TempFiles();
        var path = temp.File("brilatra.sqlite");
        using (var conn = new SQLiteConnection(path))
        {
            // The tables are made by hand with only the columns the provider reads.
            conn.Execute("create table protein_sequence (id integer primary key, Sequence text)");
            conn.Execute("create table gene (id integer primary key, description text, ProteinSequenceid integer)");
            conn.Execute("create table protein_form (fid integer primary key, id integer, seq text, monoMass real, avMass real, numBases integer, basicSeq integer)");
            conn.Execute("insert into protein_sequence values (1, ?)", "MPEPTIDEK");
            // The description holds the gene name, the isoform accession and the text that the
            // provider splits at " in ".
            conn.Execute("insert into gene values (1, ?, 1)", ">GENE1, P12345-2; Kinase in Mouse");
            conn.Execute("insert into protein_form values (1, 1, 'PEPTIDE', ?, 0, 7, 1)", Peptide);
            // The bracketed mass marks T as modified, and monoMass holds the total that the search
            // window matches.
            conn.Execute("insert into protein_form values (2, 1, 'PEPT[79.966331]IDE', ?, 0, 7, 0)", PhosphoPeptide);
        }

        var provider = new SQLiteBrilaTraCandidateProteoformProvider(path, Info,
            new SQLiteBrilaTraCandidateProteoformProvider.Parameters(TenPpm), null, null, null);

        var candidate = Assert.Single(provider.GetCandidates(TargetAt(PhosphoPeptide), null));
        Assert.Equal("PEPTIDE", candidate.Proteoform.Sequence);
        // The mass is water plus the residues, the modified threonine included.
        Assert.Equal(PhosphoPeptide, candidate.GetMass(MassType.Monoisotopic), 4);
        var isoform = candidate.Proteoform.BiologicalProteoform.Isoform;
        // The entry accession is the isoform accession without its -2 suffix.
        Assert.Equal(("P12345", "P12345-2"), (isoform.ProteinEntry.AccessionNumber, isoform.AccessionNumber));
        // The description splits at " in ": the entry's part before it, the isoform's after.
        Assert.Equal(("Kinase", "Mouse"), (isoform.ProteinEntry.Description, isoform.Description));
        Assert.Equal(1, candidate.Proteoform.BiologicalProteoform.StartIndex);
        // Null targets give both forms of the sequence.
        Assert.Equal(2, provider.GetCandidates(null, null).Count());

        var gene = Assert.Single(provider.GetGeneSequenceInformation());
        // The gene comes back with its id and the sequence joined to it through ProteinSequenceid.
        Assert.Equal((1, "MPEPTIDEK"), (gene.GeneId, gene.Sequence));
    }
}
