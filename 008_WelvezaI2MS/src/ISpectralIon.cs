namespace Welveza.I2MS
{
    /// <summary>
    /// An ion that a spectrum is built from: its m/z, charge and the intensity it adds in m/z and mass space.
    /// </summary>
    public interface ISpectralIon : IMzCharge, IMzMassIntensity
    {
    }
}
