namespace Welveza.MassSpectrometry
{
    /// <summary>
    /// A profile (continuum) spectrum.
    /// </summary>
    public interface IProfileSpectrum : IMzSpectrum
    {
    }
}
