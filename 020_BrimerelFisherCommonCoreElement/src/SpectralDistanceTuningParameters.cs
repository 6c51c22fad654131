namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Describes a set of parameters that are used in spectraldistance.
    /// </summary>
    public class SpectralDistanceTuningParameters
    {
        /// <summary>
        /// Determines the optimization level of the computation. A value of 0 turns off optimization.
        /// Optimization of 20-24 is suitable for most cases.
        /// </summary>
        public int PowerSeriesOptimization { get; set; }

        /// <summary>
        /// Determines if the distribution calculation pools buffers used in addition/convolution tasks
        /// </summary>
        public bool UseBufferPooling{ get; set; }

        /// <summary>
        /// Determines if the spectral distance process utilizes parallelism
        /// </summary>
        public bool UseParallelism{ get; set; }

        /// <summary>
        /// Peak shape cutoff (only peak shape values above this value are retained)
        /// </summary>
        public double PeakShapeCutoff{ get; set; }

        /// <summary>
        /// Mass dependent dynamic range limit.  Only peak shapes (for actual intensities of fragments)
        /// with a ratio lower than 1/dynamicRangeLimit relative to the most intense peak are retained.
        /// </summary>
        public double DynamicRangeLimit{ get; set; }

        /// <summary>
        /// Clears static caches when SD is called. For cache performance tests
        /// </summary>
        public bool ClearCaches{ get; set; }

        /// <summary>
        /// Determines how many order groups to break the bins into
        /// </summary>
        public int BinDivisions{ get; set; }

        /// <summary>
        /// Determines how a table is used as a buffer
        /// </summary>
        public PatternBufferingMode BufferingMode { get; set; }

        /// <summary>
        /// Construct the parameters with default values
        /// </summary>
        public SpectralDistanceTuningParameters()
        {
            // defaults
            DynamicRangeLimit = 1e9;
            // Peak shape values at or below this cutoff are dropped, so a larger value trims more
            // of each peak's tails.
            PeakShapeCutoff = 1e-6;
            // A value of 0 turns optimization off; the property comment gives 20 to 24 as suitable
            // for most cases.
            PowerSeriesOptimization = 20;
            UseBufferPooling = true;
            UseParallelism = true;
            ClearCaches = false;
            // Unsorted is the default way a table is used as a buffer; set another
            // PatternBufferingMode to change that.
            BufferingMode = PatternBufferingMode.Unsorted;
            // The bins are broken into this many order groups unless the caller sets another
            // value.
            BinDivisions = 10;
        }
    }
}
