namespace Welveza.I2MS
{
    /// <summary>
    /// IMZCharge.
    /// </summary>
    public interface IMzCharge : IHasMz
    {
        /// <summary>
        /// Gets the charge.
        /// </summary>
        int Charge { get; }

        /// <summary>
        /// Gets charge score.
        /// </summary>
        double ChargeScore { get; }
    }
}
