/*
 * Checks the embedded core data: element, isotope, residue, modification and ion-type masses.
 * Lookups of unknown items throw their own exception types, and a JSON copy of the data loads from
 * disk but is refused once a required mass is removed.
 */
using System.Reflection;
using System.Text.Json.Nodes;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using Welveza.Biochemistry;
using Xunit;

namespace Welveza.Tests;

public class CoreInformationTests
{
    /// <summary>
    /// Loaded once and shared; other test classes reach it through using static.
    /// </summary>
    internal static readonly ICoreInformationProvider Info = InMemoryCoreInformationProvider.CreateFromEmbedded();

    [Fact]
    public void EmbeddedDataGivesElementsResiduesModificationsAndIonTypes()
    {
        // Carbon: 12C defines the scale; average = 12 * 0.9893 + 13.0033548 * 0.0107.
        Assert.Equal(12.0, Info.GetElement("C").GetMass(MassType.Monoisotopic), 9);
        Assert.Equal(12.0107, Info.GetElement(6).GetMass(MassType.Average), 4);
        // Carbon pinned to 13C weighs its isotope's mass.
        Assert.Equal(13.0033548, Info.GetElement("C", 13).GetMass(MassType.Monoisotopic), 6);
        // Glycine residue C2H3NO.
        Assert.Equal(57.02146, Info.GetResidue('G').GetMass(MassType.Monoisotopic), 5);
        // Unimod 21 (phospho) is HPO3.
        Assert.Equal(79.96633, Info.GetModification(new ModificationIdentifier("Unimod", 21)).GetDeltaMass(MassType.Monoisotopic), 5);
        // A y ion carries the water of the C terminus.
        Assert.Equal(18.010565, Info.GetIonType(IonPair.BY, Terminus.C).GetMass(MassType.Monoisotopic), 6);
        // Sorted before comparing because the provider's order is not relied on.
        Assert.Equal(new[] { "C", "Zdot" }, Info.GetIonTypesByFragmentationMethodId("ETD").Select(x => x.Id).OrderBy(x => x));
        Assert.Contains(Info.GetCleavageRules(), r => r.Id == "trypsin");
    }

    [Fact]
    public void UnknownElementResidueModificationAndIonTypeAreRejected()
    {
        Assert.Throws<InvalidOperationException>(() => Info.GetElement("Xx"));
        Assert.Throws<TopDownException>(() => Info.GetResidue('B'));
        // A lowercase letter is rejected as well, so residue lookup depends on case.
        Assert.Throws<TopDownException>(() => Info.GetResidue('g'));
        Assert.Throws<ModificationNotFoundException>(() => Info.GetModification(new ModificationIdentifier("Unimod", 2)));
        // An unknown set name throws a different exception than an unknown id in a known set.
        Assert.Throws<ArgumentException>(() => Info.GetModification(new ModificationIdentifier("NoSuchSet", 1)));
        Assert.Throws<NotSupportedException>(() => Info.GetIonType(IonPair.W, Terminus.N));
    }

    [Fact]
    public void JsonFileLoadsAndAMissingMassIsRejected()
    {
        // The ! is needed because GetManifestResourceStream returns null when no resource has that
        // name.
        using var stream = typeof(InMemoryCoreInformationProvider).Assembly
            .GetManifestResourceStream("Welveza.encodedInMemoryCoreInformationProvider.json")!;
        var json = JsonNode.Parse(stream)!.AsObject();
        // A Guid in the name keeps test runs from sharing one file.
        var path = Path.Combine(Path.GetTempPath(), $"core-{Guid.NewGuid()}.json");
        try
        {
            File.WriteAllText(path, json.ToJsonString());
            Assert.Equal(1.007276, InMemoryCoreInformationProvider.CreateFromJson(path).GetProtonMass(), 6);

            // A mass left out binds to 0, which the loader treats as missing.
            json.Remove("ElectronMass");
            // Overwrites the same file, so the second load sees the JSON without ElectronMass.
            File.WriteAllText(path, json.ToJsonString());
            Assert.Throws<ArgumentException>(() => InMemoryCoreInformationProvider.CreateFromJson(path));
        }
        finally
        {
            // Runs even when an assertion fails, so the temp file is removed either way.
            File.Delete(path);
        }
    }
}
