namespace Welveza.I2MS.Database
{
    /// <summary>
    /// An interface to represent a STORI Group Filter.
    /// </summary>
    public interface IStoriGroupFilter
    {
        /// <summary>
        /// Gets or sets the stori group identifier.
        /// </summary>
        /// <value>
        /// The stori group identifier.
        /// </value>
        int StoriGroupId { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        string Type { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is include.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is include; otherwise, <c>false</c>.
        /// </value>
        bool IsInclude { get; set; }

        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        /// <value>
        /// The start.
        /// </value>
        double Start { get; set; }

        /// <summary>
        /// Gets or sets the end.
        /// </summary>
        /// <value>
        /// The end.
        /// </value>
        double End { get; set; }
    }
}
