/*
 * Tries a range of scale factors around an initial charge-to-slope coefficient and scores each
 * factor by how tightly the implied neutral masses cluster. AppendIons can be called repeatedly,
 * and each call adds counts to one mass histogram per factor. GetScores then turns each histogram
 * into a sum of squared bin counts and subtracts a linear trend across the factor range.
 */
namespace Welveza.I2MS.ChargeAssignment;

public class RollingAutocalibration
{
    private int binDensity = 10;
    private Dictionary<int, long>[] _bins;
    private double startK = .75;
    private double stopK = 1.33;
    private double stepK = .0025;
    public double ChargeToSlope { get; }

    public RollingAutocalibration(double initialCoefficient)
    {
        ChargeToSlope = initialCoefficient;
        // One histogram per factor step: (1.33 - 0.75) / 0.0025 gives roughly 232 factors.
        var binCount = (int)Math.Ceiling((stopK - startK) / stepK);
        _bins = new Dictionary<int, long>[binCount];
    }

    public void AppendIons(ICollection<ISingleIon> ions)
    {
        var ionArr = ions.Select(x => new AutoCalIon(x.Mz, x.Slope / ChargeToSlope)).ToArray();

        var mzLow = double.MaxValue;
        var mzHigh = double.MinValue;

        foreach (var ion in ionArr)
        {
            mzLow = Math.Min(mzLow, ion.Mz);
            mzHigh = Math.Max(mzHigh, ion.Mz);
        }

        var k = startK;

        for (var i = 0; i < _bins.Length; i++)
        {
            if (_bins[i] == null)
                _bins[i] = new Dictionary<int, long>();
            foreach (var ion in ionArr)
            {
                // The charge for factor k is the normalised slope divided by k, rounded half up.
                // For example, a normalised slope of 10 at k = 0.8 gives 12.5, which rounds to
                // charge 13.
                var mass = mzToMass(ion.Mz, Math.Floor(ion.RawCharge / k + .5));
                var tax = binIndex(mass);

                if (!_bins[i].ContainsKey(tax))
                    _bins[i][tax] = 1;
                else
                    _bins[i][tax]++;
            }

            k += stepK;
        }
    }

    public List<ScorePair> GetScores()
    {
        var pairs = new List<ScorePair>();

        var k = startK;
        for (var i = 0; i < _bins.Length; i++)
        {
            var sum = 0d;
            foreach (var kvp in _bins[i])
                sum += kvp.Value * kvp.Value;

            pairs.Add(new ScorePair(k * ChargeToSlope, sum));
            k += stepK;
        }

        // Subtracts a ramp that grows by delta per step, removing the overall rise or fall between
        // the first and last scores.
        var delta = (pairs[^1].Score - pairs[0].Score) / pairs.Count;
        for (var i = 0; i < pairs.Count; i++)
            pairs[i] = new ScorePair(pairs[i].Coefficient, pairs[i].Score - i * delta);

        return pairs;
    }

    private double mzToMass(double mz, double charge)
    {
        return (mz - 1.007825) * charge;
    }

    private int binIndex(double mass)
    {
        // Uses ten bins per mass unit, so a mass of 1000.05 gives 10000.5 + 1 and falls in bin
        // 10001.
        return (int)(mass * binDensity + 1);
    }
}
