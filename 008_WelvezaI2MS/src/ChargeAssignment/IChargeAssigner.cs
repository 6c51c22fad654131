namespace Welveza.I2MS.ChargeAssignment
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// An interface to represent a charge assigner.
    /// </summary>
    public interface IChargeAssigner
    {
        /// <summary>
        /// Creates new ions with charges from the past in <paramref name="ions" />. This does not return all ions.
        /// </summary>
        /// <param name="ions">The ions.</param>
        /// <param name="progress">Progress reporter.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>
        /// The ions with charges assigned.
        /// </returns>
        IEnumerable<IChargeAssignedIon> Assign(
            IList<ISingleIon> ions,
            IProgress<double> progress = null,
            CancellationToken token = default(CancellationToken));
    }
}
