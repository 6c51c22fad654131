/*
 * Wraps a profile spectrum so that its m/z values and sampled-noise m/z read one proton mass
 * higher, while intensity, length and scan range pass through unchanged. It can also carry the
 * ions the spectrum was built from. It holds the caller's collection by reference, so ClearIons
 * empties that same collection.
 */
using Welveza.I2MS.ChargeAssignment;
using Welveza.MassSpectrometry;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.I2MS.SpectrumCreation
{
    public class PlusProtonProfileSpectrum : IProfileSpectrum, IHasSpectralIons
    {
        private readonly IProfileSpectrum _original;
        private readonly double[] _mz;
        private readonly ISampledNoise _sampledNoise;
        /// <summary>
        /// Optional; null means no ions were supplied.
        /// </summary>
        private readonly ICollection<ISpectralIon> _ions;

        public PlusProtonProfileSpectrum(IProfileSpectrum original, double[] mz, ISampledNoise sampledNoise, ICollection<ISpectralIon> ions = null)
        {
            this._original = original;
            this._mz = mz;
            this._sampledNoise = sampledNoise;
            this._ions = ions;
        }

        public static PlusProtonProfileSpectrum Create(IProfileSpectrum original, ICollection<ISpectralIon> ions = null)
        {
            var proton = 1.007276466621;
            // Every m/z point gets 1.007276466621 added once here; later reads return this array.
            var mz = original.GetMz().Select(m => m + proton).ToArray();

            ISampledNoise noise = null;
            if (original.SampledNoise is not null)
            {
                // Noise intensities and baseline are reused as they are; only the noise m/z shift.
                noise = new SampledNoise(original.SampledNoise.GetMz().Select(m => m + proton).ToArray(),
                    original.SampledNoise.GetIntensity(),
                    original.SampledNoise.GetBaseline());
            }

            return new PlusProtonProfileSpectrum(original, mz, noise, ions);
        }

        /// <summary>
        /// [Non-standard] Returns ions involved in the creation of the spectrum, if available.
        /// </summary>
        public ICollection<ISpectralIon> GetIons()
        {
            // Without ions, a new empty list comes back on each call, so items added to it are not
            // kept.
            return this._ions ?? new List<ISpectralIon>();
        }

        /// <summary>
        /// [Non-standard] Removes ions involved, if any, in the creation of the spectrum, in case they are no longer needed.
        /// </summary>
        public void ClearIons()
        {
            // Does nothing when no ions were given; otherwise empties the collection shared with
            // whoever passed it in.
            this._ions?.Clear();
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
    }
}
