/*
 * Maps a calibrated charge state onto a CalibrationChargeState row, from either a calibration IO
 * record or a charge-model entry. In both cases the per-charge mean is stored in Slope. Id stays 0
 * so that sqlite-net assigns it on insert.
 */
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.IO;
using SQLite;

namespace Welveza.I2MS.Database.Dto;

[Table("CalibrationChargeState")]
internal class CalibrationChargeStateDto
{
	[PrimaryKey]
	[AutoIncrement]
	public int Id { get; set; }

	public int Charge { get; set; }

	public double Slope { get; set; }

	public double StandardDeviation { get; set; }

	public static CalibrationChargeStateDto Wrap(CalibrationChargeState calibrationIo)
	{
		return new CalibrationChargeStateDto
		{
			Charge = calibrationIo.Charge,
			Slope = calibrationIo.MeanSlope,
			StandardDeviation = calibrationIo.StandardDeviation
		};
	}

	public static CalibrationChargeStateDto Wrap(ISingleChargeData chargeData)
	{
		return new CalibrationChargeStateDto
		{
			Charge = chargeData.Charge,
			Slope = chargeData.Mean,
			StandardDeviation = chargeData.StandardDeviation
		};
	}
}
