namespace Welveza.Tools
{
    /// <summary>
    /// Random helpers. Calls that take no Random share one generator behind a lock, because
    /// System.Random is not thread-safe.
    /// </summary>
    public static class RandomUtility
    {
        /// <summary>
        /// Random gen and its lock.
        /// </summary>
        private static readonly object padlock = new object();

        /// <summary>
        /// Random number generator object.
        /// </summary>
        private static readonly Random _random = new Random();

        /// <summary>
        /// Uses random number generator to generate an int.
        /// </summary>
        /// <param name="max">Maximum value.</param>
        /// <returns></returns>
        public static int GetRandomInt(int max)
        {
            // Next(max) returns a value in [0, max). max must not be negative.
            lock (padlock)
            {
                return _random.Next(max);
            }
        }

        /// <summary>
        /// Uses random number generator to generate an ulong.
        /// </summary>
        /// <returns></returns>
        public static ulong GetRandomULong()
        {
            // Eight random bytes are read as one unsigned 64-bit value, so every ulong is
            // possible.
            byte[] bytes = new byte[8];
            lock (padlock)
            {
                _random.NextBytes(bytes);
            }
            return BitConverter.ToUInt64(bytes, 0);
        }

        /// <summary>
        /// Uses random number generator to generate a double.
        /// </summary>
        /// <returns></returns>
        public static double GetRandomDouble()
        {
            lock (padlock)
            {
                return _random.NextDouble();
            }
        }

        public static IList<T> Shuffle<T>(IList<T> items)
        {
            // The list is copied into an array first. The caller's list is never reordered, and
            // the result is an array.
            return Shuffle(items.ToArray());
        }

        public static T[] Shuffle<T>(T[] items)
        {
            // The shuffle works on a copy, so the input array keeps its order.
            T[] itemsCopy = new T[items.Length];
            Array.Copy(items, itemsCopy, items.Length);

            // shuffle
            for (int i = itemsCopy.Length - 1; i > 0; i--)
            {
                // Fisher-Yates: position i swaps with a position in [0, i], which can be i itself.
                // This gives each ordering equal probability. Narrowing the range would bias the
                // result.
                int index = GetRandomInt(i + 1);
                Swap(itemsCopy, i, index);
            }

            return itemsCopy;
        }

        public static string Shuffle(this string text)
        {
            var chars = text.ToCharArray();

            for (int i = chars.Length - 1; i > 0; i--)
            {
                // The same Fisher-Yates step as the array overload, applied to the string's
                // characters.
                int index = GetRandomInt(i + 1);
                Swap(chars, i, index);
            }

            return new string(chars);
        }

        public static string Shuffle(this string text, Random random)
        {
            var chars = text.ToCharArray();

            for (int i = chars.Length - 1; i > 0; i--)
            {
                int index;

                // A null generator falls back to the shared locked generator, so the result is
                // then not repeatable.
                if (random is not null)
                {
                    index = GetRandomInt(i + 1, random);
                }
                else
                {
                    index = GetRandomInt(i + 1);
                }

                Swap(chars, i, index);
            }

            return new string(chars);
        }

        public static void Swap<T>(this T[] array, int a, int b)
        {
            T temp = array[a];
            array[a] = array[b];
            array[b] = temp;
        }

        /// <summary>
        /// Gets a sequential array of numbers from (0...n) in pseudo-random order
        /// </summary>
        /// <param name="n">How many numbers</param>
        /// <returns></returns>
        public static IList<int> GetRandomPermutation(int n)
        {
            // The result holds each of 0 to n-1 exactly once. n = 0 gives an empty list.
            return Shuffle(Enumerable.Range(0, n).ToList());
        }

        /// <summary>
        /// Gets a sequential array of numbers from (0...n) in pseudo-random order using deterministic random number generator
        /// </summary>
        /// <param name="n">How many numbers</param>
        /// <returns></returns>
        public static int[] GetRandomPermutation(int n, Random random)
        {
            int[] arraySequence = new int[n];
            for (int i = 0; i < n; i++)
            {
                arraySequence[i] = i;
            }

            // A non-null generator makes the order repeatable for the same seed.
            return random is not null
                ? Shuffle(arraySequence, random)
                : Shuffle(arraySequence);
        }

        /// <summary>
        /// Shuffle via permutation.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="random"></param>
        /// <returns></returns>
        private static T[] Shuffle<T>(T[] items, Random random)
        {
            T[] itemsCopy = new T[items.Length];
            Array.Copy(items, itemsCopy, items.Length);

            // shuffle
            for (int i = itemsCopy.Length - 1; i > 0; i--)
            {
                // Uses the caller's generator without the lock. The caller owns that generator's
                // thread safety.
                int index = GetRandomInt(i + 1, random);
                Swap(itemsCopy, i, index);
            }

            return itemsCopy;
        }

        /// <summary>
        /// Random permutation deterministic for each cluster but selected pseudo-randomly
        /// </summary>
        /// <param name="max"></param>
        /// <returns></returns>
        private static int GetRandomInt(int max, Random random)
        {
            return random.Next(max);
        }

        /// <summary>
        /// Picks a key by its cumulative probability. Which key falls under a given draw depends on
        /// the dictionary's enumeration order.
        /// </summary>
        public static T PickRandom<T>(IDictionary<T, double> probabilities)
        {
            double r = GetRandomDouble();

            double sum = 0.0;
            foreach (var item in probabilities)
            {
                sum += item.Value;
                // The draw is in [0, 1). The first key whose running sum reaches it is returned.
                // With values 0.3 and 0.7, a draw of 0.5 returns the second key.
                if (sum >= r)
                {
                    return item.Key;
                }
            }

            // Reached when the values sum to less than the draw, for example when they total below
            // 1.
            throw new ArgumentException("probabilities cannot sum to a number greater than 1", "probabilities");
        }

        public static Random GenerateRandom(string accession, string sequence, int randomSeed)
        {
            // A seed of 0 means the result should not be repeatable, so a time-seeded generator is
            // returned.
            if (randomSeed == 0)
            {
                return new Random();
            }
            
            // Use deterministic seeding based on accession, sequence, and randomSeed
            int accessionHash = GetDeterministicHashCode(accession);
            int sequenceHash = GetDeterministicHashCode(sequence);
            
            // The same accession, sequence and seed always give the same generator. Changing any
            // one of them changes the seed.
            return new Random(CombineHashCodes(accessionHash, sequenceHash, randomSeed));
        }

        public static int GetDeterministicHashCode(string input)
        {
            // Overflow is expected to wrap around here instead of throwing.
            unchecked
            {
                int hash1 = (5381 << 16) + 5381;
                int hash2 = hash1;

                for (int i = 0; i < input.Length; i += 2)
                {
                    // Even-position characters feed hash1 and odd-position characters feed hash2.
                    // An empty string returns the value built from the start values alone.
                    hash1 = ((hash1 << 5) + hash1) ^ input[i];
                    // For odd lengths, the last character has no partner, so the loop exits before
                    // reading past the end.
                    if (i == input.Length - 1)
                        break;
                    hash2 = ((hash2 << 5) + hash2) ^ input[i + 1];
                }

                return hash1 + (hash2 * 1566083941);
            }
        }

        public static int CombineHashCodes(int h1, int h2)
        {
            unchecked
            {
                // This is h1 * 33 XOR h2, so the order of the arguments changes the result.
                return ((h1 << 5) + h1) ^ h2;
            }
        }

        public static int CombineHashCodes(int h1, int h2, int h3)
        {
            // The three values are folded left to right, so the argument order matters here too.
            return CombineHashCodes(CombineHashCodes(h1, h2), h3);
        }
    }
}
