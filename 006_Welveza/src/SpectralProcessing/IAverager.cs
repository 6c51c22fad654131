namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// Averages both profile and centroid spectra.
    /// </summary>
    public interface IAverager : IProfileAverager, ICentroidAverager
    {
    }
}
