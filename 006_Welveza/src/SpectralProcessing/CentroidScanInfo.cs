/*
 * Pairs a centroided spectrum with the header information of its scan.
 */
using Welveza.MassSpectrometry;

namespace Welveza.SpectralProcessing
{
    public record CentroidScanInfo(
        ICentroidSpectrum Spectrum,
        IScanInfo ScanInfo);
}
