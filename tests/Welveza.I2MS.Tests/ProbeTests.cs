using Welveza.I2MS.IO;
using Welveza.I2MS.Transients;
using Xunit;
using Xunit.Abstractions;

namespace Welveza.I2MS.Tests;

public class ProbeTests(ITestOutputHelper output)
{
    [Fact]
    public async Task Probe()
    {
        var dir = TestData.TempDirectory();
        var dat = TestData.WriteDat(dir, 1, [new(1200, 40), new(1800, 80), new(2500, 40, 0.5)]);
        await new RawTransientConverter().ConvertDatToStori(dat, Path.Combine(dir, "flatbuffer_1.stori"));
        using var provider = FlatBufferProvider.CreateFromDirectory(new DirectoryInfo(dir));
        var reader = new StoriBytesReader();
        var info = provider.GetStoriBytes().Single();
        var ti = reader.Read(info);
        output.WriteLine($"peaks {ti.Peaks.Count} rate {ti.DigitizationRate} acq {ti.AcquisitionTime} size {ti.TransientSize} padded {ti.PaddedTransientSize}");
        foreach (var p in ti.Peaks) output.WriteLine($"{p.IonNumber} mz {p.Mz} hz {p.Hz} snr {p.SNR} apex {p.FTSection.ApexIndex} len {p.FTSection.Section.Length} noise {p.NoiseMed}");
        var par = new StoriTransientProcessor.Parameters();
        var agg = new ThresholdAggregator();
        var proc = new StoriTransientProcessor(par, StoriTransientProcessor.BuildMatrix(par), agg);
        var ions = proc.ProcessTransient(1, ti).ToList();
        foreach (var i in ions) output.WriteLine($"ion mz {i.Mz} slope {i.Slope} r2 {i.RSquared} tob {i.TimeOfBirth} tod {i.TimeOfDeath}");
        foreach (ThresholdEvent e in Enum.GetValues<ThresholdEvent>().Distinct()) if (agg.GetCount(e) > 0) output.WriteLine($"{e} {agg.GetCount(e)}");
        foreach (var r in agg.RejectedIons) output.WriteLine($"rej {r.RejectionEvent} mz {r.Mz} slope {r.Slope} r2 {r.RSquared} tob {r.TimeOfBirth} tod {r.TimeOfDeath}");
    }
}
