namespace Welveza.I2MS.ChargeFinder
{
    using System.Collections.Generic;

    /// <summary>
    /// An interface to represent a charge finder. This will find the charge of a slope or list of slopes.
    /// </summary>
    public interface IChargeFinder
    {
        /// <summary>
        /// Finds the charge of a slope.
        /// </summary>
        /// <param name="slope">The slope.</param>
        /// <returns>The result.</returns>
        IChargeFinderResultSet FindCharge(double slope);

        /// <summary>
        /// Finds the charge of a list of slopes.
        /// </summary>
        /// <param name="slopes">The slopes.</param>
        /// <returns>The result with the highest score.</returns>
        IChargeFinderResultSet FindCharge(ICollection<double> slopes);
    }
}
