/*
 * Tests transient conversion. Directories of .dat files, zipped .datx archives and raw-file
 * transients are converted to per-scan .stori files or .storx archives. Results are read back
 * through StoriBytesReader and FlatBufferProvider, checking each scan number and its strongest
 * peak's m/z. The second test simulates a transient, writes and rereads it as .stori, then fits
 * its slope with StoriTransientProcessor. TestData supplies the files, transient length, sample
 * rate and calibration used throughout.
 */
using System.IO.Compression;
using Welveza.I2MS.IO;
using Welveza.I2MS.Simulation;
using Welveza.I2MS.Transients;
using Xunit;

namespace Welveza.I2MS.Tests;

/// <summary>Transients (.dat, zipped .dat, raw files, simulations) into .stori files and archives.</summary>
public class ConversionTests
{
    /// <summary>
    /// Shared by every conversion call so that each uses at most two threads.
    /// </summary>
    private static readonly ParallelOptions Po = new() { MaxDegreeOfParallelism = 2 };

    /// <summary>
    /// The strongest peak is the one with the highest SNR, not the highest intensity.
    /// </summary>
    private static double StrongestMz(TransientInfo info) => info.Peaks.MaxBy(p => p.SNR)!.Mz;

    [Fact]
    public async Task Dat_files_raw_transients_and_zipped_dats_convert_to_stori()
    {
        var dir = TestData.TempDirectory();
        var dats = Directory.CreateDirectory(Path.Combine(dir, "dat")).FullName;
        // Scan 1 holds an ion at m/z 1200 and scan 2 an ion at 2000, so each output file can be
        // matched to its scan by its strongest peak.
        TestData.WriteDat(dats, 1, [new(1200, 60)]);
        TestData.WriteDat(dats, 2, [new(2000, 60)]);
        var converter = new RawTransientConverter();
        var reader = new StoriBytesReader();

        var outDir = Directory.CreateDirectory(Path.Combine(dir, "stori")).FullName;
        await converter.ConvertDirectory(dats, outDir, Po);
        // One file per scan, named after its scan number. Order() makes the comparison independent
        // of directory listing order.
        Assert.Equal(["flatbuffer_1.stori", "flatbuffer_2.stori"], Directory.GetFiles(outDir).Select(Path.GetFileName).Order());
        var first = reader.ReadFlatBuffer(Path.Combine(outDir, "flatbuffer_1.stori"));
        Assert.Equal(1, first.ScanNumber);
        Assert.Equal(TestData.Length, first.TransientSize);
        Assert.Equal(TestData.SampleRate, first.DigitizationRate, 1e-3);
        Assert.Equal(1200, StrongestMz(first), 0.3);

        var storx = Path.Combine(dir, "run.storx");
        await converter.ConvertDirectoryToStorx(dats, storx, Po);
        var datx = Path.Combine(dir, "run.datx");
        // The .datx archive is simply the .dat directory zipped.
        ZipFile.CreateFromDirectory(dats, datx);
        var storx2 = Path.Combine(dir, "run2.storx");
        await converter.ConvertDatxToStorx(datx, storx2, Po);
        // The raw file holds the same two scans, so all three archives must give the same result.
        var raw = TestData.Raw(Path.Combine(dir, "run.raw"), [new(1200, 60)], [new(2000, 60)]);
        var storx3 = Path.Combine(dir, "run3.storx");
        await converter.ConvertRawFileTransientsToStorx(raw, storx3, Po);

        foreach (var archive in new[] { storx, storx2, storx3 })
        {
            using var provider = FlatBufferProvider.CreateFromArchive(new FileInfo(archive));
            var infos = provider.GetStoriBytes().Select(x => reader.Read(x)).OrderBy(x => x.ScanNumber).ToList();
            Assert.Equal([1, 2], infos.Select(x => x.ScanNumber));
            // The custom comparer accepts any m/z within 0.5 of the expected value.
            Assert.Equal([1200, 2000], infos.Select(StrongestMz), (a, b) => Math.Abs(a - b) < 0.5);
        }

        // A transient kept at 30000 samples is padded to 32768 for the FFT; its sample rate stays its own.
        var odd = TestData.Raw(Path.Combine(dir, "odd.raw"), 30000, [new TestData.Ion(1200, 60)]);
        var storx4 = Path.Combine(dir, "run4.storx");
        await converter.ConvertRawFileTransientsToStorx(odd, storx4, Po);
        using (var provider = FlatBufferProvider.CreateFromArchive(new FileInfo(storx4)))
            Assert.Equal(1200, StrongestMz(reader.Read(provider.GetStoriBytes().Single())), 0.5);

        // A directory that does not exist is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => converter.ConvertDirectory(Path.Combine(dir, "none"), outDir, Po));
    }

    [Fact]
    public void A_simulated_transient_is_written_as_stori_and_fitted_to_its_slope()
    {
        // dt is one sample period.
        double dt = 1 / TestData.SampleRate, amplitude = 40;
        var ion = new SimulatedIon(1200, TestData.Khz(1200) * 1000, 0, 1, _ => 1, dt);
        var simulated = new TransientSimulator(amplitude).SimulateTransient([new SimulatedIonParameters(ion)], dt,
            TestData.Length * dt, 64, TestData.CalB, 0, null, Po);
        // Half the sample rate per second for each unit of amplitude.
        Assert.Equal(0.5 * TestData.SampleRate * amplitude, simulated.IntensitySlope, 1e-6);
        // The simulation yields exactly TestData.Length samples.
        Assert.Equal(TestData.Length, simulated.Transient.Length);

        var path = Path.Combine(TestData.TempDirectory(), "sim.stori");
        // The stori file is written under scan number 4, which the reread must return.
        new FlatBufferWriter().WriteTransientInfo(path, simulated.TransientInfo, "sim", 4);
        var read = new StoriBytesReader().ReadFlatBuffer(path);
        Assert.Equal(4, read.ScanNumber);
        var peak = Assert.Single(read.Peaks);
        Assert.Equal(1200, peak.Mz, 0.01);
        // The 64 here is the section size passed to SimulateTransient.
        Assert.Equal(64, peak.FTSection.Section.Length);

        var parameters = new StoriTransientProcessor.Parameters();
        parameters.SetParameter(StoriTransientProcessor.Parameters.MinimumTimeOfDeath, 0.1);
        // BuildMatrix takes the same parameters object, so MinimumTimeOfDeath must be set before
        // it is called.
        var fitted = Assert.Single(new StoriTransientProcessor(parameters, StoriTransientProcessor.BuildMatrix(parameters)).ProcessTransient(1, read));
        // The fitted slope must fall within 1 % of amplitude × 1.024e6.
        Assert.Equal(amplitude * 1.024e6, fitted.Slope, amplitude * 1.024e6 * 0.01);
    }
}
