/*
 * Holds the chart state shared by one or more attached SciChart viewers: a Guid-keyed map of
 * series, each with optional noise and baseline data, the Y axes those series sit on, the bound
 * renderable series and the annotations. Derived view models call AddSeries, UpdateSeries and
 * RemoveSeries, which keep ChartData, the axis lookup, YAxes and RenderableSeries in step and then
 * push recomputed visible-range limits to every attached viewer. Setting VisibleRangeX rebuilds
 * peak labels and re-runs label placement, which slides crowded labels upward and hides those that
 * still collide. A dragged X span becomes selected points plus a shaded box. Export writes images
 * or clipboard data per viewer, or data files per series, and subclasses supply the save-dialog
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Core.Extensions;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using Welveza.SpectralViewing;
using Welveza.Tools;
using Welveza.IO.Mzml;
using Welveza.MassSpectrometry;
using Welveza.SpectralViewing.Controls;
using Welveza.SpectralViewing.DataSelection;
using Size = System.Windows.Size;

namespace Welveza.SpectralViewing.ViewModels;

/// <summary>
/// Abstract base: derived view models call the protected series methods and must supply
/// GetFileTypeFilter. Legend changes are posted to the application dispatcher, while every other
/// member edits the bound collections directly.
/// </summary>
public abstract class ChartViewModel : ObservableObject
{
	/// <summary>
	/// Fraction by which each new Y axis pads its range on one side; with data from 0 to 100 on a
	/// non-inverted axis, the top grows by 10.
	/// </summary>
	public const double GrowBySize = 0.1;
	/// <summary>
	/// Every series added through AddSeries, keyed by its Guid; AddById and RemoveById keep it in
	/// step with RenderableSeries.
	/// </summary>
	protected Dictionary<Guid, ChartInfo> ChartData;
	/// <summary>
	/// Maps a Y axis id to the ChartAxis also held in YAxes. Both are filled in
	/// AddYAxisIfDoesNotExist, emptied of that axis in RemoveYAxis and cleared in Clear, so neither
	/// should be edited on its own.
	/// </summary>
	private Dictionary<string, ChartAxis> _yAxesLookup;

	#region Property Change Event Names

	/// <summary>
	/// Raised from the SelectedDataPoints setter before its PropertyChanged notification, carrying
	/// the new collection.
	/// </summary>
	public event EventHandler<SelectedDataPointsChangedEventArgs>? SelectedDataPointsChanged;

	public const string SelectedDataPointsPropertyName = "SelectedDataPoints";
	private ReadOnlyCollection<ISelectedChartDataPoint> _selectedDataPoints;

	public const string HasNoisePropertyName = "HasNoise";
	private bool _hasNoise;

	public const string StrokeThicknessPropertyName = "StrokeThickness";
	private int _strokeThickness = 2;

	public const string NormalizationModePropertyName = "NormalizationMode";
	private NormalizationMode _normalizationMode;

	public const string HasAnnotationsPropertyName = nameof(HasAnnotations);
	private bool _hasAnnotations;

	public const string AnimateZoomInOutPropertyName = nameof(AnimateZoomInOut);
	private bool _animateZoomInOut;

	public const string ColorForSelectedRangePropertyName = nameof(ColorForSelectedRange);
	private Color _colorForSelectedRange = Colors.Green;

	public const string YAxesPropertyName = nameof(YAxes);
	private ObservableCollection<ChartAxis> _yAxes;

	public const string MultiAxisOffsetPercentPropertyName = nameof(MultiAxisOffsetPercent);
	/// <summary>
	/// Offset handed to every Y axis after the first; the first axis always gets 1.
	/// </summary>
	private double _multiAxisOffsetPercent = 1;

	public const string RenderableSeriesPropertyName = nameof(RenderableSeries);
	private ObservableCollection<IRenderableSeriesViewModel> _renderableSeries;

	public const string NumberOfAnnotationsPropertyName = nameof(NumberOfAnnotations);
	private int _numberOfAnnotations;

	public const string AutoAdjustAnnotationPlacementsPropertyName = nameof(AutoAdjustAnnotationPlacements);
	private bool _autoAdjustAnnotationPlacements;

	public const string AnnotationsPropertyName = nameof(Annotations);
	private ObservableCollection<IAnnotationViewModel> _annotations;

	public const string VisibleRangeXPropertyName = nameof(VisibleRangeX);
	private SciChart.Data.Model.IRange _VisibleRangeX;

	public const string VisibleRangeYPropertyName = nameof(VisibleRangeY);
	private SciChart.Data.Model.IRange _VisibleRangeY;

	public const string XAxisTitlePropertyName = nameof(XAxisTitle);
	private string _xAxisTitle;

	public const string YAxisTitlePropertyName = nameof(YAxisTitle);
	/// <summary>
	/// Title given to new Y axes whose AxisInfo carries none.
	/// </summary>
	private string _yAxisTitle = "Intensity";

	public const string SelectionEnabledPropertyName = nameof(SelectionEnabled);
	private bool _selectionEnabled = true;

	public const string ShowLegendPropertyName = nameof(ShowLegend);
	private bool _showLegend = true;

	public const string BandsAndLinesOnPropertyName = nameof(BandsAndLinesOn);
	private bool _bandsAndLinesOn = true;

	public const string XAxisVisiblePropertyName = nameof(XAxisVisible);
	private bool _xAxisVisible = true;

	public const string YAxisVisiblePropertyName = nameof(YAxisVisible);
	private bool _yAxisVisible = true;

	public const string NoiseColorPropertyName = nameof(NoiseColor);
	private Color _noiseColor = Colors.DarkRed;

	public const string FontFamilySciChartSurfacePropertyName = nameof(FontFamilySciChartSurface);
	private FontFamily _fontFamilySciChartSurface = new FontFamily("Segoe UI");

	public const string FontSizeSciChartSurfacePropertyName = nameof(FontSizeSciChartSurface);
	private int _fontSizeSciChartSurface = 12;

	public const string AxisTitleFontSizePropertyName = nameof(AxisTitleFontSize);
	private int _axisTitleFontSize = 12;

	public const string AllowManualRangeLimitsPropertyName = nameof(AllowManualRangeLimits);
	private bool _allowManualRangeLimits;

	public const string ShowCursorModifierTooltipPropertyName = nameof(ShowCursorModifierTooltip);
	private bool _showCursorModifierTooltip;

	#endregion

	#region Constructors

	/// <summary>
	/// Creates every collection empty, so bindings and the range code start from empty state rather
	/// than null. The viewer list is a List so that AddAttachedViewer and RemoveAttachedViewer can
	/// change it behind the read-only property.
	/// </summary>
	public ChartViewModel()
	{
		_renderableSeries = new ObservableCollection<IRenderableSeriesViewModel>();
		_annotations = new ObservableCollection<IAnnotationViewModel>();
		_selectedDataPoints = new ReadOnlyCollection<ISelectedChartDataPoint>(new List<ISelectedChartDataPoint>());
		ChartData = new Dictionary<Guid, ChartInfo>();
		_yAxesLookup = new Dictionary<string, ChartAxis>();
		_yAxes = new ObservableCollection<ChartAxis>();
		ViewportManager = new DefaultViewportManager();
		AttachedViewers = new List<ChartViewerBase>();
		AnnotatedSeries = new List<IRenderableSeriesViewModel>();
		InitializeCommands();
	}

	#endregion

	/// <summary>
	/// Exposed read-only, but the constructor stores a List that the add and remove methods cast
	/// back to; replacing it with another type makes both throw TopDownException.
	/// </summary>
	public IReadOnlyList<ChartViewerBase> AttachedViewers { get; private set; }

	/// <summary>
	/// Adds the viewer, then pushes the limits computed from the current data to every attached
	/// viewer, the new one included, so it starts with the same bounds as the rest.
	/// </summary>
	public void AddAttachedViewer(ChartViewerBase viewer)
	{
		if (AttachedViewers is not List<ChartViewerBase> viewers)
		{
			throw new TopDownException("Can't find attached viewer list.");
		}

		viewers.Add(viewer);

		UpdateVisibleRangeLimit();
	}

	/// <summary>
	/// Only drops the viewer; no limits are recomputed here.
	/// </summary>
	public void RemoveAttachedViewer(ChartViewerBase viewer)
	{
		if (AttachedViewers is not List<ChartViewerBase> viewers)
		{
			throw new TopDownException("Can't find attached viewer list.");
		}

		viewers.Remove(viewer);
	}

	#region Adding, Updating, and Removing Series

	/// <summary>
	/// Registers a new series: throws on null or on a Guid already in ChartData, then finds or
	/// creates its Y axis, records the series, sets HasNoise from the input, lets the axis add and
	/// normalize the data, and pushes new limits. The axis must exist first because
	/// AddSeriesAndNormalize runs on it, and everything happens while the series' data updates are
	/// suspended.
	/// </summary>
	protected async Task AddSeries(ChartInfo series, AxisInfo? axisInfo, ChartInputData inputData)
	{
		if (series == null!)
		{
			throw new ArgumentNullException(nameof(series));
		}

		if (CheckIfSeriesExists(series.Guid))
		{
			throw new SeriesAlreadyExistsException(series.Guid);
		}

		using (series.Chart.DataSeries.SuspendUpdates())
		{
			var chartAxis = AddYAxisIfDoesNotExist(series, axisInfo);
			AddById(series.Guid, series);
			// HasNoise follows the most recently added or updated input, not all series together.
			HasNoise = inputData.HasNoise;
			await chartAxis.AddSeriesAndNormalize(series, inputData, NormalizationMode);
			UpdateVisibleRangeLimit();
		}
	}

	/// <summary>
	/// Replaces the data of a known series in place. GetById throws SeriesDoesNotExistException for
	/// an unknown Guid; the main, noise and baseline data are emptied before the axis refills and
	/// normalizes them with the current mode, and the limits are then recomputed.
	/// </summary>
	protected async Task UpdateSeries(Guid existingSeriesId, ChartInputData inputData)
	{
		var series = GetById(existingSeriesId);
		var chartAxis = GetAxisBySeriesId(existingSeriesId);

		series.Chart.DataSeries.Clear(false);
		series.Noise?.DataSeries.Clear(false);
		series.Baseline?.DataSeries.Clear(false);
		HasNoise = inputData.HasNoise;
		await chartAxis.SetSeriesAndNormalize(series, inputData, NormalizationMode);
		UpdateVisibleRangeLimit();
	}

	/// <summary>
	/// Removes a series under a viewport suspension. GetById runs first, so an unknown Guid throws
	/// before anything changes. RemoveYAxis returns null when it drops the axis, and then no
	/// renormalization runs.
	/// </summary>
	protected async Task RemoveSeries(Guid id)
	{
		using var _ = ViewportManager.SuspendUpdates();
		RemoveAnnotatedSeries(GetById(id).Chart.ViewModel);
		var info = RemoveById(id);
		if (info != null)
		{
			var axis = RemoveYAxis(info);
			// Renormalization of the series left on the axis runs on the thread pool and is
			// awaited before the limits are refreshed.
			await Task.Run(() => axis?.RemoveSeriesAndNormalize(info, NormalizationMode));
		}

		UpdateVisibleRangeLimit();
	}

	#endregion

	#region Export Chart

	/// <summary>
	/// Export with no chart skipping, no transparency, no bands or grid lines and no source path,
	/// and the parameter defaults for everything else.
	/// </summary>
	public async Task ExportChart()
	{
		await ExportChart(false, false, false, "");
	}

	/// <summary>
	/// Works per attached viewer. A viewer whose chart is not built throws unless skipNullCharts is
	/// set. With a clipboard format the first built chart is copied and the loop ends. Otherwise a
	/// save dialog opens: an image extension renders that viewer's surface and ends the loop, while
	/// .mzml, .csv or .txt writes every series in ChartData, not only that viewer's, and goes on to
	/// the next viewer. A cancelled dialog skips that viewer, and any other extension throws
	/// NotImplementedException.
	/// </summary>
	public async Task ExportChart(bool skipNullCharts = false, bool transparentBackground = false, bool includeBandsAndGridLines = false, string sourcePath = "", bool ensureCentroid = false, bool isMHPlus = false, mzMLCompressionModes compressionMode = mzMLCompressionModes.NumpressPic, ICollection<MzmlInstrumentConfiguration>? instrumentConfigurations = null, DoubleRange? xRange = null, DoubleRange? yRange = null, ClipboardExportFormat? clipboardFormat = null)
	{
		var filter = GetFileTypeFilter();

		foreach (var viewer in AttachedViewers)
		{
			var chart = viewer.GetChart();
			if (chart == null)
			{
				// chart can be null if it hasn't been initialized.
				if (!skipNullCharts)
				{
					throw new TopDownException("Unable to find SciChartSurface element to save.");
				}
			}
			else
			{
				if (clipboardFormat is not null)
				{
					await ExportChartViewerToClipboard(viewer, chart, transparentBackground, includeBandsAndGridLines, xRange, yRange, clipboardFormat.Value);
					break;
				}

				var dialog = new SaveFileDialog
				{
					Filter = filter,
					OverwritePrompt = true,
					Title = "Save Chart"
				};

				if (dialog.ShowDialog() ?? false)
				{
					// Lowercased so that, for example, .CSV or .mzML still match the checks below.
					var extension = Path.GetExtension(dialog.FileName).ToLower();

					if (extension is ".png" or ".jpeg" or ".jpg" or ".bmp" or ".svg")
					{
						await ExportChartViewer(viewer, chart, dialog.FileName, extension, transparentBackground, includeBandsAndGridLines, xRange, yRange);
						break;
					}

					// With more than one series each file gets its series Guid appended: saving
					// run.csv with two series writes run_ followed by each Guid and .csv, twice in
					// the chosen folder. With a single series the chosen name is used as is.
					var multipleCharts = ChartData.Values.Count > 1;

					foreach (var chartInfo in ChartData.Values)
					{
						string outputPath;

						if (multipleCharts)
						{
							var dir = Path.GetDirectoryName(dialog.FileName);
							var filenameNoExtension = Path.GetFileNameWithoutExtension(dialog.FileName);
							var newFilename = Path.Combine(dir ?? string.Empty, filenameNoExtension);
							outputPath = $"{newFilename}_{chartInfo.Guid}{extension}";
						}
						else
						{
							outputPath = dialog.FileName;
						}

						var series = chartInfo.Chart.DataSeries;

						if (extension == ".mzml")
						{
							filter = "mzML Files (.mzML)|*.mzML"; // do this so that the batch process won't display the save file dialog multiple times
							await ExportChartToMzML(chartInfo, sourcePath, outputPath, ensureCentroid, isMHPlus, compressionMode, instrumentConfigurations);
						}
						else if (extension == ".csv")
						{
							// Narrows the filter to the format just chosen for any later dialog in
							// this call.
							filter = "Comma-Separated Values (.csv)|*.csv";
							await ExportChartToFileWithSeparator(series, outputPath, ",");
						}
						else if (extension == ".txt")
						{
							filter = "Space-Separated Values (.txt)|*.txt";
							await ExportChartToFileWithSeparator(series, outputPath, " ");
						}
						else
						{
							throw new NotImplementedException("Extension not recognized.");
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Renders the surface to a file with bands and grid lines set as requested, then restores the
	/// previous BandsAndLinesOn; the setter updates every Y axis both times.
	/// </summary>
	private async Task ExportChartViewer(ChartViewerBase viewer, SciChartSurface surface, string output, string extension, bool transparentBackground, bool includeBandsAndGridLines, DoubleRange? xRange, DoubleRange? yRange)
	{
		var originalBandsAndLinesOn = BandsAndLinesOn;
		BandsAndLinesOn = includeBandsAndGridLines;
		await ExportSciChartSurface(viewer, transparentBackground, () => SpectralViewingUtility.ExportToFile(surface, output, xRange, yRange, true));
		BandsAndLinesOn = originalBandsAndLinesOn;
	}

	/// <summary>
	/// Same sequence as ExportChartViewer, but the surface is copied to the clipboard in the given
	/// format.
	/// </summary>
	private async Task ExportChartViewerToClipboard(ChartViewerBase viewer, SciChartSurface surface, bool transparentBackground, bool includeBandsAndGridLines, DoubleRange? xRange, DoubleRange? yRange, ClipboardExportFormat clipboardFormat)
	{
		var originalBandsAndLinesOn = BandsAndLinesOn;
		BandsAndLinesOn = includeBandsAndGridLines;
		await ExportSciChartSurface(viewer, transparentBackground, () => SpectralViewingUtility.ExportToClipboard(surface, clipboardFormat, xRange, yRange, true));
		BandsAndLinesOn = originalBandsAndLinesOn;
	}

	/// <summary>
	/// Switches the viewer to a transparent background only when asked, runs the export, and
	/// restores the earlier flag only in that case; when transparentBackground is false the
	/// viewer's own setting is used untouched.
	/// </summary>
	private static async Task ExportSciChartSurface(ChartViewerBase viewer, bool transparentBackground, Func<Task> exportSciChartSurface)
	{
		var originalExportWithTransparentBackground = viewer.ExportWithTransparentBackground;

		if (transparentBackground)
		{
			viewer.ExportWithTransparentBackground = true;
		}

		await exportSciChartSurface();

		if (transparentBackground)
		{
			viewer.ExportWithTransparentBackground = originalExportWithTransparentBackground;
		}
	}

	/// <summary>
	/// Builds a spectrum from the series, passing isMHPlus to GetMzSpectrum, and hands it to
	/// MzmlWriter together with the source file path, the centroid flag, the compression mode and
	/// the instrument configurations.
	/// </summary>
	public async Task ExportChartToMzML(ChartInfo chartInfo, string sourcePath, string targetPath, bool ensureCentroid, bool isMHPlus, mzMLCompressionModes compressionMode, ICollection<MzmlInstrumentConfiguration>? instrumentConfigurations = null)
	{
		await MzmlWriter.ConvertSingleSpectrumToMzml(chartInfo.GetMzSpectrum(isMHPlus), sourcePath, targetPath, ensureCentroid, compressionMode, instrumentConfigurations);
	}

	public async Task ExportChartToFileWithSeparator(XyDataSeries<double, double> dataSeries, string targetPath, string separator)
	{
		// The StreamWriter overwrites any existing file, and await using disposes it when the
		// method returns, which flushes and closes the file.
		await using var writer = new StreamWriter(targetPath);
		// Values are formatted with the invariant culture, so a comma decimal separator never
		// makes the CSV output ambiguous.
		for (var i = 0; i < dataSeries.Count; i++)
		{
			// One line per point, x then separator then y: a point at x 1.5 and y 2 with a comma
			// separator gives 1.5,2.
			await writer.WriteLineAsync(FormattableString.Invariant($"{dataSeries.XValues[i]}{separator}{dataSeries.YValues[i]}"));
		}
	}

	#endregion

	/// <summary>
	/// Filter string for the save dialog; the extension the user picks decides which export branch
	/// runs.
	/// </summary>
	protected abstract string GetFileTypeFilter();

	#region Adding and Removing Annotations

	#region Selected range

	/// <summary>
	/// Turns a dragged X span into selected points across all series. Equal ends mean a click or a
	/// release, which removes every box annotation and leaves the current selection as it is.
	/// Otherwise it collects each series' points inside the span, publishes them, and draws a new
	/// shaded box.
	/// </summary>
	public virtual void UpdatedSelectedXRange(double xValue1, double xValue2)
	{
		if (xValue1 == xValue2)
		{
			// mouse release
			Annotations.RemoveWhere(x => x is BoxAnnotationViewModel);
			return;
		}

		// this seems necessary when clicking the chart modifier with no data
		if (!RenderableSeries.Any(x => x.DataSeries is XyDataSeries<double, double>))
		{
			return;
		}

		// Shared by all series, so the fallback below only adds a point while no earlier series
		// has contributed one.
		var dataPoints = new List<ISelectedChartDataPoint>();
		// The two values may arrive in either order, for example when a drag runs right to left.
		var (minValue, maxValue) = GetMinMax(xValue1, xValue2);
		foreach (var (key, chartInfo) in ChartData)
		{
			// XValues is copied to an array for the binary search; YValues is read with the same
			// indices.
			var xValues = chartInfo.Chart.DataSeries.XValues.ToArray();
			var yValues = chartInfo.Chart.DataSeries.YValues;
			// The scan starts one index before the one the search returns, floored at 0: with x
			// values 1, 2, 3 and 4 and a result of 2 for minValue 2.5, it starts at index 1.
			var index = Math.Max(Welveza.Tools.CollectionExtensions.BinarySearchClosestLargerOrEqualValue(xValues, minValue) - 1, 0); // there may 
																														// be values that are smaller than the select range, but we
																														// wants them for context
			for (var i = index; i < xValues.Length; ++i)
			{
				// Points are kept while minValue <= x <= maxValue and the scan stops once x passes
				// maxValue.
				if (xValues[i] > maxValue)
				{
					break;
				}

				if (xValues[i] >= minValue)
				{
					dataPoints.Add(new SelectedChartDataPoint(key, xValues[i], yValues[i]));
				}
			}

			if (!dataPoints.Any() && xValues.Length > 0)
			{
				// With no point inside the range, the point at the start index is reported
				// instead; a chart with no points has none to report.
				dataPoints.Add(new SelectedChartDataPoint(key, xValues[index], yValues[index]));
			}
		}

		// Order matters: UpdateSelectedDataPoints removes boxes drawn in ColorForSelectedRange, so
		// the old box goes first and the new one drawn next survives.
		UpdateSelectedDataPoints(dataPoints);
		ColorSelectedRange(xValue1, xValue2);
	}

	/// <summary>
	/// Orders two values from low to high; equal values come back unchanged.
	/// </summary>
	protected static (double Min, double Max) GetMinMax(double firstValue, double secondValue)
	{
		return firstValue < secondValue ? (firstValue, secondValue) : (secondValue, firstValue);
	}

	/// <summary>
	/// Adds a translucent box between the two X values on the first Y axis; with no Y axis nothing
	/// is drawn. Its Y ends are stretched past the data by twice the axis count: with two axes and
	/// data from -5 to 100 the factor is 4, giving Y1 -20 and Y2 400.
	/// </summary>
	public void ColorSelectedRange(double time1, double time2)
	{
		var firstYAxisId = GetFirstYAxisId();
		if (firstYAxisId == null)
		{
			return;
		}

		var yRange = GetYRange();
		var yAxesCount = YAxes.Count * 2;
		var box = new BoxAnnotationViewModel
		{
			Background = new SolidColorBrush(ColorForSelectedRange) { Opacity = 0.25 },
			X1 = time1,
			X2 = time2,
			Y1 = yRange.Min > 0 ? yRange.Min / yAxesCount : yRange.Min * yAxesCount,
			Y2 = yRange.Max * yAxesCount,
			YAxisId = firstYAxisId
		};

		Annotations.Add(box);
	}

	private string? GetFirstYAxisId()
	{
		return YAxes.FirstOrDefault()?.Id;
	}

	/// <summary>
	/// Removes only box annotations whose brush colour equals the current ColorForSelectedRange;
	/// boxes in other colours stay.
	/// </summary>
	private void RemoveSelectedRangeAnnotation()
	{
		Annotations.RemoveWhere(x => x is BoxAnnotationViewModel box &&
									 box.Background.ExtractColor() == ColorForSelectedRange);
	}

	#endregion

	/// <summary>
	/// Clears the data of the main, noise and baseline pairs and takes their view models out of
	/// RenderableSeries before dropping the entry. Returns the removed info, or null for an unknown
	/// Guid.
	/// </summary>
	private ChartInfo? RemoveById(Guid id)
	{
		if (ChartData.ContainsKey(id))
		{
			var value = ChartData[id];

			if (value != null)
			{
				RemovePair(value.Chart);
				RemovePair(value.Noise);
				RemovePair(value.Baseline);
			}

			ChartData.Remove(id);

			return value;
		}

		return null;
	}

	/// <summary>
	/// Null pairs are skipped, so a series without noise or baseline is handled too.
	/// </summary>
	private void RemovePair(ChartPair? pair)
	{
		if (pair != null)
		{
			pair.DataSeries.Clear(false);
			RenderableSeries.Remove(pair.ViewModel);
		}
	}

	#endregion

	/// <summary>
	/// Throws SeriesDoesNotExistException, not KeyNotFoundException, for an unknown Guid.
	/// </summary>
	public ChartInfo GetById(Guid id)
	{
		return CheckIfSeriesExists(id) ? ChartData[id] : throw new SeriesDoesNotExistException(id);
	}

	/// <summary>
	/// Finds the axis whose ChartInfos holds this series; Single throws if no axis, or more than
	/// one, holds it.
	/// </summary>
	protected ChartAxis GetAxisBySeriesId(Guid id)
	{
		if (!CheckIfSeriesExists(id))
		{
			throw new SeriesDoesNotExistException(id);
		}

		var chartInfo = ChartData[id];
		return YAxes.Single(x => x.ChartInfos.Contains(chartInfo));
	}

	/// <summary>
	/// Y extent of all main series, with both ends starting at zero so the result always spans
	/// zero: data from 5 to 80 gives 0 to 80. Throws InvalidCastException if a series reports
	/// limits that are not double.
	/// </summary>
	private Range GetYRange()
	{
		double maxY = 0, minY = 0;

		Func<IComparable, double> getValueAsDouble = comparable =>
		{
			if (comparable is not double typed)
			{
				throw new InvalidCastException("Expected data series values to be double");
			}

			return typed;
		};

		foreach (var chart in ChartData.Values)
		{
			var currMinY = getValueAsDouble(chart.Chart.DataSeries.YMin);
			var currMaxY = getValueAsDouble(chart.Chart.DataSeries.YMax);
			minY = Math.Min(minY, currMinY);
			maxY = Math.Max(maxY, currMaxY);
		}

		return new Range(minY, maxY);
	}

	/// <summary>
	/// Each Insert at index 0 puts the newest entry first, so the list starts baseline, noise, main
	/// series, followed by the series added earlier. Noise and baseline are shown only when both
	/// exist.
	/// </summary>
	private void AddById(Guid id, ChartInfo chart)
	{
		ChartData.Add(id, chart);
		RenderableSeries.Insert(0, chart.Chart.ViewModel);

		if (chart.Noise != null! && chart.Baseline != null!)
		{
			RenderableSeries.Insert(0, chart.Noise.ViewModel);
			RenderableSeries.Insert(0, chart.Baseline.ViewModel);
		}
	}

	/// <summary>
	/// Builds view models for a noise line in the given colour and a baseline area stroked dark
	/// grey and filled light grey at alpha 128 of 255, half opaque. Both are bound to the axis id
	/// only when an axis is given; otherwise they keep their default axis.
	/// </summary>
	protected static (ChartPair NoisePair, ChartPair BaselinePair) CreateNoiseChartData(Color color, XyDataSeries<double, double> noiseData, XyDataSeries<double, double> baselineData, AxisInfo? yAxis)
	{
		var noiseViewModel = new LineRenderableSeriesViewModel
		{
			DataSeries = noiseData,
			Stroke = color
		};

		var baselineViewModel = new MountainRenderableSeriesViewModel
		{
			DataSeries = baselineData,
			Stroke = Colors.DarkGray,
			Fill = new SolidColorBrush(new Color
			{
				A = 128,
				R = Colors.LightGray.R,
				G = Colors.LightGray.G,
				B = Colors.LightGray.B
			})
		};

		if (yAxis != null)
		{
			noiseViewModel.YAxisId = yAxis.Id;
			baselineViewModel.YAxisId = yAxis.Id;
		}

		var noiseChart = new ChartPair(noiseData, noiseViewModel);
		var baselineChart = new ChartPair(baselineData, baselineViewModel);

		return (noiseChart, baselineChart);
	}

	#region Visible Range

	/// <summary>
	/// Keeps the Y limits computed from the current data and replaces only the X limits before
	/// pushing them to every viewer.
	/// </summary>
	public void UpdateVisibleXRange(double xMin, double xMax)
	{
		var visibleRangeLimit = GetRangeLimit() with
		{
			MaxX = xMax,
			MinX = xMin
		};

		SetVisibleRangeLimit(visibleRangeLimit);
	}

	/// <summary>
	/// Sets both the absolute and the view Y limits to the given values and keeps X as computed
	/// from the data.
	/// </summary>
	public void UpdateVisibleYRange(double yMin, double yMax)
	{
		var visibleRangeLimit = GetRangeLimit() with
		{
			MaxYAbsolute = yMax,
			MaxYView = yMax,
			MinYAbsolute = yMin,
			MinYView = yMin
		};

		SetVisibleRangeLimit(visibleRangeLimit);
	}

	/// <summary>
	/// Pushes limits fully chosen by the caller, with absolute and view Y set to the same values.
	/// </summary>
	public void UpdateVisibleRanges(double xMin, double xMax, double yMin, double yMax)
	{
		var visibleRangeLimit = new RangeLimit(xMin, xMax, yMin, yMin, yMax, yMax);
		SetVisibleRangeLimit(visibleRangeLimit);
	}

	/// <summary>
	/// Recomputes the limits from ChartData and the current VisibleRangeX and pushes them to every
	/// viewer; it runs after each add, update and remove.
	/// </summary>
	private void UpdateVisibleRangeLimit()
	{
		var rangeLimit = GetRangeLimit();
		SetVisibleRangeLimit(rangeLimit);
	}

	/// <summary>
	/// Lets each viewer drop its limits; Clear calls this before the data goes.
	/// </summary>
	private void ResetVisibleRangeLimit()
	{
		foreach (var viewer in AttachedViewers)
		{
			viewer.ResetVisibleRangeLimit();
		}
	}

	private void SetVisibleRangeLimit(RangeLimit rangeLimit)
	{
		foreach (var viewer in AttachedViewers)
		{
			viewer.SetVisibleRangeLimit(rangeLimit.MinX, rangeLimit.MaxX, rangeLimit.MinYAbsolute,
				rangeLimit.MinYView, rangeLimit.MaxYAbsolute, rangeLimit.MaxYView);
		}
	}

	/// <summary>
	/// Absolute Y bounds cover whole series; view Y bounds cover only what lies inside
	/// VisibleRangeX.
	/// </summary>
	public record RangeLimit(double MinX, double MaxX, double MinYAbsolute, double MinYView, double MaxYAbsolute, double MaxYView);

	/// <summary>
	/// Combines all series. MinX starts at double.MaxValue so the first series sets it, and every Y
	/// bound starts at 0, so the limits always include zero: series with Y from 3 to 50 and from -2
	/// to 20 give absolute Y from -2 to 50. With no series, MinX stays double.MaxValue and every
	/// other value is 0.
	/// </summary>
	public RangeLimit GetRangeLimit()
	{
		var minX = double.MaxValue;
		double maxX = 0;
		double minYAbsolute = 0;
		double minYView = 0;
		double maxYView = 0;
		double maxYAbsolute = 0;

		foreach (var data in ChartData.Values)
		{
			minX = Math.Min(minX, (double)data.Chart.DataSeries.XMin);
			maxX = Math.Max(maxX, (double)data.Chart.DataSeries.XMax);

			// View bounds use the data inside the visible X range, noise and baseline included;
			// when that range holds no data, the whole series is used.
			var windowedRange = GetWindowedRange(data);
			if (windowedRange.IsDefined)
			{
				minYView = Math.Min(minYView, (double)windowedRange.Min);
				maxYView = Math.Max(maxYView, (double)windowedRange.Max);
			}
			else
			{
				// happens when the min/max are out scope, e.g. slicing at 100-1000 whereas data series is just within 0-30.
				minYView = Math.Min(minYView, (double)data.Chart.DataSeries.YMin);
				maxYView = Math.Max(maxYView, (double)data.Chart.DataSeries.YMax);
			}

			minYAbsolute = Math.Min(minYAbsolute, (double)data.Chart.DataSeries.YMin);
			maxYAbsolute = Math.Max(maxYAbsolute, (double)data.Chart.DataSeries.YMax);
		}

		return new RangeLimit(minX, maxX, minYAbsolute, minYView, maxYAbsolute, maxYView);
	}

	/// <summary>
	/// Undefined until a visible X range exists. Otherwise it returns the main series' Y range
	/// inside that X range, widened by the noise and baseline ranges when those series exist.
	/// </summary>
	private IRange GetWindowedRange(ChartInfo info)
	{
		if (VisibleRangeX == null)
		{
			return DoubleRange.UndefinedRange;
		}

		var range = info.Chart.DataSeries.GetWindowedYRange(VisibleRangeX);
		var noiseRange = info.Noise?.DataSeries.GetWindowedYRange(VisibleRangeX);
		if (noiseRange != null)
		{
			range = range.Union(noiseRange);
		}

		var baselineRange = info.Baseline?.DataSeries.GetWindowedYRange(VisibleRangeX);
		if (baselineRange != null)
		{
			range = range.Union(baselineRange);
		}

		return range;
	}

	#endregion

	#region Additional Functionality

	private bool CheckIfSeriesExists(Guid id)
	{
		return ChartData.ContainsKey(id);
	}

	/// <summary>
	/// Returns the axis with the specified id. If the axisId is null, one is created by default.
	/// </summary>
	private ChartAxis AddYAxisIfDoesNotExist(ChartInfo info, AxisInfo? axisInfo)
	{
		// The id comes from axisInfo when one is given, else from the series' own YAxisId, so
		// series without AxisInfo share an axis with that id.
		var id = axisInfo?.Id ?? info.Chart.ViewModel.YAxisId;
		if (!_yAxesLookup.ContainsKey(id))
		{
			// The first axis always gets offset 1; every later one uses MultiAxisOffsetPercent.
			var offsetPercent = YAxes.Any() ? MultiAxisOffsetPercent : 1;
			var axis = new ChartAxis(axisInfo, offsetPercent)
			{
				AutoRange = AutoRange.Always,
				AxisTitle = axisInfo?.Title ?? YAxisTitle,
				GrowBy = info.IsInverted ? new DoubleRange(GrowBySize, 0) : new DoubleRange(0, GrowBySize),
				Id = id,
				AxisAlignment = AxisAlignment.Bottom, // left and right only allowed for horizontal charts
				DrawMinorGridLines = false,
				DrawMinorTicks = false,
				VisibleRange = VisibleRangeY,
				ScientificNotation = ScientificNotation.Normal,
				TextFormatting = TextFormattingY,
				FontSize = FontSizeSciChartSurface,
				TitleFontSize = AxisTitleFontSize,
				Visibility = YAxisVisible ? Visibility.Visible : Visibility.Collapsed,
				StyleKey = "YAxisStyles"
			};

			// Applies the current bands setting before the axis joins YAxes; later changes arrive
			// through the BandsAndLinesOn setter.
			UpdateYAxesBandsAndLines(axis, BandsAndLinesOn);
			YAxes.Add(axis);
			_yAxesLookup[id] = axis;
			return axis;
		}

		return _yAxesLookup[id];
	}

	private void UpdateYAxesBandsAndLines(ChartAxis axis, bool bandsAndLinesOn)
	{
		axis.DrawMajorBands = bandsAndLinesOn;
		axis.DrawMajorGridLines = bandsAndLinesOn;
	}

	/// <summary>
	/// Returns null if the axis is removed from the model and the <see cref="YAxes" /> collection.
	/// </summary>
	private ChartAxis? RemoveYAxis(ChartInfo info)
	{
		// Throws TopDownException when the series' axis id is unknown.
		var axisId = info.Chart.ViewModel.YAxisId;
		if (_yAxesLookup.ContainsKey(axisId))
		{
			var value = _yAxesLookup[axisId];
			// The axis is dropped when the removed series is the only one it still holds: removal
			// here happens before RemoveSeriesAndNormalize takes the series off the axis.
			if (value.ChartInfos.All(x => x == info))
			{
				YAxes.Remove(value);
				_yAxesLookup.Remove(axisId);
				return null;
			}

			return value;
		}

		throw new TopDownException("Unable to find axis with id " + axisId);
	}

	/// <summary>
	/// Resets the viewer limits, empties the lookups, then clears the bound collections under one
	/// viewport suspension so the chart does not redraw between the steps, and finally clears the
	/// selection.
	/// </summary>
	public virtual void Clear()
	{
		ResetVisibleRangeLimit();
		ChartData.Clear();
		_yAxesLookup.Clear();

		using (ViewportManager.SuspendUpdates())
		{
			YAxes.Clear();
			Annotations.Clear();
			RenderableSeries.Clear();
		}

		ClearSelectedDataPoints();
	}

	/// <summary>
	/// Recomputes the limits from the data, replacing any limits set through the UpdateVisible
	/// methods.
	/// </summary>
	public virtual void ResetVisibleRangeLimits()
	{
		UpdateVisibleRangeLimit();
	}

	/// <summary>
	/// Removes the selection box and publishes an empty selection, which raises
	/// SelectedDataPointsChanged.
	/// </summary>
	public virtual void ClearSelectedDataPoints()
	{
		RemoveSelectedRangeAnnotation();
		SelectedDataPoints = new ReadOnlyCollection<ISelectedChartDataPoint>(Array.Empty<ISelectedChartDataPoint>());
	}

	/// <summary>
	/// The caller's list is wrapped, not copied, so later edits to that list show in
	/// SelectedDataPoints.
	/// </summary>
	public virtual void UpdateSelectedDataPoints(IList<ISelectedChartDataPoint> dataPoints)
	{
		RemoveSelectedRangeAnnotation();
		SelectedDataPoints = new ReadOnlyCollection<ISelectedChartDataPoint>(dataPoints);
	}

	#endregion

	#region SciChart Methods

	public void AnimateZoomExtents()
	{
		// Queued on the viewport manager at render priority; animates to the data extents over 500
		// ms.
		ViewportManager.BeginInvoke(() => ViewportManager.AnimateZoomExtents(TimeSpan.FromMilliseconds(500)), DispatchPriority.Render);
	}

	public void AnimateZoomXAxis(double fromCoord, double toCoord)
	{
		AnimateZoomXYAxis(new DoubleRange(fromCoord, toCoord), null, false);
	}

	/// <summary>
	/// Each viewer zooms; visible-range limits are set only when the caller asks for them and
	/// AllowManualRangeLimits is true.
	/// </summary>
	public void AnimateZoomXYAxis(DoubleRange xRange, DoubleRange? yRange = null, bool setVisibleRangeLimits = false)
	{
		foreach (var attachedViewer in AttachedViewers)
		{
			attachedViewer.ZoomXYAxis(xRange, yRange, setVisibleRangeLimits && AllowManualRangeLimits);
		}
	}

	/// <summary>
	/// Lays out the auto-adjustable labels inside the visible X range so they do not overlap. Every
	/// label is first reset to its original height. Each label not forced hidden then slides upward
	/// past neighbours that are close in X and Y, and is hidden after two slides. A second pass
	/// shows hidden labels again where nothing visible collides, and a last pass writes the results
	/// to Y1, IsHidden and the linked lines. It returns early without annotations, series, a
	/// visible X range or a viewer.
	/// </summary>
	public void DisplayAnnotationsBasedOnChartSelection(ChartViewerBase? attachedViewer = null)
	{

		if (Annotations == null || RenderableSeries == null || VisibleRangeX == null)
		{
			return;
		}
		if (attachedViewer == null && AttachedViewers?.Any() != true)
		{
			return;
		}

		using var suspension = ViewportManager.SuspendUpdates();

		// height and width of a SciChartSurface, used to scale adjacent annotation heights and widths
		SetAllAutoAdjustableAnnotations();
		// Without an explicit viewer, the tallest attached one sets the pixel size used for
		// scaling.
		var viewer = attachedViewer ?? AttachedViewers.OrderByDescending(x => x.ActualHeight).First();
		var h = viewer.ActualHeight;
		var w = viewer.ActualWidth;

		// the current size of the chart
		var minView = (double)VisibleRangeX.Min;
		var maxView = (double)VisibleRangeX.Max;
		var rangeLimit = GetRangeLimit();
		var minYView = rangeLimit.MinYView;
		var maxYView = rangeLimit.MaxYView;

		var numAnnotations = 55;
		// Vertical gap between labels in data units: for a view Y range of 0 to 1000 and a viewer
		// 727 pixels high it is 1000 / 57.75, about 17.3; a taller viewer gives a smaller gap.
		var ySpacing = (maxYView - minYView) / (numAnnotations * 1.05 * h / 727);

		// With the same numbers, a visible X range of 100 to 250 gives xSpacing 1, and yAdjust is
		// 1000 / 75, about 13.3.
		var xSpacing = (maxView - minView) / 150;
		var yAdjust = (maxYView - minYView) / 75;

		// inline linear movement in the y-axis

		var annotationsToAdjust = new List<AnnotationHidePair>();
		var allAnnotations = new List<AnnotationHidePair>();

		foreach (var curr in Annotations)
		{
			if (curr is IAutoAdjustAnnotationViewModel ann)
			{
				var currX1 = (double)ann.X1;
				_ = (double)ann.Y1;
				// Labels outside the visible X range are skipped and keep whatever state they had.
				if (currX1 > minView && currX1 < maxView) // adjust only labels that are visible
				{
					// Hide starts true; labels forced hidden or tied to a hidden series stay
					// hidden and are not moved, and every other label becomes a candidate for
					// placement.
					var pair = new AnnotationHidePair(ann) { Hide = true };
					if (ann.AlwaysHideAnnotation || ShouldHideAdjustableAnnotationWithHiddenAssociatedSeries(ann))
					{
						pair.Hide = true;
					}
					else
					{
						pair.Hide = false; // default to showing everything, and then hide if more room is desired
						annotationsToAdjust.Add(pair);
					}

					allAnnotations.Add(pair);
				}
			}
		}

		foreach (var curr in annotationsToAdjust)
		{
			var currAnn = curr.Annotation;

			var currYSpacing = ySpacing * currAnn.GetYSpacing();
			// Label width in data units: GetXSpacing times the X units per pixel, so with 100
			// units across 500 pixels and GetXSpacing 50 it is 10.
			var currXSpacing = currAnn.GetXSpacing() * ((maxView - minView) / w); // xSpacing * scale rate * spacing * scale rate for line length

			// Spectrum labels get a connecting line that leans xSpacing to the right; chromatogram
			// labels get a vertical one.
			if (currAnn.LinkedAnnotation != null)
			{
				currAnn.LinkedAnnotation.IsHidden = false;

				if (IsAnnotationTypeSpectrum(currAnn))
				{
					currAnn.LinkedAnnotation.X2 = (double)currAnn.X1 + xSpacing;
				}
				else if (IsAnnotationTypeChromatogram(currAnn))
				{
					currAnn.LinkedAnnotation.X2 = currAnn.LinkedAnnotation.X1;
				}
			}

			RepositionAnnotations(curr, currXSpacing, currYSpacing, annotationsToAdjust, xSpacing, yAdjust);
		}

		// at this point, we have repositioned all annotations that can fit in current chart slice.
		// what is left, are overlaps. Resolve overlaps by iterating through list of pairs,
		// and every time one such overlap is detected, label (and it's connecting line) is hidden.
		// so pass through to show as many labels as possible

		foreach (var curr in annotationsToAdjust)
		{
			var currAnn = curr.Annotation;
			var currYSpacing = ySpacing * currAnn.GetYSpacing();
			var currXSpacing = currAnn.GetXSpacing() * ((maxView - minView) / w); // xSpacing * scale rate * spacing * scale rate for line length

			OneMoreReadjustmentPass(curr, currXSpacing, currYSpacing, annotationsToAdjust);
		}

		// anything that's not overlapping (has Hide = false), show
		foreach (var curr in allAnnotations)
		{
			var currAnn = curr.Annotation;
			if (curr.Hide)
			{
				currAnn.IsHidden = true;
				if (currAnn.LinkedAnnotation != null)
				{
					currAnn.LinkedAnnotation.Y2 = currAnn.Y1OriginalValue + yAdjust;
					currAnn.LinkedAnnotation.IsHidden = true;
				}
			}
			else
			{
				currAnn.Y1 = currAnn.Y1NewValue;
				currAnn.IsHidden = false;

				if (currAnn.LinkedAnnotation != null)
				{
					currAnn.LinkedAnnotation.IsHidden = false;
					currAnn.LinkedAnnotation.Y2 = currAnn.Y1NewValue;
				}
			}
		}

		// process the labels that are defined under Annotations, and for which the annotations do not have a direct link to either the IRenderableSeriesViewModel, or the XyDataSeries<double, double> - a flat list of peaks from mzml
		foreach (var curr in Annotations)
		{
			if (curr is AdjustableTextAnnotationViewModel currAnnotation)
			{
				if (currAnnotation.LinkedSeriesViewModel != null && currAnnotation.LinkedAnnotation != null)
				{
					currAnnotation.IsHidden = !currAnnotation.LinkedSeriesViewModel.IsVisible;
					currAnnotation.LinkedAnnotation.IsHidden = !currAnnotation.LinkedSeriesViewModel.IsVisible;
				}
			}
		}
	}

	/// <summary>
	/// Spectrum labels are text labels linked to a line series; chromatogram labels are linked to a
	/// mountain series.
	/// </summary>
	private bool IsAnnotationTypeSpectrum(IAnnotationViewModel annotation)
	{
		return IsAnnotationType<LineRenderableSeriesViewModel>(annotation);
	}

	private bool IsAnnotationTypeChromatogram(IAnnotationViewModel annotation)
	{
		return IsAnnotationType<MountainRenderableSeriesViewModel>(annotation);
	}

	private bool IsAnnotationType<T>(IAnnotationViewModel annotation) where T : IRenderableSeriesViewModel
	{
		return annotation is AdjustableTextAnnotationViewModel t && t.LinkedSeriesViewModel != null! && t.LinkedSeriesViewModel is T;
	}

	/// <summary>
	/// Puts every auto-adjustable label back at its original height before layout, raised by
	/// yAdjust for spectrum labels, so each layout starts from the same place and not from the last
	/// result: with a view Y range of 0 to 750, a spectrum label originally at 200 starts at 210.
	/// Also sets IsEditable on each label.
	/// </summary>
	private void SetAllAutoAdjustableAnnotations(bool isEditable = true)
	{
		var rangeLimit = GetRangeLimit();
		var minYView = rangeLimit.MinYView;
		var yAdjust = (rangeLimit.MaxYView - minYView) / 75;
		foreach (var annotation in Annotations)
		{
			if (annotation is IAutoAdjustAnnotationViewModel ann)
			{
				if (IsAnnotationTypeSpectrum(annotation))
				{
					annotation.Y1 = ann.Y1OriginalValue + yAdjust;
					ann.Y1NewValue = ann.Y1OriginalValue + yAdjust;
				}
				else
				{
					annotation.Y1 = ann.Y1OriginalValue;
					ann.Y1NewValue = ann.Y1OriginalValue;
				}

				annotation.IsEditable = isEditable;
			}
		}
	}

	/// <summary>
	/// Method calculates position of each
	/// Code already assumes that the existing annotations are sorted in Y descending
	///
	/// adjustX and adjustY are deltas needed to be added to the x1 and y1 of the current position of the annotation for hiding to work correctly
	/// </summary>
	private void RepositionAnnotations(AnnotationHidePair pair, double xSpacing, double ySpacing, List<AnnotationHidePair> annotationsToConsider, double adjustX, double adjustY)
	{
		// Only visible candidates move. Each other visible label within xSpacing in X is checked;
		// if this label's height lies within ySpacing of it, the label climbs by ySpacing and the
		// loop counter resets to scan again. Once it is more than two spacings above its start it
		// is hidden at the original height plus adjustY: with ySpacing 10 and a start of 100,
		// heights 110 and 120 are tried, and 130 causes hiding.
		var annotation = pair.Annotation;
		if (!pair.Hide)
		{
			// if not hidden, try to fit the annotation

			// first, check whether any annotations occur in the X area around the current annotation, and if so, move them to coord's Y + ySpacing

			for (var i = 0; i < annotationsToConsider.Count; i++)
			{
				var currCompare = annotationsToConsider[i];
				var compareAnnotation = currCompare.Annotation;
				if (annotation != compareAnnotation && !currCompare.Hide)
				{
					var minX = (double)annotation.X1;
					var maxX = (double)compareAnnotation.X1;
					if (minX + xSpacing > maxX && minX - xSpacing < maxX)
					{
						var valToCompare = compareAnnotation.Y1NewValue;
						// check whether current one would overlap with the compare annotation,
						// i.e. need to slide further, or hide
						if (compareAnnotation.LinkedAnnotation != null)
						{
							// The neighbour's connecting line is snapped to that neighbour's
							// current computed height while it is compared.
							compareAnnotation.LinkedAnnotation.Y2 = valToCompare;
						}

						// too close annotation, slide correct annotation along Y
						if (annotation.Y1NewValue + ySpacing > valToCompare && annotation.Y1NewValue - ySpacing < valToCompare)
						{
							annotation.Y1NewValue = annotation.Y1NewValue + ySpacing;
							if (annotation.LinkedAnnotation != null)
							{
								annotation.LinkedAnnotation.Y2 = annotation.Y1NewValue;
								annotation.LinkedAnnotation.X2 = (double)annotation.X1 + adjustX;
							}

							// if possible to slide up, need to re-start iteration, i.e. re-define i
							if (annotation.Y1NewValue - annotation.Y1OriginalValue > 2 * ySpacing)
							{
								// need to hide annotation
								annotation.Y1NewValue = annotation.Y1OriginalValue + adjustY;
								pair.Hide = true;
								if (annotation.LinkedAnnotation != null)
								{
									annotation.LinkedAnnotation.IsHidden = true;
								}

								break;
							}

							// start over when you move up, as it could be done in multiple ways, and a better one 
							// might be available, do this only when moving up, as that is why many iterations are 
							// avoided - at some point, the iteration just needs to give up
							i = 0;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// True only for text labels that follow their series' visibility and whose linked series is
	/// hidden.
	/// </summary>
	private bool ShouldHideAdjustableAnnotationWithHiddenAssociatedSeries(IAutoAdjustAnnotationViewModel annotation)
	{
		if (annotation is AdjustableTextAnnotationViewModel ann
			&& ann.UseVisibilityOfAssociatedSeriesVisibility
			&& ann.LinkedSeriesViewModel != null!
			&& !ann.LinkedSeriesViewModel.IsVisible)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Gives hidden candidates a second chance: a hidden label is shown again when no visible
	/// candidate lies within xSpacing in X and within ySpacing of its computed height; any such
	/// neighbour keeps it hidden. Labels that are already visible are not touched.
	/// </summary>
	private void OneMoreReadjustmentPass(AnnotationHidePair pair, double xSpacing, double ySpacing, List<AnnotationHidePair> annotationsToConsider)
	{
		var annotation = pair.Annotation;
		if (pair.Hide)
		{
			// if hidden, check whether the current position has some unhidden overlaps - i.e.
			// this method might return partially or completely unhidden annotations
			var overlapExists = true;
			// first, check whether any annotations occur in the X area around the current annotation, if so, they couldn't be shown so exclude from consideration
			for (var i = 0; i < annotationsToConsider.Count; i++)
			{
				var currCompare = annotationsToConsider[i];
				var compareAnnotation = currCompare.Annotation;
				if (currCompare.Hide)
				{
					continue;
				}

				var minX = (double)annotation.X1;
				var maxX = (double)compareAnnotation.X1;
				if (minX + xSpacing > maxX && minX - xSpacing < maxX)
				{
					var valToCompare = compareAnnotation.Y1NewValue;
					// check whether current one would overlap with the compare annotation,
					// i.e. need to slide further, or hide

					// too close annotation, slide correct annotation along Y
					if (annotation.Y1NewValue + ySpacing > valToCompare && annotation.Y1NewValue - ySpacing < valToCompare)
					{
						overlapExists = false;
					}
				}
			}

			if (overlapExists)
			{
				pair.Hide = false;
			}
		}
	}

	#endregion

	private void InvokeSelectedDataPointsChanged()
	{
		SelectedDataPointsChanged?.Invoke(this, new SelectedDataPointsChangedEventArgs(SelectedDataPoints));
	}

	/// <summary>
	/// Reacts only to mountain series whose data is named Chromatogram and to line series whose
	/// data is named Spectrum.
	/// </summary>
	public void Chart_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (sender is MountainRenderableSeriesViewModel chromatogram && chromatogram.DataSeries.SeriesName == "Chromatogram")
		{
			SetIsHidden(chromatogram, e.PropertyName);
		}
		else if (sender is LineRenderableSeriesViewModel spectrum && spectrum.DataSeries.SeriesName == "Spectrum")
		{
			SetIsHidden(spectrum, e.PropertyName);
		}
	}

	/// <summary>
	/// Only IsVisible changes matter: every text label linked to the sender, and its connecting
	/// line, is hidden or shown together with the series.
	/// </summary>
	private void SetIsHidden(BaseRenderableSeriesViewModel sender, string? propertyName)
	{
		if (propertyName == nameof(IRenderableSeriesViewModel.IsVisible))
		{
			foreach (var curr in Annotations)
			{
				// alternatively, just create a pair of annotation-renderable view model
				if (curr is AdjustableTextAnnotationViewModel currAnnotation)
				{
					if (currAnnotation.LinkedSeriesViewModel == sender)
					{
						currAnnotation.IsHidden = !sender.IsVisible;

						if (currAnnotation.LinkedAnnotation != null!)
						{
							currAnnotation.LinkedAnnotation.IsHidden = !sender.IsVisible;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Collects the linked text labels and their lines first and removes them afterwards, because
	/// removing items while enumerating the ObservableCollection would throw.
	/// </summary>
	public void RemoveAnnotations(IRenderableSeriesViewModel series)
	{
		var annotationReferencesToRemove = new List<IAnnotationViewModel>();
		foreach (var annotation in Annotations)
		{
			if (annotation is AdjustableTextAnnotationViewModel adjAnn && adjAnn.LinkedSeriesViewModel == series)
			{
				annotationReferencesToRemove.Add(adjAnn);
				if (adjAnn.LinkedAnnotation != null)
				{
					annotationReferencesToRemove.Add(adjAnn.LinkedAnnotation);
				}
			}
		}

		foreach (var ann in annotationReferencesToRemove)
		{
			Annotations.Remove(ann);
		}
	}

	/// <summary>
	/// Takes the series out of automatic peak labelling; its labels stay until the next rebuild,
	/// which replaces all annotations.
	/// </summary>
	public void RemoveAnnotatedSeries(IRenderableSeriesViewModel series)
	{
		AnnotatedSeries.Remove(series);
	}

	/// <summary>
	/// The number of annotations is the total number of annotations needed to be visible at any one time.
	/// Because a user may want a certain amount of genuinely meaningful annotations visible at any given time, 
	/// this method identifies the genuinely meaningful points on the line, breaks up the visible X range
	/// in to the number of required fragment and displays labels for the most prominent data positioned
	/// along a vertical line that spans the height of the spectrum.
	/// </summary>
	public void DisplayNumberOfAnnotationsBasedOnChartSelection()
	{
		// Returns without a visible X range, without AnnotatedSeries, or when none of those series
		// is visible.
		if (VisibleRangeX == null)
		{
			return;
		}
		if (AnnotatedSeries == null)
		{
			return;
		}

		var annotatedVisibleSeriesCount = 0;
		foreach (var currSeries in AnnotatedSeries)
		{
			if (currSeries.IsVisible)
			{
				annotatedVisibleSeriesCount += 1;
			}
		}

		if (annotatedVisibleSeriesCount == 0)
			return;
		// The label budget is split across the visible series and rounded to a tenth: 10 labels
		// over 3 series gives 3.3, and a visible range from 100 to 200 then gives slices about
		// 30.3 wide.
		var numAnnPerSeries = (double)NumberOfAnnotations / annotatedVisibleSeriesCount;
		// round to the nearest 1/10th
		numAnnPerSeries = Math.Round(numAnnPerSeries, 1);

		var maxX = (double)VisibleRangeX.Max;
		var minX = (double)VisibleRangeX.Min;
		var sliceWidth = (maxX - minX) / numAnnPerSeries;

		var calculatedAnnotations = new List<IAnnotationViewModel>();
		foreach (var series in AnnotatedSeries)
		{
			if (series.IsVisible)
			{
				// retrieve XValues and YValues
				var xValues = series.DataSeries.XValues;
				var yValues = series.DataSeries.YValues;
				var nextMax = sliceWidth + minX;
				var currMax = 0.0;
				var currMaxIndex = 0;
				// Relies on points sorted by X: the scan skips points left of the range, stops
				// past it, tracks the highest Y in the current slice, and emits a label at the
				// first point that reaches the slice end.
				for (var i = 0; i < xValues.Count; i++)
				{
					if (xValues[i] != null! && yValues[i] != null!)
					{
						var xVal = Convert.ToDouble(xValues[i]);
						var yVal = Convert.ToDouble(yValues[i]);
						if (xVal > maxX)
							break;
						if (xVal < minX)
							continue;
						if (xVal < nextMax)
						{
							// finding max y
							if (yVal > currMax)
							{
								currMaxIndex = i;
								currMax = yVal;
							}

							continue;
						}

						// Index 0 also stands for no maximum found, so a slice with no positive Y
						// labels the point that ended it.
						if (currMaxIndex == 0)
						{
							currMaxIndex = i;
						}

						// if the Y value at X tick mark is zero,
						if (currMax <= 0)
						{
							currMax = yVal;
						}

						var annX = Convert.ToDouble(xValues[currMaxIndex]);

						// A zero-length slate grey line at the peak gives the text label a
						// connector that placement stretches when it slides the label.
						var lineAnn = new LineAnnotationViewModel
						{
							X1 = annX,
							X2 = annX,
							Y1 = currMax,
							Y2 = currMax,
							Stroke = Colors.SlateGray,
							StrokeThickness = 1
						};

						calculatedAnnotations.Add(lineAnn);

						calculatedAnnotations.Add(new AdjustableTextAnnotationViewModel(14, currMax, series, lineAnn, true)
						{
							Text = annX.ToString("N2"),
							X1 = annX,
							Y1 = currMax,
							VerticalAnchorPoint = VerticalAnchorPoint.Bottom,
							HorizontalAnchorPoint = HorizontalAnchorPoint.Left
						});
						// The next slice ends one slice width past the labelled point or past the
						// old end, whichever is further, so labels sit at least one slice apart;
						// the point that closed the slice is not reconsidered for the next one.
						nextMax = Math.Max(nextMax + sliceWidth, annX + sliceWidth);
						currMaxIndex = 0;
						currMax = 0;
					}
				}
			}
		}

		if (ViewportManager.IsSuspended)
			return; // not attached to a SciChartSurface

		// need to suspend viewport manager until all annotations are added
		using var _ = ViewportManager.SuspendUpdates();
		// Replaces every annotation, selection boxes and measurements included, with the computed
		// labels in one suspended update.
		Annotations.Clear();
		Annotations.AddRange(calculatedAnnotations);
	}

	#region Properties

	public ReadOnlyCollection<ISelectedChartDataPoint> SelectedDataPoints
	{
		get { return _selectedDataPoints; }
		private set
		{
			// Reference comparison, so any newly wrapped collection raises both the event and
			// PropertyChanged.
			if (_selectedDataPoints == value)
				return;
			_selectedDataPoints = value;
			InvokeSelectedDataPointsChanged();
			OnPropertyChanged(SelectedDataPointsPropertyName);
		}
	}

	public bool HasNoise
	{
		get { return _hasNoise; }
		private set
		{
			if (_hasNoise == value) return;
			_hasNoise = value;
			OnPropertyChanged(HasNoisePropertyName);
		}
	}

	public int StrokeThickness
	{
		get { return _strokeThickness; }
		set
		{
			if (_strokeThickness == value)
				return;
			_strokeThickness = value;
			OnPropertyChanged(StrokeThicknessPropertyName);

			// Applies the new thickness to each main series view model deriving from
			// BaseRenderableSeriesViewModel; noise and baseline lines keep theirs.
			foreach (var (_, chart) in ChartData)
			{
				if (chart.Chart.ViewModel is BaseRenderableSeriesViewModel { } viewModel)
				{
					viewModel.StrokeThickness = value;
				}
			}
		}
	}

	public NormalizationMode NormalizationMode
	{
		get => _normalizationMode;
		set
		{
			if (_normalizationMode == value)
				return;
			_normalizationMode = value;
			OnPropertyChanged(NormalizationModePropertyName);
			// TextFormattingY is derived from this mode, so it is notified too.
			OnPropertyChanged(nameof(TextFormattingY));
		}
	}

	public bool HasAnnotations
	{
		get => _hasAnnotations;
		set
		{
			if (_hasAnnotations == value)
				return;
			_hasAnnotations = value;
			OnPropertyChanged(HasAnnotationsPropertyName);
		}
	}

	/// <summary>
	/// Scientific format for raw intensities; percent format when a normalization mode is active.
	/// </summary>
	public string TextFormattingY => NormalizationMode == NormalizationMode.None ? "0.0e0;0.0e0;0" : "0.##%;0.##%;0%";

	public bool AnimateZoomInOut
	{
		get => _animateZoomInOut;
		set
		{
			if (_animateZoomInOut == value)
				return;
			_animateZoomInOut = value;
			OnPropertyChanged(AnimateZoomInOutPropertyName);
		}
	}

	public Color ColorForSelectedRange
	{
		get => _colorForSelectedRange;
		set
		{
			if (_colorForSelectedRange == value)
				return;
			_colorForSelectedRange = value;
			OnPropertyChanged(ColorForSelectedRangePropertyName);
		}
	}

	public ObservableCollection<ChartAxis> YAxes
	{
		get => _yAxes;
		set
		{
			if (_yAxes == value)
				return;
			_yAxes = value;
			OnPropertyChanged(YAxesPropertyName);
		}
	}

	public double MultiAxisOffsetPercent
	{
		get => _multiAxisOffsetPercent;
		set
		{
			if (_multiAxisOffsetPercent == value)
				return;
			_multiAxisOffsetPercent = value;
			OnPropertyChanged(MultiAxisOffsetPercentPropertyName);
		}
	}

	public IViewportManager ViewportManager { get; }

	public ObservableCollection<IRenderableSeriesViewModel> RenderableSeries
	{
		get => _renderableSeries;
		set
		{
			if (_renderableSeries == value)
				return;
			_renderableSeries = value;
			OnPropertyChanged(RenderableSeriesPropertyName);
		}
	}

	/// <summary>
	/// Series whose peaks get automatic labels; callers fill it directly, and RemoveSeries takes
	/// series out.
	/// </summary>
	public List<IRenderableSeriesViewModel> AnnotatedSeries { get; set; }

	public int NumberOfAnnotations
	{
		get { return _numberOfAnnotations; }
		set
		{
			if (_numberOfAnnotations == value) return;
			_numberOfAnnotations = value;
			OnPropertyChanged(NumberOfAnnotationsPropertyName);
		}
	}

	public bool AutoAdjustAnnotationPlacements
	{
		get { return _autoAdjustAnnotationPlacements; }
		set
		{
			if (_autoAdjustAnnotationPlacements == value) return;
			_autoAdjustAnnotationPlacements = value;
			OnPropertyChanged(AutoAdjustAnnotationPlacementsPropertyName);
		}
	}

	public ObservableCollection<IAnnotationViewModel> Annotations
	{
		get => _annotations;
		set
		{
			if (_annotations == value) return;
			_annotations = value;
			OnPropertyChanged(AnnotationsPropertyName);
		}
	}

	public IRange VisibleRangeX
	{
		get => _VisibleRangeX;
		set
		{
			if (_VisibleRangeX == value)
				return;
			// Stores the range, then rebuilds the peak labels when a label count is set, then
			// re-runs placement when enabled, and only then notifies; placement therefore sees the
			// labels just built.
			_VisibleRangeX = value;

			if (NumberOfAnnotations > 0)
			{
				DisplayNumberOfAnnotationsBasedOnChartSelection();
			}

			if (AutoAdjustAnnotationPlacements)
			{
				DisplayAnnotationsBasedOnChartSelection(null);
			}

			OnPropertyChanged(VisibleRangeXPropertyName);
		}
	}

	public IRange VisibleRangeY
	{
		get => _VisibleRangeY;
		private set
		{
			if (_VisibleRangeY == value)
				return;
			_VisibleRangeY = value;
			OnPropertyChanged(VisibleRangeYPropertyName);
		}
	}

	public string XAxisTitle
	{
		get => _xAxisTitle;
		set
		{
			if (_xAxisTitle == value)
				return;
			_xAxisTitle = value;
			OnPropertyChanged(XAxisTitlePropertyName);
		}
	}

	public string YAxisTitle
	{
		get => _yAxisTitle;
		set
		{
			if (_yAxisTitle == value)
				return;
			_yAxisTitle = value;
			OnPropertyChanged(YAxisTitlePropertyName);
		}
	}

	public bool SelectionEnabled
	{
		get => _selectionEnabled;
		set
		{
			if (_selectionEnabled == value)
				return;
			_selectionEnabled = value;
			OnPropertyChanged(SelectionEnabledPropertyName);
		}
	}

	public bool ShowLegend
	{
		get => _showLegend;
		set
		{
			if (_showLegend == value)
				return;
			_showLegend = value;
			OnPropertyChanged(ShowLegendPropertyName);
			UpdateLegend();
		}
	}

	private void UpdateLegend()
	{
		// Posted to the dispatcher; the flag is read when the callback runs, so the latest setting
		// wins.
		Application.Current.Dispatcher.BeginInvoke(() =>
		{
			if (_showLegend)
			{
				ShowLegendAux();
			}
			else
			{
				HideLegendAux();
			}
		});
	}

	/// <summary>
	/// Adds a horizontal legend modifier to each built chart whose modifier is a ModifierGroup;
	/// charts with another kind of modifier get none.
	/// </summary>
	private void ShowLegendAux()
	{
		foreach (var attachedViewer in AttachedViewers)
		{
			var chart = attachedViewer.GetChart();
			if (chart != null && chart.ChartModifier is ModifierGroup modifierGroup)
			{
				var legendModifier = new LegendModifier
				{
					Orientation = System.Windows.Controls.Orientation.Horizontal,
					Margin = new Thickness(10)
				};
				modifierGroup.ChildModifiers.Add(legendModifier);
				legendModifier.UpdateLegend();
			}
		}
	}

	/// <summary>
	/// Removes every legend modifier from the same set of charts.
	/// </summary>
	private void HideLegendAux()
	{
		foreach (var attachedViewer in AttachedViewers)
		{
			var chart = attachedViewer.GetChart();
			if (chart != null && chart.ChartModifier is ModifierGroup modifierGroup)
			{
				modifierGroup.ChildModifiers.RemoveAll(x => x is LegendModifier);
			}
		}
	}

	public bool BandsAndLinesOn
	{
		get => _bandsAndLinesOn;
		set
		{
			if (_bandsAndLinesOn == value)
				return;
			_bandsAndLinesOn = value;
			OnPropertyChanged(BandsAndLinesOnPropertyName);

			// Every existing axis follows the new value; axes created later read it when they are
			// built.
			foreach (var axis in YAxes)
			{
				UpdateYAxesBandsAndLines(axis, BandsAndLinesOn);
			}
		}
	}

	public bool XAxisVisible
	{
		get => _xAxisVisible;
		set
		{
			if (_xAxisVisible == value)
				return;
			_xAxisVisible = value;
			OnPropertyChanged(XAxisVisiblePropertyName);
		}
	}

	public bool YAxisVisible
	{
		get => _yAxisVisible;
		set
		{
			if (_yAxisVisible == value)
				return;
			_yAxisVisible = value;
			OnPropertyChanged(YAxisVisiblePropertyName);
		}
	}

	public Color NoiseColor
	{
		get => _noiseColor;
		set
		{
			if (_noiseColor == value)
				return;
			_noiseColor = value;
			OnPropertyChanged(NoiseColorPropertyName);
		}
	}

	public FontFamily FontFamilySciChartSurface
	{
		get => _fontFamilySciChartSurface;
		set
		{
			if (_fontFamilySciChartSurface == value)
				return;
			_fontFamilySciChartSurface = value;
			OnPropertyChanged(FontFamilySciChartSurfacePropertyName);
		}
	}

	public int FontSizeSciChartSurface
	{
		get => _fontSizeSciChartSurface;
		set
		{
			if (_fontSizeSciChartSurface == value)
				return;
			_fontSizeSciChartSurface = value;
			OnPropertyChanged(FontSizeSciChartSurfacePropertyName);
		}
	}

	public int AxisTitleFontSize
	{
		get => _axisTitleFontSize;
		set
		{
			if (_axisTitleFontSize == value)
				return;
			_axisTitleFontSize = value;
			OnPropertyChanged(AxisTitleFontSizePropertyName);
		}
	}

	public bool AllowManualRangeLimits
	{
		get => _allowManualRangeLimits;
		set
		{
			if (_allowManualRangeLimits == value)
				return;
			_allowManualRangeLimits = value;
			OnPropertyChanged(AllowManualRangeLimitsPropertyName);
		}
	}

	public bool ShowCursorModifierTooltip
	{
		get => _showCursorModifierTooltip;
		set
		{
			if (_showCursorModifierTooltip == value)
				return;
			_showCursorModifierTooltip = value;
			OnPropertyChanged(ShowCursorModifierTooltipPropertyName);
		}
	}

	#endregion

	#region Automatic Annotation Placement

	/// <summary>
	/// Pairs a label with its working hidden flag during one layout run; the flag is written to
	/// IsHidden only at the end.
	/// </summary>
	private record AnnotationHidePair(IAutoAdjustAnnotationViewModel Annotation)
	{
		public bool Hide { get; set; }
	}

	public RelayCommand DeleteAllMeasurementsCommand { get; set; }

	/// <summary>
	/// Called from the constructor, so the command exists before any binding reads it.
	/// </summary>
	private void InitializeCommands()
	{
		DeleteAllMeasurementsCommand = new RelayCommand(DeleteAllMeasurementsCommandAux);
	}

	/// <summary>
	/// Deletes measurement annotations: every arrow line and every text annotation whose text
	/// contains the Δ sign. They are gathered first and removed afterwards, since removing inside
	/// the indexed loop would skip the element that moves into the freed slot.
	/// </summary>
	private void DeleteAllMeasurementsCommandAux()
	{
		if (Annotations != null)
		{
			var remove = new List<IAnnotationViewModel>();
			for (var i = 0; i < Annotations.Count; i++)
			{
				if (Annotations[i] is LineArrowAnnotationViewModel)
				{
					remove.Add(Annotations[i]);
				}
				else if (Annotations[i] is TextAnnotationViewModel ann)
				{
					if (ann.Text.Contains("Δ"))
					{
						remove.Add(Annotations[i]);
					}
				}
			}
			foreach (var curr in remove)
			{
				Annotations.Remove(curr);
			}
		}
	}

	#endregion
}
