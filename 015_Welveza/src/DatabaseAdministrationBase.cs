/*
 * Manages one SQLite database through sqlite-net. It creates the database, stores a version string
 * in a key-value metadata table, and upgrades older files. A subclass supplies VersionKey, Version
 * and EnsureSchema, and may override BeforeSchemaUpdate and Update; this base class decides when
 * they run. Path-based methods open and dispose their own connection, while the overloads that
 * take a connection leave it to the caller.
 */
using Welveza.Dto;
using SQLite;


namespace Welveza;


public abstract class DatabaseAdministrationBase
{
    /// <summary>
    /// Stays null when the connection constructor is used; CreateDatabase then returns without
    /// doing anything.
    /// </summary>
    protected string? _databasePath;


    public abstract string VersionKey { get; }
    public abstract Version Version { get; }
    protected abstract void EnsureSchema(SQLiteConnection conn);


    public DatabaseAdministrationBase(string databasePath)
    {
        _databasePath = databasePath;
    }


    /// <summary>
    /// Builds the schema immediately. This runs inside the base constructor, so the subclass
    /// overrides of VersionKey, Version and EnsureSchema execute before the subclass constructor
    /// body, and must not depend on fields set there.
    /// </summary>
    public DatabaseAdministrationBase(SQLiteConnection conn)
    {
        PreformCreateTasks(conn);
    }


    protected void EnsureBaseTables(SQLiteConnection conn)
    {
        conn.CreateTable<DbMetadataDto>();
    }


    /// <summary>
    /// Static groups of table creations that a subclass can combine in its EnsureSchema.
    /// CreateTable keeps an existing table, so these groups can run again during an upgrade.
    /// </summary>
    internal static void EnsureSchemaCoreInformation(SQLiteConnection conn)
    {
        conn.CreateTable<CleavageInhibitorDto>();
        conn.CreateTable<CleavageRuleDto>();
        conn.CreateTable<CommonMassDto>();
        conn.CreateTable<ElementDto>();
        conn.CreateTable<EnzymeCutDto>();
        conn.CreateTable<FragmentationMethodDto>();
        conn.CreateTable<IonTypeDto>();
        conn.CreateTable<IonTypeFragmentationMethodPairDto>();
        conn.CreateTable<IsotopeDto>();
        conn.CreateTable<ModificationDto>();
        conn.CreateTable<ModificationGroupDto>();
        conn.CreateTable<ModificationGroupMapDto>();
        conn.CreateTable<ModificationSetDto>();
        conn.CreateTable<ModificationTypeDto>();
        conn.CreateTable<ResidueDto>();
    }


    internal static void EnsureSchemaProteoformResults(SQLiteConnection conn)
    {
        conn.CreateTable<ChemicalProteoformDto>();
        conn.CreateTable<BiologicalProteoformDto>();
        conn.CreateTable<AppliedSequenceFeatureDto>();
        conn.CreateTable<ProteinEntrySearchResultDto>();
        conn.CreateTable<ProteinDatabaseCrossReferenceDto>();
        conn.CreateTable<ProteinIsoformSearchResultDto>();
        conn.CreateTable<ProteinIsoformFeatureDto>();
    }


    internal static void EnsureSchemaInstrumentDataFile(SQLiteConnection conn)
    {
        conn.CreateTable<InstrumentDataFileDto>();
        conn.CreateTable<ScanHeaderDto>();
    }


    /// <summary>
    /// Writes a key-value pair to the database.  May be used to store options.
    /// </summary>
    public void WriteMetadata(string key, string value, bool update = false)
    {
        using SQLiteConnection conn = new(_databasePath!);

        WriteMetadata(conn, key, value, update);
    }


    /// <summary>
    /// Writes a key-value pair to the database.  May be used to store options.
    /// </summary>
    public void WriteMetadata(SQLiteConnection conn, string key, string value, bool update = false)
    {
        // With update false a new metadata row is inserted; with true the row for the key is
        // updated, so the caller must know whether the key is already stored.
        if (!update)
            conn.Insert(new DbMetadataDto() { Key = key, Value = value });
        else
            conn.Update(new DbMetadataDto() { Key = key, Value = value });
    }


    protected void WriteVersion(SQLiteConnection conn, string key, Version version, bool update)
    {
        if (!update)
            conn.Insert(new DbMetadataDto() { Key = key, Value = version.ToString() });
        else
            conn.Update(new DbMetadataDto() { Key = key, Value = version.ToString() });
    }


    public void CreateDatabase(bool overwrite = false)
    {
        if (_databasePath == null)
            return;

        if (File.Exists(_databasePath))
        {
            if (!overwrite)
                throw new TopDownException("Database already exists");

            File.Delete(_databasePath);
        }

        using var conn = new SQLiteConnection(_databasePath);

        PreformCreateTasks(conn);
    }


    /// <summary>
    /// The base tables, the version row and the schema are committed together in one transaction.
    /// The version row is written as an insert, which fits a database with no version row yet.
    /// </summary>
    private void PreformCreateTasks(SQLiteConnection conn)
    {
        conn.BeginTransaction();

        EnsureBaseTables(conn);
        WriteVersion(conn, VersionKey, Version, false);
        EnsureSchema(conn);

        conn.Commit();
    }


    public void UpdateIfNeeded()
    {
        UpdateIfNeeded(null);
    }


    public void UpdateIfNeeded(Action? runBeforeUpdate)
    {
        using var conn = new SQLiteConnection(_databasePath!);

        // The metadata table must exist before GetVersion can query it, even in a file never made
        // by CreateDatabase.
        EnsureBaseTables(conn);

        Version? version = GetVersion(conn, VersionKey);

        // A stored 1.0 with Version 2.0 runs the upgrade with currentVersion 1.0, and a missing
        // row runs it with null. A stored 2.0 or higher does nothing.
        if (version == null || version < Version)
        {
            // Runs before the transaction begins and before any table is touched.
            if(runBeforeUpdate != null) runBeforeUpdate();

            conn.BeginTransaction();

            BeforeSchemaUpdate(conn, version);

            EnsureSchema(conn);
            Update(conn, version);

            // Inserts the version row when none was stored; otherwise updates it.
            WriteVersion(conn, VersionKey, Version, version != null);

            AnalyzeDatabase(conn);
            conn.Commit();
        }
    }

    
    /// <summary>
    /// Returns null when no row has the key; a stored value that is not a valid version string
    /// makes the Version constructor throw.
    /// </summary>
    private Version? GetVersion(SQLiteConnection conn, string versionKey)
    {
        DbMetadataDto? version = conn.Table<DbMetadataDto>().FirstOrDefault(x => x.Key == versionKey);

        if (version == null) return null;

        return new Version(version.Value);
    }


    protected virtual void BeforeSchemaUpdate(SQLiteConnection conn, Version? currentVersion) { }


    protected virtual void Update(SQLiteConnection conn, Version? currentVersion) { }


    protected void RemoveTable(SQLiteConnection conn, string name)
    {
        conn.Execute("drop table if exists " + QuoteIdentifier(name));
    }


    protected void RenameTable(SQLiteConnection conn, string oldName, string newName)
    {
        conn.Execute("alter table " + QuoteIdentifier(oldName) + " rename to " + QuoteIdentifier(newName));
    }


    /// <summary>
    /// Wraps the name in double quotes and doubles any embedded quote, so a"b becomes "a""b".
    /// </summary>
    private static string QuoteIdentifier(string? name)
    {
        return "\"" + name?.Replace("\"", "\"\"") + "\"";
    }


    /// <summary>
    /// Runs SQLite ANALYZE so the query planner has fresh statistics after the schema work.
    /// </summary>
    protected void AnalyzeDatabase(SQLiteConnection conn)
    {
        conn.Execute("analyze;");
    }


    public void AnalyzeDatabase()
    {
        using var conn = new SQLiteConnection(_databasePath!);

        AnalyzeDatabase(conn);
    }
}
