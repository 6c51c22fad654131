/*
 * Persists per-scan ion tallies: the total peak count of a scan and how many remained after
 * preprocessing, processing and charge assignment. Wrap copies one in-memory count. StoriGroupId
 * is indexed so that the counts for one group can be fetched without reading the whole table.
 */
using SQLite;

namespace Welveza.I2MS.Database.Dto;

[Table("ScanIonCount")]
internal class ScanIonCountDto : IScanIonCount
{
	[PrimaryKey]
	[AutoIncrement]
	public int Id { get; set; }

	[Indexed]
	public int StoriGroupId { get; set; }

	public int ScanNumber { get; set; }

	public double? RetentionTime { get; set; }

	public int Total { get; set; }

	public int Preprocessed { get; set; }

	public int Processed { get; set; }

	public int ChargeAssigned { get; set; }

	public static ScanIonCountDto Wrap(IScanIonCount scanIonCount)
	{
		return new ScanIonCountDto
		{
			ScanNumber = scanIonCount.ScanNumber,
			RetentionTime = scanIonCount.RetentionTime,
			Total = scanIonCount.Total,
			Preprocessed = scanIonCount.Preprocessed,
			Processed = scanIonCount.Processed,
			ChargeAssigned = scanIonCount.ChargeAssigned,
			StoriGroupId = scanIonCount.StoriGroupId
		};
	}
}
