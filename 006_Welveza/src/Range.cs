namespace Welveza
{
    public partial struct Range<T>
        where T: IComparable<T>
    {
        /// <summary>
        /// Minimum and Maximum are stored as given and never reordered, so a reversed pair gives a
        /// range that IsValid rejects.
        /// </summary>
        public Range(T min, T max)
        {
            Minimum = min;
            Maximum = max;
        }

        public T Minimum { get; set; }
        public T Maximum { get; set; }

        public override string ToString()
        {
            return string.Format("[{0} - {1}]", Minimum, Maximum);
        }

        /// <summary>
        /// Is the minimum value less than or equal to the maximum value
        /// </summary>
        public bool IsValid()
        {
            // Equal bounds count as valid, so a single-point range such as [5 - 5] passes.
            return Minimum.CompareTo(Maximum) <= 0;
        }

        /// <summary>
        /// Are the minimum and maximum values contained in the range
        /// </summary>
        public bool IsInsideRange(Range<T> range)
        {
            // Both this range and the candidate must be valid, so a reversed range is never inside
            // anything, even itself.
            return IsValid() && range.IsValid() && range.ContainsValue(Minimum) && range.ContainsValue(Maximum);
        }

        /// <summary>
        /// Is the value between the minimum and maximum values
        /// </summary>
        public bool ContainsValue(T value)
        {
            // Both bounds are inclusive, so a range contains its own ends.
            return Minimum.CompareTo(value) <= 0 && value.CompareTo(Maximum) <= 0;
        }

        /// <summary>
        /// Contains the candidate range
        /// </summary>
        public bool ContainsRange(Range<T> range)
        {
            // ContainsValue is inclusive, so touching ranges count as contained.
            return IsValid() && range.IsValid() && ContainsValue(range.Minimum) && ContainsValue(range.Maximum);
        }
    }
}
