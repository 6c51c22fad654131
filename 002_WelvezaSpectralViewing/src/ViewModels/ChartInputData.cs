using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using TopDownProteomics;

namespace Welveza.SpectralViewing.ViewModels
{
    /// <summary>
    /// Represents the data to be displayed on a chart.
    /// </summary>
    public record ChartInputData(double[] X, double[] Y, double[]? NoiseX, double[]? NoiseIntensity, double[]? NoiseBaseline)
    {
        /// <summary>
        /// Creates a new instance of <see cref="ChartInputData"/> from an <see cref="IMzSpectrum"/>.
        /// </summary>
        public static ChartInputData Create(IMzSpectrum spectrum)
        {
            // A spectrum without sampled noise yields data whose HasNoise is false, so no noise or
            // baseline series get filled.
            var noise = spectrum.SampledNoise;

            if (noise == null)
            {
                return new ChartInputData(spectrum.GetMz(), spectrum.GetIntensity(), null, null, null);
            }
            else
            {
                return new ChartInputData(spectrum.GetMz(), spectrum.GetIntensity(), noise.GetMz(), noise.GetIntensity(), noise.GetBaseline());
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="ChartInputData"/> from an <see cref="ITimeScanIntensityData"/>.
        /// </summary>
        public static ChartInputData Create(ITimeScanIntensityData data)
        {
            return new ChartInputData(data.GetTimes(), data.GetIntensities(), null, null, null);
        }

        /// <summary>
        /// Creates a new instance of <see cref="ChartInputData"/> from an <see cref="ITimeScanIntensityData"/>, <see cref="ITimeScanIntensityData"/> representing noise, and <see cref="ITimeScanIntensityData"/> representing baseline.
        /// </summary>
        /// <exception cref="TopDownException">Thrown if the noise and baseline data do not have the same amount of points.</exception>
        public static ChartInputData Create(ITimeScanIntensityData data, ITimeScanIntensityData noise, ITimeScanIntensityData baseline)
        {
            // Only the point counts are compared, not the times, because the noise times serve as
            // the shared x values for both the noise and baseline intensities.
            if (noise.GetTimes().Length != baseline.GetTimes().Length)
            {
                throw new TopDownException("Noise and baseline data must have the same amount of points.");
            }

            // NoiseX comes from the noise times only, so baseline intensities are paired with
            // noise times by index and the baseline times are never used.
            return new ChartInputData(data.GetTimes(), data.GetIntensities(), noise.GetTimes(), noise.GetIntensities(), baseline.GetIntensities());
        }

        /// <summary>
        /// Determines if the data has noise.
        /// </summary>
        /// <returns>True if there is noise</returns>
        public bool HasNoise => NoiseX != null && NoiseIntensity != null && NoiseBaseline != null;
    }
}
