namespace BrimerelFisher.CommonCore.PlotCore
{
    /// <summary>
    /// A small piece of work that ParallelSmallTasks can run.
    /// </summary>
    internal interface IExecute
    {
        void Execute();
    }

    /// <summary>
    /// Runs a list of small work items over the thread pool, the calling thread taking part, and returns
    /// when all are done. Each item runs exactly once.
    /// </summary>
    internal class ParallelSmallTasks
    {
        /// <summary>
        /// Gets or sets the most threads used at once; 0 means one per processor.
        /// </summary>
        public int MaxWorkers { get; set; }

        public void RunInParallel(IList<IExecute> runners)
        {
            int workers = MaxWorkers > 0 ? MaxWorkers : Environment.ProcessorCount;
            if (workers <= 1 || runners.Count <= 1)
            {
                foreach (var runner in runners)
                {
                    runner.Execute();
                }
                return;
            }

            Parallel.For(0, runners.Count, new ParallelOptions { MaxDegreeOfParallelism = workers }, i => runners[i].Execute());
        }
    }
}
