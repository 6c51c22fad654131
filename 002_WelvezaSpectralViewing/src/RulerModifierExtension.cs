/*
 * Draws a rectangle on the modifier surface during a Shift+left drag. When the release is far
 * enough from the start, it raises PerformingSelection with the start and clipped end points in
 * surface coordinates. Mouse-down creates the rectangle and sets _isDragging, mouse-move resizes
 * it through SetReticulePosition, and mouse-up reports the selection and removes it via
 * ClearReticule; attach and detach also clear it. The master surface captures the mouse during the
 * drag and releases it on mouse-up.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Model;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;
using SciChart.Drawing.Utility;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Welveza.SpectralViewing
{
    public class RulerModifierExtension : ChartModifierBase
    {
        // Supports custom selection polygon style.

        public static readonly DependencyProperty SelectionPolygonStyleProperty = DependencyProperty.Register(
            nameof(SelectionPolygonStyle),
            typeof(Style),
            typeof(RulerModifierExtension),
            new PropertyMetadata(null));

        public Style SelectionPolygonStyle
        {
            get => (Style)GetValue(SelectionPolygonStyleProperty);
            set => SetValue(SelectionPolygonStyleProperty, value);
        }

        // Supports Y-axis area tolerance.

        public static readonly DependencyProperty YAxisToleranceProperty = DependencyProperty.Register(
            nameof(YAxisTolerance),
            typeof(double),
            typeof(RulerModifierExtension),
            new PropertyMetadata(10.0));

        // Tolerance in pixels to detect horizontal area enabling
        // selection between peaks at more extreme Y-axis values.

        public double YAxisTolerance
        {
            get => (double)GetValue(YAxisToleranceProperty);
            set => SetValue(YAxisToleranceProperty, value);
        }

        // Supports event to perform selection based on ruler points.

        internal event EventHandler<RulerSelectionEventArgs> PerformingSelection;

        internal class RulerSelectionEventArgs : EventArgs
        {
            public Tuple<Point, Point> Points { get; }

            public RulerSelectionEventArgs(Tuple<Point, Point> points)
            {
                Points = points;
            }
        }

        // References and state.

        private Rectangle _rectangle;
        /// <summary>
        /// _isDragging and _rectangle are set together on mouse-down; ClearReticule resets both,
        /// but only when a rectangle exists.
        /// </summary>
        private bool _isDragging;
        private Point _startPoint;
        private Point _endPoint;
        public bool IsDragging => _isDragging;

        public override void OnAttached()
        {
            base.OnAttached();
            // Removes any leftover rectangle and resets the drag flag, so no earlier drag carries
            // over.
            ClearReticule();
        }

        public override void OnDetached()
        {
            base.OnDetached();
            ClearReticule();
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            // Drag with left mouse button and shift key.

            if (e.MouseButtons == MouseButtons.Left && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                base.OnModifierMouseDown(e);

                // Don't do anything already dragging, or the mouse button/key modifiers don't match.

                if (_isDragging || !MatchesExecuteOn(e.MouseButtons, ExecuteOn))
                {
                    return;
                }

                // Presses whose point falls outside the modifier surface's bounds within RootGrid
                // start no drag.
                if (!ModifierSurface.GetBoundsRelativeTo(RootGrid).Contains(e.MousePoint))
                {
                    return;
                }

                if (e.IsMaster)
                {
                    // Only the master surface captures the mouse, so moves and the release keep
                    // arriving after the pointer leaves the chart.
                    ModifierSurface.CaptureMouse();
                }

                // Points are converted to modifier-surface coordinates, the space that
                // Canvas.SetLeft and SetTop use to place the rectangle.
                Point point = GetPointRelativeTo(e.MousePoint, ModifierSurface);
                _startPoint = point;
                _rectangle = new Rectangle() { Style = SelectionPolygonStyle };
                // The rectangle starts with zero width and height at the press point.
                SetReticulePosition(_rectangle, _startPoint, _startPoint, e.IsMaster);
                ModifierSurface.Children.Add(_rectangle);
                _isDragging = true;
            }
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            // Drag with left mouse button and shift key.

            if (_rectangle == null)
            {
                return;
            }

            // Letting go of Shift mid-drag freezes the rectangle and leaves it on the surface
            // until the button is released.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (!_isDragging)
                {
                    return;
                }

                base.OnModifierMouseMove(e);
                e.Handled = true;
                Point point = GetPointRelativeTo(e.MousePoint, ModifierSurface);
                SetReticulePosition(_rectangle, _startPoint, point, e.IsMaster);
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            // Drag with left mouse button and shift key.

            if (_rectangle == null)
            {
                return;
            }

            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (!_isDragging)
                {
                    return;
                }

                base.OnModifierMouseUp(e);

                Point point = GetPointRelativeTo(e.MousePoint, ModifierSurface);
                // The clipped end point is kept for the event, so the selection stays inside the
                // surface; the distance test below uses the unclipped point.
                _endPoint = SetReticulePosition(_rectangle, _startPoint, point, e.IsMaster);

                // Don't do anything if we are not dragging a substantial distance.

                if (PointUtil.Distance(_startPoint, point) > 10)
                {
                    // Example: a drag from (100,50) to (106,58) is exactly 10 pixels long and is
                    // discarded, because the test is strictly greater than 10.
                    PerformSelection(_startPoint, _endPoint);
                    e.Handled = true;
                }

                // The rectangle is removed whether or not a selection was raised.
                ClearReticule();

                _isDragging = false;

                if (e.IsMaster)
                {
                    ModifierSurface.ReleaseMouseCapture();
                }
            }
            else
            {
                // Releasing without Shift cancels the drag: no selection is raised, but the
                // rectangle, flag and capture are still cleared.
                ClearReticule();
                _isDragging = false;
                if (e.IsMaster)
                {
                    ModifierSurface.ReleaseMouseCapture();
                }
            }
        }

        private void ClearReticule()
        {
            // Does nothing before a surface exists or when no rectangle is present, so attach and
            // detach can call it at any time.
            if (ModifierSurface != null && _rectangle != null)
            {
                ModifierSurface.Children.Remove(_rectangle);
                _rectangle = null;
                _isDragging = false;
            }
        }

        private Point SetReticulePosition(Rectangle rectangle, Point startPoint, Point endPoint, bool isMaster)
        {
            // Clip endPoint to within bounds of the chart plot area

            endPoint = ClipToBounds(new Rect(0, 0, ModifierSurface.ActualWidth, ModifierSurface.ActualHeight), endPoint);

            // Find the required rectangle size and position and update the reticule

            var drawingRect = new Rect(startPoint, endPoint);
            // new Rect(start, end) orders the corners, so dragging up or left still gives the
            // top-left as X,Y and a non-negative size.
            Canvas.SetLeft(rectangle, drawingRect.X);
            Canvas.SetTop(rectangle, drawingRect.Y);
            rectangle.Width = drawingRect.Width;

            // Add tolerance to Y-axis selection rectangle for X-axis highlighting.

            if (drawingRect.Height < YAxisTolerance)
            {
                // Example: with the default tolerance of 10, a drag 6 pixels tall collapses to a
                // zero-height band covering only the X span, while a 12-pixel drag keeps full
                // height; the returned end point keeps its real Y either way.
                rectangle.Height = 0;
            }
            else
            {
                rectangle.Height = drawingRect.Height;
            }
            return endPoint;
        }

        private static Point ClipToBounds(Rect rect, Point point)
        {
            // Clamps X into [rect.Left, rect.Right] and Y into [rect.Top, rect.Bottom]; on a
            // 300×200 surface, (-5, 250) becomes (0, 200).
            var left = rect.Right;
            var right = rect.Left;
            var bottom = rect.Top;
            var top = rect.Bottom;
            point.X = point.X > left ? left : point.X;
            point.X = point.X < right ? right : point.X;
            point.Y = point.Y > top ? top : point.Y;
            point.Y = point.Y < bottom ? bottom : point.Y;
            return point;
        }

        private void PerformSelection(Point startPoint, Point endPoint)
        {
            Trace.WriteLine($"TODO: Perform Selection. StartPoint = {startPoint.X},{startPoint.Y}. EndPoint = {endPoint.X},{endPoint.Y}");

            // Subscribers receive both points in modifier-surface pixels; with no subscribers
            // nothing is raised.
            PerformingSelection?.Invoke(
                this,
                new RulerSelectionEventArgs(new Tuple<Point, Point>(startPoint, endPoint)));
        }
    }
}
