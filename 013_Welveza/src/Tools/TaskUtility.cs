using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welveza.Tools
{
    /// <summary>
    /// Extensions to improve running tasks in parallel
    /// </summary>
    public static class TaskUtility
    {
        #region For Each
        /// <summary>
        /// Run a foreach loop in parallel or serial
        /// </summary>
        /// <param name="source">Sequence of operations to run</param>
        /// <param name="po">Controls pool settings, in particular, setting <see cref="ParallelOptions.MaxDegreeOfParallelism"/> to one runs in serial.</param>
        /// <param name="action">Action to run</param>
        public static void RunParallelOrSerialForEach<TSource>(IEnumerable<TSource> source, ParallelOptions po, Action<TSource> action)
        {
            // The serial path runs items in source order on the calling thread. Exceptions
            // propagate as thrown, while Parallel.ForEach wraps them in AggregateException.
            if (ShouldRunSerial(po))
            {
                foreach (var item in source)
                {
                    action(item);
                }
            }
            else
            {
                Parallel.ForEach(source, po, action);
            }
        }

        /// <inheritdoc cref="RunParallelOrSerialForEach{TSource}(IEnumerable{TSource}, ParallelOptions, Action{TSource})"/>
        public static void RunParallelOrSerialForEach<TSource>(IEnumerable<TSource> source, ParallelOptions po,
            Action<TSource, ParallelLoopState> action)
        {
            if (ShouldRunSerial(po))
            {
                // In serial mode the loop state passed to the action is null, so the action must
                // check it before calling Break or Stop.
                foreach (var item in source)
                {
#pragma warning disable CS8625
                    //dummy parallelLoop, can't construct w/o Thread
                    action(item, null);
#pragma warning restore CS8625
                }
            }
            else
            {
                Parallel.ForEach(source, po, action);
            }
        }

        /// <inheritdoc cref="RunParallelOrSerialForEach{TSource}(IEnumerable{TSource}, ParallelOptions, Action{TSource})"/>
        /// <param name="loopAction">The body to operation to execute for each element.</param>
        /// <param name="countAction">Optional action to increment a shared count</param>
        /// <param name="cancellationToken"></param>
        public static void RunParallelOrSerialForEach<TSource>(IEnumerable<TSource> source, ParallelOptions po,
            Action<TSource, ParallelLoopState> loopAction, Action<int> countAction = null, CancellationToken cancellationToken = default)
        {
            // The cancellation token is only checked when countAction is supplied, because the
            // fallback overload takes no token.
            if (countAction != null)
            {
                var count = 0;

                if (ShouldRunSerial(po))
                {
                    foreach (var item in source)
                    {
                        // Checked before each item, so cancelling ends the loop quietly without
                        // throwing. Items that were never started are not counted.
                        if (cancellationToken.IsCancellationRequested) return;

#pragma warning disable CS8625
                        //dummy parallelLoop, can't construct w/o Thread
                        loopAction(item, null);
#pragma warning restore CS8625
                        // Pre-increment makes the reports run 1, 2, ..., n, each after an item
                        // finishes.
                        countAction?.Invoke(++count);
                    }
                }
                else
                {
                    Parallel.ForEach(source, po, (s, p) =>
                    {
                        if (cancellationToken.IsCancellationRequested) p.Break();
                        loopAction(s, p);
                        Interlocked.Increment(ref count);
                        countAction?.Invoke(count);
                    });
                }
            }
            else
            {
                RunParallelOrSerialForEach(source, po, loopAction);
            }
        }


        /// <inheritdoc cref="RunParallelOrSerialForEach{TSource}(IEnumerable{TSource}, ParallelOptions, Action{TSource})"/>
        public static void RunParallelOrSerialForEach<TSource>(Partitioner<TSource> source, ParallelOptions po, Action<TSource> loopAction)
        {
            if (ShouldRunSerial(po))
            {
                // Enumerates the partitioner's dynamic partitions on the calling thread. A
                // partitioner without dynamic partition support throws here. The consuming
                // partitioner blocks until its collection is marked complete.
                foreach (var item in source.GetDynamicPartitions())
                {
                    loopAction(item);
                }
            }
            else
            {
                Parallel.ForEach(source, po, loopAction);
            }
        }

        /// <inheritdoc cref="RunParallelOrSerialForEach{TSource}(IEnumerable{TSource}, ParallelOptions, Action{TSource})"/>
        public static async Task RunParallelOrSerialForEachAsync<TSource>(IEnumerable<TSource> source, ParallelOptions po,
            Func<TSource, CancellationToken, ValueTask> action)
        {
            if (ShouldRunSerial(po))
            {
                foreach (var item in source)
                {
                    await action(item, CancellationToken.None);
                }
            }
            else
            {
                await Parallel.ForEachAsync(source, po, action);
            }
        }

        /// <inheritdoc cref="RunParallelOrSerialForEachAsync{TSource}(IEnumerable{TSource}, ParallelOptions, Func{TSource, CancellationToken, ValueTask})"/>
        /// <param name="loopAction">The body to operation to execute for each element.</param>
        /// <param name="countAction">Optional action to increment a shared count</param>
        /// <param name="cancellationToken"></param>
        public static async Task RunParallelOrSerialForEachAsync<TSource>(IEnumerable<TSource> source, ParallelOptions po,
            Func<TSource, CancellationToken, ValueTask> loopAction, Action<int> countAction = null, CancellationToken cancellationToken = default)
        {
            if (countAction != null)
            {
                var count = 0;

                if (ShouldRunSerial(po))
                {
                    foreach (var item in source)
                    {
                        // Stops before the next item without throwing. The count reflects only
                        // finished items.
                        if (cancellationToken.IsCancellationRequested) break;

                        await loopAction(item, CancellationToken.None);
                        countAction?.Invoke(++count);
                    }
                }
                else
                {
                    await Parallel.ForEachAsync(source, po, async (s, ct) =>
                    {
                        if (cancellationToken.IsCancellationRequested) return;
                        await loopAction(s, ct);
                        Interlocked.Increment(ref count);
                        countAction?.Invoke(count);
                    });
                }
            }
            else
            {
                // Without countAction there is nothing to report, so the plain overload does the
                // work.
                await RunParallelOrSerialForEachAsync(source, po, loopAction);
            }
        }

        /// <summary>
        /// Null options, or a MaxDegreeOfParallelism of one or less, selects the serial path. The
        /// ParallelOptions default of -1 also satisfies this, so a parallel run needs an explicit
        /// value of 2 or more.
        /// </summary>
        private static bool ShouldRunSerial([NotNullWhen(false)] ParallelOptions? po) => po == null || po.MaxDegreeOfParallelism <= 1;
        #endregion

        #region For
        /// <summary>
        /// Run a for loop in parallel or serial
        /// </summary>
        /// <param name="fromInclusive">The start index, inclusive</param>
        /// <param name="toExclusive">The end index, exclusive</param>
        /// <param name="po">Controls pool settings, in particular, setting <see cref="ParallelOptions.MaxDegreeOfParallelism"/> to one runs in serial.</param>
        /// <param name="action">The body to be invoked for each iteration.</param>
        public static void RunParallelOrSerialFor(int fromInclusive, int toExclusive, ParallelOptions po, Action<int> action)
        {
            if (ShouldRunSerial(po))
            {
                for (int i = fromInclusive; i < toExclusive; i++)
                {
                    action(i);
                }
            }
            else
            {
                Parallel.For(fromInclusive, toExclusive, po, action);
            }
        }
        #endregion

        #region BlockingCollection
        /// <summary>
        /// Provides a consuming <see cref="Partitioner{TSource}"/> for <see cref="BlockingCollection{T}"/> instances.
        /// </summary>
        /// <typeparam name="T">Specifies the type of the data in the collection.</typeparam>
        /// <param name="collection">The source collection to partition.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> to use to cancel the enumeration of the <see cref="BlockingCollection{T}"/>.</param>
        /// <returns>
        /// A <see cref="Partitioner{T}"/> for use with Parallel methods.
        /// </returns>
        public static Partitioner<T> GetConsumingPartitioner<T>(this BlockingCollection<T> collection, CancellationToken cancellationToken)
            => new BlockingCollectionPartitioner<T>(collection, cancellationToken);

        /// <summary>
        /// Every partition draws from the same consuming enumerable, so each item goes to exactly
        /// one worker. Enumeration ends once the collection is marked complete and drained.
        /// Cancelling the token throws OperationCanceledException from the enumeration.
        /// </summary>
        private class BlockingCollectionPartitioner<T> : Partitioner<T>
        {
            private readonly BlockingCollection<T> _collection;
            private readonly CancellationToken _cancellationToken;

            internal BlockingCollectionPartitioner(BlockingCollection<T> collection, CancellationToken cancellationToken)
            {
                _collection = collection ?? throw new ArgumentNullException(nameof(collection));
                _cancellationToken = cancellationToken;
            }

            /// <summary>
            /// Parallel.ForEach only accepts custom partitioners that support dynamic partitions.
            /// </summary>
            public override bool SupportsDynamicPartitions => true;

            public override IList<IEnumerator<T>> GetPartitions(int partitionCount)
            {
                // Partitioner requires at least one partition.
                if (partitionCount < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(partitionCount));
                }

                static IEnumerator<T> PartitionWorker(IEnumerable<T> source) => source.GetEnumerator();

                // Each GetEnumerator call on the consuming enumerable is an independent consumer
                // of the shared collection. The partitionCount enumerators therefore split the
                // items between them, and no enumerator sees every item.
                var dynamicPartitioner = GetDynamicPartitions();
                return Enumerable.Range(0, partitionCount)
                    .Select(_ => PartitionWorker(dynamicPartitioner))
                    .ToArray();
            }

            public override IEnumerable<T> GetDynamicPartitions() => _collection.GetConsumingEnumerable(_cancellationToken);
        }
        #endregion
    }
}
