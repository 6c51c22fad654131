/*
 * Row type for the RejectedIon table, recording an ion dropped by a threshold together with the
 * event that rejected it. Unlike the Ion table, Slope is nullable here and no charge is kept.
 * RejectionEvent is an enum column, which sqlite-net stores as its integer value by default.
 */
using SQLite;

namespace Welveza.I2MS.Database.Dto;

[Table("RejectedIon")]
internal class RejectedIonDto
{
	[PrimaryKey]
	[AutoIncrement]
	public int Id { get; set; }

	[Indexed]
	public int StoriGroupId { get; set; }

	public int ScanNumber { get; set; }

	public int IonNumber { get; set; }

	public double Mz { get; set; }

	public double? Slope { get; set; }

	public double? RSquared { get; set; }

	public double? TimeOfBirth { get; set; }

	public double? TimeOfDeath { get; set; }

	public ThresholdEvent RejectionEvent { get; set; }

	public static RejectedIonDto Wrap(RejectedIon ion)
	{
		return new RejectedIonDto
		{
			ScanNumber = ion.ScanNumber,
			IonNumber = ion.IonNumber,
			Mz = ion.Mz,
			Slope = ion.Slope,
			RSquared = ion.RSquared,
			TimeOfBirth = ion.TimeOfBirth,
			TimeOfDeath = ion.TimeOfDeath,
			StoriGroupId = ion.StoriGroupId,
			RejectionEvent = ion.RejectionEvent
		};
	}
}
