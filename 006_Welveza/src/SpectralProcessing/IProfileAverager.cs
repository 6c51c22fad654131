/*
 * Combines a sequence of profile spectra into one averaged profile spectrum, synchronously from an
 * IEnumerable or asynchronously from an IAsyncEnumerable.
 */
namespace Welveza.SpectralProcessing;

public interface IProfileAverager
{
    MassSpectrometry.IProfileSpectrum Average(IEnumerable<MassSpectrometry.IProfileSpectrum> scanData, CancellationToken cancellationToken = default);
    Task<MassSpectrometry.IProfileSpectrum> Average(IAsyncEnumerable<MassSpectrometry.IProfileSpectrum> scanData, CancellationToken cancellationToken = default);
}
