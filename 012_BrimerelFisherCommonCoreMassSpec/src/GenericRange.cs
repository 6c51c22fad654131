namespace BrimerelFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Generic range class for variable start and end values, includes
    /// a minimum and maximum value.  Is really just a pairing between
    /// start and end values.
    /// </summary>
    /// <typeparam name="T">Contained type </typeparam>
    public class GenericRange<T>
    {
        // Local data
        private T m_low;
        /// <summary>
        /// Low and high are stored as given; nothing enforces low &lt;= high.
        /// </summary>
        private T m_high;

        /// <summary>
        /// Low value property.
        /// </summary>
        public T Low { get { return m_low; } set { m_low = value; } }
        /// <summary>
        /// High value property.
        /// </summary>
        public T High { get { return m_high; } set { m_high = value; } }
        /// <summary>
        /// Constructor to create a range from a low and high value.
        /// </summary>
        /// <param name="low">Low value.</param>
        /// <param name="high">High value.</param>
        public GenericRange(T low, T high)
        {
            m_low = low;
            m_high = high;
        }
    }
}
