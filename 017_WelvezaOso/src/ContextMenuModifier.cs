/*
 * Drives a right-drag selection band that controls whether the surface's context menu may open. A
 * press that matches ExecuteOn inside the modifier surface captures the mouse and adds a Rectangle
 * whose top sits on the surface's top edge; mouse moves then stretch it horizontally, clipped to
 * the surface. A plain right release turns the dragged X span, converted through the first series'
 * X axis, into a transparent, editable BoxAnnotation and sets IsOpen, which the ContextMenuOpening
 * handler reads to let the menu show. Any other release removes the band and keeps the menu
 * blocked, and closing the menu removes the band and ends the drag.
 */
using System;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.DrawingTools.TradingAnnotations.Models;
using SciChart.Charting.DrawingTools.TradingAnnotations;
using System.Collections.Generic;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Core.Utility.Mouse;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Rect = System.Windows.Rect;
using System.Linq;
using SciChart.Charting.Model.DataSeries;

namespace Welveza.Oso
{
    public class ContextMenuModifier : ChartModifierBase
    {
        /// <summary>
        /// Gate for the surface context menu, read by OnSurfaceContextMenuOpening; it defaults to
        /// false, so the menu is blocked until a matching right release sets it, and each drag that
        /// starts resets it to false.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(ContextMenuModifier),
                new PropertyMetadata(false));

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public static readonly DependencyProperty SelectionPolygonStyleProperty =
            DependencyProperty.Register("SelectionPolygonStyle", typeof(Style), typeof(ContextMenuModifier),
                new PropertyMetadata(null));

        /// <summary>
        /// Style applied to the Rectangle created on each accepted press; when null the Rectangle
        /// gets no style from here.
        /// </summary>
        public Style SelectionPolygonStyle
        {
            get { return (Style)GetValue(SelectionPolygonStyleProperty); }
            set { SetValue(SelectionPolygonStyleProperty, value); }
        }

        public static readonly DependencyProperty SpectrumSelectionPolygonStyleProperty =
            DependencyProperty.Register("SpectrumSelectionPolygonStyle", typeof(Style), typeof(ContextMenuModifier),
                new PropertyMetadata(null));

        public Style SpectrumSelectionPolygonStyle
        {
            get { return (Style)GetValue(SpectrumSelectionPolygonStyleProperty); }
            set { SetValue(SpectrumSelectionPolygonStyleProperty, value); }
        }

        /// <summary>
        /// Band shown on ModifierSurface during a drag; it is non-null from an accepted press until
        /// ClearReticule removes it.
        /// </summary>
        private Rectangle _rectangle;
        /// <summary>
        /// True from an accepted press until the drag is ended; while true, further presses are
        /// ignored and mouse moves resize the band.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Start and end of the drag in ModifierSurface pixel coordinates, not data values; they
        /// are converted to data only at release.
        /// </summary>
        private Point _startPoint, _endPoint;

        public bool IsDragging
        {
            get { return _isDragging; }
        }

        /// <summary>
        /// ParentSurface must be a SciChartSurface here, because the result of the as-cast is
        /// dereferenced directly to subscribe the two menu handlers.
        /// </summary>
        public override void OnAttached()
        {
            base.OnAttached();
            (ParentSurface as SciChartSurface).ContextMenuOpening += OnSurfaceContextMenuOpening;
            (ParentSurface as SciChartSurface).ContextMenuClosing += OnSurfaceContextMenuClosing;
            ClearReticule();
        }

        public override void OnDetached()
        {
            base.OnDetached();
            ClearReticule();
        }

        /// <summary>
        /// Removes the band and clears the drag flag only when both the modifier surface and a band
        /// exist; with no band, _isDragging is left as it was, which is why callers also reset it
        /// themselves.
        /// </summary>
        private void ClearReticule()
        {
            if (ModifierSurface != null && _rectangle != null)
            {
                ModifierSurface.Children.Remove(_rectangle);

                _rectangle = null;
                _isDragging = false;
            }
        }

        /// <summary>
        /// Positions and sizes the band from two pixel points. A Rect built from two corners takes
        /// the smaller coordinates as its origin and the absolute differences as its size, so
        /// dragging left or up still gives a positive width and height.
        /// </summary>
        private Point SetReticulePosition(Rectangle rectangle, Point startPoint, Point endPoint, System.Boolean isMaster)
        {
            // Clip the coordinates in the ModifierSurface so we don't drag outside charting bounds
            endPoint = ClipToBounds(new Rect(0, 0, ModifierSurface.ActualWidth, ModifierSurface.ActualHeight), endPoint);

            // Get Rect formed by delta on mouse-down to mouse-move
            Rect rect = new Rect(startPoint, endPoint);
            Canvas.SetLeft(rectangle, rect.X);
            Canvas.SetTop(rectangle, rect.Y);
            rectangle.Width = rect.Width;
            rectangle.Height = rect.Height;

            return endPoint;
        }

        /// <summary>
        /// Clamps each coordinate into the rectangle on its own; on a 400 by 300 surface, (450,
        /// -10) becomes (400, 0).
        /// </summary>
        private static Point ClipToBounds(Rect rect, Point point)
        {
            double right = rect.Right;
            double left = rect.Left;
            double top = rect.Top;
            double bottom = rect.Bottom;

            point.X = point.X > right ? right : point.X;
            point.X = point.X < left ? left : point.X;
            point.Y = point.Y > bottom ? bottom : point.Y;
            point.Y = point.Y < top ? top : point.Y;

            return point;
        }

        /// <summary>
        /// Setting Handled cancels the opening, so the menu appears only while IsOpen is true.
        /// </summary>
        private void OnSurfaceContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        { 
            // cancel event if not open
            e.Handled = !IsOpen;
        }

        /// <summary>
        /// ClearReticule leaves the flag alone when no band exists, so it is cleared here as well.
        /// </summary>
        private void OnSurfaceContextMenuClosing(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            ClearReticule();
            _isDragging = false;
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            base.OnModifierMouseDown(e);

            // Already dragging? return 
            if (_isDragging || !MatchesExecuteOn(e.MouseButtons, ExecuteOn))
            {
                return;
            }

            // Mouse position is outside this modifier, return
            if (!ModifierSurface.GetBoundsRelativeTo(RootGrid).Contains(e.MousePoint))
            {
                return;
            }

            // We call CaptureMouse on the master modifier surface so that we can ensure
            // we receive all future mouse events until the drag operation is complete
            if (e.IsMaster)
            {
                ModifierSurface.CaptureMouse();
            }

            // Point (in Modifier Surface's coords)
            Point localPoint = GetPointRelativeTo(e.MousePoint, ModifierSurface);
            _startPoint = localPoint;

            // Create a rectangle and start position for delta
            _rectangle = new Rectangle { Style = SelectionPolygonStyle };

            var min = Convert.ToDouble(ParentSurface.XAxis.GetMaximumRange().Min.ToString());
            var max = Convert.ToDouble(ParentSurface.XAxis.GetMaximumRange().Max.ToString());

            var minY = Convert.ToDouble(ParentSurface.YAxis.GetMaximumRange().Min.ToString());
            var maxY = Convert.ToDouble(ParentSurface.YAxis.GetMaximumRange().Max.ToString());

            // Forces the band's top onto the modifier surface's top edge, whatever height the
            // press was at.
            _startPoint.Y = 0;

            // Using the same point for both corners gives a zero-size band that only grows as the
            // mouse moves.
            SetReticulePosition(_rectangle, _startPoint, _startPoint, e.IsMaster);

            ModifierSurface.Children.Add(_rectangle);
            _isDragging = true;
            // Closes the menu gate for the new drag, so a release that does not match leaves the
            // menu blocked.
            IsOpen = false;
          }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            if (!_isDragging) return;
            base.OnModifierMouseMove(e);
            // Marks the move as handled once a drag is active.
            e.Handled = true;

            // Point (in Modifier Surface's coords)
            Point localPoint = GetPointRelativeTo(e.MousePoint, ModifierSurface);

            var min = Convert.ToDouble(ParentSurface.XAxis.GetMaximumRange().Min.ToString());
            var max = Convert.ToDouble(ParentSurface.XAxis.GetMaximumRange().Max.ToString());

            var minY = Convert.ToDouble(ParentSurface.YAxis.GetMaximumRange().Min.ToString());
            var maxY = Convert.ToDouble(ParentSurface.YAxis.GetMaximumRange().Max.ToString());
            _startPoint.Y = 0;
            // The end Y comes from the Y axis maximum range rather than from the mouse, and
            // SetReticulePosition clips it to the surface height, so only the band's X follows the
            // pointer.
            localPoint.Y = maxY;

            SetReticulePosition(_rectangle, _startPoint, localPoint, e.IsMaster);
        }

        /// <summary>
        /// A plain right release that ends a drag turns the X range of the drag into a box annotation
        /// and opens the menu gate; any other release removes the band.
        /// </summary>
        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            var rect = _rectangle;
            var surface = ParentSurface;

            if (e.IsMaster)
            {
                // Releases the capture that the master surface took at press time.
                ModifierSurface.ReleaseMouseCapture();
            }

            // A release matches only while a drag is active, with the right button and no modifier
            // keys held.
            bool GetMatchMouseEvent = _isDragging && (e.MouseButtons == MouseButtons.Right) && e.Modifier == MouseModifier.None;

            if (GetMatchMouseEvent)
            {
                Point localPoint = GetPointRelativeTo(e.MousePoint, ModifierSurface);
                _endPoint = localPoint;

                var maxY = Convert.ToDouble(ParentSurface.YAxis.GetMaximumRange().Max.ToString());

                // First() needs at least one renderable series; that series' X axis alone converts
                // both pixel X values.
                ICoordinateCalculator<double> xCalc = ParentSurface.RenderableSeries.First().XAxis.GetCurrentCoordinateCalculator();
                ICoordinateCalculator<double> yCalc = ParentSurface.RenderableSeries.First().YAxis.GetCurrentCoordinateCalculator();

                var xA = xCalc.GetDataValue(_startPoint.X);
                var xB = xCalc.GetDataValue(_endPoint.X);

                // minX is the smaller X data value and maxX the larger, so X1 is always at most X2.
                var minX = xA <= xB ? xA : xB;
                var maxX = xA <= xB ? xB : xA;

                // X1 is kept at 1 or above; a drag from X data 5.2 back to 0.4 gives minX 0.4,
                // raised to 1, and maxX 5.2.
                if (minX < 1)
                {
                    minX = 1;
                }

                var yA = yCalc.GetDataValue(_startPoint.Y);
                var yB = yCalc.GetDataValue(_endPoint.Y);

                AnnotationCollection annotations = ParentSurface.Annotations;

                // The box is transparent, with a fixed Y span from 0 to 100000000 data units that
                // does not depend on the pointer; IsEditable lets it be changed after it is
                // created.
                var box = new BoxAnnotation
                {
                    Background = new SolidColorBrush(Colors.Transparent),
                    BorderBrush = new SolidColorBrush(Colors.Transparent),
                    X1 = minX,
                    X2 = maxX,
                    Y1 = 100000000,
                    Y2 = 0,
                    IsEditable = true
                };

                annotations.Add(box);

                // GetMatchMouseEvent is true in this branch, so this opens the gate the
                // ContextMenuOpening handler checks. The band and _isDragging are left in place;
                // OnSurfaceContextMenuClosing clears them, and until then new presses return
                // early.
                IsOpen = GetMatchMouseEvent;
            }
            else
            {
                // Drops the band and ends the drag without changing IsOpen, so after a drag's
                // press the gate stays false and the menu stays blocked.
                ClearReticule();
                _isDragging = false;
            }
        }

        /// <summary>
        /// For each series that has a data series, converts the two pixel corners through that
        /// series' own axes into a data-space Rect and collects the index and values of the points
        /// inside it. Series with no hits map to an empty list, and series without data get no
        /// entry.
        /// </summary>
        private IDictionary<IRenderableSeries, List<DataPoint>> PerformSelection(Point startPoint, Point endPoint)
        {
            var selectedRsDataPoints = new Dictionary<IRenderableSeries, List<DataPoint>>();

            // Applies for each series
            foreach (IRenderableSeries rs in ParentSurface.RenderableSeries)
            {
                IDataSeries ds = rs.DataSeries;
                if (ds == null) continue;

                // Convert local coordinates to viewport coordinates
                ICoordinateCalculator<double> xCalc = rs.XAxis.GetCurrentCoordinateCalculator();
                ICoordinateCalculator<double> yCalc = rs.YAxis.GetCurrentCoordinateCalculator();

                // convert local coordinates to data values
                double x1, x2, y1, y2;

                x1 = xCalc.GetDataValue(startPoint.X);
                x2 = xCalc.GetDataValue(endPoint.X);
                y1 = yCalc.GetDataValue(startPoint.Y);
                y2 = yCalc.GetDataValue(endPoint.Y);

                Rect polygon = new Rect(new Point(x1, y1), new Point(x2, y2));

                selectedRsDataPoints[rs] = new List<DataPoint>();

                // Iterate over each x,y
                for (int i = 0; i < ds.Count; i++)
                {
                    // Get coordinates of the data point
                    Point pt = new Point((double)ds.XValues[i], (double)ds.YValues[i]);

                    // Rect.Contains counts points on the edges as inside. The casts that build pt
                    // unbox, so X and Y values must be stored as double.
                    if (polygon.Contains(pt))
                    {
                        selectedRsDataPoints[rs].Add(new DataPoint { Index = i, XValue = pt.X, YValue = pt.Y });
                    }
                }
            }

            return selectedRsDataPoints;
        }
    }
}
