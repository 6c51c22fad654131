using System;

namespace Welveza.SpectralViewing
{
    /// <summary>
    /// Signals accessing a spectral series that does not exist.
    /// </summary>
    public class SeriesDoesNotExistException : TopDownException
    {
        /// <summary>
        /// The message carries the id of the series that was looked up.
        /// </summary>
        public SeriesDoesNotExistException(Guid seriesId)
            : base($"Series {seriesId} does not exist.")
        {
        }
    }
}
