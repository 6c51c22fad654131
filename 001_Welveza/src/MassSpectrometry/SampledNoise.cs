using TopDownProteomics.MassSpectrometry;

namespace Welveza.MassSpectrometry;

/// <summary>
/// Plain m/z and intensity arrays, kept by reference.
/// </summary>
[Serializable]
public class MzIntensityData : IMzIntensityData
{
    private readonly double[] _mz;
    private readonly double[] _intensity;

    public MzIntensityData(double[] mz, double[] intensity)
    {
        _mz = mz;
        _intensity = intensity;
    }

    public double FirstMz => _mz.Length > 0 ? _mz[0] : 0.0;
    public double LastMz => _mz.Length > 0 ? _mz[_mz.Length - 1] : 0.0;
    public int Length => _mz.Length;

    public double[] GetMz() => _mz;
    public double[] GetIntensity() => _intensity;
}

/// <summary>
/// Noise sampled across a spectrum: at each m/z a noise level (the intensity) and a baseline.
/// </summary>
[Serializable]
public class SampledNoise : MzIntensityData, ISampledNoise
{
    private readonly double[] _baseline;

    public SampledNoise(double[] mz, double[] intensity, double[] baseline) : base(mz, intensity)
    {
        _baseline = baseline;
    }

    public SampledNoise(IEnumerable<double> mz, IEnumerable<double> intensity, IEnumerable<double> baseline)
        : this(mz.ToArray(), intensity.ToArray(), baseline.ToArray())
    {
    }

    public double[] GetBaseline() => _baseline;
}
