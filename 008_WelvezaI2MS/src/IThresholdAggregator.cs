namespace Welveza.I2MS
{
    /// <summary>
    /// An interface to aggregate events.
    /// </summary>
    public interface IThresholdAggregator
    {
        /// <summary>
        /// Increments the specified event.
        /// </summary>
        /// <param name="ionCreated">The event.</param>
        /// <param name="amount">The amount.</param>
        void Increment(ThresholdEvent ionCreated, int amount = 1);

        /// <summary>
        /// Increments the specified event.
        /// </summary>
        /// <param name="ionCreated">The ion created.</param>
        /// <param name="rejectedIon">The rejected ion.</param>
        /// <param name="amount">The amount.</param>
        void Increment(ThresholdEvent ionCreated, ISingleIon rejectedIon, int amount = 1);

        /// <summary>
        /// Increments the specified ion created.
        /// </summary>
        /// <param name="ionCreated">The ion created.</param>
        /// <param name="rejectedIon">The rejected ion.</param>
        /// <param name="amount">The amount.</param>
        void Increment(ThresholdEvent ionCreated, RejectedIon rejectedIon, int amount = 1);
    }
}
