/*
 * Represents a mass tolerance, either a fixed width in daltons or a width in parts per million of
 * the mass, built from a value and unit or parsed from text such as "10 ppm". Subclasses supply
 * GetTolerance, the half-width at a given mass, and the shared methods compare masses or build
 * ranges from it. ToString writes the value and short unit in a form Create(string) reads back.
 */
using System.Runtime.CompilerServices;

namespace Welveza;

public abstract class Tolerance : ITolerance
{
	/// <summary>
	/// Set only through the constructor, in the unit of the subclass.
	/// </summary>
	protected double ToleranceValue;

	public double Value => ToleranceValue;

	public abstract MassUnit Unit { get; }

	public static Tolerance Create(double value, MassUnit unit = MassUnit.Da)
	{
		// The unit defaults to Da; any unit other than the dalton or ppm values throws
		// ArgumentOutOfRangeException.
		return unit switch
		{
			MassUnit.Dalton => new DaltonTolerance(value),
			MassUnit.PartsPerMillion => new PpmTolerance(value),
			_ => throw new ArgumentOutOfRangeException(nameof(unit))
		};
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int IsWithinTolerance(double theoreticalMass, double observedMass, double tolerance)
	{
		// Returns 1 when theoretical exceeds observed by more than the tolerance, -1 when observed
		// is the higher one, otherwise 0; a gap exactly equal to the tolerance counts as within.
		// Example: 1000 against 1000.02 with tolerance 0.01 gives -1.
		if (theoreticalMass - observedMass > tolerance)
		{
			return 1;
		}

		return observedMass - theoreticalMass > tolerance ? -1 : 0;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int IsWithinTolerance(double theoreticalMass, double observedMass, ITolerance tolerance)
	{
		// The width is taken at the theoretical mass, so a ppm tolerance scales with it.
		double tol = tolerance.GetTolerance(theoreticalMass);

		if (theoreticalMass - observedMass > tol)
		{
			return 1;
		}

		return (observedMass - theoreticalMass > tol) ? -1 : 0;
	}

	public static Tolerance Create(string tolerance)
	{
		return ParseStringTolerance(tolerance);
	}

	private static Tolerance ParseStringTolerance(string tolerance)
	{
		if (string.IsNullOrEmpty(tolerance))
		{
			throw new ArgumentException("Input to tolerance must contain characters.", nameof(tolerance));
		}

		// Trimming and lower-casing let "10 PPM" and "0.5Da" both parse.
		string stringTolerance = tolerance.Trim().ToLower();

		string parameter;

		if (stringTolerance.EndsWith("ppm"))
		{
			// Remove cuts from the last "ppm" to the end: "10 ppm" becomes "10".
			parameter = stringTolerance.Remove(stringTolerance.LastIndexOf("ppm", StringComparison.Ordinal)).Trim();
		}
		else if (stringTolerance.EndsWith("da"))
		{
			parameter = stringTolerance.Remove(stringTolerance.LastIndexOf("da", StringComparison.Ordinal)).Trim();
		}
		else
		{
			throw new TopDownException("Can't parse tolerance.");
		}

		// Text whose number fails to parse falls through to the final throw.
		if (double.TryParse(parameter, out double value))
		{
			if (stringTolerance.EndsWith("ppm"))
			{
				return new PpmTolerance(value);
			}

			if (stringTolerance.EndsWith("da"))
			{
				return new DaltonTolerance(value);
			}
		}

		throw new TopDownException("Can't parse tolerance.");
	}

	public override string ToString()
	{
		// The unit is written by its short name, which Create(string) parses back; MassUnit has
		// several names for each value, so the enum's own name is not used.
		return $"{Value}{(Unit == MassUnit.ppm ? "ppm" : "Da")}";
	}

	/// <summary>
	/// Check if two values (from theory and experiment) are within tolerance.
	/// </summary>
	/// <returns>0 if within tolerance, 1 if theoretical value is higher than observed, -1 if lower.</returns>
	public int IsWithinTolerance(double theoreticalMass, double observedMass)
	{
		// For ppm the width comes from the theoretical mass: 10 ppm at 1000 gives 0.01.
		double tolerance = GetTolerance(theoreticalMass);

		if (theoreticalMass - observedMass > tolerance)
		{
			return 1;
		}

		return (observedMass - theoreticalMass > tolerance) ? -1 : 0;
	}

	/// <summary>
	/// Returns the range of the theoretical mass.
	/// </summary>
	public Range MassRangeFromTheoreticalMass(double theoreticalMass)
	{
		double tolerance = GetTolerance(theoreticalMass);

		return new Range(theoreticalMass - tolerance, theoreticalMass + tolerance);
	}

	/// <summary>
	/// Returns the possible range of a mass from a range of theoretical masses.
	/// </summary>
	public Range MassRangeFromTheoreticalRange(Range theoreticalRange)
	{
		// Each end uses its own width, so a ppm range widens more at the max end than at the min
		// end.
		double toleranceMin = GetTolerance(theoreticalRange.Min);
		double toleranceMax = GetTolerance(theoreticalRange.Max);

		return new Range(theoreticalRange.Min - toleranceMin, theoreticalRange.Max + toleranceMax);
	}

    protected Tolerance()
    {
    }

    protected Tolerance(double value)
    {
		ToleranceValue = value;
    }

    public abstract double GetTolerance(double mass);

	public abstract Range MassRangeFromObservedMass(double observedMass);
}

public class DaltonTolerance : Tolerance
{
	internal DaltonTolerance(double value) : base(value)
	{
	}

	public override MassUnit Unit => MassUnit.Dalton;

	public override double GetTolerance(double mass)
	{
		return ToleranceValue;
	}

	public override Range MassRangeFromObservedMass(double observedMass)
	{
		return new Range(observedMass - ToleranceValue, observedMass + ToleranceValue);
	}
}

public class PpmTolerance : Tolerance
{
	private readonly double _tolOverMillion;

	internal PpmTolerance(double value) : base(value)
	{
		// Precomputed so GetTolerance is a single multiplication.
		_tolOverMillion = value / 1e6;
	}

	public override MassUnit Unit => MassUnit.PartsPerMillion;

	public override double GetTolerance(double mass)
	{
		return mass * _tolOverMillion;
	}

	public override Range MassRangeFromObservedMass(double observedMass)
	{
		// The bounds are the theoretical masses whose ppm window just reaches the observed mass:
		// 10 ppm at 1000 gives about 999.99000 to 1000.01000, slightly asymmetric.
		return new Range(observedMass / (1 + _tolOverMillion), observedMass / (1 - _tolOverMillion));
	}
}
