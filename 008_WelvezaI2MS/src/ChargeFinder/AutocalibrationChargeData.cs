/*
 * Builds a charge model from a single calibration coefficient. Each charge from 1 to maxCharge
 * gets a mean of coefficient × charge and a standard deviation equal to that mean divided by a
 * fixed ratio. The private constructor starts with an empty list, which the factory then replaces.
 */
namespace Welveza.I2MS.ChargeFinder;

public class AutocalibrationChargeData : IChargeData
{
	public double CalibrationCoefficient { get; }

	public IList<ISingleChargeData> SingleChargeDatas { get; init; }

	private AutocalibrationChargeData(double calibrationCoefficient)
	{
		CalibrationCoefficient = calibrationCoefficient;
		SingleChargeDatas = Array.Empty<ISingleChargeData>();
	}

	public static AutocalibrationChargeData FromCalibrationCoefficientFixedRatio(double calibrationCoefficient, int maxCharge, double meanStdDevRatio = 25.0)
	{
		List<ISingleChargeData> list = new List<ISingleChargeData>(maxCharge);
		for (int charge = 1; charge <= maxCharge; charge++)
		{
			double mean = calibrationCoefficient * charge;
			// For example, coefficient 2.0, charge 3 and ratio 25 give mean 6.0 and standard
			// deviation 0.24. A maxCharge below 1 produces an empty list.
			double standardDeviation = mean / meanStdDevRatio;
			list.Add(new AutocalibrationSingleChargeData(charge, mean, standardDeviation));
		}
		return new AutocalibrationChargeData(calibrationCoefficient)
		{
			SingleChargeDatas = list
		};
	}
}
