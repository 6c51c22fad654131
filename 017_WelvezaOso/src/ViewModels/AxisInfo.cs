/*
 * Describes an axis by its minimum, maximum and step, where the step can be derived from a bucket
 * count.
 */
namespace Welveza.Oso.ViewModels
{
    public record AxisInfo(float Minimum, float Maximum, float Step)
    {
        /// <summary>
        /// The span is divided in double and only then cast, e.g. 0 to 10 with 4 buckets gives a
        /// step of 2.5.
        /// </summary>
        public AxisInfo(double minimum, double maximum, int bucketCount)
            : this((float)minimum, (float)maximum, (float)((maximum - minimum) / bucketCount)) { }

        public AxisInfo(float minimum, float maximum, int bucketCount)
            : this(minimum, maximum, (maximum - minimum) / bucketCount) { }
    }
}
