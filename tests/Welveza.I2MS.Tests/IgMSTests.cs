using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.IgMS;
using Welveza.IO.Mzml;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tests;
using Xunit;

namespace Welveza.I2MS.Tests;

/// <summary>Antibody titer and clonality from a .dmt, and spectral correlation of two runs.</summary>
public class IgMSTests
{
    /// <summary>A .dmt holding <paramref name="count"/> ions of each mass at charges 18..25.</summary>
    internal static string Dmt(string path, params (double mass, int count)[] proteins) => Dmt(path, 0, proteins);

    /// <summary>As above, plus <paramref name="background"/> single ions spread evenly over 21 to 56 kDa.</summary>
    internal static string Dmt(string path, int background, params (double mass, int count)[] proteins)
    {
        var charged = new List<IChargeAssignedIon>();
        int n = 0;
        proteins = [.. proteins, .. Enumerable.Range(0, background).Select(i => (21000 + 35000.0 * i / background, 1))];
        foreach (var (mass, count) in proteins)
            for (int i = 0; i < count; i++, n++)
            {
                int z = 18 + i % 8;
                var ion = new SingleIon(1, n / 100 + 1, n % 100 + 1, (mass + z * ChargeTests.Proton) / z, z * 50000.0, 0.999, 0, 1);
                charged.Add(new WrappingChargeAssignedIon(ion, z));
            }
        using var loader = new SQLiteI2msLoader(path);
        loader.AddStoriGroupLoader("run", n / 100 + 1);
        loader.LoadSingleIons(charged);
        loader.LoadChargeAssignedIons(charged);
        loader.FinalizeIons();
        return path;
    }

    [Fact]
    public void Titer_sums_light_chain_fd_and_standard_areas()
    {
        // Light chain at 23.5 kDa, spiked standard at 24.29 kDa, Fd at 47 kDa.
        var dmt = Dmt(Path.Combine(TestData.TempDirectory(), "igg.dmt"), 700, (23500, 80), (24290, 40), (47000, 40));

        var result = IgGMetrics.NewGetSingleTiterResult(dmt, new MockCoreInformationProvider(), new Centroider(), 2);

        var titer = result.TiterResults;
        Assert.Equal(2, titer.StdMass);
        // Twice the standard's ions at nearly its mass and charges: about twice its area.
        Assert.Equal(2.0, titer.LCStdRatio, 0.3);
        // As many ions as the standard at twice its mass: kernels (47000 / 24290)^1.5 = 2.7 times as wide, a peak
        // about 0.37 as tall.
        Assert.InRange(titer.AreaFd / titer.AreaStd, 0.25, 0.45);
        // Clonality: the light chain is the tallest peak, taken first; of the 8001 one-dalton bins from 22 to 30 kDa
        // only the light chain's and the standard's hold a centroid above 5 % of the standard (single ions do not).
        Assert.Equal(23500, result.DOCResult!.PeakInformations[0].PeakMass, 0.5);
        Assert.Equal(2 / 8001.0, result.ACResult!.Value, 1e-12);
    }

    [Fact]
    public async Task Spectral_correlation_of_runs()
    {
        var dir = TestData.TempDirectory();
        var a = Dmt(Path.Combine(dir, "a.dmt"), (23500, 40), (24290, 40));
        var b = Dmt(Path.Combine(dir, "b.dmt"), (23500, 40), (24290, 40));
        var c = Dmt(Path.Combine(dir, "c.dmt"), (23700, 40), (24290, 40));
        var correlation = new SpectralCorrelation(23000, 25000);
        var same = await correlation.Correlate(a, b, true, new Centroider(), new Averager());
        var other = await correlation.Correlate(a, c, true, new Centroider(), new Averager());
        Assert.Equal(1, same, 1e-9);
        // The shared standard correlates, the moved light chain does not.
        Assert.InRange(other, 0.1, 0.7);

        string Mzml(string name, double[] masses)
        {
            var path = Path.Combine(dir, name);
            var spectrum = new CentroidSpectrum(masses, masses.Select(_ => 100.0).ToArray(), masses.Select(_ => 100000.0).ToArray());
            MzmlWriter.ConvertSingleSpectrumToMzml(spectrum, null, path, true, mzMLCompressionModes.Zlib, null).GetAwaiter().GetResult();
            return path;
        }
        var m1 = Mzml("1.mzML", [23500, 24265]);
        var m2 = Mzml("2.mzML", [23700, 24265]);
        var igg = new IgGCorrelation(23000, 25000);
        var sameMz = await igg.CosCorrMzmls(m1, m1, IgGCorrelation.normalizeType.Spiked_Standard);
        var otherMz = await igg.CosCorrMzmls(m1, m2, IgGCorrelation.normalizeType.Spiked_Standard);
        Assert.Equal(1, sameMz, 1e-9);
        // Two equal peaks, one shared: cos = 1/2.
        Assert.Equal(0.5, otherMz, 1e-6);
    }
}
