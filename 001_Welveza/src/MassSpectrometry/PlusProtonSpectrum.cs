/*
 * Wraps a spectrum so that its m/z values, and those of its sampled noise, are raised by one
 * proton mass. Intensities, length and scan range come straight from the wrapped spectrum. The
 * shifted arrays are computed once in Create and stored. The factory picks the profile or centroid
 * form from the runtime type, and the centroid form also forwards resolution and full centroid
 * data.
 */
using System;
using System.Linq;
using TopDownProteomics;

namespace Welveza.MassSpectrometry;

/// <summary>
/// Decorator for mass spectrum that adds proton mass to mz before returning data
/// </summary>
[Serializable]
public class PlusProtonSpectrum : IProfileSpectrum
{
    private const double ProtonMass = 1.007276466;

    private IMzSpectrum _original;
    private double[] _mz;
    private ISampledNoise _sampledNoise;

    protected PlusProtonSpectrum(IMzSpectrum original, double[] mz, ISampledNoise sampledNoise)
    {
        _original = original;
        _mz = mz;
        _sampledNoise = sampledNoise;
    }

    public static IMzSpectrum Create(IMzSpectrum original)
    {
        switch (original)
        {
            // Profile is tested first, so a spectrum that implements both interfaces gets the
            // profile wrapper.
            case IProfileSpectrum profileSpectrum:
                return Create(profileSpectrum);
            case ICentroidSpectrum centroidSpectrum:
                return Create(centroidSpectrum);
            default:
                // Any other spectrum type still gets a PlusProtonSpectrum, which presents it as an
                // IProfileSpectrum.
                var (newMz, newNoise) = CreateHelper(original);
                return new PlusProtonSpectrum(original, newMz, newNoise);
        }
    }

    public static IProfileSpectrum Create(IProfileSpectrum original)
    {
        var (newMz, newNoise) = CreateHelper(original);
        return new PlusProtonSpectrum(original, newMz, newNoise);
    }

    public static ICentroidSpectrum Create(ICentroidSpectrum original)
    {
        var (newMz, newNoise) = CreateHelper(original);
        return new PlusProtonCentroidSpectrum(original, newMz, newNoise);
    }

    private static (double[] mz, ISampledNoise? noise) CreateHelper(IMzSpectrum original)
    {
        const double proton = ProtonMass;
        var newMz = original.GetMz().Select(m => m + proton).ToArray();

        ISampledNoise? newNoise = null;
        if (original.SampledNoise != null)
        {
            // Only the noise m/z is shifted; the noise intensity and baseline arrays are passed
            // through as they are.
            newNoise = new SampledNoise(
                original.SampledNoise.GetMz().Select(m => m + proton).ToArray(),
                original.SampledNoise.GetIntensity(),
                original.SampledNoise.GetBaseline()
            );
        }

        return (newMz, newNoise);
    }

    /// <summary>
    /// FirstMz and LastMz are those of the wrapped spectrum raised by the same proton shift
    /// that GetMz applies.
    /// </summary>
    public double FirstMz => _original.FirstMz + ProtonMass;

    public double LastMz => _original.LastMz + ProtonMass;

    public ISampledNoise? SampledNoise => _sampledNoise;

    public int Length => _original.Length;

    /// <summary>
    /// The scan range is not shifted, unlike FirstMz and LastMz.
    /// </summary>
    public double ScanRangeLow => _original.ScanRangeLow;

    public double ScanRangeHigh => _original.ScanRangeHigh;

    public double[] GetIntensity()
    {
        return _original.GetIntensity();
    }

    public double[] GetMz()
    {
        return _mz;
    }

    [Serializable]
    private class PlusProtonCentroidSpectrum : PlusProtonSpectrum, ICentroidSpectrum
    {
        private ICentroidSpectrum _originalCentroid;

        public PlusProtonCentroidSpectrum(ICentroidSpectrum original, double[] mz, ISampledNoise sampledNoise) : base(original, mz, sampledNoise)
        {
            _originalCentroid = original;
        }

        public double[] GetResolution()
        {
            return _originalCentroid.GetResolution();
        }

        /// <summary>
        /// This returns the wrapped spectrum's full data, so its m/z values carry no proton shift.
        /// </summary>
        public ICentroidSpectrumFullData GetFullCentroidData()
        {
            return _originalCentroid.GetFullCentroidData();
        }
    }
}
