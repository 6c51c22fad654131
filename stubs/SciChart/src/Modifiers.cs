// Stand-in for SciChart's chart modifiers (SciChart.Charting.ChartModifiers and the mouse types they take):
// elements attached to a surface that get its mouse input; the zoom modifiers set axis ranges from pixel
// positions, the data-point selection modifier collects the points inside the dragged rectangle, the others keep
// their settings and draw nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;

namespace SciChart.Core.Utility.Mouse
{
    public enum MouseButtons
    {
        None,
        Left,
        Middle,
        Right
    }

    /// <summary>Keys held with a mouse event.</summary>
    [Flags]
    public enum MouseModifier
    {
        None = 0,
        Shift = 1,
        Ctrl = 2
    }
}

namespace SciChart.Drawing.Utility
{
    public static class PointUtil
    {
        /// <summary>Euclidean distance between two points.</summary>
        public static double Distance(Point a, Point b) => (a - b).Length;
    }
}

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>A mouse event as a modifier sees it.</summary>
    public class ModifierMouseArgs
    {
        public ModifierMouseArgs(Point mousePoint, MouseButtons mouseButtons, MouseModifier modifier, bool isMaster)
        {
            MousePoint = mousePoint;
            MouseButtons = mouseButtons;
            Modifier = modifier;
            IsMaster = isMaster;
        }

        /// <summary>Position relative to the surface.</summary>
        public Point MousePoint { get; }

        public MouseButtons MouseButtons { get; }

        public MouseModifier Modifier { get; }

        /// <summary>True on the surface the mouse is over (not a synchronised one).</summary>
        public bool IsMaster { get; }

        public bool Handled { get; set; }
    }

    public abstract class ChartModifierBase : FrameworkElement
    {
        private ISciChartSurface _parentSurface;

        public ISciChartSurface ParentSurface
        {
            get => _parentSurface;
            set
            {
                _parentSurface = value;
                OnParentSurfaceChanged();
            }
        }

        /// <summary>The canvas of the parent surface that reticules are placed on.</summary>
        public ChartModifierSurface ModifierSurface => (ParentSurface as SciChartSurface)?.ModifierSurface;

        /// <summary>The element mouse points are measured against (the parent surface).</summary>
        public UIElement RootGrid => ParentSurface as UIElement;

        /// <summary>The button this modifier acts on.</summary>
        public MouseButtons ExecuteOn { get; set; } = MouseButtons.Left;

        public IAxis XAxis => ParentSurface?.XAxis;

        public IAxis YAxis => ParentSurface?.YAxis;

        public IEnumerable<IAxis> YAxes => ParentSurface?.YAxes ?? Enumerable.Empty<IAxis>();

        public virtual void OnAttached()
        {
        }

        public virtual void OnDetached()
        {
        }

        public virtual void OnModifierMouseDown(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseMove(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseUp(ModifierMouseArgs e)
        {
        }

        protected virtual void OnParentSurfaceChanged()
        {
        }

        protected bool MatchesExecuteOn(MouseButtons mouseButtons, MouseButtons executeOn) => mouseButtons == executeOn;

        /// <summary>Converts a point relative to the surface into one relative to the given element.</summary>
        public Point GetPointRelativeTo(Point point, UIElement relativeTo)
        {
            if (RootGrid is not null && relativeTo is not null && relativeTo != RootGrid
                && PresentationSource.FromVisual(RootGrid) is not null && PresentationSource.FromVisual(relativeTo) is not null)
            {
                return RootGrid.TranslatePoint(point, relativeTo);
            }

            return point;
        }
    }

    public class ChartModifierCollection : ObservableCollection<ChartModifierBase>
    {
        /// <summary>Removes every modifier that matches.</summary>
        public void RemoveAll(Func<ChartModifierBase, bool> match)
        {
            foreach (var modifier in this.Where(match).ToList())
            {
                Remove(modifier);
            }
        }
    }

    /// <summary>Several modifiers on one surface; each mouse event goes to them in turn.</summary>
    [ContentProperty(nameof(ChildModifiers))]
    public class ModifierGroup : ChartModifierBase
    {
        public ModifierGroup()
        {
            ChildModifiers.CollectionChanged += (s, e) =>
            {
                foreach (var removed in e.OldItems?.OfType<ChartModifierBase>() ?? Enumerable.Empty<ChartModifierBase>())
                {
                    removed.OnDetached();
                    removed.ParentSurface = null;
                    RemoveLogicalChild(removed);
                }

                // Logical children inherit the group's DataContext, so XAML bindings on them work.
                foreach (var added in e.NewItems?.OfType<ChartModifierBase>() ?? Enumerable.Empty<ChartModifierBase>())
                {
                    AddLogicalChild(added);
                    added.ParentSurface = ParentSurface;
                    if (ParentSurface is not null)
                    {
                        added.OnAttached();
                    }
                }
            };
        }

        public ChartModifierCollection ChildModifiers { get; } = new ChartModifierCollection();

        protected override void OnParentSurfaceChanged()
        {
            foreach (var child in ChildModifiers)
            {
                child.ParentSurface = ParentSurface;
            }
        }

        public override void OnAttached()
        {
            foreach (var child in ChildModifiers)
            {
                child.OnAttached();
            }
        }

        public override void OnDetached()
        {
            foreach (var child in ChildModifiers)
            {
                child.OnDetached();
            }
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e) => ForEachUntilHandled(e, m => m.OnModifierMouseDown(e));

        public override void OnModifierMouseMove(ModifierMouseArgs e) => ForEachUntilHandled(e, m => m.OnModifierMouseMove(e));

        public override void OnModifierMouseUp(ModifierMouseArgs e) => ForEachUntilHandled(e, m => m.OnModifierMouseUp(e));

        private void ForEachUntilHandled(ModifierMouseArgs e, Action<ChartModifierBase> action)
        {
            foreach (var child in ChildModifiers.ToList())
            {
                if (e.Handled)
                {
                    break;
                }

                action(child);
            }
        }
    }

    /// <summary>Crosshair and tooltip at the mouse: the stand-in draws none.</summary>
    public class CursorModifier : ChartModifierBase
    {
    }

    /// <summary>Drags the visible range with the mouse.</summary>
    public class ZoomPanModifier : ChartModifierBase
    {
    }

    /// <summary>Selects the data points inside the rectangle dragged with the ExecuteOn button.</summary>
    public class DataPointSelectionModifier : ChartModifierBase
    {
        public static readonly DependencyProperty SelectedPointMarkersProperty = DependencyProperty.Register(
            nameof(SelectedPointMarkers), typeof(ObservableCollection<DataPointInfo>), typeof(DataPointSelectionModifier),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private Point? _startPoint;

        /// <summary>The points of the last selection; each selection puts a new collection here.</summary>
        public ObservableCollection<DataPointInfo> SelectedPointMarkers
        {
            get => (ObservableCollection<DataPointInfo>)GetValue(SelectedPointMarkersProperty);
            set => SetValue(SelectedPointMarkersProperty, value);
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if (MatchesExecuteOn(e.MouseButtons, ExecuteOn))
            {
                _startPoint = e.MousePoint;
            }
        }

        /// <summary>Selects, series by series, every point whose X and Y lie between the press and the release.</summary>
        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            if (_startPoint is not Point start || !MatchesExecuteOn(e.MouseButtons, ExecuteOn))
            {
                return;
            }

            _startPoint = null;
            var selected = new ObservableCollection<DataPointInfo>();
            foreach (var series in ParentSurface?.RenderableSeries ?? Enumerable.Empty<Visuals.RenderableSeries.IRenderableSeries>())
            {
                var x = (series.XAxis ?? XAxis)?.GetCurrentCoordinateCalculator();
                var y = (series.YAxis ?? YAxis)?.GetCurrentCoordinateCalculator();
                var data = series.DataSeries;
                if (x is null || y is null || data is null)
                {
                    continue;
                }

                double x1 = x.GetDataValue(start.X), x2 = x.GetDataValue(e.MousePoint.X);
                double y1 = y.GetDataValue(start.Y), y2 = y.GetDataValue(e.MousePoint.Y);
                for (int i = 0; i < data.Count; i++)
                {
                    double px = Convert.ToDouble(data.XValues[i]), py = Convert.ToDouble(data.YValues[i]);
                    if (px >= Math.Min(x1, x2) && px <= Math.Max(x1, x2) && py >= Math.Min(y1, y2) && py <= Math.Max(y1, y2))
                    {
                        selected.Add(new DataPointInfo(series, i, (IComparable)data.XValues[i], (IComparable)data.YValues[i]));
                    }
                }
            }

            SetCurrentValue(SelectedPointMarkersProperty, selected);
        }
    }

    /// <summary>Shows the series names: the stand-in draws none.</summary>
    public class LegendModifier : ChartModifierBase
    {
        public Orientation Orientation { get; set; }

        /// <summary>Rebuilds the legend from the surface's series: there is nothing to draw.</summary>
        public void UpdateLegend()
        {
        }
    }

    /// <summary>Zooms every axis to its data.</summary>
    public class ZoomExtentsModifier : ChartModifierBase
    {
        public bool IsAnimated { get; set; } = true;

        protected virtual void PerformZoom() => ParentSurface?.ZoomExtents();
    }

    /// <summary>Zooms to the rectangle dragged with the mouse (X only when IsXAxisOnly).</summary>
    public class RubberBandXyZoomModifier : ChartModifierBase
    {
        private Point? _startPoint;

        public bool IsXAxisOnly { get; set; }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if (MatchesExecuteOn(e.MouseButtons, ExecuteOn))
            {
                _startPoint = e.MousePoint;
                e.Handled = true;
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            if (_startPoint is Point start)
            {
                _startPoint = null;
                if (Drawing.Utility.PointUtil.Distance(start, e.MousePoint) > 1)
                {
                    PerformZoom(start, e.MousePoint);
                }

                e.Handled = true;
            }
        }

        /// <summary>Sets the X axis (and, unless IsXAxisOnly, the Y axes) to the data range between the two pixel points.</summary>
        public virtual void PerformZoom(Point startPoint, Point endPoint)
        {
            if (XAxis is not null)
            {
                var x = XAxis.GetCurrentCoordinateCalculator();
                double x1 = x.GetDataValue(startPoint.X), x2 = x.GetDataValue(endPoint.X);
                XAxis.VisibleRange = new DoubleRange(Math.Min(x1, x2), Math.Max(x1, x2));
            }

            if (!IsXAxisOnly)
            {
                foreach (var axis in YAxes)
                {
                    var y = axis.GetCurrentCoordinateCalculator();
                    double y1 = y.GetDataValue(startPoint.Y), y2 = y.GetDataValue(endPoint.Y);
                    axis.VisibleRange = new DoubleRange(Math.Min(y1, y2), Math.Max(y1, y2));
                }
            }
        }
    }

    /// <summary>
    /// One data point a selection modifier selected; the program keeps a collection of them.
    /// </summary>
    public class DataPointInfo
    {
        public DataPointInfo(Visuals.RenderableSeries.IRenderableSeries renderableSeries, int dataSeriesIndex, IComparable xValue, IComparable yValue)
        {
            RenderableSeries = renderableSeries;
            DataSeriesIndex = dataSeriesIndex;
            XValue = xValue;
            YValue = yValue;
        }

        public Visuals.RenderableSeries.IRenderableSeries RenderableSeries { get; }

        /// <summary>The point's index in the series' data.</summary>
        public int DataSeriesIndex { get; }

        public IComparable XValue { get; }

        public IComparable YValue { get; }
    }
}
