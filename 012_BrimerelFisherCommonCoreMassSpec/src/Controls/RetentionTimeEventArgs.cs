/*
 * Carries one retention time value as event data; the value is set once at construction and read
 * back unchanged.
 */
namespace BrimerelFisher.CommonCore.MassSpecPlot.Controls
{
	public class RetentionTimeEventArgs : System.EventArgs
	{
		/// <summary>
		/// Readonly, so handlers cannot alter the value after construction.
		/// </summary>
		private readonly double m_retentionTime;
	    public RetentionTimeEventArgs(double retentionTime)
		{
			m_retentionTime = retentionTime;
		}
		public double RetentionTime {get {return m_retentionTime;}}
	}
}
