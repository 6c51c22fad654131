namespace Welveza.I2MS
{
    /// <summary>
    /// An interface to represent m/z.
    /// </summary>
    public interface IHasMz
    {
        /// <summary>
        /// Gets the m/z.
        /// </summary>
        double Mz { get; }
    }
}
