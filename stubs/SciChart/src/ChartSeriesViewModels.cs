// Stand-in for SciChart's MVVM view models (SciChart.Charting.Model.ChartSeries): plain property holders with
// change notification for series, annotations and axes; they keep what is set and draw nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>Any chart-element view model.</summary>
    public interface ISciChartElementViewModel : INotifyPropertyChanged
    {
    }

    /// <summary>Property storage with change notification, shared by the view models below.</summary>
    public abstract class ChartViewModelBase : ISciChartElementViewModel
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T Get<T>(T defaultValue = default, [CallerMemberName] string name = null)
            => _values.TryGetValue(name, out var value) ? (T)value : defaultValue;

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            if (_values.TryGetValue(name, out var old) && Equals(old, value))
            {
                return;
            }

            _values[name] = value;
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public interface IRenderableSeriesViewModel : ISciChartElementViewModel
    {
        IDataSeries DataSeries { get; set; }

        Color Stroke { get; set; }

        int StrokeThickness { get; set; }

        bool IsVisible { get; set; }

        string XAxisId { get; set; }

        string YAxisId { get; set; }
    }

    public abstract class BaseRenderableSeriesViewModel : ChartViewModelBase, IRenderableSeriesViewModel
    {
        public IDataSeries DataSeries { get => Get<IDataSeries>(); set => Set(value); }

        public Color Stroke { get => Get<Color>(); set => Set(value); }

        public int StrokeThickness { get => Get(1); set => Set(value); }

        public bool IsVisible { get => Get(true); set => Set(value); }

        public string XAxisId { get => Get(AxisBase.DefaultAxisId); set => Set(value); }

        public string YAxisId { get => Get(AxisBase.DefaultAxisId); set => Set(value); }

        public IPointMarker PointMarker { get => Get<IPointMarker>(); set => Set(value); }

        public IPaletteProvider PaletteProvider { get => Get<IPaletteProvider>(); set => Set(value); }

        public IPointMarker SelectedPointMarker { get => Get<IPointMarker>(); set => Set(value); }

        public double Opacity { get => Get(1.0); set => Set(value); }

        public bool AntiAliasing { get => Get<bool>(); set => Set(value); }

        public bool IsSelected { get => Get<bool>(); set => Set(value); }

        /// <summary>Any object the caller attaches to the series.</summary>
        public object Tag { get => Get<object>(); set => Set(value); }
    }

    public class LineRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        public double[] StrokeDashArray { get => Get<double[]>(); set => Set(value); }
    }

    public class XyScatterRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }

    public class MountainRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        public Brush Fill { get => Get<Brush>(); set => Set(value); }

        public double ZeroLineY { get => Get<double>(); set => Set(value); }
    }

    public class ColumnRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        public double DataPointWidth { get => Get<double>(); set => Set(value); }
    }

    public class ImpulseRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }

    public class ErrorBarsRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }

    public interface IAnnotationViewModel : ISciChartElementViewModel
    {
        IComparable X1 { get; set; }

        IComparable X2 { get; set; }

        IComparable Y1 { get; set; }

        IComparable Y2 { get; set; }

        bool IsEditable { get; set; }

        bool IsHidden { get; set; }

        string XAxisId { get; set; }

        string YAxisId { get; set; }
    }

    public abstract class BaseAnnotationViewModel : ChartViewModelBase, IAnnotationViewModel
    {
        public IComparable X1 { get => Get<IComparable>(); set => Set(value); }

        public IComparable X2 { get => Get<IComparable>(); set => Set(value); }

        public IComparable Y1 { get => Get<IComparable>(); set => Set(value); }

        public IComparable Y2 { get => Get<IComparable>(); set => Set(value); }

        public bool IsEditable { get => Get<bool>(); set => Set(value); }

        public bool IsHidden { get => Get<bool>(); set => Set(value); }

        public string XAxisId { get => Get(AxisBase.DefaultAxisId); set => Set(value); }

        public string YAxisId { get => Get(AxisBase.DefaultAxisId); set => Set(value); }

        public Color Stroke { get => Get<Color>(); set => Set(value); }

        public double StrokeThickness { get => Get(1.0); set => Set(value); }

        public Brush Foreground { get => Get<Brush>(); set => Set(value); }

        public Brush Background { get => Get<Brush>(); set => Set(value); }

        public AnnotationCoordinateMode CoordinateMode { get => Get<AnnotationCoordinateMode>(); set => Set(value); }

        public AnnotationCanvas AnnotationCanvas { get => Get<AnnotationCanvas>(); set => Set(value); }
    }

    public class BoxAnnotationViewModel : BaseAnnotationViewModel
    {
    }

    public class TextAnnotationViewModel : BaseAnnotationViewModel
    {
        public string Text { get => Get<string>(); set => Set(value); }

        public double FontSize { get => Get(12.0); set => Set(value); }

        public HorizontalAnchorPoint HorizontalAnchorPoint { get => Get<HorizontalAnchorPoint>(); set => Set(value); }

        public VerticalAnchorPoint VerticalAnchorPoint { get => Get<VerticalAnchorPoint>(); set => Set(value); }
    }

    public class LineAnnotationViewModel : BaseAnnotationViewModel
    {
    }

    public class LineArrowAnnotationViewModel : BaseAnnotationViewModel
    {
    }

    public class VerticalLineAnnotationViewModel : BaseAnnotationViewModel
    {
        public bool ShowLabel { get => Get<bool>(); set => Set(value); }

        public object LabelValue { get => Get<object>(); set => Set(value); }

        public object Tooltip { get => Get<object>(); set => Set(value); }
    }

    public class NumericAxisViewModel : ChartViewModelBase
    {
        public string Id { get => Get(AxisBase.DefaultAxisId); set => Set(value); }

        public IRange VisibleRange { get => Get<IRange>(); set => Set(value); }

        public IRange<double> GrowBy { get => Get<IRange<double>>(); set => Set(value); }

        public AutoRange AutoRange { get => Get<AutoRange>(); set => Set(value); }

        public string AxisTitle { get => Get<string>(); set => Set(value); }

        public AxisAlignment AxisAlignment { get => Get<AxisAlignment>(); set => Set(value); }

        public bool DrawMajorBands { get => Get<bool>(); set => Set(value); }

        public bool DrawMajorGridLines { get => Get(true); set => Set(value); }

        public bool DrawMinorGridLines { get => Get(true); set => Set(value); }

        public bool DrawMinorTicks { get => Get(true); set => Set(value); }

        public ScientificNotation ScientificNotation { get => Get<ScientificNotation>(); set => Set(value); }

        /// <summary>Format string of the tick labels.</summary>
        public string TextFormatting { get => Get<string>(); set => Set(value); }

        public double FontSize { get => Get(12.0); set => Set(value); }

        public double TitleFontSize { get => Get(12.0); set => Set(value); }

        public Visibility Visibility { get => Get(Visibility.Visible); set => Set(value); }

        /// <summary>Resource key of the style the view applies to the axis.</summary>
        public string StyleKey { get => Get<string>(); set => Set(value); }
    }
}
