/*
 * Checks the database admins against the SQLite files they produce. A shared theory runs over four
 * admins. CreateDatabase must stamp its version key in DbMetadata and leave a known table empty. A
 * second CreateDatabase on an existing file must throw unless overwrite is set. UpdateIfNeeded
 * must run its hook only when the stored version is older. Two further tests lower the stored
 * version by hand and then check the data changes made by the APC and reporting updates. Each
 * helper opens and disposes its own connection, so no connection stays open while an admin works
 * on the file.
 */
using SQLite;
using Welveza.CoreInformation;
using Welveza.Reporting;
using Welveza.Search.PufDb;
using Xunit;

namespace Welveza.SQLite.Tests;

public class DatabaseAdminTests
{
    /// <summary>
    /// Returns the stored version for one metadata key; the placeholder is bound to key.
    /// </summary>
    private static string Version(string path, string key)
    {
        using var conn = new SQLiteConnection(path);
        return conn.ExecuteScalar<string>("select Value from DbMetadata where MetadataKey = ?", key);
    }

    private static void Execute(string path, string sql, params object[] args)
    {
        using var conn = new SQLiteConnection(path);
        conn.Execute(sql, args);
    }

    /// <summary>
    /// The table name is concatenated into the SQL because parameters bind values, not identifiers.
    /// Callers pass fixed names.
    /// </summary>
    private static long Count(string path, string table)
    {
        using var conn = new SQLiteConnection(path);
        return conn.ExecuteScalar<long>("select count(*) from " + table);
    }

    /// <summary>
    /// Each row holds four things: a factory for the admin, its DbMetadata key, the version
    /// CreateDatabase stamps, and a table the new schema contains that must start empty.
    /// </summary>
    public static IEnumerable<object[]> Admins() => new[]
    {
        new object[] { (Func<string, DatabaseAdministrationBase>)(p => new SQLitePufDbDatabaseAdmin(p)), "pufdb_version", "1.2", "Hit" },
        new object[] { (Func<string, DatabaseAdministrationBase>)(p => new SQLiteApcDatabaseAdmin(p)), "apc_version", "2.0", "Proteoform" },
        new object[] { (Func<string, DatabaseAdministrationBase>)(p => new SQLiteCoreInformationDatabaseAdmin(p)), "coreInfo_version", "1.0", "AminoAcid" },
        new object[] { (Func<string, DatabaseAdministrationBase>)(p => new SQLiteReportingDatabaseAdmin(p)), "reporting_version", "1.7", "ScoreType" },
    };

    [Theory]
    [MemberData(nameof(Admins))]
    public void CreateStampsTheVersion_RefusesAnExistingFile_AndUpdateRestampsAnOlderOne(Func<string, DatabaseAdministrationBase> create, string key, string version, string table)
    {
        using var temp = new TempFiles();
        var path = temp.File("db.sqlite");
        var admin = create(path);

        admin.CreateDatabase();
        Assert.Equal(version, Version(path, key));
        Assert.Equal(0, Count(path, table));
        // The file already exists at this point, so creating it again without overwrite throws
        // TopDownException.
        Assert.Throws<TopDownException>(() => admin.CreateDatabase());

        // Current version: nothing to do, the hook before the update does not run.
        var ran = false;
        admin.UpdateIfNeeded(() => ran = true);
        Assert.False(ran);

        // '0.9' is below every version in Admins (1.2, 2.0, 1.0 and 1.7). The update therefore
        // runs its hook and restamps the current version.
        Execute(path, "update DbMetadata set Value = '0.9' where MetadataKey = ?", key);
        admin.UpdateIfNeeded(() => ran = true);
        Assert.True(ran);
        Assert.Equal(version, Version(path, key));

        // With overwrite set, the existing file is replaced instead of refused, and the version is
        // stamped again.
        admin.CreateDatabase(overwrite: true);
        Assert.Equal(version, Version(path, key));
    }

    [Fact]
    public void ApcUpdateFromVersion1_ClearsTheCuratedAndAlwaysPresentFlags()
    {
        using var temp = new TempFiles();
        var path = temp.File("apc.sqlite");
        var admin = new SQLiteApcDatabaseAdmin(path);
        admin.CreateDatabase();
        // Both flags are set to 1 before the version is lowered, so the update has something to
        // clear.
        Execute(path, "insert into Isoform (EntryId, AccessionNumber, HasCuratedProteoforms) values (1, 'P1', 1)");
        Execute(path, "insert into IsoformFeature (IsoformId, IsAlwaysPresent) values (1, 1)");

        // '1.5' is older than the current 2.0 but not below 1, which selects the update path from
        // version 1.
        Execute(path, "update DbMetadata set Value = '1.5' where MetadataKey = 'apc_version'");
        admin.UpdateIfNeeded();

        using var conn = new SQLiteConnection(path);
        Assert.Equal(0, conn.ExecuteScalar<int>("select HasCuratedProteoforms from Isoform"));
        Assert.Equal(0, conn.ExecuteScalar<int>("select IsAlwaysPresent from IsoformFeature"));
    }

    [Fact]
    public void ReportingUpdateBelow1_6_RebuildsElementsAndModificationsFromTheEmbeddedData()
    {
        using var temp = new TempFiles();
        var path = temp.File("report.sqlite");
        var admin = new SQLiteReportingDatabaseAdmin(path);
        admin.CreateDatabase();
        // A new reporting database holds no elements; only the update below fills the Element
        // table.
        Assert.Equal(0, Count(path, "Element"));

        // '1.5' is below both the 1.6 threshold this test targets and the current 1.7.
        Execute(path, "update DbMetadata set Value = '1.5' where MetadataKey = 'reporting_version'");
        admin.UpdateIfNeeded();

        var info = InMemoryCoreInformationProvider.CreateFromEmbedded();
        // The expected count comes from the embedded provider, read through its IElementProvider
        // interface.
        Assert.Equal(((TopDownProteomics.Chemistry.IElementProvider)info).GetElements().Count(), Count(path, "Element"));
        using var conn = new SQLiteConnection(path);
        // Carbon-12 is the mass standard: exactly 12.
        Assert.Equal(12.0, conn.ExecuteScalar<double>("select i.Mass from Isotope i where i.AtomicNumber = 6 and i.NeutronCount = 6"), 9);
    }
}
