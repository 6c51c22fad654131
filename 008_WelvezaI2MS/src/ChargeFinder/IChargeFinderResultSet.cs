namespace Welveza.I2MS.ChargeFinder
{
    using System.Collections.Generic;

    /// <summary>
    /// A list of charge finder results.
    /// </summary>
    public interface IChargeFinderResultSet
    {
        /// <summary>
        /// Gets the best result.
        /// </summary>
        IChargeFinderResult BestResult { get; }

        /// <summary>
        /// Gets a list of results with varying charges.
        /// </summary>
        IList<IChargeFinderResult> Results { get; }
    }
}
