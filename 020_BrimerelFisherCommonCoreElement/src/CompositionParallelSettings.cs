namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Settings used to control when composition engine parallelizes isotope creation
    /// </summary>
    public class CompositionParallelSettings :System.ICloneable
    {
        /// <summary>
        /// When the composition isotope creation will attempt to run in parallel.
        /// </summary>
        public int IsotopesPerJob { get; set; }
        /// <summary>
        /// How many jobs will the be within a task when creating formula strings in parallel.
        /// </summary>
        public int JobsPerTask { get; set; }
        /// <summary>
        /// Creates an instance of the class with default values set.
        /// </summary>
        public CompositionParallelSettings()
        {
            // Defaults used until a caller overrides them; five isotopes per job and ten jobs per
            // task.
            IsotopesPerJob = 5;
            JobsPerTask = 10;
        }

        #region ICloneable Members

        /// <summary>
        /// Returns a copy of the object.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Both members are ints, so a memberwise copy is fully independent of the source.
            return MemberwiseClone();
        }

        #endregion
    }

}
