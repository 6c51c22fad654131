/*
 * Checks kernel-density spectra built from charged ions. Ions, Creator and Apex are also used by
 * other test classes to build and judge a mass spectrum. The first test puts one 12 kDa ion at
 * each charge 10..20 through KdeMassSpectrumCreator and checks the apex position, the area, the
 * shift by one proton and a single-ion m/z spectrum. The second test feeds ions to a
 * RollingKdeChargeAssigner in two batches and checks that the mass spectrum from
 * RollingKdeMzToMassSpectrumCreator grows and stays on the two proteins' masses.
 */
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.Kernel;
using Welveza.I2MS.SpectrumCreation;
using Welveza.KernelDensityEstimation.Binner;
using Welveza.MassSpectrometry;
using Xunit;

namespace Welveza.I2MS.Tests;

/// <summary>Mass and m/z spectra built from charged ions by kernel density estimation.</summary>
public class SpectrumTests
{
    private const double Mass = 12000;

    /// <summary>One ion of a 12 kDa protein at each charge 10..20, each counting 1.</summary>
    internal static PlotIonInfo[] Ions() => Enumerable.Range(10, 11)
        .Select(z => new PlotIonInfo { Mz = (Mass + z * ChargeTests.Proton) / z, Charge = z, MzIntensity = 1, MassIntensity = 1 })
        .ToArray();

    /// <summary>
    /// A shared creator with a resolution-based kernel bandwidth, a PPMBinner built per range and
    /// at most two parallel workers.
    /// </summary>
    internal static KdeMassSpectrumCreator Creator() => new(new KdeMassSpectrumCreator.Parameters(),
        new NormalDistributionFactory(new ResolutionBandwidthCalculator(140000, 200)),
        new BinnerFactory((min, max, sigma) => new PPMBinner(0.45, min, max, sigma)),
        new ParallelOptions { MaxDegreeOfParallelism = 2 });

    /// <summary>
    /// Returns the x value at the first index of the highest intensity, so a tie goes to the lowest
    /// x; Max throws on an empty spectrum.
    /// </summary>
    internal static double Apex(IProfileSpectrum spectrum)
    {
        var intensity = spectrum.GetIntensity();
        return spectrum.GetMz()[Array.IndexOf(intensity, intensity.Max())];
    }

    /// <summary>
    /// Trapezoid rule over consecutive points: for example, the points (0, 0) and (1, 2) give (1 −
    /// 0) × (2 + 0) / 2 = 1.
    /// </summary>
    private static double Area(IProfileSpectrum spectrum)
    {
        var (x, y) = (spectrum.GetMz(), spectrum.GetIntensity());
        double area = 0;
        for (int i = 1; i < x.Length; i++)
            area += (x[i] - x[i - 1]) * (y[i] + y[i - 1]) / 2;
        return area;
    }

    [Fact]
    public void Kde_mass_and_mz_spectra_peak_where_the_ions_are()
    {
        var ions = Ions();
        var creator = Creator();

        var mass = creator.Create(ions.Cast<ISpectralIon>().ToArray());
        // For every ion, z × Mz − z × Proton comes back to 12000, so all eleven kernels centre on
        // the same mass.
        Assert.Equal(Mass, Apex(mass), 0.05);
        // Each ion adds a kernel of unit area.
        Assert.Equal(ions.Length, Area(mass), 0.05);

        // Only the axis moves, by one proton, so the apex shifts by that amount and the length
        // stays the same.
        var plusProton = PlusProtonProfileSpectrum.Create(mass);
        Assert.Equal(Mass + ChargeTests.Proton, Apex(plusProton), 0.05);
        Assert.Equal(mass.Length, plusProton.Length);

        var mz = creator.CreateMz(new IHasMz[] { ions[0] });
        Assert.Equal(ions[0].Mz, Apex(mz), 0.01);
        Assert.Equal(1, Area(mz), 0.01);

        // An empty ion array has no range to bin over and is expected to throw.
        Assert.ThrowsAny<Exception>(() => creator.Create(Array.Empty<ISpectralIon>()));
    }

    [Fact]
    public void Rolling_kde_spectrum_builds_up_from_assigned_ions()
    {
        var ions = ChargeTests.Ions();
        var po = new ParallelOptions { MaxDegreeOfParallelism = 2 };
        var kernels = new NormalDistributionFactory(new ResolutionBandwidthCalculator(140000, 200));
        // The assigner's window runs from 500 to 2000 and the creator's from 10000 to 20000.
        var assigner = RollingKdeChargeAssigner.Create(new RollingKdeChargeAssigner.Parameters(), kernels, 500, 2000, po);
        assigner.ChargeFinder = new MultiSampleChargeFinder(AutocalibrationChargeData.FromCalibrationCoefficientFixedRatio(50000, 60));
        var creator = RollingKdeMzToMassSpectrumCreator.Create(new RollingKdeMzToMassSpectrumCreator.Parameters(), kernels, 10000, 20000, 1, 60, po);

        // The second batch is appended to the same assigner and creator, so the full spectrum
        // builds on the first 100 ions and its total intensity must be larger.
        var first = creator.AdjustAndCreate(assigner.AppendAndAssign(ions.Take(100).ToArray()).ToArray()).GetIntensity().Sum();
        var spectrum = creator.AdjustAndCreate(assigner.AppendAndAssign(ions.Skip(100).ToArray()).ToArray());

        Assert.True(spectrum.GetIntensity().Sum() > first);
        // Nearly all intensity lies on the two proteins' isotopes (their masses up to 5 isotopes above).
        var (masses, intensities) = (spectrum.GetMz(), spectrum.GetIntensity());
        // Each window starts just below a protein's mass and extends 7 Da above it, covering
        // isotopes up to 5 above.
        double onProteins = masses.Select((m, i) => (m is > 11999 and < 12007) || (m is > 16999 and < 17007) ? intensities[i] : 0).Sum();
        Assert.True(onProteins > 0.9 * intensities.Sum());
    }
}
