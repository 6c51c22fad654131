namespace Welveza.I2MS.ChargeFinder;

using Welveza.Collections;
using Welveza.I2MS.IO;

public class EmpiricalChargeData : IChargeData
{
    private EmpiricalChargeData(IList<ISingleChargeData> singleChargeDatas)
    {
        this.SingleChargeDatas = singleChargeDatas;
    }

    /// <summary>
    /// Creates a new <see cref="EmpiricalChargeData"/> instance from the specified filepath.
    /// </summary>
    /// <param name="filePath">A path to a calibration xml file.</param>
    /// <returns>A new instance of<see cref="EmpiricalChargeData"/>.</returns>
    public static EmpiricalChargeData CreateFromCalibrationFile(string filePath)
    {
        var parser = new CalibrationFileParser();
        var result = parser.Parse(filePath);

        return CreateFromChargeStates(result.CalibrationChargeStates);
    }

    /// <summary>
    /// Creates a new <see cref="EmpiricalChargeData"/> instance from the specified <see cref="CalibrationChargeState"/> collection.
    /// </summary>
    /// <param name="chargeStates">A collection of <see cref="CalibrationChargeState"/>.</param>
    /// <returns>A new instance of<see cref="EmpiricalChargeData"/>.</returns>
    public static EmpiricalChargeData CreateFromChargeStates(ICollection<CalibrationChargeState> chargeStates)
    {
        IList<ISingleChargeData> singleChargeDatas = new List<ISingleChargeData>();
        foreach (var state in chargeStates)
        {
            // A null Ions makes the null-conditional comparison false, so the else branch handles
            // it.
            if (state.Ions?.Count > 1)
            {
                var data = new EmpiricalSingleChargeData(state.Charge, state.Ions.Select(x => x.Slope).ToList());
                singleChargeDatas.Add(data);
            }
            else
            {
                // Only a mean and standard deviation are known for this charge: score it as a Gaussian.
                singleChargeDatas.Add(new GaussianSingleChargeEmpiricalData(state.Charge, state.MeanSlope, state.StandardDeviation));
            }
        }
        return new EmpiricalChargeData(singleChargeDatas);
    }

    /// <summary>
    /// Creates a new <see cref="EmpiricalChargeData"/> instance from the specified dictionary.
    /// </summary>
    /// <param name="slopes">
    /// The dictionary to read the slopes from.
    /// The keys are the charge states that belong to the slopes listed in the corresponding value lists
    /// </param>
    /// <returns>A new instance of<see cref="EmpiricalChargeData"/></returns>
    public static EmpiricalChargeData CreateFromDictionary(IDictionary<int, IList<double>> slopes)
    {
        IList<ISingleChargeData> singleChargeDatas = new List<ISingleChargeData>();
        foreach (var slope in slopes)
        {
            var data = new EmpiricalSingleChargeData(slope.Key, slope.Value);
            singleChargeDatas.Add(data);
        }
        return new EmpiricalChargeData(singleChargeDatas);
    }

    /// <summary>
    /// Creates a new <see cref="EmpiricalChargeData"/> instance from the specified dictionary.
    /// </summary>
    /// <param name="slopes">
    /// The dictionary to read the slopes from.
    /// The keys are the charge states that belong to the slopes listed in the corresponding value lists
    /// </param>
    /// <returns>A new instance of<see cref="EmpiricalChargeData"/></returns>
    public static EmpiricalChargeData CreateFromDictionary(MultiValueDictionary<int, double> slopes)
    {
        IList<ISingleChargeData> singleChargeDatas = new List<ISingleChargeData>();
        foreach (var slope in slopes)
        {
            // Reads all values stored under the key, so each key yields one entry covering all its
            // slopes.
            var data = new EmpiricalSingleChargeData(slope.Key, slopes[slope.Key].ToList());
            singleChargeDatas.Add(data);
        }
        return new EmpiricalChargeData(singleChargeDatas);
    }

    public IList<ISingleChargeData> SingleChargeDatas { get; private set; }
}
