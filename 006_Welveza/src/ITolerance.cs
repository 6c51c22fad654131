/*
 * A mass tolerance with a unit and value, giving its width at a mass, an int-valued match test,
 * and mass ranges around masses.
 */
namespace Welveza
{
    public interface ITolerance
    {
        MassUnit Unit { get; }
        double Value { get; }
        double GetTolerance(double mass);
        int IsWithinTolerance(double theoreticalMass, double observedMass);
        Range MassRangeFromObservedMass(double observedMass);
        Range MassRangeFromTheoreticalMass(double theoreticalMass);
        Range MassRangeFromTheoreticalRange(Range theoreticalRange);
    }
}
