/*
 * Defines the I2MS SQLite schema and migrates older files up to version 1.16. EnsureSchema creates
 * each table from its DTO. Update runs the base update first and then every migration block whose
 * version is newer than the file's version, oldest first, so a file at 1.3 passes through the 1.4,
 * 1.5, 1.6.1 and later steps in turn. The static helpers open their own connections.
 * GetScanInfoRanges reads the stored scan ranges, and CreateIonsForPlots upgrades the file before
 * it queries charged ions for plotting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Statistics;
using SQLite;
using SQLitePCL;
using Welveza.I2MS.Database.Dto;
using Welveza.I2MS.Transients;

namespace Welveza.I2MS.Database.I2MS
{
    public class SQLiteI2msDatabaseAdmin : DatabaseAdministrationBase
    {
        public static string VersionKeyStatic = "i2ms_version";
        public static Version VersionStatic = new Version(1, 16);
        /// <summary>
        /// Row shape for the StoriGroup migration queries. sqlite-net fills it by column name, so a
        /// property missing from a select keeps its default, as Offset does in the 1.9 query.
        /// </summary>
        private class StoriGroupInfo : IStoriGroup
        {
            public int Id { get; set; }
            public int ScanCount { get; set; }
            public int Offset { get; set; }
            public string FilePath { get; set; } = string.Empty;
        }

        public SQLiteI2msDatabaseAdmin(string databasePath) : base(databasePath)
        {
        }

        public SQLiteI2msDatabaseAdmin(SQLiteConnection conn) : base(conn)
        {
        }

        public override string VersionKey => VersionKeyStatic;

        public override Version Version => VersionStatic;

        protected override void EnsureSchema(SQLiteConnection conn)
        {
            conn.CreateTable<ScanIonCountDto>();
            conn.CreateTable<I2msIonDto>();
            conn.CreateTable<CalibrationChargeStateDto>();
            conn.CreateTable<I2msParameterDto>();
            conn.CreateTable<LogLineDto>();
            conn.CreateTable<StoriGroupDto>();
            conn.CreateTable<StoriGroupFilterDto>();
            conn.CreateTable<StoriGroupScanInfoRangeDto>();
            conn.CreateTable<ThresholdAggregateDto>();
            conn.CreateTable<RejectedIonDto>();
        }

        protected override void Update(SQLiteConnection conn, Version currentVersion)
        {
            base.Update(conn, currentVersion);

            if (currentVersion < new Version(1, 1))
            {
                conn.Execute("update Ion set ScanNumber = Scan;");
            }
            // Rebuilds per-scan counts from Ion, all under stori group 1 and with Id equal to the
            // scan number. Processed counts positive slopes and ChargeAssigned counts positive
            // charges. The counts are taken before zero-slope ions are deleted, so Total and
            // Preprocessed still include those ions.
            if (currentVersion < new Version(1, 2))
            {
                conn.Execute(
                    @"
                    insert into ScanIonCount (Id, StoriGroupId, ScanNumber, Total, Preprocessed, Processed, ChargeAssigned)
                    select i.ScanNumber as Id, 
                           1, 
                           i.ScanNumber as ScanNumber, 
                           count(*) as Total, 
                           count(*) as Preprocessed, 
                           sum(case when i.Slope > 0 Then 1 else 0 end) as ProcessedCount, 
                           sum(case when i.Charge > 0 Then 1 else 0 end) as ChargedCount
                    from Ion i 
                    group by i.ScanNumber 
                    order by i.ScanNumber;");

                conn.Execute("DELETE FROM Ion WHERE Slope = 0;");
            }
            if (currentVersion < new Version(1, 4))
            {
                conn.Execute("update ScanIonCount set Total = Preprocessed;");
            }
            // Adds group 1 with an empty path and zero counts, matching the StoriGroupId of 1 that
            // the 1.2 step gave every scan.
            if (currentVersion < new Version(1, 5))
            {
                conn.Insert(new StoriGroupDto(1, string.Empty, 0, 0));
            }
            if (currentVersion < new Version(1, 6, 1))
            {
                conn.Execute(@"update ThresholdAggregate set IsChargeAssignment = true where `order` >= 12;");
            }
            if (currentVersion < new Version(1, 6, 2))
            {
                conn.Execute(@"update ThresholdAggregate set Name = Description;");
            }
            // Registers a one-argument aggregate named stdev on this connection only, backed by
            // the shared temp list. The insert then writes one CalibrationChargeState row per
            // charge, with Id equal to the charge.
            if (currentVersion < new Version(1, 7))
            {
                var temp = new List<double>();
                raw.sqlite3_create_function(conn.Handle, "stdev", 1, temp, Stdev, StdevFinal);

                conn.Execute(
                            @"
                    insert into CalibrationChargeState
                    select i.Charge as Id,
                           i.Charge, 
                           avg(i.Slope) as Slope, 
                           stdev(i.Slope) as StandardDeviation
                    from CalibrationIon i
                    group by i.Charge;");
            }
            if (currentVersion < new Version(1, 8))
            {
                conn.Execute("update Ion set IsMultiIonProduct = 0;");
            }
            // ScanCount becomes the highest scan number in each group, and offsets then accumulate
            // in Id order. With ScanCounts of 100, 50 and 80 the offsets are 0, 100 and 150, so
            // the scans of later groups follow those of earlier ones.
            if (currentVersion < new Version(1, 9))
            {
                conn.Execute(
                    @"
                    update StoriGroup
                    set ScanCount = (select Max(ScanIonCount.ScanNumber)
                    from ScanIonCount
                    where ScanIonCount.StoriGroupId = StoriGroup.Id)");
                var query = @"
                    select 
                        g.Id as Id,
                        g.FilePath as FilePath,
                        g.ScanCount as ScanCount
                    from StoriGroup g
                    ORDER BY g.Id";

                var storis = conn.Query<StoriGroupInfo>(query);
                int offset = 0;

                for (int i = 0; i < storis.Count; i++)
                {
                    conn.Execute(
                        @"
                    update StoriGroup
                    set Offset = ?
                    where Id = ?", offset, storis[i].Id);

                    offset += storis[i].ScanCount;
                }

            }
            // Every existing ion gets 1.0, so multiplying by this value in CreateIonsForPlots
            // leaves slope-based intensities unchanged.
            if (currentVersion < new Version(1, 10))
            {
                conn.Execute("update Ion set InverseInjectionTimeSeconds = 1.0;");
            }
            // A single group gets offset 0. With several groups, the offsets set by the 1.9 step
            // are left as they are.
            if (currentVersion < new Version(1, 14))
            {
                var getStorisQuery = @"select * from StoriGroup;";
                var storis = conn.Query<StoriGroupInfo>(getStorisQuery);

                if (storis.Count == 1)
                {
                    conn.Execute(@"update StoriGroup set Offset = 0;");
                }

            }

        }

        /// <summary>
        /// Step function of the stdev aggregate: it appends each row's value to the list passed in
        /// as user data.
        /// </summary>
        private void Stdev(sqlite3_context ctx, object user_data, sqlite3_value[] args)
        {
            var storage = user_data as List<double>;
            storage?.Add(raw.sqlite3_value_double(args[0]));
        }

        /// <summary>
        /// Final function of the aggregate. It returns the sample standard deviation for two or
        /// more values, and 0 for one value or none. It then clears the list so the next charge
        /// group starts empty, because every group shares this one list.
        /// </summary>
        private void StdevFinal(sqlite3_context ctx, object user_data)
        {
            var storage = user_data as List<double>;

            if (storage != null)
            {
                if (storage.Count > 1)
                {
                    var stdev = Statistics.StandardDeviation(storage);
                    raw.sqlite3_result_double(ctx, stdev);
                }
                else
                {
                    raw.sqlite3_result_double(ctx, 0);
                }

                storage.Clear();
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when the table has no rows, so callers must test
        /// for null. Otherwise each stored range is returned as an IScanInfoRange.
        /// </summary>
        public static IList<IScanInfoRange> GetScanInfoRanges(string databasePath)
        {
            using (var conn = new SQLiteConnection(databasePath))
            {
                var ranges = conn.Table<StoriGroupScanInfoRangeDto>().ToList();

                if (ranges.Count == 0)
                {
                    return null;
                }

                var ranges2 = new List<IScanInfoRange>();
                ranges2.AddRange(ranges.Select(r => (IScanInfoRange)r));
                return ranges2;
            }
        }

        /// <summary>
        /// UpdateIfNeeded runs first, so older files get the migrations above before they are read.
        /// Only ions with nonzero charge are returned. MzIntensity is inverse injection time ×
        /// slope × lifetime, so slope 2, lifetime 0.5 and inverse time 1 give 1. ScanNumber is
        /// shifted by the group's offset, so scan 3 of a group at offset 100 becomes 103. Columns
        /// that are not selected, such as ChargeScore and RSquared, keep their defaults.
        /// </summary>
        public static IEnumerable<PlotIonInfo> CreateIonsForPlots(string databasePath)
        {
            var query = @"select i.Mz as Mz,
                                i.Charge as Charge,
                                i.Slope as Slope,
                                i.InverseInjectionTimeSeconds * i.Slope * (i.TimeOfDeath - i.TimeOfBirth) as MzIntensity,
                                i.InverseInjectionTimeSeconds as MassIntensity,
                                (i.TimeOfDeath - i.TimeOfBirth) as Lifetime,
                                i.StoriGroupId as StoriGroup,
                                i.ScanNumber + sg.Offset as ScanNumber
                         from Ion i
                         inner join StoriGroup as sg on sg.Id = i.StoriGroupId
                         where i.Charge != 0";

            var admin = new SQLiteI2msDatabaseAdmin(databasePath);
            admin.UpdateIfNeeded();

            using (var conn = new SQLiteConnection(databasePath))
            {

                // sqlite-net's Query returns a filled list, so the rows outlive the disposed
                // connection.
                return conn.Query<PlotIonInfo>(query);
            }
        }
    }
}
