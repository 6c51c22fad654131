namespace Welveza.I2MS
{
    /// <summary>
    /// IMzIntensity.
    /// </summary>
    public interface IMzMassIntensity : IHasMz
    {
        /// <summary>
        /// Gets the mz intensity.
        /// </summary>
        double MzIntensity { get; }

        /// <summary>
        /// Gets the mass intensity.
        /// </summary>
        double MassIntensity { get; }
    }
}
