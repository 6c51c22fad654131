/*
 * Adapts the base administration class to the core-information database, giving its version key
 * and version 1.0 and delegating schema setup to EnsureSchemaCoreInformation.
 */
using SQLite;

namespace Welveza.CoreInformation;

public class SQLiteCoreInformationDatabaseAdmin : DatabaseAdministrationBase
{
    public SQLiteCoreInformationDatabaseAdmin(string databasePath) : base(databasePath) { }

    public override string VersionKey => "coreInfo_version";

    public override Version Version => new Version(1, 0);

    protected override void EnsureSchema(SQLiteConnection conn)
    {
        EnsureSchemaCoreInformation(conn);
    }
}
