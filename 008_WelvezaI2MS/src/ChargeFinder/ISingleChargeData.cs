namespace Welveza.I2MS.ChargeFinder
{
    /// <summary>
    /// An interface to represent charge data. Contains mean and sd, and scores slopes against them.
    /// </summary>
    public interface ISingleChargeData
    {
        /// <summary>
        /// Gets the charge of the mean and sd.
        /// </summary>
        int Charge { get; }

        /// <summary>
        /// Gets the mean.
        /// </summary>
        double Mean { get; }

        /// <summary>
        /// Gets the standard deviation.
        /// </summary>
        double StandardDeviation { get; }

        /// <summary>
        /// Gets the score for a slope to range.
        /// </summary>
        /// <param name="slope">The slope.</param>
        /// <returns>The scored value.</returns>
        double GetScoreForSlope(double slope);
    }
}
