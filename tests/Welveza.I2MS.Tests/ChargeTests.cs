/*
 * Tests calibration parsing, charge-data interpolation, empirical tail scores, autocalibration and
 * the charge assigners on synthetic ions. Ions builds a fixed-seed set whose slopes are charge
 * times a coefficient, and ChargeOf recovers the built charge from a slope, so assigners can be
 * checked ion by ion. Calibration tests write CSV files to a temporary directory and feed the
 * parsed charge states into EmpiricalChargeData and GaussianInterpolatedChargeData. Assigner tests
 * build charge data from a coefficient of 50000, and Assigner maps a theory name to a configured
 * assigner so one theory covers six assigners.
 */
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.IO;
using Welveza.I2MS.Kernel;
using Welveza.SpectralProcessing;
using Xunit;

namespace Welveza.I2MS.Tests;

/// <summary>Calibration files, charge data, autocalibration and the charge assigners.</summary>
public class ChargeTests
{
    /// <summary>
    /// Proton mass in daltons; each ion's m/z is (M + z × Proton) / z, so a 12000 Da protein at
    /// charge 10 sits near m/z 1201.007.
    /// </summary>
    public const double Proton = 1.007276466;

    /// <summary>
    /// Ions of two proteins (12 and 17 kDa, six isotopes each) at charges 10 to 20, two of each, whose slopes are
    /// charge × coefficient within ±1 %.
    /// </summary>
    public static ISingleIon[] Ions(double coefficient = 50000, int seed = 3)
    {
        var list = new List<ISingleIon>();
        // The fixed seed makes the slope noise, and so every test using these ions, repeat from
        // run to run.
        var random = new Random(seed);
        int n = 0;
        // 2 masses × 11 charges × 6 isotopes × 2 repeats give 264 ions; the factor 1 + 0.02 × (r −
        // 0.5) keeps each slope within ±1 %, e.g. 495000 to 505000 at charge 10 with the default
        // coefficient.
        foreach (var mass in new[] { 12000.0, 17000.0 })
            for (int z = 10; z <= 20; z++)
                for (int k = 0; k < 6; k++)
                    for (int rep = 0; rep < 2; rep++, n++)
                        list.Add(new SingleIon(1, n / 50 + 1, n % 50 + 1, (mass + k * 1.00235 + z * Proton) / z,
                            z * coefficient * (1 + 0.02 * (random.NextDouble() - 0.5)), 0.999, 0, 1));
        return list.ToArray();
    }

    /// <summary>
    /// Only valid with the coefficient the ions were built with: ±1 % noise keeps the ratio within
    /// 0.2 of the charge even at z = 20 (990000 to 1010000 over 50000 gives 19.8 to 20.2), so
    /// rounding returns the built charge.
    /// </summary>
    private static int ChargeOf(IMzSlope ion, double coefficient = 50000) => (int)Math.Round(ion.Slope / coefficient);

    [Fact]
    public void Calibration_files_give_charge_data_with_missing_charges_interpolated()
    {
        var dir = TestData.TempDirectory();
        var perCharge = Path.Combine(dir, "cal.csv");
        // Two per-charge rows at z 10 and 20, each with a deviation of 4 % of its slope; the #
        // line becomes metadata, not a data row.
        File.WriteAllLines(perCharge, ["#InjectionMode:FTICR", "Charge,Slope,StandardDeviation", "10,500000,20000", "20,1000000,40000"]);
        var parsed = new CalibrationFileParser().Parse(perCharge);
        Assert.Equal("FTICR", parsed.MetaData["InjectionMode"]);

        // Fills charges 1 to 30 from just the two calibrated charges, so those below 10, between
        // 10 and 20, and above 20 are all derived.
        var data = GaussianInterpolatedChargeData.InterpolateMissingCharges(EmpiricalChargeData.CreateFromChargeStates(parsed.CalibrationChargeStates), 30);
        Assert.Equal(Enumerable.Range(1, 30), data.SingleChargeDatas.Select(x => x.Charge));
        var byCharge = data.SingleChargeDatas.ToDictionary(x => x.Charge);
        // Lines through the origin: mean 50000 a charge, deviation 2000 a charge up to z 20 ...
        Assert.Equal(250000, byCharge[5].Mean, 1e-6);
        Assert.Equal(10000, byCharge[5].StandardDeviation, 1e-6);
        Assert.Equal(750000, byCharge[15].Mean, 1e-6);
        Assert.Equal(30000, byCharge[15].StandardDeviation, 1e-6);
        // ... and beyond the last charge the deviation falls to 0 at maxCharge + 1 = 31.
        Assert.Equal(1250000, byCharge[25].Mean, 1e-6);
        Assert.Equal(40000 * 6 / 11.0, byCharge[25].StandardDeviation, 1e-6);
        // At 752000, charge 15 (mean 750000, deviation 30000) is 0.07 deviations off, while 16 is
        // 1.5 and 14 about 1.9, so 15 scores highest.
        Assert.Equal(15, new BayesianChargeFinder(data).FindCharge(752000).Results.MaxBy(r => r.Score)!.Charge);

        // Per-ion rows: mean and sample deviation per charge; a lone ion gets slope / 25.
        var perIon = Path.Combine(dir, "ions.csv");
        File.WriteAllLines(perIon, ["m/z,Slope,Charge", "1500.5,490000,10", "1499.5,510000,10", "900,1000000,20"]);
        var states = new CalibrationFileParser().Parse(perIon).CalibrationChargeStates.ToDictionary(x => x.Charge);
        // Without a # line the parsed metadata is null rather than an empty dictionary.
        Assert.Null(new CalibrationFileParser().Parse(perIon).MetaData);
        Assert.Equal(500000, states[10].MeanSlope, 1e-6);
        // Sample deviation of 490000 and 510000: the squared deviations sum to 2 × 10^8, divided
        // by n − 1 = 1, with root 14142.
        Assert.Equal(Math.Sqrt(2) * 10000, states[10].StandardDeviation, 1e-6);
        // One ion at charge 20 has no spread, so its deviation becomes 1000000 / 25 = 40000.
        Assert.Equal(40000, states[20].StandardDeviation, 1e-6);
        // Charge 10 keeps its two slopes: a slope above the mean scores the share of slopes at or above it.
        var empirical = EmpiricalChargeData.CreateFromChargeStates(states.Values).SingleChargeDatas.Single(x => x.Charge == 10);
        Assert.Equal(0.5, empirical.GetScoreForSlope(505000), 1e-12);
        Assert.Equal(0.0, empirical.GetScoreForSlope(520000), 1e-12);
    }

    [Fact]
    public void Malformed_calibration_files_are_refused()
    {
        var dir = TestData.TempDirectory();
        string Write(params string[] lines) { var p = Path.Combine(dir, Guid.NewGuid() + ".csv"); File.WriteAllLines(p, lines); return p; }
        var parser = new CalibrationFileParser();
        // xUnit's Throws matches the exact type, so each failure must be a plain Exception, not a
        // subclass; this first file's header lacks the Slope and StandardDeviation columns.
        Assert.Throws<Exception>(() => parser.Parse(Write("Charge,Mean", "10,5")));
        // Charge 10 appears on two rows.
        Assert.Throws<Exception>(() => parser.Parse(Write("Charge,Slope,StandardDeviation", "10,5,1", "10,6,1")));
        // Metadata only, with no header or rows.
        Assert.Throws<Exception>(() => parser.Parse(Write("#InjectionMode:FTICR")));
    }

    [Fact]
    public void Empirical_charge_data_gives_the_share_of_slopes_in_the_tails()
    {
        // Mean 250: only 100 and 400 lie farther from it than 320 does, and none farther than 500.
        var empirical = new EmpiricalSingleChargeData(10, [100, 200, 300, 400]);
        Assert.Equal(1.0, empirical.TwoSidedTest(250), 1e-12);
        Assert.Equal(0.5, empirical.TwoSidedTest(320), 1e-12);
        Assert.Equal(0.0, empirical.TwoSidedTest(500), 1e-12);
        // The one-sided test counts slopes at or above 320: only 400, one of four.
        Assert.Equal(0.25, empirical.OneSidedTest(320), 1e-12);
    }

    [Fact]
    public void Autocalibration_finds_the_slope_per_charge()
    {
        // The true coefficient 52000 is 4 % above the 50000 handed to both autocalibrations, so
        // they must move off that value.
        var ions = Ions(coefficient: 52000);

        var scores = new Autocalibration(50000).BootStrap(ions, 0.75, 1.33, 0.0025);
        // The tolerance is 1 % of 52000, i.e. ±520.
        Assert.Equal(52000, Autocalibration.FindCoefficient(scores, 9), 52000 * 0.01);

        var rolling = new RollingAutocalibration(50000);
        // Two batches of 100 and 164 ions must reach the same coefficient, within the same
        // tolerance, as one bootstrap over all 264.
        rolling.AppendIons(ions.Take(100).ToList());
        rolling.AppendIons(ions.Skip(100).ToList());
        Assert.Equal(52000, Autocalibration.FindCoefficient(rolling.GetScores(), 9), 52000 * 0.01);
    }

    public static TheoryData<string> Assigners => ["PingsVoting", "PingsVotingV3", "QuickVote", "Original", "SingleIon", "Batch"];

    internal static IChargeAssigner Assigner(string name, IChargeData data, ThresholdAggregator agg)
    {
        var po = new ParallelOptions { MaxDegreeOfParallelism = 2 };
        // Any name outside the first five falls to the batch assigner; SingleIon and Batch use the
        // Bayesian finder, Original the multi-sample finder, and the three voting assigners share
        // the two-thread options and the aggregator.
        return name switch
        {
            "PingsVoting" => new PingsVotingChargeAssigner(data, new PingsVotingChargeAssigner.Parameters(), po, agg),
            "PingsVotingV3" => new PingsVotingChargeAssignerV3(data, new PingsVotingChargeAssignerV3.Parameters(), po, agg),
            "QuickVote" => new QuickVoteChargeAssigner(data, new QuickVoteChargeAssigner.Parameters(), po, agg),
            "Original" => new OriginalChargeAssigner(new OriginalChargeAssigner.Parameters(), new MultiSampleChargeFinder(data), agg),
            "SingleIon" => new SingleIonChargeAssigner(new BayesianChargeFinder(data)),
            _ => new BatchChargeAssigner(new BatchChargeAssigner.Parameters(), new SingleIonChargeAssigner(new BayesianChargeFinder(data))),
        };
    }

    [Theory]
    [MemberData(nameof(Assigners))]
    public void Each_assigner_gives_back_the_charges(string name)
    {
        var ions = Ions();
        // Built on the same 50000 coefficient as the ions, so ChargeOf gives the expected charge.
        var data = AutocalibrationChargeData.FromCalibrationCoefficientFixedRatio(50000, 60);

        var assigner = Assigner(name, data, new ThresholdAggregator());
        var assigned = assigner.Assign(ions, null, default).ToList();

        // At least 238 of the 264 ions must get a charge; ions may be dropped, but every one
        // returned must match ChargeOf.
        Assert.True(assigned.Count >= 0.9 * ions.Length, $"{assigned.Count} of {ions.Length} assigned");
        Assert.All(assigned, x => Assert.Equal(ChargeOf(x), x.Charge));
        // The same instance assigns a second set with nothing left over from the first.
        Assert.Equal(assigned.Count, assigner.Assign(ions, null, default).Count());
    }

    [Fact]
    public void Pings_voting_v3_starts_each_bin_on_its_ions_charge_window()
    {
        var data = AutocalibrationChargeData.FromCalibrationCoefficientFixedRatio(50000, 60);
        var po = new ParallelOptions { MaxDegreeOfParallelism = 2 };
        // Before any vote, two ions of charge 10 spread their bin over the window 8..12 (1.01 on 10, 1 elsewhere),
        // not over charges 0..12.
        var start = new PingsVotingChargeAssignerV3.Parameters();
        // Zero vote rounds expose the starting bin, before any voting changes it.
        start.SetParameter(PingsVotingChargeAssignerV3.Parameters.NVoteRounds, 0);
        var pair = new ISingleIon[] { new SingleIon(1, 1, 1, 1000, 10 * 50000, 0.999, 0, 1), new SingleIon(1, 1, 2, 1000, 10 * 50000, 0.999, 0, 1) };
        // The window 8..12 holds five charges, 1.01 + 4 × 1 = 5.01, so each ion scores 1.01 / 5.01
        // ≈ 0.2016; spread over 0..12 it would be 1.01 / 13.01.
        Assert.All(new PingsVotingChargeAssignerV3(data, start, po, new ThresholdAggregator()).Assign(pair),
            x => Assert.Equal(1.01 / 5.01, x.ChargeScore, 1e-6));

        // After the votes every ion of a three-isotope envelope at charge 10 keeps its charge.
        var envelope = Enumerable.Range(0, 6).Select(n => (ISingleIon)new SingleIon(1, 1, n + 1, (12000 + n / 2 * 1.00235 + 10 * Proton) / 10, 10 * 50000, 0.999, 0, 1)).ToArray();
        var voted = new PingsVotingChargeAssignerV3.Parameters();
        // Both filters are off so the assertion below can demand all six ions back.
        voted.SetParameter(PingsVotingChargeAssignerV3.Parameters.IsolatedIonFilter, false);
        voted.SetParameter(PingsVotingChargeAssignerV3.Parameters.DoubleIonFilter, false);
        var assigned = new PingsVotingChargeAssignerV3(data, voted, po, new ThresholdAggregator()).Assign(envelope);
        Assert.Equal(6, assigned.Length);
        Assert.All(assigned, x => Assert.Equal(10, x.Charge));
    }

    [Fact]
    public void Kde_assigner_takes_the_charge_from_the_tallest_slope_peak()
    {
        // Eight ions of charge 12 and three double-ion events at twice their slope share m/z 1000; their mean
        // slope (763636) would give charge 15. The ions at m/z 1010 close the m/z 1000 peak.
        var slopes = new double[] { 598000, 599000, 600000, 600000, 601000, 602000, 600500, 599500, 1200000, 1201000, 1199000 };
        var ions = slopes.Select((s, n) => (ISingleIon)new SingleIon(1, 1, n + 1, 1000, s, 0.999, 0, 1))
            .Concat(Enumerable.Range(20, 4).Select(n => new SingleIon(1, 1, n, 1010, 800000, 0.999, 0, 1))).ToList();
        var assigner = new KdeChargeAssigner(new KdeChargeAssigner.Parameters(),
            AutocalibrationChargeData.FromCalibrationCoefficientFixedRatio(50000, 60), new Centroider(), new ParallelOptions());

        // The four m/z 1010 ions at slope 800000 are dropped here; all eleven at 1000, including
        // the doubled slopes near 1200000, must come back.
        var assigned = assigner.Assign(ions).Where(x => x.Mz == 1000).ToList();

        Assert.Equal(11, assigned.Count);
        // 600000 / 50000 = 12 is the charge of the tallest peak, while the mean slope would give
        // 763636 / 50000 ≈ 15.3.
        Assert.All(assigned, x => Assert.Equal(12, x.Charge));
    }

    [Fact]
    public void Rolling_kde_assigner_gives_back_the_charges()
    {
        var ions = Ions();
        var assigner = RollingKdeChargeAssigner.Create(new RollingKdeChargeAssigner.Parameters(),
            new NormalDistributionFactory(new ResolutionBandwidthCalculator(140000, 200)), 500, 2000, new ParallelOptions());
        // The charge finder is set after Create and reused by the edge assigner below, both built
        // on the 50000 coefficient.
        assigner.ChargeFinder = new MultiSampleChargeFinder(AutocalibrationChargeData.FromCalibrationCoefficientFixedRatio(50000, 60));

        var assigned = assigner.AppendAndAssign(ions).ToList();

        // Here the count of correct charges, not of returned ions, must reach 238 of 264.
        Assert.True(assigned.Count(x => x.Charge == ChargeOf(x)) >= 0.9 * ions.Length);
        // An ion in the lowest grid cell gets its charge too.
        // A lone ion in the lowest grid cell gets its charge too.
        var edge = RollingKdeChargeAssigner.Create(new RollingKdeChargeAssigner.Parameters(),
            new NormalDistributionFactory(new ResolutionBandwidthCalculator(140000, 200)), 500, 2000, new ParallelOptions());
        edge.ChargeFinder = assigner.ChargeFinder;
        // m/z 500 equals the first of the two numbers passed to Create, and slope 500000 / 50000
        // gives the expected charge 10.
        Assert.Equal(10, Assert.Single(edge.AppendAndAssign([new SingleIon(1, 1, 1, 500, 10 * 50000, 0.999, 0, 1)])).Charge);
    }
}
