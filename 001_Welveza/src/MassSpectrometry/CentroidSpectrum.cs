/*
 * Holds centroided mass spectra as parallel m/z, intensity and resolution arrays, and builds a
 * full-data view that adds noise and baseline values for each peak. CentroidSpectrum derives those
 * values by linear interpolation of its optional sampled noise at each peak's m/z.
 * FullCentroidSpectrum instead carries noise and baseline arrays it was given and returns them
 * unchanged. CentroidSpectrumFullData is the plain result container that both produce. The arrays
 * are stored and returned by reference, not copied.
 */
using Welveza.Tools;
using System;
using TopDownProteomics;

namespace Welveza.MassSpectrometry;

[Serializable]
public class CentroidSpectrum : ICentroidSpectrum
{
    public CentroidSpectrum(double[] mz, double[] intensity, double[] resolution, ISampledNoise? sampledNoise = null)
    {
        Mz = mz;
        Intensity = intensity;
        Resolution = resolution;
        // Mz must be assigned before this line because FirstMz and LastMz read it. With an empty
        // array, both scan limits become 0.
        ScanRangeLow = FirstMz;
        ScanRangeHigh = LastMz;
        SampledNoise = sampledNoise;
    }

    public CentroidSpectrum(double[] mz, double[] intensity, double[] resolution, double scanRangeLow, double scanRangeHigh, ISampledNoise? sampledNoise = null)
    {
        Mz = mz;
        Intensity = intensity;
        Resolution = resolution;
        ScanRangeLow = scanRangeLow;
        ScanRangeHigh = scanRangeHigh;
        SampledNoise = sampledNoise;
    }

    protected readonly double[] Intensity;
    protected readonly double[] Mz;
    protected readonly double[] Resolution;

    public double FirstMz => Mz.Length > 0 ? Mz[0] : 0;
    public double LastMz => Mz.Length > 0 ? Mz[Mz.Length - 1] : 0;

    public ISampledNoise? SampledNoise { get; }

    public int Length => Mz.Length;
    public double ScanRangeLow { get; }

    public double ScanRangeHigh { get; }

    public double[] GetMz() => Mz;
    public double[] GetIntensity() => Intensity;
    public double[] GetResolution() => Resolution;

    public virtual ICentroidSpectrumFullData GetFullCentroidData()
    {
        var outputNoise = new double[Length];

        var outputBaseline = new double[Length];

        // Without sampled noise, the noise and baseline outputs stay all zeros.
        if (SampledNoise != null && SampledNoise.Length > 0)
        {
            var noiseMz = SampledNoise.GetMz();
            var noiseIntensity = SampledNoise.GetIntensity();
            var noiseBaseline = SampledNoise.GetBaseline();

            // j never moves back, so the single pass relies on both Mz and the noise m/z being in
            // ascending order.
            int j = 0;
            for (int c = 0; c < Mz.Length; c++)
            {
                // This advances j to the bracketing noise point. For example, with noise m/z 100,
                // 200, 300 and a peak at 250, the loop stops at j = 1 and interpolates between 200
                // and 300.
                while (j < noiseMz.Length - 1 && noiseMz[j + 1] < Mz[c])
                {
                    j++;
                }

                // Peaks beyond the last noise point take its values unchanged, and with only one
                // noise point every peak takes that point's values.
                if (j == noiseMz.Length - 1)
                {
                    outputNoise[c] = noiseIntensity[j];
                    outputBaseline[c] = noiseBaseline[j];
                }
                else
                {
                    outputNoise[c] = MathUtility.LinearInterpolationToFindY(Mz[c], noiseMz[j], noiseIntensity[j], noiseMz[j + 1], noiseIntensity[j + 1]);
                    outputBaseline[c] = MathUtility.LinearInterpolationToFindY(Mz[c], noiseMz[j], noiseBaseline[j], noiseMz[j + 1], noiseBaseline[j + 1]);
                }
            }
        }

        // A null resolution array is replaced by zeros of matching length.
        var resolution = Resolution ?? new double[Length];

        return new CentroidSpectrumFullData(Mz, Intensity, outputBaseline, outputNoise, resolution);
    }
}

public class CentroidSpectrumFullData : ICentroidSpectrumFullData
{
    public CentroidSpectrumFullData(double[] mz, double[] intensity, double[] baseline, double[] noise, double[] resolution)
    {
        Mz = mz;
        Intensity = intensity;
        Baseline = baseline;
        Noise = noise;
        Resolution = resolution;
    }

    public int Length => Mz?.Length ?? 0;
    public double FirstMz => Length > 0 ? Mz[0] : 0.0;
    /// <summary>
    /// LastMz of an empty set is double.MaxValue, while FirstMz of an empty set is 0.
    /// </summary>
    public double LastMz => Length > 0 ? Mz[Length - 1] : double.MaxValue;

    public double[] GetMz()
    {
        return Mz;
    }

    public double[] GetIntensity()
    {
        return Intensity;
    }

    public double[] Mz { get; }
    public double[] Intensity { get; }
    public double[] Baseline { get; }
    public double[] Noise { get; }
    public double[] Resolution { get; }
}

/// <summary>
/// Special case for reading in mzML data.
/// </summary>
[Serializable]
public class FullCentroidSpectrum : CentroidSpectrum
{
    public double[] Noise { get; }
    public double[] Baseline { get; }

    public FullCentroidSpectrum(double[] mz, double[] intensity, double[] noise, double[] baseline, double[] resolution, ISampledNoise sampledNoise = null) : base(mz, intensity, resolution, sampledNoise)
    {
        Noise = noise;
        Baseline = baseline;
    }

    public override ICentroidSpectrumFullData GetFullCentroidData()
    {
        // Only resolution is checked here; noise and baseline are passed on as stored.
        if (Resolution == null)
        {
            throw new Welveza.TopDownException("Resolution array must not be null.");
        }

        return new CentroidSpectrumFullData(Mz, Intensity, Baseline, Noise, Resolution);
    }
}
