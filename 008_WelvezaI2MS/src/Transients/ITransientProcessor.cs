namespace Welveza.I2MS.Transients
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// an interface to represent an object that takes in a transient and produces ions.
    /// </summary>
    public interface ITransientProcessor
    {
        /// <summary>
        /// Processes a transient, returning ions.
        /// </summary>
        /// <param name="storiGroupId">The STORI data group identifier.</param>
        /// <param name="transientInfo">The transient.</param>
        /// <param name="po">The parallel options.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="token">The token.</param>
        /// <returns>An array of ions.</returns>
        IReadOnlyCollection<ISingleIon> ProcessTransient(
            int storiGroupId,
            TransientInfo transientInfo,
            ParallelOptions po,
            IProgress<double> progress = null,
            CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Processes a transient, returning ions.
        /// </summary>
        /// <param name="storiGroupId">The STORI data group identifier.</param>
        /// <param name="transientInfo">The transient information.</param>
        /// <returns>An array of ions.</returns>
        IEnumerable<ISingleIon> ProcessTransient(int storiGroupId, TransientInfo transientInfo);
    }
}
