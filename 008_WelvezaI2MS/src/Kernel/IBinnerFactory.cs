namespace Welveza.I2MS.Kernel
{
    using Welveza.KernelDensityEstimation.Binner;

    /// <summary>
    /// An interface to represent a factory for creating binners. This is useful because of using injection and binner initialization requirements (semi-dynamic binning).
    /// </summary>
    public interface IBinnerFactory
    {
        /// <summary>
        /// Creates a binner object.
        /// </summary>
        /// <param name="minimum">The minimum.</param>
        /// <param name="maximum">The maximum.</param>
        /// <param name="cutOffSigma">The cut off sigma should be 3X the standard deviation of bandwidth applied to the bin. This is used to initialize edges.</param>
        /// <returns>A binner object.</returns>
        IBinner Create(double minimum, double maximum, double cutOffSigma);
    }
}
