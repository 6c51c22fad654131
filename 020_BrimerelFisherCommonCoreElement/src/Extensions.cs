/*
 * Binary-search helpers over a double array expected to be sorted ascending: FirstAfter returns
 * the first index whose value is at least the target, and Nearest compares that entry with its
 * left neighbour to return the closest index. Both give -1 for a null or empty array.
 */
using System;

namespace BrimerelFisher.CommonCore.Element
{
    public static class Extensions
    {
        public static int Nearest(this double[] data, double find)
        {
            if (data == null)
            {
                return -1;
            }

            var length = data.Length;
            if (length == 0)
            {
                return -1;
            }

            var right = data.FirstAfter(find);

            if (right >= 0)
            {
                if (right == 0 || length == 1)
                {
                    return 0;
                }

                var left = right - 1;
                // Ties go right: {1,3,5} with find 4 returns 2.
                if (Math.Abs(data[left] - find) < Math.Abs(data[right] - find))
                {
                    return left;
                }
            }
            else
            {
                return length - 1;
            }

            return right;
        }

        public static int FirstAfter(this double[] data, double start)
        {
            if (data == null)
            {
                return -1;
            }

            var length = data.Length;
            if (length == 0)
            {
                return -1;
            }

            if (data[0] >= start)
            {
                return 0;
            }

            var left = 0;
            var right = length - 1;
            if (data[right] < start)
            {
                return -1;
            }

            // Keeps data[left] < start <= data[right] and halves the gap until the two are
            // adjacent; {1,3,5} with start 4 moves left to 1 and returns 2.
            do
            {
                var mid = (right + left) / 2;
                if (data[mid] < start)
                {
                    left = mid;
                }
                else
                {
                    right = mid;
                }
            } while (right > left + 1);

            return right;
        }
    }

}
