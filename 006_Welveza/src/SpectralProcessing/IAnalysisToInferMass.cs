using Welveza.MassSpectrometry;
using TopDownProteomics.Chemistry;

namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// Turns m/z spectra into neutral masses of a fixed MassType.
    /// </summary>
    public interface IAnalysisToInferMass
    {
        /// <summary>
        /// Gets the mass type (i.e., monoisotopic or average mass) of results from the mass inference.
        /// </summary>
        MassType MassType { get; }

        /// <summary>
        /// Gets the peak data type (profile, or centroid) required by the mass inference.
        /// </summary>
        PeakDataType PeakDataType { get; }

        /// <summary>
        /// Performs spectral deconvolution on the spectrum provided.
        /// </summary>
        /// <param name="spectrum">The spectrum to perform deconvolution on.</param>
        /// <param name="cancellationToken"></param>
        /// <param name="progress"></param>
        /// <returns>A collection of inferred neutral mass spectra observed by the instrument. Results are returned at <see cref="MassType"/></returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="spectrum"/> is <see langword="null"/>.</exception>
        ICollection<IInferredNeutralMass> InferMass(
            IMzSpectrum spectrum,
            CancellationToken cancellationToken = default,
            IProgress<double>? progress = null);

        /// <summary>
        /// Performs spectral deconvolution on the spectrum provided.
        /// </summary>
        /// <param name="spectrum">The spectrum to perform deconvolution on.</param>
        /// <param name="startMz">The m/z to start deconvolution.</param>
        /// <param name="endMz">The m/z to end deconvolution.</param>
        /// <param name="cancellationToken"></param>
        /// <param name="progress"></param>
        /// <returns>A collection of inferred neutral mass spectra observed by the instrument. Results are returned at <see cref="MassType"/></returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="spectrum"/> is <see langword="null"/>.</exception>
        ICollection<IInferredNeutralMass> InferMass(
            IMzSpectrum spectrum,
            double startMz,
            double endMz,
            CancellationToken cancellationToken = default,
            IProgress<double>? progress = null);

        /// <summary>
        /// Performs spectral deconvolution on the spectrum provided.
        /// </summary>
        /// <param name="spectrum">The spectrum to perform deconvolution on.</param>
        /// <param name="startMz">The m/z to start deconvolution.</param>
        /// <param name="endMz">The m/z to end deconvolution.</param>
        /// <param name="windowStartMz"></param>
        /// <param name="windowEndMz"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="progress"></param>
        /// <returns>A collection of inferred neutral mass spectra observed by the instrument. Results are returned at <see cref="MassType"/></returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="spectrum"/> is <see langword="null"/>.</exception>
        ICollection<IInferredNeutralMass> InferMass(
            IMzSpectrum spectrum,
            double startMz,
            double endMz,
            double windowStartMz,
            double windowEndMz,
            CancellationToken cancellationToken = default,
            IProgress<double>? progress = null);
    }
}
