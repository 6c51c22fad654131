using Welveza.I2MS.Kernel;
using Welveza.KernelDensityEstimation.Kernels;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.I2MS.SpectralProcessing;

/// <summary>
/// Calculates noise using const ion count.
/// </summary>
public class ConstIonCountNoiseCalculator : INoiseCalculator
{
    private readonly double _ionCount;
    private readonly double _minMz;
    private readonly double _maxMz;
    private readonly int _numSamples;
    private readonly IBandwidthCalculator _bandwidthCalculator;
    private readonly ICoreInformationProvider _coreInformationProvider;

    public ConstIonCountNoiseCalculator(
        double ionCount, double minMz, double maxMz,
        int numSamples,
        IBandwidthCalculator bandwidthCalculator,
        ICoreInformationProvider coreInformationProvider)
    {
        _ionCount = ionCount;
        _minMz = minMz;
        _maxMz = maxMz;
        _numSamples = numSamples;
        _bandwidthCalculator = bandwidthCalculator;
        _coreInformationProvider = coreInformationProvider;
    }

    public ISampledNoise CalculateNoise(IMzIntensityData mzIntensityData)
    {
        return CalculateNoise(mzIntensityData.GetMz(), mzIntensityData.GetIntensity());
    }

    /// <summary>
    /// Calculate noise from an m/z-Intensity array pair.
    /// </summary>
    /// <param name="mz"></param>
    /// <param name="intensity"></param>
    /// <returns></returns>
    public ISampledNoise CalculateNoise(double[] mz, double[] intensity)
    {
        return CalculateNoise(mz, intensity, 1.0);
    }

    /// <summary>
    /// Calculate noise from an m/z-Intensity array pair.
    /// </summary>
    /// <param name="mz">The m/z array associated with the intensity spanning the entire m/z range where noise is to be calculaed.</param>
    /// <param name="intensity">The intensity array associated with the m/z to calculate the noise on.</param>
    /// <param name="scalingMultiplier">A double that is multiplied into the output noise.</param>
    /// <returns></returns>
    public ISampledNoise CalculateNoise(double[] mz, double[] intensity, double scalingMultiplier)
    {
        // Assumes the m/z array is sorted ascending and non-empty; an empty array throws.
        double startMZ = mz[0];
        double endMz = mz[mz.Length - 1];
        return CalculateNoise(mz, intensity, startMZ, endMz, scalingMultiplier);
    }

    /// <summary>
    /// Calculate noise from an m/z-Intensity array pair starting and stopping at user provided m/z.
    /// </summary>
    /// <param name="mz"></param>
    /// <param name="intensity"></param>
    /// <param name="startMZ"></param>
    /// <param name="endMz"></param>
    /// <returns></returns>
    public ISampledNoise CalculateNoise(double[] mz, double[] intensity, double startMZ, double endMz)
    {
        return CalculateNoise(mz, intensity, startMZ, endMz, 1.0);
    }

    /// <summary>
    /// Calculate noise from an m/z-Intensity array pair starting and stopping at user provided m/z.
    /// </summary>
    /// <param name="mz">The m/z array associated with the intensity spanning the entire m/z range where noise is to be calculaed.</param>
    /// <param name="intensity">The intensity array associated with the m/z to calculate the noise on.</param>
    /// <param name="startMZ">The starting m/z of the noise calculation.</param>
    /// <param name="endMz">The end m/z of the noise calculation.</param>
    /// <param name="scalingMultiplier">A double that is multiplied into the output noise.</param>
    /// <returns></returns>
    public ISampledNoise CalculateNoise(double[] mz, double[] intensity, double startMZ, double endMz, double scalingMultiplier)
    {
        double[] mzOut = new double[_numSamples];
        double[] noiseOut = new double[_numSamples];
        double[] stddev = new double[_numSamples]; // is just 0's but here to always assert the noise value is zero.

        for (int i = 0; i < _numSamples; i++)
        {
            // Despite the parameter names, startMZ and endMz are used as the mass range being
            // sampled.
            double mass = GetMassSample(startMZ, endMz, _numSamples, i);

            (int minCharge, int maxCharge) = FindChargeRange(mass, _minMz, _maxMz);

            double mzFromMaxCharge = ProteomicsUtility.ConvertMassToMz(mass, maxCharge);
            double mzFromMinCharge = ProteomicsUtility.ConvertMassToMz(mass, minCharge);

            // Converting mass to m/z and back returns the same mass, so each kernel is centred on
            // the sampled mass and they differ only in bandwidth.
            NormalKernel maxChargeKernel = new(ProteomicsUtility.ConvertMzToMass(mzFromMaxCharge, maxCharge), _bandwidthCalculator.GetBandwidth(mzFromMaxCharge, maxCharge));
            NormalKernel minChargeKernel = new(ProteomicsUtility.ConvertMzToMass(mzFromMinCharge, minCharge), _bandwidthCalculator.GetBandwidth(mzFromMinCharge, minCharge));

            var maxKernelDensity = maxChargeKernel.Density(mass, 1.0);
            var minKernelDensity = minChargeKernel.Density(mass, 1.0);
            // Density at the kernel centre is highest for the narrower kernel, so the larger value
            // is taken as the noise of one ion.
            double currentNoiseAtMass = Math.Max(maxKernelDensity, minKernelDensity);

            mzOut[i] = mass;
            noiseOut[i] = currentNoiseAtMass * _ionCount * scalingMultiplier;
            stddev[i] = 0.0;
        }

        return new SampledNoise(mzOut, noiseOut, stddev);
    }

    private (int min, int max) FindChargeRange(double mass, double mzMin, double mzMax)
    {
        // Smallest charge that keeps m/z at or below mzMax and largest that keeps it at or above
        // mzMin, after removing one proton mass per charge.
        int minCharge = (int)Math.Ceiling(mass / (mzMax - _coreInformationProvider.GetHydrogenMass(MassType.Monoisotopic)));
        int maxCharge = (int)Math.Floor(mass / (mzMin - _coreInformationProvider.GetHydrogenMass(MassType.Monoisotopic)));

        return (min: minCharge, max: maxCharge);
    }

    /// <summary>
    /// Samples are evenly spaced in 1/mass, so they are denser at low mass. Example: range 1000 to
    /// 2000 with 2 samples gives 1000 and about 1333; the end mass itself is never reached.
    /// </summary>
    private static double GetMassSample(double minMass, double maxMass, int numSamples, int currentSample)
    {
        double startInverseMass = 1.0 / minMass;
        double endInverseMass = 1.0 / maxMass;

        double deltaInverseMass = (startInverseMass - endInverseMass) / numSamples;

        double inverseMass = startInverseMass - currentSample * deltaInverseMass;
        return 1.0 / inverseMass;
    }
}
