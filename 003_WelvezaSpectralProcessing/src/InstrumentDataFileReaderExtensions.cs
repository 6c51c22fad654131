/*
 * Gets a scan's centroid data from the reader. If the reader throws NoCentroidSpectrumException,
 * it reads the profile data instead and centroids it with the given centroider and the optional
 * tolerance.
 */
using Welveza.MassSpectrometry;
using Welveza.Tools;

namespace Welveza.SpectralProcessing;

public static class InstrumentDataFileReaderExtensions
{
    public static async Task<ICentroidSpectrum> GetCentroidScanData(this IInstrumentDataFileReader reader,
        int scanNumber, ICentroider centroider, ITolerance? mzTolerance = null)
    {
        try
        {
            return await reader.GetCentroidScanData(scanNumber);
        }
        catch (NoCentroidSpectrumException)
        {
            var profileData = await reader.GetProfileScanData(scanNumber);
            return centroider.CalculateCentroidData(profileData, mzTolerance);
        }
    }
}
