/*
 * Tests the .dmt SQLite file. Write fills a file through SQLiteI2msLoader: a stori group,
 * parameters, a log line, a calibration summary, single and charge-assigned ions, and threshold
 * aggregates, with FinalizeIons last. The first test checks the plot ions, raw table counts, and
 * the spectrum and scan header from DmtDataFileReader. The second creates a version 1.0 schema by
 * hand and runs UpdateIfNeeded. It then checks the version, the dropped ions, the per-scan counts,
 * the injection-time default and the calibration charge states.
 */
using SQLite;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.IO;
using Welveza.I2MS.Transients;
using Xunit;

namespace Welveza.I2MS.Tests;

/// <summary>Writing, migrating and reading the .dmt (SQLite) file.</summary>
public class DatabaseTests
{
    private const double Mass = 12000;

    /// <summary>Three ions of a 12 kDa protein (charges 10, 12, 15) and one uncharged ion, in scans 1 and 2.</summary>
    private static (ISingleIon[] single, IChargeAssignedIon[] charged) Ions()
    {
        int[] charges = [10, 12, 15, 0];
        // Index i gives scans 1, 1, 2, 2 (i / 2 + 1). For z = 10, the m/z is (12000 + 10 × proton)
        // / 10 ≈ 1201.007 and the intensity is 500000. The uncharged ion sits at 1500 with
        // intensity 50000.
        var single = charges.Select((z, i) => (ISingleIon)new SingleIon(1, i / 2 + 1, i % 2 + 1,
            z == 0 ? 1500 : (Mass + z * ChargeTests.Proton) / z, 50000.0 * Math.Max(z, 1), 0.999, 0.01, 0.51, inverseInjectionTime: 2)).ToArray();
        // Each single ion is paired with its own charge, including 0 for the uncharged ion.
        var charged = single.Zip(charges, (ion, z) => (IChargeAssignedIon)new WrappingChargeAssignedIon(ion, z)).ToArray();
        return (single, charged);
    }

    /// <summary>
    /// Internal, so other tests can build the same file. The loader is disposed only after
    /// FinalizeIons has run.
    /// </summary>
    internal static void Write(string path, ThresholdAggregator agg)
    {
        var (single, charged) = Ions();
        using var loader = new SQLiteI2msLoader(path);
        var group = loader.AddStoriGroupLoader("run.storx", 2);
        loader.LoadParameters("Transient", new StoriTransientProcessor.Parameters());
        loader.LoadLogLines([new LogLine(new DateTime(2024, 5, 6), "Info: test")]);
        // This summary produces the 20 CalibrationChargeState rows counted below.
        loader.LoadCalibrationSummary(AutocalibrationChargeData.FromCalibrationCoefficientFixedRatio(50000, 20));
        loader.LoadSingleIons(single);
        loader.LoadChargeAssignedIons(charged);
        loader.LoadThresholdAggregates(agg);
        loader.FinalizeIons();
    }

    [Fact]
    public async Task A_dmt_is_written_and_read_back_for_plots_and_as_an_instrument_file()
    {
        var path = Path.Combine(TestData.TempDirectory(), "run.dmt");
        var agg = new ThresholdAggregator();
        agg.Increment(ThresholdEvent.IonCreated, 5);
        agg.Increment(ThresholdEvent.FailedMinimumSlope, 1);
        agg.Increment(ThresholdEvent.ChargeAssigned, 3);
        Write(path, agg);

        var ions = SQLiteI2msDatabaseAdmin.CreateIonsForPlots(path).OrderBy(x => x.Charge).ToList();
        // The uncharged ion is left out of the plot ions.
        Assert.Equal([10, 12, 15], ions.Select(x => x.Charge));
        // Intensity in m/z space: inverse injection time × slope × lifetime = 2 × 500000 × 0.5 for z 10.
        Assert.Equal(500000, ions[0].MzIntensity, 1e-6);
        Assert.Equal(2, ions[0].MassIntensity, 1e-12);
        Assert.Equal(0.5, ions[0].Lifetime, 1e-12);
        // Charges 10 and 12 come from indexes 0 and 1 (scan 1), and charge 15 from index 2 (scan
        // 2).
        Assert.Equal([1, 1, 2], ions.Select(x => x.ScanNumber));

        using (var conn = new SQLiteConnection(path))
        {
            Assert.Equal("1.16", conn.ExecuteScalar<string>("select Value from DbMetadata where MetadataKey = ?", SQLiteI2msDatabaseAdmin.VersionKeyStatic));
            // The Ion table keeps all four ions, including the uncharged one.
            Assert.Equal(4, conn.ExecuteScalar<int>("select count(*) from Ion"));
            Assert.Equal(20, conn.ExecuteScalar<int>("select count(*) from CalibrationChargeState"));
            Assert.Equal(1, conn.ExecuteScalar<int>("select count(*) from LogLine"));
            // One row per threshold event: the other names of an event add no rows.
            Assert.Equal(Enum.GetValues<ThresholdEvent>().Distinct().Count(), conn.ExecuteScalar<int>("select count(*) from ThresholdAggregate"));
            // Only IonCreated was given 5, so that count is found at Order 0.
            Assert.Equal(5, conn.ExecuteScalar<int>("select Count from ThresholdAggregate where `Order` = 0"));
            // Exactly one charge-assignment row sits at Order 99.
            Assert.Equal(1, conn.ExecuteScalar<int>("select count(*) from ThresholdAggregate where IsChargeAssignment = 1 and `Order` = 99"));
            Assert.True(conn.ExecuteScalar<int>("select count(*) from Parameter") > 10);
        }

        using var reader = new DmtDataFileReader(path, new ParallelOptions { MaxDegreeOfParallelism = 2 });
        var spectrum = await reader.GetProfileScanData(1);
        Assert.Equal(Mass + ChargeTests.Proton, SpectrumTests.Apex(spectrum), 0.05);   // the scan is shown as [M+H]+
        Assert.NotNull(spectrum.SampledNoise);
        var info = await reader.GetScanInfo(1);
        Assert.Equal(1, info.Level);
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => reader.GetProfileScanData(2));
    }

    [Fact]
    public void An_old_dmt_is_migrated_to_the_current_version()
    {
        var path = Path.Combine(TestData.TempDirectory(), "old.dmt");
        using (var conn = new SQLiteConnection(path))
        {
            conn.Execute("create table DbMetadata (MetadataKey varchar primary key not null, Value varchar)");
            conn.Execute("insert into DbMetadata values ('i2ms_version', '1.0')");
            conn.Execute("create table Ion (Id integer primary key autoincrement not null, StoriGroupId integer, Scan integer, Mz float, Slope float, Charge integer)");
            // Three version 1.0 ions: two in scan 1, one of them with zero slope, and one in scan
            // 2.
            conn.Execute("insert into Ion (StoriGroupId, Scan, Mz, Slope, Charge) values (1, 1, 1201.0, 500000, 10), (1, 1, 1501.0, 0, 0), (1, 2, 1001.0, 600000, 12)");
            conn.Execute("create table CalibrationIon (Id integer primary key autoincrement not null, Charge integer, Slope float)");
            // Two calibration ions at charge 10 and one at charge 20.
            conn.Execute("insert into CalibrationIon (Charge, Slope) values (10, 490000), (10, 510000), (20, 1000000)");
        }

        new SQLiteI2msDatabaseAdmin(path).UpdateIfNeeded();

        using (var conn = new SQLiteConnection(path))
        {
            Assert.Equal("1.16", conn.ExecuteScalar<string>("select Value from DbMetadata where MetadataKey = 'i2ms_version'"));
            // Zero-slope ions are dropped after the per-scan counts are taken from all of them.
            Assert.Equal(2, conn.ExecuteScalar<int>("select count(*) from Ion"));
            // Scan 1 counts 2 ions and scan 2 counts 1, because the zero-slope ion was counted
            // before it was removed.
            Assert.Equal([2, 1], conn.Query<CountRow>("select Total as Value from ScanIonCount order by ScanNumber").Select(x => x.Value));
            // Old ions have no injection time, and after migration the smallest value is 1.0.
            Assert.Equal(1.0, conn.ExecuteScalar<double>("select min(InverseInjectionTimeSeconds) from Ion"));
            // Calibration states come from the calibration ions: mean and sample deviation per charge.
            Assert.Equal(500000, conn.ExecuteScalar<double>("select Slope from CalibrationChargeState where Charge = 10"), 1e-6);
            // Sample deviation at charge 10: the values differ from the mean by ±10000, so
            // sqrt((1e8 + 1e8) / (2 − 1)) = √2 × 10000.
            Assert.Equal(Math.Sqrt(2) * 10000, conn.ExecuteScalar<double>("select StandardDeviation from CalibrationChargeState where Charge = 10"), 1e-6);
            // A charge with a single calibration ion gets a deviation of 0.
            Assert.Equal(0, conn.ExecuteScalar<double>("select StandardDeviation from CalibrationChargeState where Charge = 20"));
        }

        var ions = SQLiteI2msDatabaseAdmin.CreateIonsForPlots(path).ToList();
        // After migration, the remaining charge-10 and charge-12 ions plot in scans 1 and 2.
        Assert.Equal([1, 2], ions.Select(x => x.ScanNumber).Order());
    }

    /// <summary>
    /// Maps the column aliased as Value in the ScanIonCount query.
    /// </summary>
    private class CountRow { public int Value { get; set; } }
}
