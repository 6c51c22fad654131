// Stand-in for SciChart's annotations (SciChart.Charting.Visuals.Annotations and the trading-annotation polygon):
// WPF ContentControls that keep their coordinates, ids and brushes, and draw nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.DrawingTools.TradingAnnotations.Models;

namespace SciChart.Charting.Visuals.Annotations
{
    /// <summary>Whether annotation coordinates are data values or fractions of the surface.</summary>
    public enum AnnotationCoordinateMode
    {
        /// <summary>
        /// Only Absolute and RelativeY exist here; SciChart's AnnotationCoordinateMode also has
        /// Relative and RelativeX.
        /// </summary>
        Absolute,
        RelativeY
    }

    /// <summary>The layer an annotation sits on.</summary>
    public enum AnnotationCanvas
    {
        /// <summary>
        /// Only BelowChart exists here; SciChart also offers AboveChart and canvases on the axes.
        /// </summary>
        BelowChart
    }

    public enum HorizontalAnchorPoint
    {
        /// <summary>
        /// Only Left exists here; SciChart's HorizontalAnchorPoint also has Center and Right.
        /// </summary>
        Left
    }

    public enum VerticalAnchorPoint
    {
        /// <summary>
        /// Only Bottom exists here; SciChart's VerticalAnchorPoint also has Top and Center.
        /// </summary>
        Bottom
    }

    public interface IAnnotation
    {
        string Id { get; set; }

        IComparable X1 { get; set; }

        IComparable X2 { get; set; }

        IComparable Y1 { get; set; }

        IComparable Y2 { get; set; }

        bool IsEditable { get; set; }
    }

    public class AnnotationCollection : ObservableCollection<IAnnotation>
    {
    }

    public abstract class AnnotationBase : ContentControl, IAnnotation
    {
        public static readonly DependencyProperty X1Property = DependencyProperty.Register(
            nameof(X1), typeof(IComparable), typeof(AnnotationBase), new PropertyMetadata(null));

        public static readonly DependencyProperty X2Property = DependencyProperty.Register(
            nameof(X2), typeof(IComparable), typeof(AnnotationBase), new PropertyMetadata(null));

        public static readonly DependencyProperty Y1Property = DependencyProperty.Register(
            nameof(Y1), typeof(IComparable), typeof(AnnotationBase), new PropertyMetadata(null));

        public static readonly DependencyProperty Y2Property = DependencyProperty.Register(
            nameof(Y2), typeof(IComparable), typeof(AnnotationBase), new PropertyMetadata(null));

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
            nameof(IsEditable), typeof(bool), typeof(AnnotationBase), new PropertyMetadata(false));

        public string Id { get; set; }

        public IComparable X1
        {
            get => (IComparable)GetValue(X1Property);
            set => SetValue(X1Property, value);
        }

        public IComparable X2
        {
            get => (IComparable)GetValue(X2Property);
            set => SetValue(X2Property, value);
        }

        public IComparable Y1
        {
            get => (IComparable)GetValue(Y1Property);
            set => SetValue(Y1Property, value);
        }

        public IComparable Y2
        {
            get => (IComparable)GetValue(Y2Property);
            set => SetValue(Y2Property, value);
        }

        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }
    }

    /// <summary>A rectangle from (X1, Y1) to (X2, Y2).</summary>
    public class BoxAnnotation : AnnotationBase
    {
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            nameof(CornerRadius), typeof(CornerRadius), typeof(BoxAnnotation), new PropertyMetadata(default(CornerRadius)));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }

    /// <summary>Text at (X1, Y1).</summary>
    public class TextAnnotation : AnnotationBase
    {
        /// <summary>
        /// Text is a plain property here, not a dependency property as in SciChart's
        /// TextAnnotation, so a XAML Binding cannot target it; only code or reflection can set it.
        /// </summary>
        public string Text { get; set; }
    }

    /// <summary>A line from (X1, Y1) to (X2, Y2).</summary>
    public class LineAnnotation : AnnotationBase
    {
    }

    /// <summary>An arrow from (X1, Y1) to (X2, Y2).</summary>
    public class LineArrowAnnotation : AnnotationBase
    {
    }

    /// <summary>A vertical line at X1.</summary>
    public class VerticalLineAnnotation : AnnotationBase
    {
    }
}

namespace SciChart.Charting.DrawingTools.TradingAnnotations.Models
{
    /// <summary>A data-space point.</summary>
    public class ComparablePoint
    {
        public ComparablePoint(IComparable x, IComparable y)
        {
            X = x;
            Y = y;
        }

        public IComparable X { get; set; }

        public IComparable Y { get; set; }
    }
}

namespace SciChart.Charting.DrawingTools.TradingAnnotations
{
    /// <summary>A polygon through its base points, up to BasePointsCount of them.</summary>
    public class PolygonAnnotation : SciChart.Charting.Visuals.Annotations.AnnotationBase
    {
        public int BasePointsCount { get; set; }

        public ObservableCollection<ComparablePoint> InitialBasePoints { get; } = new ObservableCollection<ComparablePoint>();

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public Brush Fill { get; set; }
    }
}
