/*
 * Builds a SQLite core-information database from the embedded in-memory provider, then checks that
 * a SQLite provider reading it returns the same masses, residues, modifications, isotopes,
 * fragmentation methods and ion types. The shared Info provider also supplies expected values to
 * other test classes, which import it statically.
 */
using TopDownProteomics.Chemistry;
using Welveza.CoreInformation;
using Xunit;

namespace Welveza.SQLite.Tests;

public class CoreInformationTests
{
    /// <summary>
    /// One provider built from the embedded data serves as the reference for every expected value.
    /// Building it again in each test would give the same values.
    /// </summary>
    internal static readonly ICoreInformationProvider Info = InMemoryCoreInformationProvider.CreateFromEmbedded();

    /// <summary>Writes the embedded core information into a new core-information database.</summary>
    internal static string CreateCoreInformationDatabase(TempFiles temp)
    {
        var path = temp.File("core.sqlite");
        // The schema has to exist before the loader opens the path, because the loader only fills
        // tables that are already there.
        new SQLiteCoreInformationDatabaseAdmin(path).CreateDatabase();
        using var loader = new SQLiteCoreInformationLoader(path);
        loader.LoadElements(Info.GetElements());
        loader.LoadAminoAcids(Info.GetResidues());
        loader.LoadModifications(Info.GetModifications());
        loader.LoadFragmentationMethods(Info.GetFragmentationMethods());
        loader.LoadIonTypes(Info.GetIonTypes());
        // Each common mass is stored as a pair of monoisotopic and average values. Water and
        // hydrogen depend on the mass type. Proton, electron, neutron and isotope difference have
        // a single value, so it goes into both columns.
        foreach (var (id, mass) in new (string, Func<MassType, double>)[]
        {
            ("water", Info.GetWaterMass), ("hydrogen", Info.GetHydrogenMass), ("proton", _ => Info.GetProtonMass()),
            ("electron", _ => Info.GetElectronMass()), ("neutron", _ => Info.GetNeutronMass()), ("isotope_difference", _ => Info.GetIsotopeDifferenceMass())
        })
            loader.LoadCommonMass(id, mass(MassType.Monoisotopic), mass(MassType.Average));
        // The loaded rows are committed before the path is returned, so a provider opened on this
        // path sees them.
        loader.Commit();
        return path;
    }

    [Fact]
    public void LoadedCoreInformationGivesTheSameMassesAsTheInMemoryProvider()
    {
        using var temp = new TempFiles();
        var provider = new SQLiteCoreInformationProvider(CreateCoreInformationDatabase(temp));

        // H2O = 2 x 1.00782503 + 15.99491462; glycine residue C2H3NO = 57.02146.
        Assert.Equal(18.0105647, provider.GetWaterMass(MassType.Monoisotopic), 6);
        Assert.Equal(57.0214637, provider.GetResidue('G').GetMass(MassType.Monoisotopic), 6);
        // The proton mass takes no mass type and is compared exactly, not to a number of decimals.
        Assert.Equal(Info.GetProtonMass(), provider.GetProtonMass());

        // Comparing counts first means the lookup loop below, which goes by each embedded symbol,
        // also catches extra residues in the database.
        Assert.Equal(Info.GetResidues().Count(), provider.GetResidues().Count());
        foreach (var residue in Info.GetResidues())
        {
            // The database takes residue masses from the formula; the embedded data gives them
            // rounded (monoisotopic to 6 decimals, average to 3).
            Assert.Equal(residue.GetMass(MassType.Monoisotopic), provider.GetResidue(residue.Symbol).GetMass(MassType.Monoisotopic), 5);
            Assert.Equal(residue.GetMass(MassType.Average), provider.GetResidue(residue.Symbol).GetMass(MassType.Average), 3);
        }

        var modifications = Info.GetModifications().ToList();
        Assert.NotEmpty(modifications);
        foreach (var modification in modifications)
        {
            // Modifications are keyed by the pair of set id and modification id. A pair that was
            // not loaded gives null and fails NotNull.
            var loaded = provider.GetModification(modification.ModificationSetId, modification.ModificationId);
            Assert.NotNull(loaded);
            Assert.Equal(modification.GetDeltaMass(MassType.Monoisotopic), loaded!.GetDeltaMass(MassType.Monoisotopic), 9);
        }

        // Carbon is atomic number 6. Only its isotope count is compared, not the isotope masses.
        var carbon = provider.GetElement(6)!;
        Assert.Equal(Info.GetElement(6)!.Isotopes.Count, carbon.Isotopes.Count);
        Assert.Equal(Info.GetFragmentationMethods().Count(), provider.GetFragmentationMethods().Count());
        Assert.Equal(Info.GetIonTypes().Count(), provider.GetIonTypes().Count());
    }
}
