using SQLite;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.IO;
using Welveza.I2MS.Transients;
using Xunit;

namespace Welveza.I2MS.Tests;

/// <summary>
/// The processing wizard's chain: a .storx of scans, pre-processing filters, the STORI fit, charges from a
/// calibration file, the .dmt and the mass spectrum read back from it.
/// </summary>
public class EndToEndTests
{
    [Fact]
    public async Task Storx_input_to_dmt_and_mass_spectrum()
    {
        const double mass = 15000, slopePerCharge = 4 * 1.024e6;   // amplitude 4 a charge (see TransientProcessingTests)
        var dir = TestData.TempDirectory();
        var dats = Directory.CreateDirectory(Path.Combine(dir, "dat")).FullName;
        // Three scans of one protein at charges 10..14, plus an ion at m/z 2800 the m/z filter leaves out.
        for (int scan = 1; scan <= 3; scan++)
            TestData.WriteDat(dats, scan, [.. Enumerable.Range(10, 5).Select(z => new TestData.Ion((mass + z * ChargeTests.Proton) / z, 4 * z)), new(2800, 50)]);
        var storx = Path.Combine(dir, "run.storx");
        var po = new ParallelOptions { MaxDegreeOfParallelism = 2 };
        await new RawTransientConverter().ConvertDirectoryToStorx(dats, storx, po);
        var calibration = Path.Combine(dir, "cal.csv");
        File.WriteAllLines(calibration, ["#InjectionMode:FTICR", "Charge,Slope,StandardDeviation",
            FormattableString.Invariant($"10,{10 * slopePerCharge},{0.4 * slopePerCharge}"), FormattableString.Invariant($"14,{14 * slopePerCharge},{0.56 * slopePerCharge}")]);
        var dmt = Path.Combine(dir, "run.dmt");
        var agg = new ThresholdAggregator();

        using (var loader = new SQLiteI2msLoader(dmt))
        using (var provider = FlatBufferProvider.CreateFromArchive(new FileInfo(storx)))
        {
            provider.ConfirmValidData();
            var group = loader.AddStoriGroupLoader(storx, provider);
            var mzFilter = new MzFilter { IsIncludeFilter = true, Ranges = [new Range(1000, 2000)] };
            loader.LoadStoriGroupFilters([new StoriGroupFilter(group.Id, "Mz", true, 1000, 2000)]);
            var parameters = new StoriTransientProcessor.Parameters();
            parameters.SetParameter(StoriTransientProcessor.Parameters.MinimumTimeOfDeath, 0.1);
            loader.LoadParameters("FlatBufferProcessing", parameters);
            var reader = new StoriBytesReader(new StoriBytesReader.Parameters(), mzFilter, agg);
            var processor = new StoriTransientProcessor(parameters, StoriTransientProcessor.BuildMatrix(parameters), agg);

            // With a loader the directory processor also stores the single ions and the scan counts.
            var ions = new TransientDirectoryProcessor(agg).ProcessDirectory(provider, reader, processor, group, null, po).ToArray();

            var states = new CalibrationFileParser().Parse(calibration).CalibrationChargeStates;
            var chargeData = GaussianInterpolatedChargeData.InterpolateMissingCharges(EmpiricalChargeData.CreateFromChargeStates(states), 60);
            loader.LoadCalibrationSummary(chargeData);
            var assigned = new SingleIonChargeAssigner(new BayesianChargeFinder(chargeData)).Assign(ions, null, default).ToList();
            agg.Increment(ThresholdEvent.ChargeAssigned, assigned.Count);
            loader.LoadChargeAssignedIons(assigned);
            loader.LoadThresholdAggregates(agg);
            loader.LoadLogLines([new LogLine(DateTime.Now, $"Info: {assigned.Count} charge assigned ions generated")]);
            loader.FinalizeIons();
        }

        var plotIons = SQLiteI2msDatabaseAdmin.CreateIonsForPlots(dmt).ToArray();
        Assert.Equal(15, plotIons.Length);
        Assert.Equal(Enumerable.Range(10, 5).SelectMany(z => Enumerable.Repeat(z, 3)), plotIons.Select(x => x.Charge).Order());
        using (var conn = new SQLiteConnection(dmt))
        {
            Assert.Equal(3, conn.ExecuteScalar<int>("select count(*) from ScanIonCount where ChargeAssigned = 5"));
            Assert.Equal(1, conn.ExecuteScalar<int>("select count(*) from StoriGroupFilter"));
            Assert.Equal(15, conn.ExecuteScalar<int>("select Count from ThresholdAggregate where Id = 'ChargeAssigned'"));
        }
        Assert.True(agg.GetCount(ThresholdEvent.MzFilter) >= 3);

        var spectrum = SpectrumTests.Creator().Create(plotIons.Cast<ISpectralIon>().ToArray());
        // Each ion's m/z is within one FT bin of the truth; the mass spectrum's apex is the protein's mass.
        Assert.Equal(mass, SpectrumTests.Apex(spectrum), 2.0);
    }
}
