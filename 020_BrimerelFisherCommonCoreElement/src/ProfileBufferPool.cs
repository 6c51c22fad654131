using System;
using System.Collections.Generic;
using System.Threading;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Pesuedo pool with the API of a classical genuine pool, but
    /// the pool is defined to be small so there is no overhead of too
    /// much waiting for a buffer. Another appraoch that works well.
    /// </summary>
    internal static class ProfileBufferPool
    {
        /// <summary>
        /// Size of the pool too keep any given samples arrays for laters also.
        /// </summary>
        private const int PoolLimit = 20;

        /// <summary>
        /// Represents the pool of IDataBuffers.
        /// </summary>
        private readonly static LinkedList<ProfileBuffer> Pool = new LinkedList<ProfileBuffer>();

        /// <summary>
        /// Flag representing the access to the pool. Using +1/-1
        /// atomic increments to zero will be sufficient is ensuringh
        /// one thread occupies the pool operations.
        /// </summary>
        private static int _accessToPool;

        /// <summary>
        /// The allocations since clear.
        /// </summary>
        private static volatile int _allocationsSinceClear;

        /// <summary>
        /// Gets the effectiveness of the pool. A relatively small count very often
        /// allocation is evidence that the pool is satisfactory.
        /// </summary>
        ///
        /// <value>
        /// The allocations.
        /// </value>
        public static int Allocations
        {
            get
            {
                // Only the read of the count is done under the spin lock, which is released right
                // after.
                ProfileBufferPool.AcquireLock();
                int retVal = ProfileBufferPool._allocationsSinceClear;
                Interlocked.Decrement(ref _accessToPool);
                return retVal;
            }
        }

        /// <summary>
        /// Allocates an already existing buffer from the pool or created a new one if its
        /// too small or the pool is empty.
        /// </summary>
        ///
        /// <param name="size">
        /// Number of profile samples required to build a profile.
        /// </param>
        ///
        /// <returns>
        /// An IDataBuffer to be used to create a profile upto length size.
        /// </returns>
        public static ProfileBuffer Allocate(int size)
        {
            ProfileBuffer retVal = null;
            // If another thread holds the pool, no wait happens and a new buffer is allocated
            // instead.
            if (Interlocked.Increment(ref _accessToPool) == 1)
            {
                LinkedListNode<ProfileBuffer> a = ProfileBufferPool.Pool.First;

                while (a != null)
                {
                    ProfileBuffer buff = a.Value;
                    // The first buffer large enough is taken, even when it is much bigger than
                    // needed.
                    if (buff.IntensityArray.Length >= size)
                    {
                        retVal = buff;
                        break;
                    }

                    a = a.Next;
                }

                if (retVal != null)
                {
                    ProfileBufferPool.Pool.Remove(a);
                }
            }

            // The increment is always undone, whether or not the pool was entered.
            Interlocked.Decrement(ref _accessToPool);
            if (retVal != null)
            {
                retVal.Reset(size);
                return retVal;
            }

            // Counts only fresh allocations, so a low number since Clear means the pool is reusing
            // buffers.
            Interlocked.Increment(ref _allocationsSinceClear);
            return new ProfileBuffer(size);
        }

        private static void AcquireLock()
        {
            // Spins in 2 ms sleeps until this thread is the only holder.
            while (Interlocked.Increment(ref _accessToPool) != 1)
            {
                // busy wait, is the block is held by a non 1 process
                Interlocked.Decrement(ref _accessToPool);
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Clears the pool to prepare for a new profile system. All objects are destroyed, those
        /// which are not deferenced.
        /// </summary>
        public static void Clear()
        {
            ProfileBufferPool.AcquireLock();
            ProfileBufferPool.Pool.Clear();
            ProfileBufferPool._allocationsSinceClear = 0;
            Interlocked.Decrement(ref _accessToPool);
        }

        /// <summary>
        /// Releases data buffer intoi the pool.
        /// </summary>
        ///
        /// <param name="data">
        /// the used IProfileBuffer to release.
        /// </param>
        public static void Release(ProfileBuffer data)
        {
            if (data == null)
            {
                return;
            }

            // A release that finds the pool busy drops the buffer and leaves it to the garbage
            // collector.
            if (Interlocked.Increment(ref _accessToPool) == 1)
            {
                if (ProfileBufferPool.Pool.Count < ProfileBufferPool.PoolLimit)
                {
                    ProfileBufferPool.Pool.AddFirst(data);
                }
                else
                {
                    // When full, the smallest pooled buffer is replaced, but only by a larger one,
                    // so the pool moves toward bigger buffers.
                    ProfileBuffer temp = ProfileBufferPool.Pool.First.Value;
                    int lowest = temp.IntensityArray.Length;
                    foreach (ProfileBuffer buf in ProfileBufferPool.Pool)
                    {
                        if (buf.IntensityArray.Length < lowest)
                        {
                            temp = buf;
                            lowest = buf.IntensityArray.Length;
                        }
                    }

                    if (lowest < data.IntensityArray.Length)
                    {
                        ProfileBufferPool.Pool.Remove(temp);
                        ProfileBufferPool.Pool.AddFirst(data);
                    }
                }
            }

            Interlocked.Decrement(ref _accessToPool);
        }
    }
}
