/*
 * Concrete administrator for the candidate database, versioned 2.0 under the apc_version key.
 */
using SQLite;
using Welveza.Dto;


namespace Welveza;


public class SQLiteApcDatabaseAdmin : DatabaseAdministrationBase
{
    public SQLiteApcDatabaseAdmin(string databasePath) : base(databasePath)
    {

    }


    public SQLiteApcDatabaseAdmin(SQLiteConnection conn) : base(conn)
    {

    }


    public override string VersionKey { get { return "apc_version"; } }
    public override Version Version { get { return new Version(2, 0); } }


    /// <summary>
    /// Creates the database schema.
    /// </summary>
    protected override void EnsureSchema(SQLiteConnection conn)
    {
        conn.CreateTable<ProteinEntryCandidateDto>();
        conn.CreateTable<ProteinDatabaseCrossReferenceDto>();
        conn.CreateTable<ProteinIsoformCandidateDto>();
        conn.CreateTable<ProteinIsoformFeatureDto>();
        conn.CreateTable<ProteoformDto>();
        conn.CreateTable<CrossLinkDto>();
    }


    protected override void Update(SQLiteConnection conn, Version? currentVersion)
    {
        base.Update(conn, currentVersion);

        // Runs only for a database stored below 2.0. With a null currentVersion the lifted
        // comparison is false, so the resets are skipped. A stored 1.5 gives Major 1, and both
        // flags are set to 0.
        if (currentVersion?.Major < 2)
        {
            conn.Execute("update IsoformFeature set IsAlwaysPresent = 0;");
            conn.Execute("update Isoform set HasCuratedProteoforms = 0;");
        }
    }
}
