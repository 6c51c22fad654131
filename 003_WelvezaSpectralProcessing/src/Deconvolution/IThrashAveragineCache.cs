namespace Welveza.SpectralProcessing.Deconvolution
{
    /// <summary>
    /// Supplies the averagine isotopic distribution information THRASH fits at a given mass.
    /// </summary>
    public interface IThrashAveragineCache
    {
        ThrashAveragineInfo GetAveragineInformation(double mass);
    }
}
