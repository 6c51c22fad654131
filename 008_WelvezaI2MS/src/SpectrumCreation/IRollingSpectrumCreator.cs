namespace Welveza.I2MS.SpectrumCreation
{
    using Welveza.I2MS.ChargeAssignment;
    using Welveza.MassSpectrometry;

    /// <summary>
    /// An interface to represent a rolling spectrum creator.
    /// </summary>
    public interface IRollingSpectrumCreator
    {
        /// <summary>
        /// Adjusts and re-creates the profile spectrum given new ions and removed ions.
        /// </summary>
        /// <param name="singleIons">The single ions with their new charges.</param>
        /// <returns>The profile spectrum.</returns>
        IProfileSpectrum AdjustAndCreate(IChargeDeltaIon[] singleIons);
    }
}
