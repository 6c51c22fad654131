namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Holds a low and a high bound without checking their order; the caller must keep low at or
    /// below high.
    /// </summary>
    public class GenericRange<T>
    {
        public GenericRange(T low, T high)
        {
            Low = low;
            High = high;
        }

        /// <summary>
        /// The low of the range
        /// </summary>
        public T Low { get; set; }

        /// <summary>
        /// The high of the range
        /// </summary>
        public T High { get; set; }
    }

}
