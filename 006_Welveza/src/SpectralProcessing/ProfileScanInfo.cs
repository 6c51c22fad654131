/*
 * Pairs a profile spectrum with the header information of its scan.
 */
using Welveza.MassSpectrometry;

namespace Welveza.SpectralProcessing
{
    public record ProfileScanInfo(
        IProfileSpectrum Spectrum,
        IScanInfo ScanInfo);
}
