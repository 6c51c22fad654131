namespace Welveza.I2MS.ChargeAssignment
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Welveza.I2MS.ChargeFinder;

    /// <summary>
    /// A charge assigner that uses an <see cref="IChargeFinder" /> and has the ability to reassign charges given a specific amount of history.
    /// </summary>
    public interface IRollingChargeAssigner
    {
        /// <summary>
        /// Gets or sets the charge finder used to reassign charges.
        /// </summary>
        MultiSampleChargeFinder ChargeFinder { get; set; }

        /// <summary>
        /// Performs the charge assignment by appending new ions and recalculating.
        /// </summary>
        /// <param name="ions">The new ions to pass onto the charge assigner.</param>
        /// <param name="progress">A progress to update.</param>
        /// <param name="token">The cancellation token.</param>
        /// <returns>
        /// The new ions with charges.
        /// </returns>
        IEnumerable<IChargeDeltaIon> AppendAndAssign(
            ISingleIon[] ions, IProgress<double> progress = null, CancellationToken token = default(CancellationToken));
    }
}
