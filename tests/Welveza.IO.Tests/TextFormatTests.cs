/*
 * Parses msalign text into targets and PSI-MI XML into experiments, interactors and interactions,
 * checking the parsed fields against fixed samples. The msalign sample is internal so the XML
 * tests can parse the same target. The first msalign test also writes the parsed target with
 * MsalignWriter and reads the file back, comparing the two. Each file-based test uses a file from
 * Path.GetTempFileName and deletes it in finally; the culture test also restores CurrentCulture
 * there, so a failing assert does not leave the thread under de-DE.
 */
using Welveza.IO.Msalign;
using Welveza.IO.PsiMi;
using Xunit;

namespace Welveza.IO.Tests;

public class TextFormatTests
{
    /// <summary>
    /// One msalign block of header keys, then tab-separated fragment lines, closed by END IONS; the
    /// #comment line sits before BEGIN IONS. The first fragment column is the mass and the third is
    /// the charge used for the m/z check below. The missing-keys test removes lines by matching
    /// "\n", so it relies on these lines ending in a bare line feed.
    /// </summary>
    internal const string Msalign = """
        #comment
        BEGIN IONS
        ID=7
        FRACTION_ID=0
        FILE_NAME=run.raw
        SCANS=12
        FRAGMENT_SCANS=12	13
        RETENTION_TIME=61.5
        LEVEL=2
        ACTIVATION=HCD
        MS_ONE_ID=3
        MS_ONE_SCAN=11
        PRECURSOR_SCANS=11
        PRECURSOR_MZ=500.5
        PRECURSOR_CHARGE=2
        PRECURSOR_MASS=998.985
        PRECURSOR_INTENSITY=100000
        300.25	1000	1
        450.5	2000	2
        END IONS
        """;

    /// <summary>
    /// The empty name gives the invariant culture, and de-DE uses a comma as its decimal separator,
    /// so both cases must read "500.5" as the same number.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("de-DE")]
    public async Task Msalign_reads_and_round_trips_through_the_writer(string culture)
    {
        // Dot decimals read and write alike under a culture whose decimal separator is a comma.
        var previous = System.Globalization.CultureInfo.CurrentCulture;
        // Set before parsing and writing so that both the reader and the writer run under the
        // chosen culture.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(culture);
        // Assert.Single fails unless exactly one target is returned, and the cast fails if that
        // target is not an MsalignTarget.
        var target = (MsalignTarget)Assert.Single(await new MsalignReader().ParseText(Msalign));

        // PrecursorId comes from MS_ONE_ID=3, Mz from PRECURSOR_MZ and the fragmentation method
        // from ACTIVATION.
        Assert.Equal((7, "run.raw", 3, 500.5, "HCD"), (target.Id, target.Filename, target.PrecursorId, target.Mz, target.FragmentationMethodId));
        // FRAGMENT_SCANS replaces the SCANS value; PRECURSOR_SCANS the MS_ONE_SCAN one.
        Assert.Equal([12, 13], target.ScanNumbers);
        Assert.Equal([11], target.PrecursorScanNumbers);
        // Exact equality shows the mass is taken as written: recomputing it from m/z and charge
        // would give (500.5 - 1.007276466) * 2 = 998.985447068.
        Assert.Equal(998.985, target.Precursor.Mass);
        Assert.Equal(2, target.Precursor.ChargeStates.Single().Charge);
        // Materialised once so that the same fragments feed both the mass checks and the
        // round-trip comparison.
        var fragments = target.Fragments.ToList();
        Assert.Equal([300.25, 450.5], fragments.Select(x => x.Mass));
        // Fragments carry no m/z: it comes from mass and charge, (450.5 + 2 * 1.007276466) / 2.
        Assert.Equal(226.257276466, fragments[1].ChargeStates.Single().MonoisotopicMz!.Value, 9);

        // GetTempFileName creates an empty file, which the writer then overwrites.
        var path = Path.GetTempFileName();
        try
        {
            await MsalignWriter.Write(path, [target]);
            var again = (MsalignTarget)Assert.Single(await new MsalignReader().Parse(path));
            // RetentionTime and Level are not asserted against fixed values, so these round-trip
            // checks are their only coverage.
            Assert.Equal((target.Id, target.RetentionTime, target.Level), (again.Id, again.RetentionTime, again.Level));
            Assert.Equal(target.ScanNumbers, again.ScanNumbers);
            // Compared as (mass, intensity) pairs in order, so the writer must keep the fragment
            // order as well as the values.
            Assert.Equal(fragments.Select(x => (x.Mass, x.Intensity)), again.Fragments.Select(x => (x.Mass, x.Intensity)));
        }
        finally { File.Delete(path); System.Globalization.CultureInfo.CurrentCulture = previous; }
    }

    [Fact]
    public async Task Msalign_block_with_missing_keys_names_them()
    {
        // Replace removes every match, and only the ID line has "ID=7" directly before a line
        // break, so FRACTION_ID and MS_ONE_ID stay.
        var text = Msalign.Replace("LEVEL=2\n", "").Replace("ID=7\n", "");
        var e = await Assert.ThrowsAsync<TopDownException>(() => new MsalignReader().ParseText(text));
        // The message lists the missing keys as Id then Level, joined by ", ", even though the
        // lines were removed in the opposite order.
        Assert.Equal("Target Id is null, Level is null", e.Message);
    }

    /// <summary>
    /// One entry: experiment 1, interactor 2 in the interactor list, and interaction 5. Its
    /// participant 6 points to interactor 2 by reference, while participant 7 defines interactor 3
    /// inline.
    /// </summary>
    const string PsiMi = """
        <?xml version="1.0" encoding="UTF-8"?>
        <entrySet level="2" version="5">
          <entry>
            <experimentList>
              <experimentDescription id="1">
                <names>
                  <shortLabel>exp-1</shortLabel>
                </names>
                <hostOrganismList>
                  <hostOrganism ncbiTaxId="9606">
                    <names>
                      <shortLabel>human</shortLabel>
                    </names>
                  </hostOrganism>
                </hostOrganismList>
                <interactionDetectionMethod>
                  <names>
                    <shortLabel>two hybrid</shortLabel>
                  </names>
                  <xref>
                    <primaryRef db="psi-mi" id="MI:0018"/>
                  </xref>
                </interactionDetectionMethod>
                <confidenceList>
                  <confidence><unit><names><shortLabel>score</shortLabel></names></unit><value>0.9</value></confidence>
                </confidenceList>
              </experimentDescription>
            </experimentList>
            <interactorList>
              <interactor id="2">
                <names>
                  <shortLabel>tst_human</shortLabel>
                  <alias type="gene name">TST</alias>
                </names>
                <organism ncbiTaxId="9606">
                  <names>
                    <shortLabel>human</shortLabel>
                  </names>
                </organism>
                <sequence>MKVLA</sequence>
              </interactor>
            </interactorList>
            <interactionList>
              <interaction id="5">
                <experimentList>
                  <experimentRef>1</experimentRef>
                </experimentList>
                <participantList>
                  <participant id="6">
                    <interactorRef>2</interactorRef>
                  </participant>
                  <participant id="7">
                    <interactor id="3">
                      <names/>
                      <sequence>MAA</sequence>
                    </interactor>
                  </participant>
                </participantList>
                <attributeList>
                  <attribute name="comment">direct</attribute>
                </attributeList>
              </interaction>
            </interactionList>
          </entry>
        </entrySet>
        """;

    /// <summary>
    /// Runs once as indented and once with the whitespace between tags removed, so the parser must
    /// not depend on whitespace text nodes.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PsiMi_reads_experiments_interactors_and_interactions(bool withoutWhitespace)
    {
        var path = Path.GetTempFileName();
        // The pattern only matches whitespace that lies entirely between a ">" and the next "<",
        // so text content such as TST and MKVLA is kept.
        File.WriteAllText(path, withoutWhitespace ? System.Text.RegularExpressions.Regex.Replace(PsiMi, @">\s+<", "><") : PsiMi);
        try
        {
            var parser = new PsiMiParser();

            var experiment = Assert.Single(parser.ParseExperimentList(path));
            Assert.Equal((1, "exp-1"), (experiment.Id, experiment.Names.ShortLabel));
            Assert.Equal(9606, Assert.Single(experiment.HostOrganisms).NcbiTaxonId);
            Assert.Equal("MI:0018", experiment.InteractionDetectionMethod.CrossReference.PrimaryReference.Id);

            // The list's interactor only, not the one written inline in participant 7.
            var interactor = Assert.Single(parser.ParseInteractorList(path));
            Assert.Equal((2, "MKVLA", 9606), (interactor.Id, interactor.Sequence, interactor.Organism.NcbiTaxonId));
            Assert.Equal("TST", Assert.Single(interactor.Names.Aliases).Value);

            // A single interaction is expected, holding both the referenced participant and the
            // inline one.
            var interaction = Assert.Single(parser.ParseInteractionList(path));
            Assert.Equal(5, interaction.Id);
            Assert.Equal([1], interaction.ExperimentReferences);
            // Only the first participant is checked; it carries a reference to interactor 2
            // instead of an inline interactor.
            var participant = interaction.Participants.First();
            Assert.Equal((6, 2), (participant.Id, participant.InteractorReference));
            Assert.Equal(("comment", "direct"), (Assert.Single(interaction.Attributes).Name, interaction.Attributes.Single().Value));
        }
        finally { File.Delete(path); }
    }
}
