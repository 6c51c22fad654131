namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// An intensity range waiting to be pushed into the plot at the next draw.
    /// </summary>
    internal class ScaleUpdate
    {
        /// <summary>
        /// Gets or sets a value indicating whether <see cref="AbsRange"/> is still to be applied.
        /// </summary>
        public bool UpdatePending { get; set; }

        /// <summary>
        /// Gets or sets the absolute intensity range to apply.
        /// </summary>
        public DoubleRange AbsRange { get; set; }
    }
}
