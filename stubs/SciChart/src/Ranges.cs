// Stand-in for SciChart's ranges (SciChart.Data.Model): an undefined-aware double range that keeps its
// Min and Max and does the union and grow-by arithmetic the program reads back.
using System;

namespace SciChart.Data.Model
{
    /// <summary>How a surface refits its axes after its data changed.</summary>
    public enum RangeMode
    {
        None,
        ZoomToFit
    }

    public interface IRange
    {
        double Min { get; }

        double Max { get; }

        /// <summary>Max minus Min.</summary>
        double Diff { get; }

        /// <summary>Both ends are numbers and Min is not above Max.</summary>
        bool IsDefined { get; }

        /// <summary>The smallest range covering this one and the other; an undefined side is ignored.</summary>
        IRange Union(IRange range);

        /// <summary>Pads the range by fractions of its span: 0–100 grown by 0.1 and 0.2 gives −10 to 120.</summary>
        IRange GrowBy(double minFraction, double maxFraction);
    }

    public interface IRange<T> : IRange where T : IComparable
    {
        new T Min { get; set; }

        new T Max { get; set; }

        new IRange<T> GrowBy(double minFraction, double maxFraction);
    }

    public class DoubleRange : IRange<double>
    {
        /// <summary>An undefined range (both ends NaN).</summary>
        public DoubleRange() : this(double.NaN, double.NaN)
        {
        }

        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public static DoubleRange UndefinedRange => new DoubleRange();

        public double Min { get; set; }

        public double Max { get; set; }

        public double Diff => Max - Min;

        public bool IsDefined => !double.IsNaN(Min) && !double.IsNaN(Max) && !double.IsInfinity(Min) && !double.IsInfinity(Max) && Min <= Max;

        public IRange Union(IRange range)
        {
            if (range is null || !range.IsDefined)
            {
                return new DoubleRange(Min, Max);
            }

            if (!IsDefined)
            {
                return new DoubleRange(range.Min, range.Max);
            }

            return new DoubleRange(Math.Min(Min, range.Min), Math.Max(Max, range.Max));
        }

        public IRange<double> GrowBy(double minFraction, double maxFraction)
        {
            double diff = Diff;
            return new DoubleRange(Min - diff * minFraction, Max + diff * maxFraction);
        }

        IRange IRange.GrowBy(double minFraction, double maxFraction) => GrowBy(minFraction, maxFraction);

        public override string ToString() => $"{Min}, {Max}";
    }
}
