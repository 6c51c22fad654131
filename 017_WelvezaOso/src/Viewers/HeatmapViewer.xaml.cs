/*
 * Code-behind for a heatmap chart that reads its HeatmapTabViewModel from the DataContext and
 * wires collection handlers to it once. It turns rubber-band zooms, double-clicks and the
 * axes-range dialog into calls to UpdateHeatmap followed by ResetAnnotations. When an annotation
 * filter is removed, it rebuilds the polygon annotations without the matching polygon. It also
 * exports the chart as PNG.
 */
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.PointMarkers;
using System.Windows;
using System.Windows.Controls;

using System.Linq;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core;
using SciChart.Data.Model;
using SciChart.Charting.Visuals.RenderableSeries;
using SciCh = SciChart.Charting.Model.DataSeries;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using SciChart.Charting.ChartModifiers;
using System.Windows.Threading;
using Microsoft.Win32;
using Welveza.Oso.Dialogs;
using System.Runtime.CompilerServices;
using SciChart.Charting.Visuals.Annotations;
using System.Threading.Tasks;
using Syncfusion.UI.Xaml.Grid;
using Welveza.Oso.ViewModels;
using Syncfusion.UI.Xaml.Grid.ScrollAxis;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using Welveza.Windows;
using Syncfusion.Windows.Shared;
using System.Collections.Specialized;
using SciChart.Charting.DrawingTools.TradingAnnotations;

namespace Welveza.Oso.Viewers
{
    public partial class HeatmapViewer : UserControl
    {
        HeatmapTabViewModel _viewModel;


        public HeatmapViewer()
        {

            InitializeComponent();
            DataContextChanged += PlotsViewer_DataContextChanged;



        }
        private void PlotsViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // Only the AnnotationFilters handler is detached here. The HeatmapAnnotations handler
            // added in LoadAnnotations stays attached, and _annotationsLoaded is not reset, so a
            // later view model is not wired again.
            if (_viewModel != null && e.NewValue == null)
            {
                _viewModel.AnnotationFilters.CollectionChanged -= dataGrid_RecordDeleting;
               
            }

 

     

                _viewModel = e.NewValue as HeatmapTabViewModel;

            // The null-conditional makes a null CachedIons compare as false, so annotations are
            // loaded only when the view model has at least one cached ion.
            if (_viewModel != null && _viewModel.CachedIons?.Length > 0)
            {
                LoadAnnotations();
            }
            else
            {
                // Removing a handler that was never attached to this collection has no effect.
                if (scsHeatmap.Annotations != null)
                {
                    ((scsHeatmap.Annotations) as ObservableCollection<IAnnotation>).CollectionChanged -= HeatmapAnnotations_CollectionChanged;

                }
                
            }



        }

        bool _annotationsLoaded;

        /// <summary>
        /// Runs its body only once per control; later calls do nothing. The chart's annotations
        /// are bound to the view model's collection, so the polygons drawn on the chart are the
        /// ones it filters by, and their changes reach it through the handler put on that
        /// collection.
        /// </summary>
        private void LoadAnnotations()
        {
            if (!_annotationsLoaded)
            {
                _annotationsLoaded = true;
                _viewModel.HeatmapAnnotations.CollectionChanged += HeatmapAnnotations_CollectionChanged;
                _viewModel.AnnotationFilters.CollectionChanged += dataGrid_RecordDeleting;
            }
        }

        private async void SciChartSurface_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // When the dialog has set custom ranges, a double-click returns to those ranges,
            // passing false where the zoom handlers pass true. Otherwise it zooms out through the
            // view model.
            if (_viewModel.HeatmapHasBeenResized)
            {
                scsHeatmap.XAxis.VisibleRange = _viewModel.CurrentXRange;
                scsHeatmap.YAxis.VisibleRange = _viewModel.CurrentYRange;
                await _viewModel.UpdateHeatmap(new ZoomState(_viewModel.CurrentXRange, _viewModel.CurrentYRange), false);
                await _viewModel.ResetAnnotations();
            }
            else
            {
                await _viewModel.ZoomOutHeatmap();
                await _viewModel.ResetAnnotations();
            }
        }

        private async void EventRubberBandXyZoomModifier_ZoomPerformed(object sender, EventArgs e)
        {
            // The zoom handlers differ only in where each range comes from. This one reads both
            // ranges from the rubber-band modifier's axes.
            await ZoomPerformed(() => (sender as RubberBandXyZoomModifier).XAxis.VisibleRange, () => (sender as RubberBandXyZoomModifier).YAxis.VisibleRange);
        }
        private async void ZoomPerformedX(object sender, EventArgs e)
        {
            // X-only zoom: the Y range is taken from the chart's current Y axis.
            await ZoomPerformed(() => (sender as RubberBandXyZoomModifier).XAxis.VisibleRange, () => scsHeatmap.YAxis.VisibleRange);
        }
        private async void ZoomPerformedY(object sender, EventArgs e)
        {
            await ZoomPerformed(() => scsHeatmap.XAxis.VisibleRange, () => (sender as RubberBandXyZoomModifier).XAxis.VisibleRange);
        }
        private async Task ZoomPerformed(Func<IRange> getXRange, Func<IRange> getYRange)
        {

            DoubleRange xRange = null, yRange = null;
            // The ranges are read on the chart's dispatcher thread. Awaiting the operation ensures
            // both are assigned before UpdateHeatmap uses them. A range that is not a DoubleRange
            // becomes null.
            await scsHeatmap.Dispatcher.BeginInvoke(() =>
            {
                xRange = getXRange.Invoke() as DoubleRange;
                yRange = getYRange.Invoke() as DoubleRange;
            });

            await _viewModel.UpdateHeatmap(new ZoomState(xRange, yRange), true);
            await _viewModel.ResetAnnotations();



        }

        private void ExportBackgroundPng(object sender, RoutedEventArgs e)
        {

            // The two export handlers differ only in the flag passed to ExportPng.
            UtilityService.Service.ExportPng(scsHeatmap, true);
        }

        private void ExportNoBackgroundPng(object sender, RoutedEventArgs e)
        {

            UtilityService.Service.ExportPng(scsHeatmap, false);

        }

        private async void LaunchSetAxesRangesDialog(object sender, RoutedEventArgs e)
        {

            if (scsHeatmap != null)
            {

                double xStart = (double)scsHeatmap.XAxis.VisibleRange.Min;
                double xEnd = (double)scsHeatmap.XAxis.VisibleRange.Max;

                // The Y defaults are the intersection of all Y axes: the largest minimum and the
                // smallest maximum. For axes [0,10] and [2,8], yStart becomes 2 and yEnd becomes
                // 8. With no Y axes they stay at double.MinValue and double.MaxValue.
                double yStart = double.MinValue;
                double yEnd = double.MaxValue;

                foreach (var yAxis in scsHeatmap.YAxes)
                {
                    if (yAxis.VisibleRange.Min.CompareTo(yStart) > 0)
                        yStart = (double)yAxis.VisibleRange.Min;

                    if (yAxis.VisibleRange.Max.CompareTo(yEnd) < 0)
                        yEnd = (double)yAxis.VisibleRange.Max;
                }

                var axesRanges = new AxesRangeViewModel();
                axesRanges.XAxisType = _viewModel.ParameterX.AxisTitle;
                axesRanges.YAxisType = _viewModel.ParameterY.AxisTitle;

                axesRanges.XStart = xStart;
                axesRanges.XEnd = xEnd;
                axesRanges.OriginalXRange = _viewModel.OriginalXRange;
                axesRanges.OriginalYRange = _viewModel.OriginalYRange;
                axesRanges.YStart = yStart;
                axesRanges.YEnd = yEnd;

                // The dialog starts in original-range mode unless earlier custom ranges are in
                // effect.
                axesRanges.UsingOriginalRanges = !_viewModel.HeatmapHasBeenResized;


                var dialog = new SetAxesRangeDialog
                {
                    DataContext = axesRanges,
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };


                dialog.ShowDialog();

                // If the dialog is closed or cancelled, DialogResult is null or false and nothing
                // changes.
                if (dialog.DialogResult.HasValue)
                {
                    if (dialog.DialogResult.Value == true)
                    {
                        // Choosing the original ranges clears HeatmapHasBeenResized. Custom ranges
                        // set it, which makes a later double-click return to these ranges instead
                        // of zooming out.
                        if (axesRanges.UsingOriginalRanges)
                        {
                            _viewModel.CurrentXRange = _viewModel.OriginalXRange;
                            _viewModel.CurrentYRange = _viewModel.OriginalYRange;
                            _viewModel.HeatmapHasBeenResized = false;
                        }
                        else
                        {
                            _viewModel.CurrentXRange = new DoubleRange(axesRanges.XStart, axesRanges.XEnd);
                            _viewModel.CurrentYRange = new DoubleRange(axesRanges.YStart, axesRanges.YEnd);
                            _viewModel.HeatmapHasBeenResized = true;
                        }
                        // Only the primary X and Y axes are set, although the dialog's Y defaults
                        // were drawn from every Y axis.
                        scsHeatmap.XAxis.VisibleRange = _viewModel.CurrentXRange;
                        scsHeatmap.YAxis.VisibleRange = _viewModel.CurrentYRange;
                        await _viewModel.UpdateHeatmap(new ZoomState(_viewModel.CurrentXRange, _viewModel.CurrentYRange), false);
                        await _viewModel.ResetAnnotations();
                        // The zoom history is cleared, and the undo and redo commands are told to
                        // re-query CanExecute so their buttons update.
                        _viewModel.ResetZoomStates();
                        _viewModel.UndoZoomCommand.NotifyCanExecuteChanged();
                        _viewModel.RedoZoomCommand.NotifyCanExecuteChanged();


                    }

                }
            }






        }

        private void HeatmapAnnotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Turns any change to the collection into a property-change notification named
            // HeatmapAnnotations, so bindings on that property refresh.
            _viewModel.ManualOnPropertyChanged("HeatmapAnnotations");
        }


        private async void dataGrid_RecordDeleting(object sender, NotifyCollectionChangedEventArgs e)
        {
 
            // Only removals are handled; additions and other changes to AnnotationFilters are
            // ignored.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {

                if (_viewModel.HeatmapAnnotations != null && _viewModel.HeatmapAnnotations.Count > 0)
                {
                    // The surviving annotations must be built before the clears below, because
                    // GenerateNewAnnotations reads HeatmapAnnotations.
                    var newHeatmapAnnotations =GenerateNewAnnotations();




                    _viewModel.HeatmapAnnotations.Clear();
                    scsHeatmap.Annotations.Clear();

                    //add back the remaining shapes
                    UpdateAnnotationCollection(newHeatmapAnnotations, scsHeatmap.Annotations, false);

                    // If no annotations remain on the chart, HasAnnotationFilters is cleared.
                    if (scsHeatmap.Annotations.Count == 0)
                        _viewModel.HasAnnotationFilters = false;

                    await _viewModel.UpdateHeatmap(null, true);


                   
                    // Appends an empty polygon with 100 base points. Its Id is one more than
                    // HeatmapAnnotations' count at this point; for example, a count of 2 gives Id
                    // "3".
                    var bp=  new PolygonAnnotation()
                    {
                        Id = $"{_viewModel.HeatmapAnnotations.Count + 1}",
                        BasePointsCount = 100,
                    };

                   _viewModel.HeatmapAnnotations.Add(bp);


                }

            }
        }

        /// <summary>
        /// Keeps each polygon that has base points, except the one whose first base point matches
        /// SelectedAnnotationFilter's FirstX and FirstY. Items that are not polygons, and polygons
        /// with no points, are not carried over. The kept polygons are added to the new collection
        /// and also passed to AddBoxAnnotations with that collection.
        /// </summary>
        private AnnotationCollection GenerateNewAnnotations()
        {


            var newHeatmapAnnotations = new AnnotationCollection();


            UtilityService.Service.GetStrokeFillSize(_viewModel, out var fill, out var stroke, out var strokeThickness, out var circleSize);
            var polygonAnnotations = new List<PolygonAnnotation>();
                foreach (IAnnotation item in _viewModel.HeatmapAnnotations)
                {
                    PolygonAnnotation poly = item as PolygonAnnotation;
                    if (poly != null && poly.InitialBasePoints.Count > 0)
                    {
                        // Exact float equality works because each AnnotationFilter is built from
                        // the same Convert.ToSingle of the polygon's first base point (see
                        // UpdateAnnotationCollection).
                        if (Convert.ToSingle(poly.InitialBasePoints.First().X) == _viewModel.SelectedAnnotationFilter.FirstX
                            && Convert.ToSingle(poly.InitialBasePoints.First().Y) == _viewModel.SelectedAnnotationFilter.FirstY)
                        {
                            continue;
                        }
                        else
                        {
                            polygonAnnotations.Add(poly);



                        }

                        newHeatmapAnnotations.Add(poly);
                    }
                }
                UtilityService.Service.AddBoxAnnotations(
                    newHeatmapAnnotations,
                    fill, strokeThickness,
                    circleSize,
                    polygonAnnotations);




                    return newHeatmapAnnotations;

        }
        /// <summary>
        /// Copies each polygon from the source into a new polygon made by
        /// GenerateNewPolygonAnnotation with the current fill and stroke, narrowing its base points
        /// to float. Items that are not polygons are skipped. The source polygons are then passed
        /// to AddBoxAnnotations together with the target collection.
        /// </summary>
        private void UpdateAnnotationCollection(AnnotationCollection newHeatmapAnnotations, AnnotationCollection targetAnnotations, bool addAnnotationFilter)
        {
            UtilityService.Service.GetStrokeFillSize(_viewModel,
                    out var fill,
                    out var stroke,
                    out var strokeThickness,
                    out var circleSize);

            var polygonAnnotations = new List<PolygonAnnotation>();
            foreach (IAnnotation item in newHeatmapAnnotations)
            {
                if (item is PolygonAnnotation poly)
                {
                    polygonAnnotations.Add(poly);
                    var bp = UtilityService.Service.GenerateNewPolygonAnnotation(
                        fill, stroke);

                    // When the flag is set, records a filter keyed by the polygon's first base
                    // point as floats. GenerateNewAnnotations later matches on this key to drop
                    // the polygon.
                    if (addAnnotationFilter&&poly.InitialBasePoints.Count>0)
                        _viewModel.AnnotationFilters.Add(new AnnotationFilter(
                            Convert.ToSingle(poly.InitialBasePoints.First().X),
                            Convert.ToSingle(poly.InitialBasePoints.First().Y)));

                    foreach (var basePoint in poly.InitialBasePoints)
                    {
                        bp.InitialBasePoints.Add(new SciChart.Charting.DrawingTools.TradingAnnotations.Models.ComparablePoint(
                            Convert.ToSingle(basePoint.X), Convert.ToSingle(basePoint.Y)));
                    }
                    // The target receives the new copy, not the source polygon itself.
                    targetAnnotations.Add(bp);
                }
            }

            UtilityService.Service.AddBoxAnnotations(
                targetAnnotations,
                fill, strokeThickness,
                circleSize,
                polygonAnnotations);


        }

    }

}
