// Stand-in for SciChart's small helpers (SciChart.Core.Extensions and the moving-average filter of
// SciChart.Charting.Model.Filters).
using System;
using System.Collections.Generic;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;

namespace SciChart.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>Runs the action on each item.</summary>
        public static void ForEachDo<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }

    public static class CollectionExtensions
    {
        /// <summary>Removes every item that matches.</summary>
        public static void RemoveWhere<T>(this ICollection<T> items, Func<T, bool> match)
        {
            foreach (var item in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(items, match)))
            {
                items.Remove(item);
            }
        }
    }

    public static class BrushExtensions
    {
        /// <summary>The colour of a solid brush (of the first stop of a gradient; transparent otherwise).</summary>
        public static Color ExtractColor(this Brush brush) => brush switch
        {
            SolidColorBrush solid => solid.Color,
            GradientBrush gradient when gradient.GradientStops.Count > 0 => gradient.GradientStops[0].Color,
            _ => Colors.Transparent
        };
    }

    public static class ComparableExtensions
    {
        public static double ToDouble(this IComparable value) => Convert.ToDouble(value);
    }
}

namespace SciChart.Charting.Model.Filters
{
    public static class FilterExtensions
    {
        /// <summary>A new series whose each Y is the mean of that point's Y and up to length − 1 points before it.</summary>
        public static XyDataSeries<TX, double> ToMovingAverage<TX, TY>(this XyDataSeries<TX, TY> series, int length)
            where TX : IComparable
            where TY : IComparable
        {
            var result = new XyDataSeries<TX, double>(series.Count) { SeriesName = series.SeriesName };
            double sum = 0;
            for (int i = 0; i < series.Count; i++)
            {
                sum += Convert.ToDouble(series.YValues[i]);
                if (i >= length)
                {
                    sum -= Convert.ToDouble(series.YValues[i - length]);
                }

                result.Append(series.XValues[i], sum / Math.Min(i + 1, length));
            }

            return result;
        }
    }
}
