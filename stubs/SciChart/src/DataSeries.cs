// Stand-in for SciChart's data series (SciChart.Charting.Model.DataSeries): in-memory X/Y(/Z) columns that keep
// what is appended and answer count, extremes, windowed ranges and index ranges from it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Visuals;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>Per-point data attached to an appended point.</summary>
    public interface IPointMetadata
    {
        bool IsSelected { get; set; }
    }

    /// <summary>How an X value between two points is rounded to an index.</summary>
    public enum SearchMode
    {
        RoundDown,
        RoundUp
    }

    public interface IDataSeries
    {
        string SeriesName { get; set; }

        int Count { get; }

        bool HasValues { get; }

        IList XValues { get; }

        IList YValues { get; }

        IComparable XMin { get; }

        IComparable XMax { get; }

        IComparable YMin { get; }

        IComparable YMax { get; }

        /// <summary>The surface a series drawing this data sits on, if any.</summary>
        ISciChartSurface ParentSurface { get; set; }

        void Clear();

        IDisposable SuspendUpdates();

        void InvalidateParentSurface(RangeMode rangeMode, bool hasDataSeriesChanged = false);

        /// <summary>Min and max Y of the points whose X lies in xRange (undefined when none does).</summary>
        IRange GetWindowedYRange(IRange xRange);

        /// <summary>The first and last index whose X lies in xRange, rounded outward by the search modes.</summary>
        IndexRange GetIndicesRange(IRange xRange, SearchMode downSearchMode, SearchMode upSearchMode);
    }

    /// <summary>A first and last index into a data series.</summary>
    public class IndexRange
    {
        public IndexRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; }

        public int Max { get; }
    }

    /// <summary>Column store behind the X/Y series: values, metadata, extremes and range queries.</summary>
    public abstract class DataSeriesBase<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        protected DataSeriesBase(int capacity)
        {
            XValues = new List<TX>(capacity);
            YValues = new List<TY>(capacity);
            Metadata = new List<IPointMetadata>(capacity);
        }

        public string SeriesName { get; set; }

        public List<TX> XValues { get; }

        public List<TY> YValues { get; }

        public List<IPointMetadata> Metadata { get; }

        IList IDataSeries.XValues => XValues;

        IList IDataSeries.YValues => YValues;

        public int Count => XValues.Count;

        public bool HasValues => Count > 0;

        public IComparable XMin => Count == 0 ? null : XValues.Min();

        public IComparable XMax => Count == 0 ? null : XValues.Max();

        public IComparable YMin => Count == 0 ? null : YValues.Min();

        public IComparable YMax => Count == 0 ? null : YValues.Max();

        public ISciChartSurface ParentSurface { get; set; }

        public virtual void Clear()
        {
            XValues.Clear();
            YValues.Clear();
            Metadata.Clear();
        }

        /// <summary>Empties the series; with releaseMemory its storage is given back too.</summary>
        public void Clear(bool releaseMemory)
        {
            Clear();
            if (releaseMemory)
            {
                XValues.TrimExcess();
                YValues.TrimExcess();
                Metadata.TrimExcess();
            }
        }

        /// <summary>A scope for a batch of changes: nothing is drawn, so there is no redraw to hold back.</summary>
        public IDisposable SuspendUpdates() => new Scope();

        public void InvalidateParentSurface(RangeMode rangeMode, bool hasDataSeriesChanged = false)
        {
            if (rangeMode == RangeMode.ZoomToFit)
            {
                ParentSurface?.ZoomExtents();
            }
        }

        public IRange GetWindowedYRange(IRange xRange)
        {
            var range = new DoubleRange();
            for (int i = 0; i < Count; i++)
            {
                double x = Convert.ToDouble(XValues[i]);
                if (x >= xRange.Min && x <= xRange.Max)
                {
                    double y = Convert.ToDouble(YValues[i]);
                    range = range.IsDefined ? new DoubleRange(Math.Min(range.Min, y), Math.Max(range.Max, y)) : new DoubleRange(y, y);
                }
            }

            return range;
        }

        public IndexRange GetIndicesRange(IRange xRange, SearchMode downSearchMode, SearchMode upSearchMode)
        {
            int first = FindIndex(xRange.Min, downSearchMode);
            int last = FindIndex(xRange.Max, upSearchMode);
            return new IndexRange(first, last);
        }

        /// <summary>Index of x in the (sorted) X values; between two points RoundDown takes the lower one, RoundUp the upper.</summary>
        private int FindIndex(double x, SearchMode searchMode)
        {
            if (Count == 0)
            {
                return -1;
            }

            int lower = -1;
            for (int i = 0; i < Count && Convert.ToDouble(XValues[i]) <= x; i++)
            {
                lower = i;
            }

            if (lower >= 0 && Convert.ToDouble(XValues[lower]) == x)
            {
                return lower;
            }

            int index = searchMode == SearchMode.RoundDown ? lower : lower + 1;
            return Math.Clamp(index, 0, Count - 1);
        }

        protected void AppendPoint(TX x, TY y, IPointMetadata metadata)
        {
            XValues.Add(x);
            YValues.Add(y);
            Metadata.Add(metadata);
        }

        private sealed class Scope : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    public class XyDataSeries<TX, TY> : DataSeriesBase<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        public XyDataSeries() : this(0)
        {
        }

        public XyDataSeries(int capacity) : base(capacity)
        {
        }

        public void Append(TX x, TY y) => AppendPoint(x, y, null);

        public void Append(TX x, TY y, IPointMetadata metadata) => AppendPoint(x, y, metadata);

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            foreach (var (xValue, yValue) in x.Zip(y))
            {
                AppendPoint(xValue, yValue, null);
            }
        }

        /// <summary>Replaces the Y value at index.</summary>
        public void Update(int index, TY y) => YValues[index] = y;
    }

    /// <summary>An X/Y series whose X and Y share one type.</summary>
    public class XyDataSeries<T> : XyDataSeries<T, T>
        where T : IComparable
    {
        public XyDataSeries()
        {
        }

        public XyDataSeries(int capacity) : base(capacity)
        {
        }
    }

    /// <summary>X/Y points with a Z value each.</summary>
    public class XyzDataSeries<TX, TY, TZ> : DataSeriesBase<TX, TY>
        where TX : IComparable
        where TY : IComparable
        where TZ : IComparable
    {
        public XyzDataSeries() : base(0)
        {
        }

        public List<TZ> ZValues { get; } = new List<TZ>();

        public void Append(TX x, TY y, TZ z)
        {
            AppendPoint(x, y, null);
            ZValues.Add(z);
        }

        public override void Clear()
        {
            base.Clear();
            ZValues.Clear();
        }
    }

    /// <summary>X/Y points with a high and a low value each (error bars).</summary>
    public class HlcDataSeries<TX, TY> : DataSeriesBase<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        public HlcDataSeries() : base(0)
        {
        }

        public List<TY> HighValues { get; } = new List<TY>();

        public List<TY> LowValues { get; } = new List<TY>();

        /// <summary>Appends points in the order x, y, high, low.</summary>
        public void Append(IEnumerable<TX> x, IEnumerable<TY> y, IEnumerable<TY> high, IEnumerable<TY> low)
        {
            using var xs = x.GetEnumerator();
            using var ys = y.GetEnumerator();
            using var highs = high.GetEnumerator();
            using var lows = low.GetEnumerator();
            while (xs.MoveNext() && ys.MoveNext() && highs.MoveNext() && lows.MoveNext())
            {
                AppendPoint(xs.Current, ys.Current, null);
                HighValues.Add(highs.Current);
                LowValues.Add(lows.Current);
            }
        }

        public override void Clear()
        {
            base.Clear();
            HighValues.Clear();
            LowValues.Clear();
        }
    }
}
