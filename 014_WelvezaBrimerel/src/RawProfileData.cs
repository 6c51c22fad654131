/*
 * Wraps a segmented scan and its scan statistics as an IProfileSpectrum, exposing positions as
 * m/z, intensities, and the statistics' low and high mass as the scan range. CreateSampledNoise,
 * which RawCentroidData also uses, copies the mass, noise and baseline of each noise sample into
 * three parallel arrays. It then orders the first two entries by mass before building
 * SampledNoise.
 */
using Welveza.MassSpectrometry;
using Welveza.Tools;
using BrimerelFisher.CommonCore.Data.Business;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.Brimerel
{
    internal class RawProfileData : IProfileSpectrum
    {
        private double[] _mz;
        private double[] _intensity;

        internal RawProfileData(SegmentedScan scanData, ScanStatistics statistics, NoiseAndBaseline[] noiseData)
        {
            _mz = scanData.Positions;
            _intensity = scanData.Intensities;
            ScanRangeLow = statistics.LowMass;
            ScanRangeHigh = statistics.HighMass;

            if (noiseData != null && noiseData.Length > 0)
            {
                SampledNoise = CreateSampledNoise(noiseData);
            }
        }

        internal static ISampledNoise CreateSampledNoise(NoiseAndBaseline[] noiseData)
        {
            // Returns null for missing or empty noise data, which leaves SampledNoise unset.
            if (noiseData == null || noiseData.Length == 0) return null;
            double[] mz = new double[noiseData.Length];
            double[] intensity = new double[noiseData.Length];
            double[] baseline = new double[noiseData.Length];
            for (int i = 0; i < noiseData.Length; i++)
            {
                mz[i] = noiseData[i].Mass;
                intensity[i] = noiseData[i].Noise;
                baseline[i] = noiseData[i].Baseline;
            }

            // Only the first two entries are compared: samples at m/z 500 then 400 are swapped to
            // 400, 500 in all three arrays, which keeps the arrays aligned; later entries are left
            // as they are.
            FixNoiseArrays(ref mz, ref intensity, ref baseline);
            return new SampledNoise(mz, intensity, baseline);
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

        public double FirstMz
        {
            get { return _mz[0]; }
        }

        public double LastMz
        {
            get { return _mz[_mz.Length - 1]; }
        }

        public double[] GetMz()
        {
            return _mz;
        }

        public double[] GetIntensity()
        {
            return _intensity;
        }

        public ISampledNoise SampledNoise { get; }

        public int Length
        {
            get
            {
                return _mz.Length;
            }
        }

        public double ScanRangeLow { get; }

        public double ScanRangeHigh { get; }
    }
}
