/*
 * Reads processed I2MS results back out of a SQLite database through sqlite-net. Each public
 * Create method calls a private Get method, which runs one SQL query and maps the result columns
 * onto a nested record class by matching each alias to a property name. The Create method then
 * copies each record into a domain object and returns the filled list. All queries share the one
 * connection field; the path constructor also begins a transaction on it, and Dispose closes that
 * connection whichever constructor supplied it. Some queries add the StoriGroup Offset to
 * ScanNumber and others return it raw, so callers must pick the method whose numbering they need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welveza.I2MS;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.Database;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.IO;

namespace Welveza.Oso;

public class SQLiteI2msReader : IDisposable
{
    private SQLite.SQLiteConnection _conn;

    public SQLiteI2msReader(string databasePath)
    {
        // The second argument is sqlite-net's storeDateTimeAsTicks flag, which governs how
        // DateTime columns such as LogLine.DateStamp are read back.
        _conn = new SQLite.SQLiteConnection(databasePath, true);
        // All later queries on this connection run inside this transaction; this class issues no
        // commit or rollback.
        _conn.BeginTransaction();
    }

    /// <summary>
    /// Uses a connection opened elsewhere and starts no transaction on it; Dispose still disposes
    /// it, so the reader takes ownership of the connection.
    /// </summary>
    public SQLiteI2msReader(SQLite.SQLiteConnection conn)
    {
        _conn = conn;

    }

    /// <summary>
    /// Yields one calibration state per distinct charge, with slope and standard deviation averaged
    /// across that charge's rows. For example, two charge-5 rows with slopes 1.0 and 3.0 give one
    /// state with slope 2.0. An empty table gives an empty list.
    /// </summary>
    public IEnumerable<CalibrationChargeState> CreateCalibrationIons(System.Threading.CancellationToken cancellationToken = default,
        IProgress<double>? progress = null)
    {

        var ions = new List<CalibrationChargeState>();
        foreach (var ion in GetCalibrationIonInfos())
        {
            ions.Add(new CalibrationChargeState(ion.Charge, ion.Slope, ion.StandardDeviation));
        }

        return ions;
    }

    /// <summary>
    /// Covers every ion, charge 0 included, with ScanNumber shifted by its StoriGroup's Offset. The
    /// query also selects Charge and ChargeScore, but SingleIon receives neither.
    /// </summary>
    public IEnumerable<ISingleIon> CreateSingleIons(System.Threading.CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        var ions = new List<ISingleIon>();
        foreach (var ion in GetSingleIonInfos())
        {
            ions.Add(new SingleIon(
                ion.StoriGroupId,
                ion.ScanNumber,
                ion.IonNumber,
                ion.Mz,
                ion.Slope,
                ion.RSquared,
                ion.TimeOfBirth
                , ion.TimeOfDeath));
        }

        return ions;
    }

    /// <summary>
    /// Covers every ion, charge 0 included, with ScanNumber left unshifted, unlike
    /// CreateSingleIons; ions whose StoriGroupId has no StoriGroup row are kept because no join is
    /// made.
    /// </summary>
    public IEnumerable<IChargeAssignedIon> CreateI2msIons(System.Threading.CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        var ions = new List<IChargeAssignedIon>();
        foreach (var ion in GetI2msIonInfos())
        {
            ions.Add(new I2msIon(
               ion.StoriGroupId,
               ion.ScanNumber,
               ion.IonNumber,
               ion.Mz,
               ion.Slope,
               ion.RSquared,
               ion.TimeOfBirth,
               ion.TimeOfDeath,
               ion.Charge,
               ion.ChargeScore,
               ion.IsMultiIonProduct,
               ion.InverseInjectionTimeSeconds));
        }

        return ions;
    }

    /// <summary>
    /// Uses the same mapping as CreateI2msIons, but returns only ions whose Charge is non-zero.
    /// </summary>
    public IEnumerable<IChargeAssignedIon> CreateChargeAssignedI2msIons(System.Threading.CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        var ions = new List<IChargeAssignedIon>();
        foreach (var ion in GetChargeAssignedI2msIonInfos())
        {
            ions.Add(new I2msIon(
               ion.StoriGroupId,
               ion.ScanNumber,
               ion.IonNumber,
               ion.Mz,
               ion.Slope,
               ion.RSquared,
               ion.TimeOfBirth,
               ion.TimeOfDeath,
               ion.Charge,
               ion.ChargeScore,
               ion.IsMultiIonProduct,
               ion.InverseInjectionTimeSeconds));
        }

        return ions;
    }

    /// <summary>
    /// Returns only ions with non-zero charge, with ScanNumber shifted by the group Offset.
    /// MzIntensity is computed in SQL as inverse injection time times slope times lifetime, for
    /// example 2 × 3 × 0.5 = 3, while MassIntensity is just the inverse injection time. ChargeScore
    /// and NeutralMass are not selected and stay 0.
    /// </summary>
    public IEnumerable<PlotIonInfo> CreateIonsForPlots()
    {
        var sql = @"select i.Mz as Mz,
                                i.Charge as Charge,
                                i.Slope as Slope,
                                i.InverseInjectionTimeSeconds * i.Slope * (i.TimeOfDeath - i.TimeOfBirth) as MzIntensity,
                                i.InverseInjectionTimeSeconds as MassIntensity,
                                (i.TimeOfDeath - i.TimeOfBirth) as Lifetime,
                                i.StoriGroupId as StoriGroup,
                                i.ScanNumber + sg.Offset as ScanNumber,
                                i.RSquared,
                                i.FrequencyCorrectionMzDistance
                         from Ion i
                         inner join StoriGroup as sg on sg.Id = i.StoriGroupId
                         where i.Charge != 0";
        return _conn.Query<PlotIonInfo>(sql);
    }
    
    /// <summary>
    /// Returns scan counts with ScanNumber shifted by the group Offset; counts whose StoriGroupId
    /// has no StoriGroup row are dropped by the inner join.
    /// </summary>
    public IEnumerable<IScanIonCount> CreateScanIonCounts(System.Threading.CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        var scanCounts = new List<Welveza.I2MS.Database.IScanIonCount>();
        foreach (var scanCount in GetScanIonCountInfos())
        {
            scanCounts.Add(new Welveza.I2MS.Database.I2MS.ScanIonCount(
                scanCount.StoriGroupId,
                scanCount.ScanNumber,
                scanCount.RetentionTime,
                scanCount.Total,
                scanCount.Preprocessed,
                scanCount.Processed,
                scanCount.ChargeAssigned));
        }
        return scanCounts;
    }

    /// <summary>
    /// Returns the same counts read straight from ScanIonCount, with raw ScanNumber and no join, so
    /// rows are kept even without a matching StoriGroup.
    /// </summary>
    public IEnumerable<IScanIonCount> CreateExistingScanIonCounts(System.Threading.CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        var scanCounts = new List<Welveza.I2MS.Database.IScanIonCount>();
        foreach (var scanCount in GetExistingScanIonCountInfos())
        {
            scanCounts.Add(new Welveza.I2MS.Database.I2MS.ScanIonCount(
                scanCount.StoriGroupId,
                scanCount.ScanNumber,
                scanCount.RetentionTime,
                scanCount.Total,
                scanCount.Preprocessed,
                scanCount.Processed,
                scanCount.ChargeAssigned));
        }
        return scanCounts;
    }

    /// <summary>
    /// Builds one parameter per Parameter row; NULL columns pass through as null strings.
    /// </summary>
    public IEnumerable<II2msParameter> CreateI2msParameters(System.Threading.CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        var parameters = new List<II2msParameter>();
        foreach (var parameter in GetI2msParameterInfos())
        {
            parameters.Add(new I2msParameter(parameter.GroupName, parameter.Name, parameter.Value));
        }
        return parameters;
    }

    /// <summary>
    /// The query already returns records of the final type, so they are only copied into a new list
    /// that keeps the query's order.
    /// </summary>
    public IEnumerable<ThresholdAggregateInfo> CreateThresholdAggregates(System.Threading.CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        var aggregates = new List<ThresholdAggregateInfo>();
        foreach (var aggregate in GetThresholdAggregateInfos())
        {
            aggregates.Add(aggregate);
        }

        return aggregates;
    }

    public IEnumerable<ILogLine> CreateLogLines(System.Threading.CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        var lines = new List<ILogLine>();
        foreach (var logLine in GetLogLineInfos())
        {
            lines.Add(new LogLine(logLine.DateStamp, logLine.Line));
        }

        return lines;
    }

    #region Informationized:

    /// <summary>
    /// Averages each charge's standard deviations directly rather than pooling variances, so a
    /// charge with rows of 0.1 and 0.3 reports 0.2.
    /// </summary>
    private ICollection<CalibrationIonInfo> GetCalibrationIonInfos()
    {
        var sql = @"
                select 
                    c.Charge as Charge,
                    AVG(c.StandardDeviation) as StandardDeviation,
                    AVG(c.Slope) as Slope
                    from CalibrationChargeState c
                    group by c.Charge;";
        return _conn.Query<CalibrationIonInfo>(sql);
    }

    private ICollection<SingleIonInfo> GetSingleIonInfos()
    {
        var sql = @"
                select 
                  i.StoriGroupId as StoriGroupId,
                  i.ScanNumber + sg.Offset as ScanNumber,
                  i.IonNumber as IonNumber,
                  i.Mz as Mz,
                  i.Slope as Slope,
                  i.RSquared as RSquared,
                  i.TimeOfBirth as TimeOfBirth,
                  i.TimeOfDeath as TimeOfDeath,
                  i.Charge as Charge,
                  i.ChargeScore as ChargeScore
                from Ion i
                inner join StoriGroup as sg on sg.Id = i.StoriGroupId";
        return _conn.Query<SingleIonInfo>(sql);
    }

    /// <summary>
    /// Reads the Ionnumber column; SQLite matches column names case-insensitively, and the alias
    /// restores IonNumber so the property maps.
    /// </summary>
    private ICollection<I2msIonInfo> GetI2msIonInfos()
    {
        var sql = @"
                select 
                i.StoriGroupId as StoriGroupId,
                i.ScanNumber as ScanNumber,
                i.Ionnumber as IonNumber,
                i.Mz as Mz,
                i.Slope as Slope,
                i.RSquared as RSquared,
                i.TimeOfBirth as TimeOfBirth,
                i.TimeOfDeath as TimeOfDeath,
                i.Charge as Charge,
                i.ChargeScore as ChargeScore,
                i.IsMultiIonProduct as IsMultiIonProduct,
                i.InverseInjectionTimeSeconds as InverseInjectionTimeSeconds
                from Ion i";
        return _conn.Query<I2msIonInfo>(sql);
    }

    private ICollection<I2msIonInfo> GetChargeAssignedI2msIonInfos()
    {
        var sql = @"
                select 
                i.StoriGroupId as StoriGroupId,
                i.ScanNumber as ScanNumber,
                i.Ionnumber as IonNumber,
                i.Mz as Mz,
                i.Slope as Slope,
                i.RSquared as RSquared,
                i.TimeOfBirth as TimeOfBirth,
                i.TimeOfDeath as TimeOfDeath,
                i.Charge as Charge,
                i.ChargeScore as ChargeScore,
                i.IsMultiIonProduct as IsMultiIonProduct,
                i.InverseInjectionTimeSeconds as InverseInjectionTimeSeconds
                from Ion i
                where i.Charge != 0";
        return _conn.Query<I2msIonInfo>(sql);
    }

    private ICollection<ScanIonCountInfo> GetExistingScanIonCountInfos()
    {
        var sql = @"
                select 
                c.StoriGroupId as StoriGroupId,
                c.ScanNumber as ScanNumber,
                c.RetentionTime,
                c.Total as Total,
                c.Preprocessed as Preprocessed,
                c.Processed as Processed,
                c.ChargeAssigned as ChargeAssigned
                from ScanIonCount c";
        return _conn.Query<ScanIonCountInfo>(sql);
    }

    private ICollection<ScanIonCountInfo> GetScanIonCountInfos()
    {
        var sql = @"
                select 
                    c.StoriGroupId as StoriGroupId,
                    c.ScanNumber + sg.Offset as ScanNumber,
                    c.RetentionTime,
                    c.Total as Total,
                    c.Preprocessed as Preprocessed,
                    c.Processed as Processed,
                    c.ChargeAssigned as ChargeAssigned
                from ScanIonCount c
                inner join StoriGroup as sg on sg.Id = c.StoriGroupId";
        return _conn.Query<ScanIonCountInfo>(sql);
    }

    private ICollection<I2msParameterInfo> GetI2msParameterInfos()
    {
        var sql = @"
                select 
                p.GroupName as GroupName, 
                p.Name as Name,
                p.Value as Value
                from Parameter p";
        return _conn.Query<I2msParameterInfo>(sql);
    }

    private ICollection<LogLineInfo> GetLogLineInfos()
    {
        var sql = @"
                select 
                l.DateStamp as DateStamp, 
                l.Line as Line
                from LogLine l";
        return _conn.Query<LogLineInfo>(sql);
    }

    /// <summary>
    /// Id is selected without an alias and keeps its column name, which maps onto the string Id
    /// that ThresholdAggregateInfo.Event parses. Rows are sorted by the table's order column, and
    /// that order reaches the caller unchanged.
    /// </summary>
    private ICollection<ThresholdAggregateInfo> GetThresholdAggregateInfos()
    {
        var sql = @"
select 
  t.Id,
  t.Name as Name,
  t.Description as Description,
  t.Count as Count,
  t.IsChargeAssignment as IsChargeAssignment,
  t.Parameter as Parameter
from ThresholdAggregate t
order by t.'order';";

        return _conn.Query<ThresholdAggregateInfo>(sql);
    }

    #endregion

    public void Dispose()
    {
        _conn?.Dispose();
    }

    #region Record classes:

    /// <summary>
    /// Receives the per-charge averages; its property names must match the query aliases for
    /// sqlite-net to fill them.
    /// </summary>
    class CalibrationIonInfo
    {
        public int Charge { get; set; }

        public double StandardDeviation { get; set; }

        public double Slope { get; set; }
    }


    /// <summary>
    /// Has no Charge or ChargeScore property, so those selected columns are left unmapped.
    /// </summary>
    class SingleIonInfo
    {
        public int StoriGroupId { get; set; }

        public int ScanNumber { get; set; }

        public int IonNumber { get; set; }

        public double Mz { get; set; }

        public double Slope { get; set; }

        public double TimeOfBirth { get; set; }

        public double TimeOfDeath { get; set; }

        public double RSquared { get; set; }
    }

    class SpectralIonInfo : ISpectralIon
    {
        public double Mz { get; set; }

        public int Charge { get; set; }

        public double ChargeScore { get; set; }

        public double MzIntensity { get; set; }

        public double MassIntensity { get; set; }
    }

    /// <summary>
    /// Shared by both I2ms ion queries; IsMultiIonProduct is read from the stored integer column as
    /// a bool.
    /// </summary>
    class I2msIonInfo
    {
        public int StoriGroupId { get; set; }

        public int ScanNumber { get; set; }

        public int IonNumber { get; set; }

        public double Mz { get; set; }

        public double Slope { get; set; }

        public double RSquared { get; set; }

        public double TimeOfBirth { get; set; }

        public double TimeOfDeath { get; set; }

        public int Charge { get; set; }

        public double ChargeScore { get; set; }

        public bool IsMultiIonProduct { get; set; }

        public double InverseInjectionTimeSeconds { get; set; }
    }

    /// <summary>
    /// The properties are nullable, so NULL group names, names or values come through as null.
    /// </summary>
    class I2msParameterInfo
    {
        public string? GroupName { get; set; }

        public string? Name { get; set; }

        public string? Value { get; set; }
    }


    /// <summary>
    /// RetentionTime is nullable, so a NULL retention time reaches ScanIonCount as null rather than
    /// 0.
    /// </summary>
    class ScanIonCountInfo
    {
        public int StoriGroupId { get; set; }

        public int ScanNumber { get; set; }

        public double? RetentionTime { get; set; }

        public int Total { get; set; }

        public int Preprocessed { get; set; }

        public int Processed { get; set; }

        public int ChargeAssigned { get; set; }
    }

    class LogLineInfo
    {
        public DateTime DateStamp { get; set; }

        public string? Line { get; set; }
    }

    #endregion

}
