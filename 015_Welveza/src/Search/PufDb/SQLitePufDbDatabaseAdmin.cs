/*
 * Defines the SQLite schema and schema version for the search result database. It gives the base
 * class a version key and version 1.2, and creates the tables on a connection built from either a
 * file path or an existing connection. The proteoform result tables are added by a separate call
 * at the end of EnsureSchema.
 */
using Welveza.Dto;
using SQLite;
using System;

namespace Welveza.Search.PufDb
{
    public class SQLitePufDbDatabaseAdmin : DatabaseAdministrationBase
    {
        public static string VersionKeyStatic = "pufdb_version";
        public static Version VersionStatic = new(1, 2);

        public SQLitePufDbDatabaseAdmin(string databasePath) : base(databasePath)
        {
        }

        public SQLitePufDbDatabaseAdmin(SQLiteConnection conn) : base(conn)
        {
        }

        public override string VersionKey { get => VersionKeyStatic; }
        public override Version Version { get => VersionStatic; }

        protected override void EnsureSchema(SQLiteConnection conn)
        {
            // sqlite-net's CreateTable makes a table from each DTO's mapping when the table does
            // not yet exist. Every table the loader inserts into is listed here.
            conn.CreateTable<InstrumentDataFileDto>();
            conn.CreateTable<SearchDto>();
            conn.CreateTable<SearchParameterDto>();
            conn.CreateTable<TargetDto>();
            conn.CreateTable<PrecursorDto>();
            conn.CreateTable<PrecursorChargeStateDto>();
            conn.CreateTable<FragmentSetDto>();
            conn.CreateTable<FragmentDto>();
            conn.CreateTable<FragmentChargeStateDto>();
            conn.CreateTable<SearchInstanceDto>();
            conn.CreateTable<HitDto>();
            conn.CreateTable<MatchedTheoreticalFragmentDto>();
            conn.CreateTable<MatchedObservedFragmentDto>();
            EnsureSchemaProteoformResults(conn);
        }
    }
}
