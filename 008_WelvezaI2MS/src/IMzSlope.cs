namespace Welveza.I2MS
{
    /// <summary>
    /// An interface to represent an item with an mz with a frequency-corrected slope.
    /// </summary>
    /// <seealso cref="IHasMz" />
    public interface IMzSlope : IHasMz
    {
        /// <summary>
        /// Gets the frequency-corrected slope.
        /// </summary>
        double Slope { get; }
    }
}
