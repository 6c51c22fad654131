namespace Welveza.I2MS.ChargeAssignment
{
    /// <summary>
    /// A charge assigned ion.
    /// </summary>
    public interface IChargeAssignedIon :
        ISingleIon,
        IMzSlope,
        IHasMz,
        ISpectralIon,
        IMzCharge,
        IMzMassIntensity
    {
        /// <summary>
        /// Gets the m/z.
        /// </summary>
        new double Mz { get; }
    }
}
