/*
 * A WPF chart control that turns a ruler drag into measurement annotations. Initialize must find
 * the "RulerSelection" modifier in the control template and subscribe to it; each drag then
 * converts its two pixel endpoints into data coordinates through the current axis calculators. The
 * handler optionally clears earlier measurements. It draws red lines and ΔX/ΔY labels for the raw
 * endpoints, and green ones for endpoints snapped to nearby points of the first renderable series.
 * Everything is added to ChartViewModel.Annotations, the shared state all the helpers write to.
 * Changes to ChartViewModel itself are forwarded to the base viewer's handler.
 */
using Welveza.SpectralViewing.DataSelection;
using Welveza.SpectralViewing.ViewModels;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text; //StringBuilder
using System.Windows;
using System.Windows.Data;          //Binding
using System.Windows.Media;         //Brush
using System.Windows.Media.Imaging; //RenderTargetBitmap
using Welveza.SpectralViewing.Controls;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Data.Model;
using SciChart.Charting.Visuals.Axes;
using System.Windows.Controls;
using System;

namespace Welveza.SpectralViewing.Controls
{
    /// <summary>
    ///     WPF UserControl built for viewing mass spec data.
    /// </summary>
    public class SpectrumViewer : ChartViewerBase
    {
        /// <summary>
        /// The ruler selection modifier.
        /// </summary>
        RulerModifierExtension _rulerSelectionModifier;

        /// <summary>
        /// Static class constructor.
        /// </summary>
        static SpectrumViewer()
        {
            // Registered once per type in the static constructor, with ChartViewModelChanged as
            // the change callback so every assignment reaches the base viewer.
            ChartViewModelProperty = DependencyProperty.Register(
                   "ChartViewModel",
                   typeof(ChartViewModel),
                   typeof(SpectrumViewer),
                   new PropertyMetadata(new PropertyChangedCallback(ChartViewModelChanged)));

            // Dark mode defaults to false when nothing sets it.
            IsDarkModeProperty = DependencyProperty.Register("IsDarkMode", typeof(bool), typeof(SpectrumViewer), new PropertyMetadata(false));

            // Makes WPF look up the default style keyed by this type, which supplies the template
            // that Initialize searches for the ruler modifier.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SpectrumViewer), new FrameworkPropertyMetadata(typeof(SpectrumViewer)));
        }

        /// <summary>
        /// Must match the x:Name of the ruler modifier part in the control template.
        /// </summary>
        private static string RulerSelectionModifierName => "RulerSelection";

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        protected override void Initialize()
        {
            // Throws when the part is missing, or is present but not a RulerModifierExtension, so
            // a replacement template must keep it under this name.
            if (GetTemplateChild(RulerSelectionModifierName) is not RulerModifierExtension ruler)
            {
                throw new TopDownException("Unable to find modifier with name \"" + RulerSelectionModifierName + "\"");
            }

            _rulerSelectionModifier = ruler;
            // From here on, every ruler drag is handled by RulerSelection_PerformingSelection.
            _rulerSelectionModifier.PerformingSelection += RulerSelection_PerformingSelection;

            base.Initialize();
        }

        /// <summary>
        /// Identifies the chart view model property.
        /// </summary>
        public static readonly DependencyProperty ChartViewModelProperty;

        /// <summary>
        /// Gets or sets the data for this chart.
        /// </summary>
        public override ChartViewModel? ChartViewModel
        {
            get { return (ChartViewModel)GetValue(ChartViewModelProperty)!; }
            set { SetValue(ChartViewModelProperty, value!); }
        }

        /// <summary>
        /// Forwards changes of the chart view model to the base viewer.
        /// </summary>
        static void ChartViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Casting back to SpectrumViewer lets the shared base handler run for this control's
            // own property.
            if (d is SpectrumViewer spectrumViewer)
            {
                ChartViewerBase.ChartViewModelChanged(spectrumViewer, e);
            }
        }

        /// <summary>
        /// When ruler selection triggered, determines the points which were selected
        /// </summary>
        private void RulerSelection_PerformingSelection(object? sender, RulerModifierExtension.RulerSelectionEventArgs? e)
        {
            // Null event data, missing axes or a view model that is not a SpectralChartViewModel
            // all end the handler before anything is removed or drawn.
            if (e is null)
                return;

            //avoid exception if zoom to range
            if (Chart?.XAxis is null || Chart.YAxes.Default is null)
                return;

            // Maintain a reference to the data series
            if (ChartViewModel is not SpectralChartViewModel viewModel)
                return;

            // Clears earlier measurement annotations first, unless the view model allows several
            // at once, so the new ruler does not stack on the old one.
            RemoveAnnotationsIfNeeded();

            // Item1 and Item2 are the drag's two endpoints in pixels; they are converted to data
            // values below.
            var point1 = e.Points.Item1;
            var point2 = e.Points.Item2;

            // Turn the pixel coordinates into our data model coordinates
            var xCalc = Chart.XAxis.GetCurrentCoordinateCalculator();
            var dataX1 = xCalc.GetDataValue(point1.X);
            var dataX2 = xCalc.GetDataValue(point2.X);

            // Places the ΔX label one third of the way from the smaller X to the larger, whatever
            // the drag direction: X values 100 and 130 give 110.
            var textAnnotationX = dataX1 < dataX2 ? dataX1 + (dataX2 - dataX1) / 3 : dataX2 + (dataX1 - dataX2) / 3;
            // The test uses pixel Y, not data Y. With a tolerance of 10, endpoints at 200 and 205
            // px differ by 5, so only the horizontal line and ΔX label are drawn.
            bool combinedMeasurement = Math.Abs(point1.Y - point2.Y) >= viewModel.RulerYAxisTolerance;

            var yCalc = Chart.YAxes.Default.GetCurrentCoordinateCalculator();
            var dataY1 = yCalc.GetDataValue(point1.Y);
            var dataY2 = yCalc.GetDataValue(point2.Y);
            // Places the ΔY label about 59% of the way (1/1.7) from the lower Y to the higher: 0
            // and 1.7e6 give 1e6.
            var textAnnotationY = dataY1 < dataY2 ? dataY1 + (dataY2 - dataY1) / 1.7 : dataY2 + (dataY1 - dataY2) / 1.7;

            //First draw the auto-adjusted measurement and text annotations
            if (viewModel.AutoAdjustRulerPoints)
            {
                //Find the Newly adjusted points if needed
                var point = AutoAdjustingRulerPoints(dataX1, dataY1);
                // Each endpoint is snapped on its own; an endpoint with no nearby candidate keeps
                // its raw position.
                var adjustedPoint2 = AutoAdjustingRulerPoints(dataX2, dataY2);
                var textAnnotationX2 = point.X < adjustedPoint2.X ? point.X + (adjustedPoint2.X - point.X) / 3 : adjustedPoint2.X + (point.X - adjustedPoint2.X) / 3;
                var textAnnotationY2 = point.Y < adjustedPoint2.Y ? point.Y + (adjustedPoint2.Y - point.Y) / 1.7 : adjustedPoint2.Y + (point.Y - adjustedPoint2.Y) / 1.7;

                // Green marks the snapped measurement; the raw one below is red, and both appear
                // when both flags are set.
                DrawLinesForRuler(point.X, adjustedPoint2.X, point.Y, adjustedPoint2.Y, Colors.Green, combinedMeasurement);

                var deltaX = adjustedPoint2.X - point.X;
                var abs = Math.Abs(deltaX);

                // ΔX is signed, so a right-to-left drag shows a negative value. When |ΔX| lies
                // strictly between 0 and 1 a second line adds its reciprocal: ΔX 0.25 gives
                // "ΔX:0.25" and "1/ΔX:4.00". The label sits at the start point's Y, level with the
                // horizontal line.
                ChartViewModel.Annotations.Add(new TextAnnotationViewModel
                {
                    Text = $"ΔX:{deltaX:F2}{(abs < 1 && abs != 0 ? $"  \n1/ΔX:{1 / abs:F2}" : null)}",
                    X1 = textAnnotationX2,
                    Y1 = point.Y,
                    Foreground = new SolidColorBrush(Colors.Green),
                    IsEditable = true,
                });

                // delta Y
                // -------
                if (combinedMeasurement)
                {
                    ChartViewModel.Annotations.Add(new TextAnnotationViewModel
                    {
                        Text = viewModel.RatioMeasurement ? $"ΔY:{point.Y / adjustedPoint2.Y:F2}x" : $"ΔY:{adjustedPoint2.Y - point.Y:0.0E0}",
                        X1 = adjustedPoint2.X,
                        Y1 = textAnnotationY2,
                        Foreground = new SolidColorBrush(Colors.Green),
                        IsEditable = true,
                    });
                }
            }

            //Now draw the original measurement and text annotation
            if (viewModel.OriginalRulerPoints)
            {
                // Uses the raw converted coordinates; if neither flag is set, the handler only
                // removes old annotations.
                DrawLinesForRuler(dataX1, dataX2, dataY1, dataY2, Colors.Red, combinedMeasurement);
                var deltaX = dataX2 - dataX1;
                var abs = Math.Abs(deltaX);

                ChartViewModel.Annotations.Add(new TextAnnotationViewModel
                {
                    Text = $"ΔX:{deltaX:F2}{(abs < 1 && abs != 0 ? $"  \n1/ΔX:{1 / abs:F2}" : null)}",
                    X1 = textAnnotationX,
                    Y1 = dataY1,
                    Foreground = new SolidColorBrush(Colors.Red),
                    IsEditable = true,
                });

                // delta Y
                // -------
                if (combinedMeasurement)
                {
                    ChartViewModel.Annotations.Add(new TextAnnotationViewModel
                    {
                        Text = viewModel.RatioMeasurement ? $"ΔY:{dataY1 / dataY2:F2}x" : $"ΔY:{dataY2 - dataY1:0.0E0}",
                        X1 = dataX2,
                        Y1 = textAnnotationY,
                        Foreground = new SolidColorBrush(Colors.Red),
                        IsEditable = true,
                    });
                }
            }
        }

        /// <summary>
        /// Finds the data point with the nearest X value and scans within the allowed Y range
        /// to find closest point.
        /// </summary>
        private System.Windows.Point AutoAdjustingRulerPoints(double startX, double startY)
        {
            // Only the first renderable series is searched; First throws if the chart has no
            // series.
            var xyDataSeries = ChartViewModel.RenderableSeries.First().DataSeries;
            var xRange = ChartViewModel.VisibleRangeX;
            var yRange = ChartViewModel.VisibleRangeY;
            // Both visible ranges are needed to scale distances below, so a missing one throws
            // rather than skipping the snap.
            if (xRange is null || yRange is null)
                throw new TopDownException("Chart visible range is null.");
            // Get visible range of chart for coordinate calculations
            var visibleXMin = ThrowIfNot<double>(xRange.Min);
            var visibleXMax = ThrowIfNot<double>(xRange.Max);
            var visibleYMin = ThrowIfNot<double>(yRange.Min);
            var visibleYMax = ThrowIfNot<double>(yRange.Max);
            // Convert visible data values to integer coordinates in the range (0 -> xyDataSeries.Count - 1)
            var visibleRange = xyDataSeries.GetIndicesRange(xRange, SearchMode.RoundDown, SearchMode.RoundUp);
            // Candidates must lie within a tenth of the visible X width: a visible range of 100 to
            // 600 gives a window of ±50.
            var threshold = (visibleXMax - visibleXMin) / 10;
            List<int> indexes = [];
            // Scan all visible points and check if they cross over the selected Y point
            for (var i = visibleRange.Min; i < visibleRange.Max; i++)
            {
                var x = xyDataSeries.XValues[i];
                var xf = x is double xf2 ? xf2 : throw new TopDownException("Expected double values.");
                var y = xyDataSeries.YValues[i];
                var yf = y is double yf2 ? yf2 : throw new TopDownException("Expected double values.");
                // A point qualifies when the clicked Y is strictly between 75% and 125% of its Y
                // (Y 1000 accepts clicks at 751 to 1249) and its X is within the window. Because
                // of the multiplicative band, a point with Y at or below zero never qualifies.
                if (yf * .75 < startY && yf * 1.25 > startY && Math.Abs(xf - startX) < threshold)
                {
                    indexes.Add(i);
                }
            }
            // With no candidates, the raw click position is returned unchanged.
            if (indexes.Any())
            {
                //find the closest point
                var xInterval = visibleXMax - visibleXMin;
                var yInterval = visibleYMax - visibleYMin;
                List<Point> data = new List<Point>();
                foreach (var index in indexes)
                {
                    var x = ThrowIfNot<double>(xyDataSeries.XValues, index);
                    var y = ThrowIfNot<double>(xyDataSeries.YValues, index);
                    // Rescales to percent of the visible range so X and Y distances are comparable
                    // despite different units: X 350 in a range of 100 to 600 becomes 50.
                    var xMarginal = (x - visibleXMin) / xInterval * 100;
                    var yMarginal = (y - visibleYMin) / yInterval * 100;
                    data.Add(new Point(xMarginal, yMarginal));
                }
                var startXMarginal = (startX - visibleXMin) / xInterval * 100;
                var startYMarginal = (startY - visibleYMin) / yInterval * 100;
                double[] diffs = new double[data.Count];
                var minIndex = 0;
                for (int i = 0; i < data.Count; i++)
                {
                    var point = data[i];
                    // Euclidean distance in percent space; the strict comparison keeps the
                    // earliest candidate on a tie.
                    diffs[i] = (Math.Sqrt((point.X - startXMarginal) * (point.X - startXMarginal) + (point.Y - startYMarginal) * (point.Y - startYMarginal)));
                    if (diffs[i] < diffs[minIndex])
                        minIndex = i;
                }
                // Returns the candidate's real data values, not its percent coordinates.
                var newX = ThrowIfNot<double>(xyDataSeries.XValues, indexes[minIndex]);
                var newY = ThrowIfNot<double>(xyDataSeries.YValues, indexes[minIndex]);
                return new Point(newX, newY);
            }
            return new System.Windows.Point(startX, startY);
        }

        /// <summary>
        /// A null list or an element of another type throws instead of returning a default.
        /// </summary>
        private T ThrowIfNot<T>(IList? series, int index)
        {
            return series?[index] is T t ? t : throw new TopDownException($"Expected {typeof(T)} value.");
        }

        /// <summary>
        /// Used for visible-range bounds, which must hold doubles.
        /// </summary>
        private T ThrowIfNot<T>(IComparable? comparable)
        {
            return comparable is T t ? t : throw new TopDownException($"Expected {typeof(T)} value.");
        }

        /// <summary>
        /// Removes old Ruler Annotations
        /// </summary>
        private void RemoveAnnotationsIfNeeded()
        {
            // Maintain a reference to the data series
            if (ChartViewModel is not SpectralChartViewModel viewModel)
                return;
            // Removes every line-arrow annotation and every text annotation containing "Δ",
            // including ones not made by this ruler. Items are gathered first and removed
            // afterwards so the indexed loop never sees the collection shrink.
            if (!viewModel.AllowMultipleMeasurements)
            {
                List<IAnnotationViewModel> remove = new List<IAnnotationViewModel>();
                for (int i = 0; i < ChartViewModel.Annotations.Count; i++)
                {
                    if (ChartViewModel.Annotations[i] is LineArrowAnnotationViewModel)
                    {
                        remove.Add(ChartViewModel.Annotations[i]);
                    }
                    else
                    {
                        if (ChartViewModel.Annotations[i] is TextAnnotationViewModel tavm && tavm.Text.Contains("Δ"))
                        {
                            remove.Add(ChartViewModel.Annotations[i]);
                        }
                    }
                }
                foreach (IAnnotationViewModel item in remove)
                {
                    ChartViewModel.Annotations.Remove(item);
                }
            }
        }

        /// <summary>
        /// Draws an L shape: a horizontal segment at startY from startX to endX, and, when showY is
        /// set, a vertical segment at endX from startY to endY.
        /// </summary>
        private void DrawLinesForRuler(double startX, double endX, double startY, double endY, Color color, bool showY = true)
        {
            if (showY)
            {
                // Y line
                ChartViewModel.Annotations.Add(new LineArrowAnnotationViewModel
                {
                    Stroke = color,
                    X1 = endX,
                    X2 = endX,
                    Y1 = startY,
                    Y2 = endY,
                });
                // Y line tail
                ChartViewModel.Annotations.Add(new LineArrowAnnotationViewModel
                {
                    Stroke = color,
                    X1 = endX,
                    X2 = endX,
                    Y1 = endY,
                    Y2 = startY,
                });
            }
            // X line
            ChartViewModel.Annotations.Add(new LineArrowAnnotationViewModel
            {
                Stroke = color,
                X1 = startX,
                X2 = endX,
                Y1 = startY,
                Y2 = startY,
            });
            // Reverse copy of the horizontal segment, matching the paired vertical arrows above.
            ChartViewModel.Annotations.Add(new LineArrowAnnotationViewModel
            {
                Stroke = color,
                X1 = endX,
                X2 = startX,
                Y1 = startY,
                Y2 = startY,
            });
        }


        /// <summary>
        /// Identifies the color mode property.
        /// </summary>
        public static readonly DependencyProperty IsDarkModeProperty;

        /// <summary>
        /// Gets or sets whether the styles should be in dark mode.
        /// </summary>
        public bool IsDarkMode
        {
            get { return (bool)GetValue(IsDarkModeProperty); }
            set { SetValue(IsDarkModeProperty, value); }
        }
    }
}
