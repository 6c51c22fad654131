namespace BrimerelFisher.CommonCore.PlotCore
{
	/// <summary>
	/// Structure to hold the fields used to determine if a label can be placed on a graph.
	/// </summary>
	public struct ApexLabelCandidate
	{
		/// <summary>
		/// Gets or sets the priority.
		/// </summary>
		/// <value>
		/// The priority.
		/// </value>
		public double	Priority { get; set; }

		/// <summary>
		/// Gets or sets the position.
		/// </summary>
		/// <value>
		/// The position.
		/// </value>
		public double	Position { get; set; }

		/// <summary>
		/// Gets or sets the base peak.
		/// </summary>
		/// <value>
		/// The base peak.
		/// </value>
	    public double BasePeak { get; set; }

		/// <summary>
		/// Gets or sets the index.
		/// </summary>
		/// <value>
		/// The index.
		/// </value>
		public int		Index { get; set; }

		/// <summary>
		/// Gets or sets the x.
		/// </summary>
		/// <value>
		/// The x.
		/// </value>
		public int		X { get; set; }

		/// <summary>
		/// Gets or sets the y.
		/// </summary>
		/// <value>
		/// The y.
		/// </value>
		public int		Y { get; set; }

		/// <summary>
		/// Gets or sets the flags.
		/// </summary>
		/// <value>
		/// The flags.
		/// </value>
		public string	Flags { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this is a custom point.
		/// </summary>
		/// <value>
		/// <c>true</c> if the custom label; otherwise, <c>false</c>.
		/// </value>
		public bool		CustomLabel { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is negative.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is negative; otherwise, <c>false</c>.
		/// </value>
		public bool		IsNegative { get; set; }
	}
}
