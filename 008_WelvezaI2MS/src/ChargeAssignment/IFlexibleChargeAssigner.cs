namespace Welveza.I2MS.ChargeAssignment
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// An interface used to build complex charge-assigners. Useful when you want to manipulate the orders of operations in the charge assigning process (i.e. in the KDE model).
    /// </summary>
    public interface IFlexibleChargeAssigner : IChargeAssigner
    {
        /// <summary>
        /// Adds ions.
        /// </summary>
        /// <param name="ions">The ions.</param>
        /// <param name="token">The token.</param>
        void AddIons(IEnumerable<ISingleIon> ions,
            CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Processes the current ions.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="token">The token.</param>
        void ProcessCurrentIons(
            IProgress<double> progress = null,
            CancellationToken token = default(CancellationToken));
    }
}
