/*
 * Manages the reporting SQLite schema: it creates the reporting tables along with the core,
 * instrument-file and proteoform tables, and migrates older databases step by step according to
 * their stored version. A null version marks a database from before version tracking, and
 * System.Version ranks null below any version, so such a database runs every step.
 * BeforeSchemaUpdate renames the old metadata table that Update later copies from, and the 1.6
 * step rebuilds the element, isotope and modification tables from embedded data.
 */
using Welveza.Biochemistry;
using Welveza.Dto;
using SQL = SQLite;
using System;
using System.Linq;

namespace Welveza.Reporting;

public class SQLiteReportingDatabaseAdmin : DatabaseAdministrationBase
{
    public static string VersionKeyStatic = "reporting_version";
    /// <summary>
    /// The current schema version; each Update step runs only when the stored version is below the
    /// version that introduced it.
    /// </summary>
    public static Version VersionStatic = new Version(1, 7);

    public SQLiteReportingDatabaseAdmin(string databasePath) : base(databasePath)
    {
    }

    public SQLiteReportingDatabaseAdmin(SQL.SQLiteConnection conn) : base(conn)
    {
    }

    public override string VersionKey => VersionKeyStatic;
    public override Version Version => VersionStatic;

    protected override void EnsureSchema(SQL.SQLiteConnection conn)
    {
        conn.CreateTable<ResultSetDto>();
        conn.CreateTable<ResultParameterDto>();
        conn.CreateTable<DecoyScoreDto>();
        conn.CreateTable<MinimalHitDto>();
        conn.CreateTable<HitToSpectrumDto>();
        conn.CreateTable<SpectrumDto>();
        conn.CreateTable<SpectrumDataArrayDto>();
        conn.CreateTable<ScanHeaderToSpectrumDto>();
        conn.CreateTable<ScoreTypeDto>();
        conn.CreateTable<ResultSetToScoreTypeDto>();
        conn.CreateTable<HitScoreDto>();
        conn.CreateTable<LocalQualitativeConfidenceDto>();
        conn.CreateTable<GlobalQualitativeConfidenceDto>();
        conn.CreateTable<MatchingIonDto>();
        conn.CreateTable<FactorDto>();
        conn.CreateTable<LevelDto>();
        conn.CreateTable<LevelToDataFileDto>();
        conn.CreateTable<DecoyHitDto>();        
        conn.CreateTable<QuantDataFileObservationDto>();
        conn.CreateTable<QuantNormalizationDto>();
        EnsureSchemaCoreInformation(conn);
        EnsureSchemaInstrumentDataFile(conn);
        EnsureSchemaProteoformResults(conn);
    }

    protected override void BeforeSchemaUpdate(SQL.SQLiteConnection conn, Version currentVersion)
    {
        if (currentVersion == null) // previous baseline version
        {
            // Sets the old metadata rows aside while EnsureBaseTables creates the current
            // DBMetadata table, and Update copies them back from DbMetadata_OLD.
            conn.Execute("alter table DBMetadata rename to DBMetadata_OLD;");
            EnsureBaseTables(conn);
        }
    }

    protected override void Update(SQL.SQLiteConnection conn, Version currentVersion)
    {
        if (currentVersion == null) // previous baseline version
        {
            conn.Execute("INSERT INTO DbMetadata (MetadataKey, Value) SELECT MetadataKey, Value FROM DbMetadata_OLD");
            // Each side is matched on a 'setId:id' string so that the two-column key fits a single
            // IN test; relationships and role maps are deleted first so that no row points at a
            // removed modification.
            conn.Execute(@"
                delete from ModificationRelationship
                where FirstModificationSetId || ':' || FirstModificationId IN
                (
                  select ModificationSetId || ':' || Id from Modification m where m.DiffAverage is null
                ) OR SecondModificationSetId || ':' || SecondModificationId IN
                (
                  select ModificationSetId || ':' || Id from Modification m where m.DiffAverage is null
                );");
            conn.Execute(@"
                delete from ModificationRolePairMap
                where ModificationSetId || ':' || ModificationId IN 
                (
                  select ModificationSetId || ':' || Id from Modification m where m.DiffAverage is null
                );");
            conn.Execute(@"delete from Modification where DiffAverage is NULL;");
        }

        if (currentVersion < new Version(1, 3))
        {
            try
            {
                // If no score type has this keyword, scoretype is null and the resulting failure
                // is caught by the empty catch, which leaves Hit unchanged.
                var scoretype = conn.FindWithQuery<ScoreTypeDto>("select * from ScoreType where Keyword = 'morrow_cScore'");
                // A hit becomes 1 when its score of that type is at least 40, so 40 gives 1 and
                // 39.9 gives 0; a hit with no such score gets NULL.
                conn.Execute(@"
                    update Hit
                    set IsCharacterized =
                    (
                       select case when hs.Value >= 40 then 1 else 0 end as IsCharacterized
                       from Hit hx
                       inner join HitScore hs on hs.HitId = hx.Id and hs.ScoreTypeId = ?
                       where hx.Id = Hit.Id
                    );", scoretype.Id);
            }
            catch
            {
            }
        }

        if (currentVersion < new Version(1, 6))
        {
            // Drops the three tables and refills them from the embedded provider instead of
            // altering rows in place.
            RemoveTable(conn, "Element");
            RemoveTable(conn, "Isotope");
            RemoveTable(conn, "Modification");

            conn.CreateTable<ElementDto>();
            conn.CreateTable<IsotopeDto>();
            conn.CreateTable<ModificationDto>();
            ICoreInformationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
            foreach (var e in ((TopDownProteomics.Chemistry.IElementProvider)provider).GetElements())
            {
                var ed = ElementDto.Wrap(e);
                // The element row is inserted first, then its isotopes carry ed.AtomicNumber as
                // their element link; passing false tells InsertAll not to wrap the rows in its
                // own transaction.
                conn.Insert(ed);
                conn.InsertAll(e.Isotopes.Select(x => IsotopeDto.Wrap(x, ed.AtomicNumber)), false);
            }
            conn.InsertAll(((IModificationProvider)provider).GetModifications().Select(x => ModificationDto.Wrap(x)), false);
        }
    }
}
