/*
 * Wraps a SciChart surface in a templated WPF control and keeps its axes inside range limits from
 * a view model. OnApplyTemplate calls Initialize, which finds the named surface, X axis and area
 * selection modifier in the template and then wires their events. SetVisibleRangeLimit stores the
 * limits in RangeLimits, and UpdateRangeLimit applies them once the axes exist, either at once or
 * from the chart's Loaded event. ZoomXYAxis animates the X axis to a range and fits each Y axis to
 * the data its series hold in that range. Area selections on the chart are passed to the view
 * model's selected X range.
 */
using Welveza.SpectralViewing.DataSelection;
using Welveza.SpectralViewing.ViewModels;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Welveza.SpectralViewing.Controls;

public abstract class ChartViewerBase : Control
{
    /// <summary>
    /// Set once UpdateRangeLimit has applied limits, so later calls keep the user's X zoom;
    /// ResetVisibleRangeLimit clears it.
    /// </summary>
    private bool _hasPerformedInitialZoom;
    private AreaSelectionModifier? _dataSelectionModifier;

    public static readonly DependencyProperty AxisForegroundStyleProperty = DependencyProperty.Register(
        nameof(AxisForegroundStyle), typeof(Style), typeof(ChartViewerBase), new PropertyMetadata(default));

    public static readonly DependencyProperty YAxisTitleStyleProperty = DependencyProperty.Register(
        nameof(YAxisTitleStyle), typeof(Style), typeof(ChartViewerBase), new PropertyMetadata(default));

    public static readonly DependencyProperty YAxisTickLabelStyleProperty = DependencyProperty.Register(
        nameof(YAxisTickLabelStyle), typeof(Style), typeof(ChartViewerBase), new PropertyMetadata(default));

    public static readonly DependencyProperty TickStyleProperty = DependencyProperty.Register(
        nameof(TickStyle), typeof(Style), typeof(ChartViewerBase), new PropertyMetadata(default));

    public static readonly DependencyProperty ExportWithTransparentBackgroundProperty = DependencyProperty.Register(
        nameof(ExportWithTransparentBackground), typeof(bool), typeof(ChartViewerBase),
        new PropertyMetadata(default(bool)));

    private static string ChartName => "chart";
    private static string XAxisName => "XAxis";
    private static string DataSelectionModifierName => "DataSelection";

    public abstract ChartViewModel ChartViewModel { get; set; }

    /// <summary>
    /// Shared change handler for the ChartViewModel property of derived viewers: the viewer is
    /// removed from the old view model and added to the new one, and either side may be null.
    /// </summary>
    internal static void ChartViewModelChanged(ChartViewerBase viewer, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is ChartViewModel oldChartViewModel)
        {
            oldChartViewModel.RemoveAttachedViewer(viewer);
        }

        if (e.NewValue is ChartViewModel newChartViewModel)
        {
            newChartViewModel.AddAttachedViewer(viewer);
        }
    }

    protected SciChartSurface? Chart { get; set; }

    protected IAxis? XAxis { get; set; }

    /// <summary>
    /// Kept so that limits set before the template is applied or the chart is loaded can still be
    /// applied later by UpdateRangeLimit.
    /// </summary>
    internal ChartViewModel.RangeLimit? RangeLimits { get; set; }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        Initialize();
    }

    public SciChartSurface? GetChart()
    {
        return Chart;
    }

    /// <summary>
    /// The template must contain parts named "chart", "XAxis" and "DataSelection", or a
    /// TopDownException is thrown. All three are stored before SetupEventHandlers runs, because it
    /// subscribes to them.
    /// </summary>
    protected virtual void Initialize()
    {
        if (GetTemplateChild(ChartName) is not SciChartSurface chart)
        {
            throw new TopDownException($"Unable to find SciChartSurface with name \"{ChartName}\"");
        }

        Chart = chart;

        if (GetTemplateChild(XAxisName) is not IAxis xAxis)
        {
            throw new TopDownException($"Unable to find axis with name \"{XAxisName}\"");
        }

        XAxis = xAxis;

        if (GetTemplateChild(DataSelectionModifierName) is not AreaSelectionModifier selectionModifier)
        {
            throw new TopDownException($"Unable to find modifier with name \"{DataSelectionModifierName}\"");
        }

        _dataSelectionModifier = selectionModifier;

        SetupEventHandlers();
    }

    private ICollection<IAxis>? GetYAxes()
    {
        return Chart?.YAxes;
    }

    private void SetupEventHandlers()
    {
        if (Chart is not null)
        {
           // Applies RangeLimits that were stored before the axes were ready, since
           // UpdateRangeLimit does nothing until the X axis, the Y axes and the limits all exist.
           Chart.Loaded += (o, e) => 
           {
               UpdateRangeLimit();
           }; 
        }


        if (_dataSelectionModifier is not null)
        {
            // Passes the selection's data-space bounds to the view model.
            _dataSelectionModifier.AreaSelectionChanged += (o,e) =>
            {
                ChartViewModel.UpdatedSelectedXRange(e.X1, e.X2);
            };
        }
    }

    /// <summary>
    /// Clears visible ranges and limits on every axis and resets the initial-zoom flag, so the next
    /// UpdateRangeLimit shows the full X limit again.
    /// </summary>
    public void ResetVisibleRangeLimit()
    {
        if (XAxis is not null)
        {
            XAxis.VisibleRange = null;
            XAxis.VisibleRangeLimit = null;
            _hasPerformedInitialZoom = false;
        }

        ICollection<IAxis> yAxes = GetYAxes();
        if (yAxes is not null && yAxes.Any())
        {
            foreach (IAxis yAxis in yAxes)
            {
                yAxis.VisibleRange = null;
                yAxis.VisibleRangeLimit = null;
            }
        }
    }

    public void SetVisibleRangeLimit(double left, double right, double absoluteBottom, double viewBottom, double absoluteTop, double viewTop)
    {
        RangeLimits = new ChartViewModel.RangeLimit(left, right, absoluteBottom, viewBottom, absoluteTop, viewTop);
        UpdateRangeLimit();
    }

    /// <summary>
    /// The X limit is MinX..MaxX, widened by the X axis GrowBy. The Y limits use the absolute
    /// bounds, widened by the GrowBy of each axis's ChartAxis data context; there is no widening
    /// when the context is not a ChartAxis.
    /// </summary>
    protected void UpdateRangeLimit()
    {
        ICollection<IAxis> yAxes = GetYAxes();

        if (XAxis is not null && yAxes is not null && yAxes.Any() && RangeLimits is not null)
        {
            SetVisibleRangeLimit(XAxis, RangeLimits.MinX, RangeLimits.MaxX);

            // The X view jumps to the full limit only on the first application or after the range
            // was cleared, so a zoom the user has made survives later limit updates.
            if (!_hasPerformedInitialZoom || XAxis.VisibleRange is null)
            {
                XAxis.VisibleRange = XAxis.VisibleRangeLimit;
            }

            foreach (var yAxis in yAxes)
            {
                ChartAxis? viewModel = yAxis.DataContext as ChartAxis;
                SetVisibleRangeLimit(yAxis, RangeLimits.MinYAbsolute, RangeLimits.MaxYAbsolute, viewModel?.GrowBy);
                SetVisibleRange(yAxis, RangeLimits.MinYAbsolute, RangeLimits.MinYView, RangeLimits.MaxYAbsolute, RangeLimits.MaxYView);
            }

            _hasPerformedInitialZoom = true;
        }
    }

    protected void SetVisibleRangeLimit(IAxis axis, double min, double max)
    {
        SetVisibleRangeLimit(axis, min, max, axis.GrowBy);
    }

    /// <summary>
    /// With SciChart's GrowBy, 0..100 grown by (0, 0.1) becomes 0..110. A null growByRange leaves
    /// the limit at exactly min..max.
    /// </summary>
    protected void SetVisibleRangeLimit(IAxis axis, double min, double max, IRange<double>? growByRange)
    {
        IRange<double> visibleRange = new DoubleRange(min, max);
        if (growByRange is not null)
        {
            visibleRange = visibleRange.GrowBy(growByRange.Min, growByRange.Max);
        }
        axis.VisibleRangeLimit = visibleRange;
    }

    /// <summary>
    /// Shows the view window when it is narrower than the absolute bounds on either side; otherwise
    /// it shows the whole limit. Example: absolute 0..1000 with view 0..200 gives 1000 &gt; 200, so
    /// the axis shows 0..200, widened by its GrowBy if that is defined.
    /// </summary>
    protected void SetVisibleRange(IAxis axis, double absoluteBottom, double viewBottom, double absoluteTop, double viewTop)
    {
        if (absoluteTop > viewTop || absoluteBottom < viewBottom)
        {
            IRange<double> visibleRange = new DoubleRange(viewBottom, viewTop);;
            if (axis.GrowBy?.IsDefined ?? false)
            {
                visibleRange = visibleRange.GrowBy(axis.GrowBy.Min, axis.GrowBy.Max);
            }
            axis.VisibleRange = visibleRange;
        }
        else
        {
            axis.VisibleRange = axis.VisibleRangeLimit;
        }
    }

    public Style AxisForegroundStyle
    { 
        get => (Style)GetValue(AxisForegroundStyleProperty);
        set => SetValue(AxisForegroundStyleProperty, value);
    }  

    public Style YAxisTitleStyle
    { 
        get => (Style)GetValue(YAxisTitleStyleProperty);
        set => SetValue(YAxisTitleStyleProperty, value);
    }  

    public Style YAxisTickLabelStyle { 
        get => (Style)GetValue(YAxisTickLabelStyleProperty);
        set => SetValue(YAxisTickLabelStyleProperty, value);
    }  

    public Style TickStyle
    { 
        get => (Style)GetValue(TickStyleProperty);
        set => SetValue(TickStyleProperty, value);
    }

    public void ZoomXAxis(double fromCoord, double toCoord)
    {
        ZoomXYAxis(new DoubleRange(fromCoord, toCoord));
    }

    /// <summary>
    /// Returns without zooming when there is no chart, the Y axis collection is empty, or the X
    /// axis has no parent surface.
    /// </summary>
    public void ZoomXYAxis(DoubleRange xRange, DoubleRange? yRange = null, bool setVisibleRangeLimits = false)
    {
        ICollection<IAxis> yAxes = GetYAxes();
        if (Chart is null || yAxes is not null && !yAxes.Any() || XAxis is null)
        {
            return;
        }

        if (XAxis.ParentSurface is not ISciChartSurface s)
            return;

        var ranges = new Dictionary<IAxis, IRange>();

        // Only series bound to this X axis count. Each Y axis gets the union of its series' Y
        // extents within xRange, starting from an empty DoubleRange.
        foreach (IRenderableSeries rs in s.RenderableSeries.Where(x => x.XAxisId == XAxis.Id))
        {
            if(rs.YAxis is not null)
            {
                if(!ranges.ContainsKey(rs.YAxis))
                {
                    ranges[rs.YAxis] = new DoubleRange();
                }

                IRange yrange = rs.GetYRange(xRange);
                
                if(yrange is not null && yrange.IsDefined)
                {
                    ranges[rs.YAxis] = ranges[rs.YAxis].Union(yrange);
                }
            }
        }

        // Y axes that no series links to this X axis are absent from the dictionary and keep their
        // current range.
        TimeSpan animationDuration = TimeSpan.FromMilliseconds(500);
        foreach(var kv in ranges)
        {
            IAxis? yAxis = kv.Key;
            IRange yRangeValue = kv.Value;

            // An explicit yRange turns auto-ranging off and is applied to every collected Y axis
            // alike. Without one, each axis is fitted to its own data union plus its GrowBy.
            if (yRange is not null)
            {
                yAxis.AutoRange = AutoRange.Never;
                if (setVisibleRangeLimits)
                {
                    yAxis.VisibleRangeLimit = yRange;
                }

                if (yAxis is not null)
                {
                    yAxis.AnimateVisibleRangeTo(yRange, animationDuration);
                }
            }
            else
            {
                IRange range = yAxis.GrowBy is not null ? yRangeValue.GrowBy(yAxis.GrowBy.Min, yAxis.GrowBy.Max) : yRangeValue;
                if (yAxis is not null)
                {
                    yAxis.AnimateVisibleRangeTo(range, animationDuration);
                }
            }
        }

        // The X axis animates last, using the same 500 ms duration; when setVisibleRangeLimits is
        // set, xRange also becomes the X limit.
        if (xRange is not null)
        {
            if (setVisibleRangeLimits)
            {
                XAxis.VisibleRangeLimit = xRange;
            }
            
            XAxis?.AnimateVisibleRangeTo(xRange, animationDuration);
        }

    }

    public bool ExportWithTransparentBackground
    {
        get => (bool)GetValue(ExportWithTransparentBackgroundProperty);
        set => SetValue(ExportWithTransparentBackgroundProperty, value);
    }
}
