/*
 * Stores a monoisotopic and an average mass together; GetMass returns the monoisotopic mass for
 * MassType.Monoisotopic and the average mass for any other type.
 */
using TopDownProteomics.Chemistry;

namespace Welveza.Tools;

[Serializable]
public class MassPair : IDualMass
{
	public MassPair(double monoisotopicMass, double averageMass)
	{
		MonoisotopicMass = monoisotopicMass;
		AverageMass = averageMass;
	}

	public double MonoisotopicMass { get; private set; }

	public double AverageMass { get; private set; }

	public double GetMass(MassType massType)
	{
		return massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;
	}
}
