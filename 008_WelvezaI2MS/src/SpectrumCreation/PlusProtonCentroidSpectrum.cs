/*
 * Wraps a centroid spectrum so that its m/z values, and those of its sampled noise, read one
 * proton mass higher. Intensities, resolutions, length and scan range come straight from the
 * wrapped spectrum. Create builds the shifted arrays once, and the wrapper then returns them
 * without copying.
 */
using Welveza.MassSpectrometry;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.I2MS.SpectrumCreation
{
    public class PlusProtonCentroidSpectrum : ICentroidSpectrum
    {
        private ICentroidSpectrum _original;
        private double[] _mz;
        private ISampledNoise _sampledNoise;

        public PlusProtonCentroidSpectrum(ICentroidSpectrum original, double[] mz, ISampledNoise sampledNoise)
        {
            this._original = original;
            this._mz = mz;
            this._sampledNoise = sampledNoise;
        }

        public static PlusProtonCentroidSpectrum Create(ICentroidSpectrum original)
        {
            var proton = 1.007276466621;
            // Same order and length as the original, so indices still match its intensities.
            var mz = original.GetMz().Select(m => m + proton).ToArray();
            ISampledNoise noise = null;
            if (original.SampledNoise is not null)
            {
                // Noise keeps its intensities and baseline; only its m/z move.
                noise = new SampledNoise(original.SampledNoise.GetMz().Select(m => m + proton).ToArray(),
                    original.SampledNoise.GetIntensity(),
                    original.SampledNoise.GetBaseline());
            }

            return new PlusProtonCentroidSpectrum(original, mz, noise);
        }

        public double ScanRangeLow => _original.ScanRangeLow;

        public double ScanRangeHigh => _original.ScanRangeHigh;

        public ISampledNoise SampledNoise => this._sampledNoise;

        public double FirstMz => _mz[0];

        public double LastMz => _mz[_mz.Length - 1];

        public int Length => _original.Length;

        public double[] GetIntensity()
        {
            return _original.GetIntensity();
        }

        public double[] GetMz()
        {
            return _mz;
        }

        public double[] GetResolution()
        {
            return _original.GetResolution();
        }

        /// <summary>
        /// This is the wrapped spectrum's data, so its m/z are not shifted.
        /// </summary>
        public ICentroidSpectrumFullData GetFullCentroidData()
        {
            return _original.GetFullCentroidData();
        }
    }
}
