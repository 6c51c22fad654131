/*
 * Row type for the Ion table, which Wrap fills field by field from a charge-assigned ion. Mz and
 * Charge share the composite index named MassIndex, and StoriGroupId has its own index for
 * per-group lookups. Both intensity properties carry Ignore, so they are never stored and Wrap
 * leaves them at 0. The class implements the ion interfaces itself, so rows read back can be used
 * wherever those ion types are expected.
 */
using Welveza.I2MS.ChargeAssignment;
using SQLite;

namespace Welveza.I2MS.Database.Dto;

[Table("Ion")]
internal class I2msIonDto : IChargeAssignedIon, ISingleIon, IMzSlope, IHasMz, ISpectralIon, IMzCharge, IMzMassIntensity
{
	[PrimaryKey]
	[AutoIncrement]
	public int Id { get; set; }

	[Indexed]
	public int StoriGroupId { get; set; }

	public int ScanNumber { get; set; }

	public int IonNumber { get; set; }

	[MultipleIndexed(Name = "MassIndex")]
	public double Mz { get; set; }

	public double Slope { get; set; }

	[Ignore]
	public double MzIntensity { get; set; }

	[Ignore]
	public double MassIntensity { get; set; }

	public double InverseInjectionTimeSeconds { get; set; }

	public double? RSquared { get; set; }

	public double? TimeOfBirth { get; set; }

	public double? TimeOfDeath { get; set; }

	[MultipleIndexed(Name = "MassIndex")]
	public int Charge { get; set; }

	public double ChargeScore { get; set; }

	public bool IsMultiIonProduct { get; set; }

	public double? FrequencyCorrectionMzDistance { get; set; }

	public static I2msIonDto Wrap(IChargeAssignedIon ion)
	{
		return new I2msIonDto
		{
			ScanNumber = ion.ScanNumber,
			IonNumber = ion.IonNumber,
			Mz = ion.Mz,
			Slope = ion.Slope,
			InverseInjectionTimeSeconds = ion.InverseInjectionTimeSeconds,
			RSquared = ion.RSquared,
			TimeOfBirth = ion.TimeOfBirth,
			TimeOfDeath = ion.TimeOfDeath,
			Charge = ion.Charge,
			ChargeScore = ion.ChargeScore,
			StoriGroupId = ion.StoriGroupId,
			IsMultiIonProduct = ion.IsMultiIonProduct,
			FrequencyCorrectionMzDistance = ion.FrequencyCorrectionMzDistance
		};
	}
}
