using System;

namespace Welveza.SpectralViewing
{
    /// <summary>
    /// Signals adding a spectral series that already exists.
    /// </summary>
    public class SeriesAlreadyExistsException : TopDownException
    {
        /// <summary>
        /// The message carries the id of the duplicate series.
        /// </summary>
        public SeriesAlreadyExistsException(Guid guid)
            : base($"Series {guid} already exists.")
        {
        }
    }
}
