// Stand-in for SciChart's renderable series, point markers and palette providers
// (SciChart.Charting.Visuals.RenderableSeries, .PointMarkers, .PaletteProviders): they keep their data series,
// axes and styling and answer data ranges from it, and draw nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }

        string XAxisId { get; set; }

        string YAxisId { get; set; }

        /// <summary>The surface's axis whose Id is XAxisId.</summary>
        IAxis XAxis { get; }

        /// <summary>The surface's axis whose Id is YAxisId.</summary>
        IAxis YAxis { get; }

        ISciChartSurface ParentSurface { get; set; }

        /// <summary>Min and max Y of the data within xRange.</summary>
        IRange GetYRange(IRange xRange);
    }

    /// <summary>How the gap between columns is measured.</summary>
    public enum SpacingMode
    {
        Absolute
    }

    public abstract class BaseRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(
            nameof(DataSeries), typeof(IDataSeries), typeof(BaseRenderableSeries),
            new PropertyMetadata(null, (d, e) =>
            {
                if (e.NewValue is IDataSeries data && ((BaseRenderableSeries)d)._parentSurface is { } surface)
                {
                    data.ParentSurface = surface;
                }
            }));

        public IDataSeries DataSeries
        {
            get => (IDataSeries)GetValue(DataSeriesProperty);
            set => SetValue(DataSeriesProperty, value);
        }

        public string XAxisId { get; set; } = AxisBase.DefaultAxisId;

        public string YAxisId { get; set; } = AxisBase.DefaultAxisId;

        public IAxis XAxis => ParentSurface?.XAxis is { } x && x.Id == XAxisId ? x : null;

        public IAxis YAxis
        {
            get
            {
                if (ParentSurface is null)
                {
                    return null;
                }

                foreach (var axis in ParentSurface.YAxes)
                {
                    if (axis.Id == YAxisId)
                    {
                        return axis;
                    }
                }

                return null;
            }
        }

        private ISciChartSurface _parentSurface;

        public ISciChartSurface ParentSurface
        {
            get => _parentSurface;
            set
            {
                _parentSurface = value;
                if (DataSeries is not null)
                {
                    DataSeries.ParentSurface = value;
                }
            }
        }

        public Color Stroke { get; set; }

        public IRange GetYRange(IRange xRange) => DataSeries?.GetWindowedYRange(xRange) ?? new DoubleRange();
    }

    /// <summary>Columns stacked with the others of the same StackedGroupId.</summary>
    public class StackedColumnRenderableSeries : BaseRenderableSeries
    {
        public double DataPointWidth { get; set; }

        public Brush Fill { get; set; }

        public bool ShowLabel { get; set; }

        public double Spacing { get; set; }

        public SpacingMode SpacingMode { get; set; }

        public string StackedGroupId { get; set; }
    }

    /// <summary>The series kinds a series view model stands for (see SeriesBinding); they keep the state the view model gives them.</summary>
    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }

    public class XyScatterRenderableSeries : BaseRenderableSeries
    {
    }

    public class FastMountainRenderableSeries : BaseRenderableSeries
    {
    }

    public class FastColumnRenderableSeries : BaseRenderableSeries
    {
    }

    public class FastImpulseRenderableSeries : BaseRenderableSeries
    {
    }

    public class FastErrorBarsRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>A heatmap of a uniform heatmap data series, coloured by ColorMap.</summary>
    public class FastUniformHeatmapRenderableSeries : BaseRenderableSeries
    {
        public static readonly DependencyProperty ColorMapProperty = DependencyProperty.Register(
            nameof(ColorMap), typeof(HeatmapColorPalette), typeof(FastUniformHeatmapRenderableSeries), new PropertyMetadata(null));

        public HeatmapColorPalette ColorMap
        {
            get => (HeatmapColorPalette)GetValue(ColorMapProperty);
            set => SetValue(ColorMapProperty, value);
        }
    }

    /// <summary>Maps heatmap values between Minimum and Maximum onto the gradient stops.</summary>
    public class HeatmapColorPalette
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public int Precision { get; set; }

        public ObservableCollection<GradientStop> GradientStops { get; set; } = new ObservableCollection<GradientStop>();
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    public interface IPointMarker
    {
        double Width { get; set; }

        double Height { get; set; }

        Color Fill { get; set; }

        Color Stroke { get; set; }
    }

    public abstract class BasePointMarker : FrameworkElement, IPointMarker
    {
        public Color Fill { get; set; }

        public Color Stroke { get; set; }

        public bool AntiAliasing { get; set; }
    }

    public class EllipsePointMarker : BasePointMarker
    {
    }

    public class TrianglePointMarker : BasePointMarker
    {
    }

    public class CrossPointMarker : BasePointMarker
    {
    }
}

namespace SciChart.Charting.Visuals.PaletteProviders
{
    /// <summary>Colours that override a series' own for one point.</summary>
    public struct PointPaletteInfo
    {
        public Color Fill { get; set; }

        public Color Stroke { get; set; }
    }

    /// <summary>Overrides colours point by point.</summary>
    public interface IPaletteProvider
    {
        void OnBeginSeriesDraw(SciChart.Charting.Visuals.RenderableSeries.IRenderableSeries series);
    }

    /// <summary>Overrides point-marker colours point by point.</summary>
    public interface IPointMarkerPaletteProvider : IPaletteProvider
    {
        PointPaletteInfo? OverridePointMarker(SciChart.Charting.Visuals.RenderableSeries.IRenderableSeries series, int index, IPointMetadata metadata);
    }
}
