using System;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Holds the buffers used to form profile a centroids
    /// </summary>
    internal class ProfileBuffer
    {
        #region Properties

        /// <summary>
        /// Gets the mass buffer where values are added.
        /// </summary>
        ///
        /// <value>
        /// The mass array.
        /// </value>
        public double[] MassArray { get; private set; }

        /// <summary>
        /// Gets the intensity buffer where values are added.
        /// </summary>
        ///
        /// <value>
        /// The intensity array.
        /// </value>
        public double[] IntensityArray { get; private set; }

        /// <summary>
        /// Gets the length of the buffers in use (doubles).
        /// </summary>
        ///
        /// <value>
        /// The length.
        /// </value>
        public int Length { get; private set; }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        ///
        /// <param name="length">
        /// The length of the buffers to allocate.
        /// </param>
        public ProfileBuffer(int length)
        {
            Length = length;
            MassArray = new double[length];
            IntensityArray = new double[length];
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Resets the used part of the buffers to zero, not madantory, but possibly a performance
        /// benefit to having zeroed buffers.
        /// </summary>
        ///
        /// <param name="size">
        /// Amount of buffers to clear.
        /// </param>
        public void Reset(int size)
        {
            // Only intensities are cleared; masses may hold old values, so code that reads them
            // must rely on zero intensity to skip stale entries.
            Array.Clear(IntensityArray, 0, size);
            // Length can be smaller than the arrays when a bigger pooled buffer is reused.
            Length = size;
        }
        #endregion Methods
    }
}
