namespace Welveza.I2MS.ChargeFinder
{
    /// <summary>
    /// A result from charge finding.
    /// </summary>
    public interface IChargeFinderResult
    {
        /// <summary>
        /// Gets the charge.
        /// </summary>
        int Charge { get; }

        /// <summary>
        /// Gets the score for a slope to range.
        /// </summary>
        double Score { get; }

        /// <summary>
        /// Gets the mass.
        /// </summary>
        double Mass { get; }
    }
}
