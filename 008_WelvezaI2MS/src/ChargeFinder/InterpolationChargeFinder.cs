/*
 * Maps a slope directly to a charge through a linear interpolation of slope-to-charge points, and
 * returns a single result with score 0.
 */
namespace Welveza.I2MS.ChargeFinder;

using MathNet.Numerics;
using MathNet.Numerics.Interpolation;


public class InterpolationChargeFinder : IChargeFinder
{
    private IInterpolation _interpolation;
    public InterpolationChargeFinder(IInterpolation interpolation)
    {
        _interpolation = interpolation;
    }
    public static InterpolationChargeFinder CreateDefault()
    {
        // Each slope in x pairs with the charge at the same index in y.
        var x = new[] { 3.601979489e+05, 4.094422851e+05, 9.317770805e+05, 1.585685721e+06, 1.599962748e+06, 1.678906724e+06 };
        var y = new[] { 8.0, 9.0, 20.0, 37.0, 38.0, 39.0 };

        return CreateLinear(x, y);
    }

    public static InterpolationChargeFinder CreateLinear(IEnumerable<double> slopes, IEnumerable<double> charges)
    {
        return new InterpolationChargeFinder(Interpolate.Linear(slopes, charges));
    }

    public IChargeFinderResultSet FindCharge(double slope)
    {
        // Math.Round rounds halves to even. A slope midway between the first two points
        // interpolates to 8.5 and yields 8.
        IChargeFinderResult result = new ChargeFinderResult((int)Math.Round(_interpolation.Interpolate(slope)), 0);

        return new ChargeFinderResultSet([result]);
    }

    public IChargeFinderResultSet FindCharge(ICollection<double> slopes)
    {
        throw new NotImplementedException();
    }
}
