/*
 * Checks that protein databases are parsed from FASTA, UniProt XML and ProForma FASTA, and mapped
 * by accession. ProteinDatabaseParser detects the format of a file or a text, raises InvalidParse
 * for records it skips, and maps UniProt modification descriptions through an
 * IUniprotModificationMapper. The local Mapper knows one description only, so the tests can show a
 * mapped modification and, by renaming it, an unmapped one that turns into a feature error. Each
 * file-based test writes a temporary file and deletes it in a finally block.
 */
using Welveza.Biochemistry;
using Welveza.IO;
using Welveza.IO.Fasta;
using Welveza.IO.UniProt;
using Welveza.Proteomics;
using Xunit;

namespace Welveza.IO.Tests;

public class ProteinDatabaseTests
{
    /// <summary>
    /// Built once and shared by every test as the core information source for parsing.
    /// </summary>
    static readonly ICoreInformationProvider Info = InMemoryCoreInformationProvider.CreateFromEmbedded();

    // Maps the one description the test entry uses: O-phospho-L-serine is RESID 37.
    sealed class Mapper : IUniprotModificationMapper
    {
        /// <summary>
        /// Matches on the start of the description, so "Phosphoserine; by PKA" maps. Any other
        /// description returns null and is left unmapped.
        /// </summary>
        public IModificationIdentifier GetModificationByIdentifier(string identifier)
            => identifier.StartsWith("Phosphoserine") ? new ModificationIdentifier("RESID", 37) : null;
    }

    /// <summary>
    /// The sequence is split by a line break and spaces, which the parser must remove to give
    /// MASPEKSGHW. The splice variant replaces positions 6 to 7 (KS) with R, and the modified
    /// residue at position 3 comes before that splice, so both isoforms keep it.
    /// </summary>
    const string UniProtXml = """
        <?xml version="1.0" encoding="UTF-8"?>
        <uniprot xmlns="http://uniprot.org/uniprot">
        <entry dataset="Swiss-Prot" created="2001-01-01" modified="2020-02-02" version="3">
          <accession>P99999</accession>
          <accession>Q11111</accession>
          <name>TEST_HUMAN</name>
          <protein>
            <recommendedName>
              <fullName>Test protein</fullName>
            </recommendedName>
          </protein>
          <gene>
            <name type="primary">TST</name>
          </gene>
          <organism>
            <name type="scientific">Homo sapiens</name>
            <dbReference type="NCBI Taxonomy" id="9606"/>
          </organism>
          <comment type="alternative products">
            <isoform>
              <id>P99999-1</id>
              <name>1</name>
              <sequence type="displayed"/>
            </isoform>
            <isoform>
              <id>P99999-2</id>
              <name>2</name>
              <sequence type="described" ref="VSP_1"/>
            </isoform>
          </comment>
          <dbReference type="GO" id="GO:0005737"/>
          <feature type="modified residue" description="Phosphoserine; by PKA">
            <location>
              <position position="3"/>
            </location>
          </feature>
          <feature type="splice variant" id="VSP_1">
            <original>KS</original>
            <variation>R</variation>
            <location>
              <begin position="6"/>
              <end position="7"/>
            </location>
          </feature>
          <sequence length="10" mass="1100" checksum="ABC" modified="2019-01-01" version="2">MAS
          PEK SGH W</sequence>
        </entry>
        </uniprot>
        """;

    /// <summary>
    /// Returns the path of a new temporary file; the caller deletes it.
    /// </summary>
    static string WriteTemp(string text)
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void Fasta_file_is_detected_and_parsed_and_a_bad_record_raises_InvalidParse()
    {
        // Three records: a valid one that ends in *, one with an X, and one whose header has no
        // accession and whose sequence holds a space.
        var path = WriteTemp(">sp|P12345|TEST_HUMAN Test protein\nMKVLA\nGGT*\n>sp|P23456|BAD_HUMAN Bad\nMKXA\n>plain header\nPEP TIDE\n");
        try
        {
            var parser = new ProteinDatabaseParser();
            var errors = new List<string>();
            parser.InvalidParse += (_, e) => errors.Add(e.Message);

            // With ensureInitialMethionine set, an M is put in front of a sequence that does not
            // start with one, so PEPTIDE becomes MPEPTIDE.
            var entries = parser.Parse(path, Info, new Mapper(), ensureInitialMethionine: true).ToList();

            // The X record is skipped and reported, so two entries remain.
            Assert.Equal(2, entries.Count);
            Assert.Equal("P12345", entries[0].ProteinEntry.AccessionNumber);
            // The sequence lines are joined and the trailing * is removed.
            Assert.Equal("MKVLAGGT", entries[0].ProteinEntry.Isoforms.Single().Sequence);
            // No accession: the header is the id; the initial methionine is added.
            Assert.Equal("plain header", entries[1].ProteinEntry.AccessionNumber);
            Assert.Equal("MPEPTIDE", entries[1].ProteinEntry.Isoforms.Single().Sequence);
            // The X of the bad record is at position 3.
            Assert.Equal("P23456 contains an invalid character (X, B, or Z) at position 3.", Assert.Single(errors));
            // The entry count includes the record that failed to parse, giving three.
            Assert.Equal(3, parser.GetEntryCount(path));
        }
        finally { File.Delete(path); }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void UniProt_entry_gives_canonical_and_spliced_isoform_with_mapped_ptm(bool withoutWhitespace)
    {
        // One run removes all whitespace between tags and one keeps it, so the parser has to read
        // both layouts.
        var path = WriteTemp(withoutWhitespace ? System.Text.RegularExpressions.Regex.Replace(UniProtXml, @">\s+<", "><") : UniProtXml);
        try
        {
            var info = new ProteinDatabaseParser().Parse(path, Info, new Mapper(), false).Single();
            var entry = info.ProteinEntry;

            Assert.Equal("P99999", entry.AccessionNumber);
            Assert.Equal("TST", entry.GeneName);
            Assert.Equal("Test protein", entry.Description);
            Assert.Equal(9606, entry.TaxonId);
            // FeatureErrors is null, not empty, when every feature maps.
            Assert.Null(info.FeatureErrors);

            var isoforms = entry.Isoforms.ToDictionary(x => x.AccessionNumber);
            Assert.Equal("MASPEKSGHW", isoforms["P99999-1"].Sequence);
            // KS (positions 6-7) replaced by R.
            Assert.Equal("MASPERGHW", isoforms["P99999-2"].Sequence);
            Assert.True(isoforms["P99999-2"].IsAlternateIsoform);
            foreach (var isoform in isoforms.Values)
            {
                var ptm = Assert.Single(isoform.Features);
                // UniProt's 1-based position 3 becomes the 0-based StartIndex 2.
                Assert.Equal(("RESID", 37, 2), (ptm.ModificationSetId, ptm.ModificationId, ptm.StartIndex));
            }

            var summary = new ProteinDatabaseParser().GetSummary(path);
            Assert.Equal(1, summary.TotalEntries);
            // The summary lists the description only up to the semicolon.
            Assert.Equal(["Phosphoserine"], summary.Modifications);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void Unmapped_ptm_is_a_feature_error_and_unknown_format_throws()
    {
        // The mapper returns null for Sulfotyrosine, so the feature becomes an error on the entry
        // instead of stopping the parse.
        var info = new ProteinDatabaseParser().ParseText(UniProtXml.Replace("Phosphoserine", "Sulfotyrosine"), Info, new Mapper(), false).Single();
        Assert.Equal("Invalid feature on entry P99999. Feature cannot be mapped or parsed.", Assert.Single(info.FeatureErrors));

        // Text that is neither FASTA nor UniProt XML throws. ToList makes sure the whole
        // enumeration runs inside Assert.Throws.
        Assert.Throws<TopDownException>(() => new ProteinDatabaseParser().ParseText("ID   TEST", Info, new Mapper(), false).ToList());
        Assert.Throws<TopDownException>(() => new ProteinDatabaseParser().GetEntryCountText("ID   TEST"));
    }

    [Fact]
    public void UniProt_entry_keeps_every_component_and_domain_name_group()
    {
        // A polyprotein names each chain in its own component group.
        var xml = UniProtXml.Replace("</protein>", """
            <component><recommendedName><fullName>Peptide A</fullName></recommendedName></component>
            <component><recommendedName><fullName>Peptide B</fullName></recommendedName></component>
            <domain><recommendedName><fullName>Domain A</fullName></recommendedName></domain>
            <domain><recommendedName><fullName>Domain B</fullName></recommendedName></domain>
            </protein>
            """);
        // UniProtXmlParser is used directly here and returns the raw entries with their name
        // groups.
        var entry = new UniProtXmlParser().ParseText(xml).Single();

        // Each component keeps its own name group, in document order.
        Assert.Equal(["Peptide A", "Peptide B"], entry.NameComponents.Select(x => x.RecommendedName.Full));
        Assert.Equal(["Domain A", "Domain B"], entry.NameDomains.Select(x => x.RecommendedName.Full));
    }

    [Fact]
    public void ProForma_fasta_file_reads_modified_sequences()
    {
        // Read from a path, as the .fastp candidate provider reads it.
        var path = WriteTemp(">sp|P1|Mod prot\nPEP[+79.966]TIDE\n");
        try
        {
            // The bracketed mass is taken out of the sequence and becomes a tag on the residue
            // before it.
            var entry = new ProFormaFastaParser().ParseNew(path).Single();

            Assert.Equal("P1", entry.AccessionNumber);
            Assert.Equal("Mod prot", entry.Description);
            Assert.Equal("PEPTIDE", entry.ProFormaTerm.Sequence);
            // The tag sits on the second P, the third residue, which is 0-based index 2.
            Assert.Equal(2, Assert.Single(entry.ProFormaTerm.Tags).ZeroBasedStartIndex);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void Accession_mapper_finds_sequence_in_reference()
    {
        // KVLA occurs twice in the sequence, at 0-based indexes 1 to 4 and 8 to 11.
        var path = WriteTemp(">sp|P12345|TEST_HUMAN Test protein\nMKVLAGGTKVLA\n");
        try
        {
            var mapper = new FastaAccessionMapper(path);
            // Lookups made before Initialize throw.
            Assert.Throws<TopDownException>(() => mapper.GetUpdatedProteinInformation("P12345", "KVLA"));
            // Initialize loads only the accessions it is given, here P12345.
            mapper.Initialize(["P12345"], CancellationToken.None, null);

            var hit = mapper.GetUpdatedProteinInformation("P12345", "KVLA");
            // The first occurrence wins; EndIndex is inclusive.
            Assert.Equal(("P12345", "TEST_HUMAN", 1, 4), (hit.Accession, hit.UniprotId, hit.StartIndex, hit.EndIndex));
            // A sequence that is not found in the reference throws; it does not return null.
            Assert.Throws<TopDownException>(() => mapper.GetUpdatedProteinInformation("P12345", "WWW"));
        }
        finally { File.Delete(path); }
    }
}
