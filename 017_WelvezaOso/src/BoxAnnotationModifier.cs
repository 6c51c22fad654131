using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.DrawingTools.TradingAnnotations;
using SciChart.Charting.DrawingTools.TradingAnnotations.Models;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility.Mouse;

namespace Welveza.Oso
{
    /// <summary>
    /// A ChartModifier which, when the right mouse button is pressed and released, creates a permanent box annotation
    /// on the chart spanning the X range between the pressed and released positions.
    /// </summary>
    public class BoxAnnotationModifier : ChartModifierBase
    {
        /// <summary>
        /// Stored in data units, not pixels.
        /// </summary>
        private Point _startPoint, _endPoint;

        /// <summary>
        /// When the right mouse button is pressed, stores the start position in data coordinates
        /// </summary>
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            // A right press records the start; nothing is drawn until release.
            if (e.MouseButtons == MouseButtons.Right)
            {
                // Point
                Point localPoint = GetPointRelativeTo(e.MousePoint, ModifierSurface);

                // coordinate calculators for the X and Y axes
                ICoordinateCalculator<double> xCalc = ParentSurface.RenderableSeries.First().XAxis
                    .GetCurrentCoordinateCalculator();

                // Uses the first series' axes, so the surface needs at least one series.
                ICoordinateCalculator<double> yCalc = ParentSurface.RenderableSeries.First().YAxis
                    .GetCurrentCoordinateCalculator();

                // get data values
                double xVal = xCalc.GetDataValue(localPoint.X);

                double yVal = yCalc.GetDataValue(localPoint.Y);

                _startPoint = new Point(xVal, yVal); ;
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            // Any right release adds a box, even without a matching press; _startPoint then keeps
            // its previous value or the origin.
            if (e.MouseButtons == MouseButtons.Right)
            {
               // Point
               Point localPoint = GetPointRelativeTo(e.MousePoint, ModifierSurface);

                // coordinate calculators for the X and Y axes
                ICoordinateCalculator<double> xCalc = ParentSurface.RenderableSeries.First().XAxis
                    .GetCurrentCoordinateCalculator();

                ICoordinateCalculator<double> yCalc = ParentSurface.RenderableSeries.First().YAxis
                    .GetCurrentCoordinateCalculator();

                // get data values
                double xVal = xCalc.GetDataValue(localPoint.X);

                double yVal = yCalc.GetDataValue(localPoint.Y);

                _endPoint = new Point(xVal, yVal); ;
   
                // Border and fill share one color at 60 percent opacity so the band stays
                // see-through.
                SolidColorBrush lineBrush = new SolidColorBrush(App.GetColor("DefaultColorScheme100"));
                lineBrush.Opacity = .6;

                SolidColorBrush fillBrush = new SolidColorBrush(App.GetColor("DefaultColorScheme100"));
                fillBrush.Opacity = .6;

                if (ParentSurface.Annotations != null)
                {
                    var annotations = ParentSurface.Annotations;

                    var boxAnnotation = new BoxAnnotation();
                    // Orders the ends so X1 is the smaller data value whichever way the drag went.
                    boxAnnotation.X1 = _startPoint.X < _endPoint.X ? _startPoint.X : _endPoint.X;
                    boxAnnotation.X2 = _endPoint.X > _startPoint.X ? _endPoint.X : _startPoint.X;
                    // Fixed vertical span from 0 to 100000000 in data units, meant to cover the
                    // whole intensity range.
                    boxAnnotation.Y1 = 100000000;
                    boxAnnotation.Y2 = 0;
                    boxAnnotation.BorderBrush = lineBrush;
                    boxAnnotation.Background = fillBrush;
                    var box = boxAnnotation;
                    annotations.Add(box);
				}
            }
        }
    }
}
