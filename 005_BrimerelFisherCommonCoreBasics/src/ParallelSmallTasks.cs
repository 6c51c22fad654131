using System;
using System.Collections.Generic;
using System.Threading;

namespace BrimerelFisher.CommonCore.Data
{
    /// <summary>
    /// A small work item run by <see cref="ParallelSmallTasks"/>.
    /// </summary>
    public interface IExecute
    {
        void Execute();
    }

    /// <summary>
    /// Class ParallelSmallTasks runs a list of small work items, spreading them
    /// over thread pool threads, with the calling thread also taking part.
    /// </summary>
    public class ParallelSmallTasks
    {
        /// <summary>
        /// Runners handed out together; 0 or 1 means one runner at a time.
        /// </summary>
        public int BatchSize { get; set; }

        /// <summary>
        /// Most threads used, including the calling thread; 0 means one per processor.
        /// </summary>
        public int MaxWorkers { get; set; }

        int _nextJobIndex;
        int _workersToComplete;
        private Semaphore _workItemCounter;
        private IList<IExecute> _runners;

        public void RunInParallel(IList<IExecute> runners)
        {
            int threadCount = MaxWorkers > 0 ? MaxWorkers : Environment.ProcessorCount;

            int batchesRequired = runners.Count;

            bool useBatching = BatchSize > 1;
            if (useBatching)
            {
                batchesRequired = (batchesRequired + BatchSize - 1) / BatchSize;
            }

            // At most one thread per allowed worker is used, including the calling thread; if there
            // are more runners, threads pick up extra runners through the shared index.
            if (batchesRequired > threadCount)
                batchesRequired = threadCount;

            // With a single batch, the runners are executed on the calling thread without
            // touching the thread pool.
            if (batchesRequired <= 1)
            {
                int length = runners.Count;
                for (int runner = 0; runner < length; runner++)
                {
                    runners[runner].Execute();
                }
                return;
            }

            _nextJobIndex = 0;
            _runners = runners;

            // Only pool workers are counted. The calling thread does its own share before it
            // waits on the semaphore.
            _workersToComplete = batchesRequired - 1;
            using (var workItemCounter = _workItemCounter = new Semaphore(0, 1))
            {
                for (int runnerCount = 0; runnerCount < batchesRequired - 1; runnerCount++)
                    ThreadPool.QueueUserWorkItem(JobPoolCallBack);

                ProcessAllAvailableJobs();
                workItemCounter.WaitOne();
            }
        }

        private void JobPoolCallBack(object state)
        {
            ProcessAllAvailableJobs();
            WorkerComplete();
        }

        private void ProcessAllAvailableJobs()
        {
            if (_runners != null)
                while (true)
            {
                // Interlocked.Increment hands out each runner index once across all threads,
                // so no runner runs twice.
                int index = Interlocked.Increment(ref _nextJobIndex) - 1;

                if (index >= _runners.Count)
                    break;

                _runners[index].Execute();
            }
        }

        void WorkerComplete()
        {
            // Only the worker that brings the count to zero releases, so Release is called
            // once and stays within the semaphore's maximum of 1.
            if (Interlocked.Decrement(ref _workersToComplete) <= 0)
            {
                _workItemCounter?.Release();
            }
        }
    }
}
