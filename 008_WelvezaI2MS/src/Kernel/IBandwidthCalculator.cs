namespace Welveza.I2MS.Kernel
{
    /// <summary>
    /// An interface to represent a bandwidth calculator.
    /// </summary>
    public interface IBandwidthCalculator
    {
        /// <summary>
        /// Gets the bandwidth.
        /// </summary>
        /// <param name="mz">The mz.</param>
        /// <param name="charge">The charge.</param>
        /// <returns>The appropriate bandwidth to apply for the given mz and charge.</returns>
        double GetBandwidth(double mz, int charge);

        /// <summary>
        /// Gets the bandwidth.
        /// </summary>
        /// <param name="mz">The mz.</param>
        /// <returns>The appropriate bandwidth to apply for the given mz, but without a charge.</returns>
        double GetBandwidth(double mz);
    }
}
