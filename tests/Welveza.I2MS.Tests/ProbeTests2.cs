using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.Kernel;
using Xunit;
using Xunit.Abstractions;

namespace Welveza.I2MS.Tests;

public class ProbeTests2(ITestOutputHelper output)
{
    static ISingleIon[] Ions()
    {
        var list = new List<ISingleIon>();
        var r = new Random(3);
        int n = 0;
        foreach (var mass in new[] { 12000.0, 17000.0 })
            for (int z = 10; z <= 20; z++)
                for (int k = 0; k < 6; k++)
                    for (int rep = 0; rep < 2; rep++)
                    {
                        double mz = (mass + k * 1.00235 + z * 1.007276466) / z;
                        list.Add(new SingleIon(1, n / 50 + 1, n % 50 + 1, mz, z * 50000 * (1 + 0.02 * (r.NextDouble() - 0.5)), 0.999, 0, 1));
                        n++;
                    }
        return list.ToArray();
    }

    [Fact]
    public void ProbeAssigners()
    {
        var ions = Ions();
        var truth = ions.ToDictionary(i => (i.ScanNumber, i.IonNumber), i => (int)Math.Round(i.Slope / 50000));
        var data = AutocalibrationChargeData.FromCalibrationCoefficientFixedRatio(50000, 60);
        var po = new ParallelOptions { MaxDegreeOfParallelism = 1 };
        var assigners = new (string, Func<IChargeAssigner>)[] {
            ("pings", () => new PingsVotingChargeAssigner(data, new PingsVotingChargeAssigner.Parameters(), po, new ThresholdAggregator())),
            ("v3", () => new PingsVotingChargeAssignerV3(data, new PingsVotingChargeAssignerV3.Parameters(), po, new ThresholdAggregator())),
            ("quick", () => new QuickVoteChargeAssigner(data, new QuickVoteChargeAssigner.Parameters(), po, new ThresholdAggregator())),
            ("orig", () => new OriginalChargeAssigner(new OriginalChargeAssigner.Parameters(), new MultiSampleChargeFinder(data), new ThresholdAggregator())),
            ("single", () => new SingleIonChargeAssigner(new BayesianChargeFinder(data))),
            ("batch", () => new BatchChargeAssigner(new BatchChargeAssigner.Parameters(), new SingleIonChargeAssigner(new BayesianChargeFinder(data)))),
        };
        foreach (var (name, make) in assigners)
        {
            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                var res = make().Assign(ions, null, default).ToList();
                int ok = res.Count(x => x.Charge == truth[(x.ScanNumber, x.IonNumber)]);
                output.WriteLine($"{name}: {res.Count} assigned, {ok} right, {sw.ElapsedMilliseconds} ms, charges {string.Join(",", res.Take(5).Select(x => x.Charge + "/" + truth[(x.ScanNumber, x.IonNumber)]))}");
            }
            catch (Exception e) { output.WriteLine($"{name}: {e}"); }
        }
        var auto = new Autocalibration(45000);
        var coef = Autocalibration.FindCoefficient(auto.BootStrap(ions, 0.75, 1.33, 0.0025), 9);
        output.WriteLine($"autocal {coef}");
        var kf = new NormalDistributionFactory(new ResolutionBandwidthCalculator(140000, 200));
        var rk = RollingKdeChargeAssigner.Create(new RollingKdeChargeAssigner.Parameters(), kf, 500, 2000, po);
        rk.ChargeFinder = new MultiSampleChargeFinder(data);
        var rres = rk.AppendAndAssign(ions).ToList();
        output.WriteLine($"rolling: {rres.Count} assigned, {rres.Count(x => x.Charge == truth[(x.ScanNumber, x.IonNumber)])} right");
    }
}
