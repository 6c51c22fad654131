/*
 * Wraps a centroid stream and scan statistics as an ICentroidSpectrum. It holds the stream's mass,
 * intensity, resolution, noise and baseline arrays, and uses the scan's low and high mass as its
 * range. When noise samples are supplied, SampledNoise is built by
 * RawProfileData.CreateSampledNoise; otherwise it stays null. Length, FirstMz and LastMz guard
 * against a missing or empty mass array. GetFullCentroidData bundles all five arrays into one
 * CentroidSpectrumFullData.
 */
using Welveza.MassSpectrometry;
using Welveza.Tools;
using BrimerelFisher.CommonCore.Data.Business;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.Brimerel
{
    internal class RawCentroidData : ICentroidSpectrum
    {
        private readonly double[] _mz;
        private readonly double[] _intensity;
        private readonly double[] _resolution;
        private readonly double[] _noiseFullIntensity;
        private readonly double[] _noiseFullBaseline;

        internal RawCentroidData(CentroidStream labelData, ScanStatistics statistics, NoiseAndBaseline[] noiseData)
        {
            _mz = labelData.Masses;
            _intensity = labelData.Intensities;
            _resolution = labelData.Resolutions;
            _noiseFullIntensity = labelData.Noises;
            _noiseFullBaseline = labelData.Baselines;
            ScanRangeLow = statistics.LowMass;
            ScanRangeHigh = statistics.HighMass;

            // An empty noise array passes this check, but CreateSampledNoise then returns null, so
            // SampledNoise is null in both cases.
            if (noiseData != null)
            {
                SampledNoise = RawProfileData.CreateSampledNoise(noiseData);
            }
        }

        private static void FixNoiseArrays(ref double[] mz, ref double[] intensity, ref double[] baseline)
        {
            if (mz == null || mz.Length < 2) return;
            if (mz[1] < mz[0])
            {
                RandomUtility.Swap(mz, 0, 1);
                RandomUtility.Swap(intensity, 0, 1);
                RandomUtility.Swap(baseline, 0, 1);
            }
        }

        public int Length
        {
            get
            {
                // A null mass array counts as an empty spectrum.
                if (_mz == null)
                    return 0;
                return _mz.Length;
            }
        }

        public double FirstMz
        {
            get
            {
                if (_mz == null || _mz.Length == 0)
                    return 0;
                return _mz[0];
            }
        }

        public double LastMz
        {
            get
            {
                // With no masses, FirstMz is 0 and LastMz is double.MaxValue, so an empty spectrum
                // reports the full numeric span.
                if (_mz == null || _mz.Length == 0)
                    return double.MaxValue;
                return _mz[_mz.Length - 1];
            }
        }

        public ISampledNoise SampledNoise { get; }
        public double ScanRangeLow { get; }
        public double ScanRangeHigh { get; }

        public double[] GetMz()
        {
            return _mz;
        }

        public double[] GetIntensity()
        {
            return _intensity;
        }

        public double[] GetResolution()
        {
            return _resolution;
        }

        public ICentroidSpectrumFullData GetFullCentroidData()
        {
            // Mind the argument order: baselines come before noise intensities here.
            return new CentroidSpectrumFullData(_mz, _intensity, _noiseFullBaseline, _noiseFullIntensity, _resolution);
        }
    }
}
