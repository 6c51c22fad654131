/*
 * Holds a profile spectrum as parallel m/z and intensity arrays, with a scan range and optional
 * sampled noise, and returns the arrays by reference.
 */
using Welveza.Tools;
using System;
using TopDownProteomics;

namespace Welveza.MassSpectrometry;

[Serializable]
public class ProfileSpectrum : IProfileSpectrum
{
    private readonly double[] _intensity;
    private readonly double[] _mz;

    public ProfileSpectrum(double[] mz, double[] intensity, ISampledNoise? sampledNoise = null)
    {
        _mz = mz;
        _intensity = intensity;
        // Without explicit limits, the scan range is the first and last m/z, or 0 for both on an
        // empty array. _mz must be assigned before this line because FirstMz and LastMz read it.
        ScanRangeLow = FirstMz;
        ScanRangeHigh = LastMz;
        SampledNoise = sampledNoise;
    }

    public ProfileSpectrum(double[] mz, double[] intensity, double scanRangeLow, double scanRangeHigh, ISampledNoise? sampledNoise = null)
    {
        _mz = mz;
        _intensity = intensity;
        ScanRangeLow = scanRangeLow;
        ScanRangeHigh = scanRangeHigh;
        SampledNoise = sampledNoise;
    }

    public double FirstMz => _mz.Length > 0 ? _mz[0] : 0.0;
    public double LastMz => _mz.Length > 0 ? _mz[_mz.Length - 1] : 0.0;

    public double ScanRangeLow { get; }

    public double ScanRangeHigh { get; }
    public double[] GetMz()
    {
        return this._mz;
    }

    public double[] GetIntensity()
    {
        return this._intensity;
    }

    public ISampledNoise? SampledNoise { get; }

    public int Length => _mz.Length;
}
