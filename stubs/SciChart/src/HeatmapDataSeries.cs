// Stand-in for SciChart's uniform heatmap data series (SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries):
// a Z grid indexed [y, x] on evenly spaced X and Y cells; as a data series of a heatmap renderable series it answers
// its cell extents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Visuals;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries
{
    public interface IHeatmapDataSeries
    {
        /// <summary>The X of each column's cell start.</summary>
        IList XValues { get; }

        /// <summary>The Y of each row's cell start.</summary>
        IList YValues { get; }

        IComparable XMin { get; }

        IComparable XMax { get; }

        IComparable YMin { get; }

        IComparable YMax { get; }

        IComparable GetZValue(int yIndex, int xIndex);

        void InvalidateParentSurface(RangeMode rangeMode, bool hasDataSeriesChanged = false);
    }

    public class UniformHeatmapDataSeries<TX, TY, TZ> : IHeatmapDataSeries, IDataSeries
        where TX : IComparable
        where TY : IComparable
        where TZ : IComparable
    {
        private readonly TZ[,] _zValues;
        private readonly double _xStart;
        private readonly double _xStep;
        private readonly double _yStart;
        private readonly double _yStep;

        /// <param name="zValues">Cells indexed [y, x].</param>
        public UniformHeatmapDataSeries(TZ[,] zValues, TX xStart, TX xStep, TY yStart, TY yStep)
        {
            _zValues = zValues;
            _xStart = Convert.ToDouble(xStart);
            _xStep = Convert.ToDouble(xStep);
            _yStart = Convert.ToDouble(yStart);
            _yStep = Convert.ToDouble(yStep);
        }

        private int XCount => _zValues.GetLength(1);

        private int YCount => _zValues.GetLength(0);

        public IList XValues => Enumerable.Range(0, XCount).Select(i => (TX)Convert.ChangeType(_xStart + i * _xStep, typeof(TX))).ToList();

        public IList YValues => Enumerable.Range(0, YCount).Select(i => (TY)Convert.ChangeType(_yStart + i * _yStep, typeof(TY))).ToList();

        /// <summary>The lower edge of the first column.</summary>
        public IComparable XMin => _xStart;

        /// <summary>The upper edge of the last column.</summary>
        public IComparable XMax => _xStart + XCount * _xStep;

        public IComparable YMin => _yStart;

        public IComparable YMax => _yStart + YCount * _yStep;

        /// <summary>The surface a series drawing this data sits on, if any.</summary>
        public ISciChartSurface ParentSurface { get; set; }

        public string SeriesName { get; set; }

        /// <summary>The number of cells.</summary>
        public int Count => _zValues.Length;

        public bool HasValues => Count > 0;

        public IComparable GetZValue(int yIndex, int xIndex) => _zValues[yIndex, xIndex];

        /// <summary>Sets every cell to the default value.</summary>
        public void Clear() => Array.Clear(_zValues);

        /// <summary>A scope for a batch of changes: nothing is drawn, so there is no redraw to hold back.</summary>
        public IDisposable SuspendUpdates() => new Scope();

        /// <summary>The rows' Y extent when any column lies in xRange (undefined otherwise).</summary>
        public IRange GetWindowedYRange(IRange xRange) => HasValues && xRange.Min <= (double)XMax && xRange.Max >= _xStart
            ? new DoubleRange(_yStart, (double)YMax)
            : new DoubleRange();

        /// <summary>The first and last column whose cell holds the ends of xRange, rounded by the search modes.</summary>
        public IndexRange GetIndicesRange(IRange xRange, SearchMode downSearchMode, SearchMode upSearchMode)
        {
            int Column(double x, SearchMode mode)
            {
                double cell = (x - _xStart) / _xStep;
                return Math.Clamp((int)(mode == SearchMode.RoundDown ? Math.Floor(cell) : Math.Ceiling(cell)), 0, XCount - 1);
            }

            return new IndexRange(Column(xRange.Min, downSearchMode), Column(xRange.Max, upSearchMode));
        }

        public void InvalidateParentSurface(RangeMode rangeMode, bool hasDataSeriesChanged = false)
        {
            if (rangeMode == RangeMode.ZoomToFit)
            {
                ParentSurface?.ZoomExtents();
            }
        }

        private sealed class Scope : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
