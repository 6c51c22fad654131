/*
 * Builds polygon annotations one point per right mouse press. Each press converts the click to
 * data coordinates through the first renderable series' axes and appends it to the last polygon in
 * the surface's annotation collection, or starts a new polygon when the collection is empty. The
 * whole collection is rebuilt on every press: each polygon is copied into a fresh annotation from
 * UtilityService.Service, the collection is cleared, the copies are re-added, and
 * AddBoxAnnotations then receives them together with sizes derived from the data range.
 */
using System;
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
using System.Collections.Generic;

namespace Welveza.Oso
{
    public class PolygonAnnotationModifier : ChartModifierBase
    {
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            // First() and DataSeries below need at least one renderable series that has a data
            // series.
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


                if (ParentSurface.Annotations != null)
                {
                    SolidColorBrush lineBrush;
                    SolidColorBrush fillBrush;

                    UtilityService.Service.GetStrokeFill(out lineBrush, out fillBrush);
                    // Width of the X data range divided by 512, computed in float; X from 0 to
                    // 1024 gives 2. Like boxY (the Y range divided by 256), it is only passed on
                    // to AddBoxAnnotations.
                    float boxX = (Convert.ToSingle(ParentSurface.RenderableSeries.First().DataSeries.XMax) 
                        - Convert.ToSingle(ParentSurface.RenderableSeries.First().DataSeries.XMin)) / 512;

                    float boxY = (Convert.ToSingle(ParentSurface.RenderableSeries.First().DataSeries.YMax) 
                        - Convert.ToSingle(ParentSurface.RenderableSeries.First().DataSeries.YMin)) / 256;

                    // Copy the existing polygons; the clicked point is appended to the last one
                    List<PolygonAnnotation> annotationsCopy = new List<PolygonAnnotation>();

                    if (ParentSurface.Annotations.Count > 0)
                    {
                        var polygonIndex = 0;
                        // Finds the index of the last PolygonAnnotation. If the collection holds
                        // annotations but no polygon, the index stays 0, nothing is copied below,
                        // and the click adds no point.
                        for(int i = 0; i < ParentSurface.Annotations.Count; i++)
                        {
                            if (ParentSurface.Annotations[i] is PolygonAnnotation polygons)
                            {
                                polygonIndex = i;
                            }
                        }

                        for(int i = 0; i < ParentSurface.Annotations.Count; i++)
						{
                            if (ParentSurface.Annotations[i] is PolygonAnnotation polygon)
						    {
                                var x = UtilityService.Service.GenerateNewPolygonAnnotation(lineBrush, fillBrush);
                                // Base points are copied through float, so the copied coordinates
                                // keep only single precision.
                                foreach (var basePoint in polygon.InitialBasePoints)
                                {
                                    x.InitialBasePoints.Add(new ComparablePoint(
                                        Convert.ToSingle(basePoint.X), Convert.ToSingle(basePoint.Y)));
                                }
                                // Only the last polygon gets the clicked point; earlier polygons
                                // are copied unchanged.
                                if(i == polygonIndex)
                                {
                                    x.InitialBasePoints.Add(new ComparablePoint(xVal, yVal));
                                }
                                annotationsCopy.Add(x);
                            }
                        }
                    }
                    else
                    {
                        var x = UtilityService.Service.GenerateNewPolygonAnnotation(lineBrush, fillBrush);
                        x.InitialBasePoints.Add(new ComparablePoint(xVal, yVal));
                        annotationsCopy.Add(x);
                    }
                    
                    // Clear removes every annotation, including non-polygon ones, before only the
                    // polygon copies are re-added.
                    ParentSurface.Annotations.Clear();

                    foreach (var poly in annotationsCopy)
                    {
                        ParentSurface.Annotations.Add(poly);
                    }

                    UtilityService.Service.AddBoxAnnotations(
                       ParentSurface.Annotations,lineBrush, boxX, boxY, annotationsCopy);                    
                }
            }

        }

      
    }
}
