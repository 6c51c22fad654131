// Stand-in for SciChart's axes (SciChart.Charting.Visuals.Axes, label and tick providers, coordinate calculators):
// WPF Controls that keep their visible range, limit, padding and settings, map pixels to data linearly over the
// surface's size, and draw nothing.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Data.Model;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>Whether an axis refits itself to its data.</summary>
    public enum AutoRange
    {
        /// <summary>
        /// Only Never and Always exist here; SciChart's AutoRange also has Once, which fits the
        /// range a single time.
        /// </summary>
        Never,
        Always
    }

    /// <summary>The side of the chart an axis sits on.</summary>
    public enum AxisAlignment
    {
        /// <summary>
        /// Only Bottom exists here; SciChart's AxisAlignment also has Left, Right, Top and Default.
        /// </summary>
        Bottom
    }

    /// <summary>How tick labels show powers of ten.</summary>
    public enum ScientificNotation
    {
        /// <summary>
        /// Only Normal exists here; SciChart's ScientificNotation also has None, E and
        /// LogarithmicBase.
        /// </summary>
        Normal
    }

    /// <summary>What a tick provider reads from its axis.</summary>
    public interface IAxisParams
    {
        IRange VisibleRange { get; set; }
    }

    public interface IAxis : IAxisParams
    {
        string Id { get; set; }

        /// <summary>True for the surface's X axis.</summary>
        bool IsXAxis { get; set; }

        IRange VisibleRangeLimit { get; set; }

        IRange<double> GrowBy { get; set; }

        AutoRange AutoRange { get; set; }

        bool DrawMajorBands { get; set; }

        bool DrawMajorGridLines { get; set; }

        object DataContext { get; set; }

        ISciChartSurface ParentSurface { get; set; }

        /// <summary>The range of the data of the series drawn against this axis, padded by GrowBy.</summary>
        IRange GetMaximumRange();

        ICoordinateCalculator<double> GetCurrentCoordinateCalculator();

        /// <summary>Moves the visible range to the target (at once: nothing is drawn to animate).</summary>
        void AnimateVisibleRangeTo(IRange range, TimeSpan duration, Action onCompleted = null);
    }

    public class AxisCollection : ObservableCollection<IAxis>
    {
        /// <summary>The axis with the default Id, else the first one (null when empty).</summary>
        public IAxis Default => this.FirstOrDefault(a => a.Id == AxisBase.DefaultAxisId) ?? this.FirstOrDefault();
    }

    public abstract class AxisBase : Control, IAxis
    {
        public const string DefaultAxisId = "DefaultAxisId";

        public static readonly DependencyProperty IdProperty = DependencyProperty.Register(
            nameof(Id), typeof(string), typeof(AxisBase), new PropertyMetadata(DefaultAxisId));

        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            nameof(VisibleRange), typeof(IRange), typeof(AxisBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty VisibleRangeLimitProperty = DependencyProperty.Register(
            nameof(VisibleRangeLimit), typeof(IRange), typeof(AxisBase), new PropertyMetadata(null));

        public static readonly DependencyProperty GrowByProperty = DependencyProperty.Register(
            nameof(GrowBy), typeof(IRange<double>), typeof(AxisBase), new PropertyMetadata(null));

        public static readonly DependencyProperty AutoRangeProperty = DependencyProperty.Register(
            nameof(AutoRange), typeof(AutoRange), typeof(AxisBase), new PropertyMetadata(AutoRange.Never));

        public static readonly DependencyProperty AxisTitleProperty = DependencyProperty.Register(
            nameof(AxisTitle), typeof(string), typeof(AxisBase), new PropertyMetadata(null));

        public static readonly DependencyProperty DrawMajorBandsProperty = DependencyProperty.Register(
            nameof(DrawMajorBands), typeof(bool), typeof(AxisBase), new PropertyMetadata(false));

        public static readonly DependencyProperty DrawMajorGridLinesProperty = DependencyProperty.Register(
            nameof(DrawMajorGridLines), typeof(bool), typeof(AxisBase), new PropertyMetadata(true));

        public static readonly DependencyProperty LabelProviderProperty = DependencyProperty.Register(
            nameof(LabelProvider), typeof(LabelProviderBase), typeof(AxisBase), new PropertyMetadata(null));

        public string Id
        {
            get => (string)GetValue(IdProperty);
            set => SetValue(IdProperty, value);
        }

        public bool IsXAxis { get; set; }

        public IRange VisibleRange
        {
            get => (IRange)GetValue(VisibleRangeProperty);
            set => SetValue(VisibleRangeProperty, value);
        }

        public IRange VisibleRangeLimit
        {
            get => (IRange)GetValue(VisibleRangeLimitProperty);
            set => SetValue(VisibleRangeLimitProperty, value);
        }

        public IRange<double> GrowBy
        {
            get => (IRange<double>)GetValue(GrowByProperty);
            set => SetValue(GrowByProperty, value);
        }

        public AutoRange AutoRange
        {
            get => (AutoRange)GetValue(AutoRangeProperty);
            set => SetValue(AutoRangeProperty, value);
        }

        public string AxisTitle
        {
            get => (string)GetValue(AxisTitleProperty);
            set => SetValue(AxisTitleProperty, value);
        }

        public bool DrawMajorBands
        {
            get => (bool)GetValue(DrawMajorBandsProperty);
            set => SetValue(DrawMajorBandsProperty, value);
        }

        public bool DrawMajorGridLines
        {
            get => (bool)GetValue(DrawMajorGridLinesProperty);
            set => SetValue(DrawMajorGridLinesProperty, value);
        }

        /// <summary>Turns this axis's values into its label text.</summary>
        public LabelProviderBase LabelProvider
        {
            get => (LabelProviderBase)GetValue(LabelProviderProperty);
            set => SetValue(LabelProviderProperty, value);
        }

        public ISciChartSurface ParentSurface { get; set; }

        public IRange GetMaximumRange()
        {
            IRange range = new DoubleRange();
            foreach (var series in ParentSurface?.RenderableSeries ?? Enumerable.Empty<RenderableSeries.IRenderableSeries>())
            {
                var data = series.DataSeries;
                if (data is null || !data.HasValues || (IsXAxis ? series.XAxisId : series.YAxisId) != Id)
                {
                    continue;
                }

                range = IsXAxis
                    ? range.Union(new DoubleRange(Convert.ToDouble(data.XMin), Convert.ToDouble(data.XMax)))
                    : range.Union(new DoubleRange(Convert.ToDouble(data.YMin), Convert.ToDouble(data.YMax)));
            }

            return GrowBy is not null && range.IsDefined ? range.GrowBy(GrowBy.Min, GrowBy.Max) : range;
        }

        public ICoordinateCalculator<double> GetCurrentCoordinateCalculator()
        {
            IRange range = VisibleRange is not null && VisibleRange.IsDefined ? VisibleRange : GetMaximumRange();
            double size = ParentSurface is FrameworkElement surface ? (IsXAxis ? surface.ActualWidth : surface.ActualHeight) : 0;
            return new LinearCoordinateCalculator(range.Min, range.Max, size, !IsXAxis);
        }

        public void AnimateVisibleRangeTo(IRange range, TimeSpan duration, Action onCompleted = null)
        {
            VisibleRange = range;
            onCompleted?.Invoke();
        }
    }

    /// <summary>A numeric axis.</summary>
    public class NumericAxis : AxisBase
    {
    }

    /// <summary>An axis that places points by index rather than by value.</summary>
    public class CategoryNumericAxis : AxisBase
    {
    }
}

namespace SciChart.Charting.Numerics.CoordinateCalculators
{
    /// <summary>Converts between pixels and data values on one axis.</summary>
    public interface ICoordinateCalculator<T>
    {
        T GetDataValue(double pixelCoordinate);
    }

    /// <summary>Linear map of [min, max] onto [0, size] pixels (upward for a Y axis).</summary>
    internal class LinearCoordinateCalculator : ICoordinateCalculator<double>
    {
        private readonly double _min;
        private readonly double _max;
        private readonly double _size;
        private readonly bool _flip;

        public LinearCoordinateCalculator(double min, double max, double size, bool flip)
        {
            _min = min;
            _max = max;
            _size = size;
            _flip = flip;
        }

        public double GetDataValue(double pixelCoordinate)
        {
            if (_size <= 0)
            {
                return _min;
            }

            double fraction = pixelCoordinate / _size;
            if (_flip)
            {
                fraction = 1 - fraction;
            }

            return _min + fraction * (_max - _min);
        }
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    /// <summary>Turns axis values into tick and cursor label text.</summary>
    public abstract class LabelProviderBase
    {
        public virtual string FormatLabel(IComparable dataValue) => dataValue?.ToString();

        public virtual string FormatCursorLabel(IComparable dataValue) => FormatLabel(dataValue);
    }
}

namespace SciChart.Charting.Numerics.TickProviders
{
    /// <summary>Places an axis's ticks: ten even steps over the visible range, no minor ticks.</summary>
    public class NumericTickProvider
    {
        public virtual double[] GetMajorTicks(IAxisParams axis)
        {
            var range = axis.VisibleRange;
            if (range is null || !range.IsDefined)
            {
                return Array.Empty<double>();
            }

            // Gives eleven evenly spaced values a tenth of the range apart, whatever the axis's
            // settings: a visible range of 0 to 50 gives 0, 5, 10 and so on up to 50. SciChart's
            // NumericTickProvider instead steps by the axis's major delta.
            return Enumerable.Range(0, 11).Select(i => range.Min + i * range.Diff / 10).ToArray();
        }

        /// <summary>
        /// Always empty here, whereas SciChart's NumericTickProvider places minor ticks at the
        /// axis's minor delta.
        /// </summary>
        public virtual double[] GetMinorTicks(IAxisParams axis) => Array.Empty<double>();
    }
}
