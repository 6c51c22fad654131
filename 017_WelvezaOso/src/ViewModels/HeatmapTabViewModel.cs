/*
 * Drives a heatmap tab that plots ions as a two-dimensional kernel density over a chosen X and Y
 * parameter, with summed profiles along each axis and polygon filters that select ions. Messages
 * arrive through WeakReferenceMessenger: PrepareForDataMessage builds the color palettes,
 * IonsResetMessage snapshots the ions into _cachedIons and triggers UpdateHeatmap, and the
 * calibration and annotation messages adjust state. UpdateHeatmap counts ions into a 512 by 512
 * grid in parallel, spreads each count by the parameters' kernels into _heatmapArray, then
 * rebuilds the axis profiles and the chart data series. Zoom history lives in _zoomStates indexed
 * by _currentZoomState, and applying a polygon filter broadcasts the selected ions as a new
 * IonsResetMessage.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Welveza.I2MS;
using Welveza.I2MS.Kernel;
using Welveza.KernelDensityEstimation.Kernels;
using Welveza.Oso.Messages;
using SciChart.Charting.DrawingTools.TradingAnnotations;
using SciChart.Charting.DrawingTools.TradingAnnotations.Models;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Helpers;
using SciChart.Data.Model;
using SciChart.Drawing.LowLevelDx;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Welveza.Oso.ViewModels;

/// <summary>
/// Many paths dereference MainViewModel (palette colors, the HeatmapHasBeenFiltered flag), so only
/// the three-argument constructor yields an instance on which those paths can run.
/// </summary>
public class HeatmapTabViewModel : ChildObservableObject
{
	private RelayCommand swapParametersCommand;
	/// <summary>
	/// Set only while SwapParameters runs, so the two ParameterX/ParameterY change events it causes
	/// don't each trigger their own reset and redraw.
	/// </summary>
	private bool IsPerformingSwap;
	private RelayCommand undoZoomCommand;
	private RelayCommand redoZoomCommand;
	private RelayCommand changeCursorCommand;
	private RelayCommand applyFiltersCommand;
	private RelayCommand removeFiltersCommand;
	private RelayCommand addNewPolygonCommand;
	/// <summary>
	/// Index into _zoomStates of the state now shown; 0 is the full-extent entry that
	/// ResetZoomStates stores as null.
	/// </summary>
	private int _currentZoomState;
	/// <summary>
	/// Color-map precision given to every palette built by GetDefaultHeatmapColorPalette.
	/// </summary>
	private int _colorMapPrecision = 100000;
	/// <summary>
	/// Zoom history: entry 0 is null and means the full extent, later entries are pushed by
	/// UpdateZoomStates and replayed by undo and redo.
	/// </summary>
	private List<ZoomState> _zoomStates = new List<ZoomState>();

	#region Constructors

	/// <summary>
	/// Registers no messages and skips Initialize and InitializeCommands, so Parameters, the
	/// collections and the export commands stay null.
	/// </summary>
	public HeatmapTabViewModel() : base(null, "Test Heatmap", "") { }

	public HeatmapTabViewModel(MainViewModel mainViewModel, string tabName, string imageSource) : base(mainViewModel,
		tabName, imageSource)
	{
		// Registrations are weak, so they alone do not keep this view model alive; each lambda
		// gets the recipient as r instead of capturing this.
		WeakReferenceMessenger.Default.Register<HeatmapTabViewModel, IonsResetMessage>(this,
			(r, m) => { r.IonsResetHandler(m); });
		WeakReferenceMessenger.Default.Register<HeatmapTabViewModel, CalibrationResetMessage>(this,
			(r, m) => { r.CalibrationResetHandler(m); });
		WeakReferenceMessenger.Default.Register<HeatmapTabViewModel, PrepareForDataMessage>(this,
			(r, m) => { r.PrepareForData(m); });
		WeakReferenceMessenger.Default.Register<HeatmapTabViewModel, HeatmapResetAnnotationsMessage>(this,
			(r, m) => { r.HeatmapResetAnnotationsHandler(m); });

		Initialize();

		InitializeCommands();
	}

	private void HeatmapResetAnnotationsHandler(HeatmapResetAnnotationsMessage message)
	{
		// Passes false, so filtered ions are not re-broadcast even if a filter was active; only
		// local annotation state and the filtered flag are cleared.
		ResetHeatmapAnnotations(false);
	}

	private void Initialize()
	{
		HeatmapViewportManager = new DefaultViewportManager();
		HeatmapAnnotations = new AnnotationCollection();
		AnnotationFilters = new ObservableCollection<AnnotationFilter>();

		// One bandwidth calculator is shared by the mz kernel factory and the mass parameter, so
		// both derive their kernels from the same calculator.
		var bw = SpectrumUtility.GetBandwidthCalculator(1);
		var distFactory = new NormalDistributionFactory(bw);
		// Each entry pairs a parameter with a .NET number format, a selector reading the plotted
		// value from an ion, a factory building a kernel around a value, and optional titles;
		// UpdateHeatmap bins ions with the selector and spreads them with the kernel. Raw Charge
		// divides by CalibrationCoefficient at each call, so a calibration change applies on the
		// next redraw; R² is plotted as -log10(1 - R²), so 0.99 maps to 2 and 0.999 to 3.
		Parameters = new ObservableCollection<PlotParameterViewModel>
		{
			new PlotParameterViewModel(PlotParameter.Slope, "e2", x => (float)x.Slope, x => new NormalKernel(x, 30000)),
			new PlotParameterViewModel(PlotParameter.RawCharge, "n2", x => (float)(x.Slope / CalibrationCoefficient),
				x => new NormalKernel(x, 0.1), "Raw Charge"),
			new PlotParameterViewModel(PlotParameter.Charge, "n0", x => x.Charge,
				x => new NormalKernel(x, 0.1)),
			new PlotParameterViewModel(PlotParameter.mz, "n2", x => (float)x.Mz,
				x => distFactory.CreateKernelMz(x), Application.Current.Resources["axisTitleMz"] as string),
			new MassPlotParameterViewModel(bw),
			new PlotParameterViewModel(PlotParameter.Lifetime, "n3", x => (float)x.Lifetime,
				x => new NormalKernel(x, 0.01)),
			new PlotParameterViewModel(PlotParameter.ScanNumber, "n0", x => x.ScanNumber,
				x => new NormalKernel(x, 0.1), "Scan Number"),
			new PlotParameterViewModel(PlotParameter.RSquared, "n2", x => -MathF.Log10(1 - x.RSquared),
				x => new NormalKernel(x, 0.001), "R²", "-log(1 - R²)"),
			new PlotParameterViewModel(PlotParameter.FcDistanceMz, "n3",
				x => x.FrequencyCorrectionMzDistance,
				x => new NormalKernel(x, 0.01), "FC Distance (Th)"),
			new PlotParameterViewModel(PlotParameter.FcDistanceDa, "n3",
				x => (float)((x.FrequencyCorrectionMzDistance * x.Charge) /
				             (UtilityService.Service.DisplayKilodaltons ? 1000 : 1)),
				x => new NormalKernel(x, 0.1), "FC Distance (" +
				                               (UtilityService.Service.DisplayKilodaltons ? "kDa" : "Da") + ")")
		};

		// Index 3 is the mz entry and index 2 the Charge entry above. Both are assigned before the
		// PropertyChanged handler is attached, so they trigger no redraw.
		ParameterX = Parameters[3];
		ParameterY = Parameters[2];
		CanFilterMessage = "Click to draw polygon filter.";

		this.PropertyChanged += PlotsTabViewModel_PropertyChanged;
		HeatmapCursor = Cursors.Arrow;
		DisplayPolygonPointCount = false;

		HasAnnotationFilters = false;
	}

	/// <summary>
	/// Reacts to this object's own property changes. A ParameterX or ParameterY change outside a
	/// swap clears annotations (re-broadcasting unfiltered ions if a filter was active) and redraws
	/// from the full range. HeatmapAnnotations and SelectedAnnotationFilter changes refresh the
	/// polygon point count and whether filtering is allowed. Being async void, the redraw is not
	/// awaited by whoever set the property.
	/// </summary>
	private async void PlotsTabViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (!IsPerformingSwap)
		{
			if (e.PropertyName == ParameterXPropertyName || e.PropertyName == ParameterYPropertyName)
			{
				HeatmapHasBeenResized = false;
				ResetHeatmapAnnotations(true);
				await UpdateHeatmap(null, true);
			}
		}

		// Only reassignment of HeatmapAnnotations or an explicit notification with this name
		// reaches this branch.
		if (e.PropertyName == HeatmapAnnotationsPropertyName)
		{
			if (HeatmapAnnotations is not null && HeatmapAnnotations.Count > 0)
			{
				var valuesAdded = false;
				foreach (var a in HeatmapAnnotations)
				{
					if (a is PolygonAnnotation p)
					{
						// A polygon whose drawn points reach BasePointsCount reports
						// BasePointsCount; with the 100 set in AddNewPolygon, 100 or more initial
						// points take this branch. Later polygons in the loop overwrite the count,
						// so the last matching polygon wins.
						if (p.InitialBasePoints.Count > p.BasePointsCount - 1)
						{
							valuesAdded = true;
							HeatmapPolygonPointCount = p.BasePointsCount;
							CanFilterHeatmap = true;
						}
						else if (p.InitialBasePoints.Count > 0)
						{
							// A partly drawn polygon, e.g. 3 of 100 points, reports 3, shows the
							// count and marks that annotations exist, which also switches the
							// cursor to Pen through the HasHeatmapAnnotations setter.
							valuesAdded = true;
							HeatmapPolygonPointCount = p.InitialBasePoints.Count;
							CanFilterHeatmap = true;
							HasHeatmapAnnotations = true;
							DisplayPolygonPointCount = true;
							HeatmapPolygonPointCount = p.InitialBasePoints.Count;
						}
						else if (!valuesAdded)
						{
							// An empty polygon hides the count and disables filtering only if no
							// earlier polygon in the loop had points; a non-empty polygon later in
							// the loop sets them again.
							DisplayPolygonPointCount = false;
							CanFilterHeatmap = false;
						}
					}
				}
			}
		}
		
		// Same point-count refresh as above but without the empty-polygon branch, so this path
		// only sets values and never clears them.
		if (e.PropertyName == SelectedAnnotationFilterrPropertyName)
		{
			if (HeatmapAnnotations is not null && HeatmapAnnotations.Count > 0)
			{
				foreach (var a in HeatmapAnnotations)
				{
					if (a is PolygonAnnotation p)
					{
						if (p.InitialBasePoints.Count > p.BasePointsCount - 1)
						{
							HeatmapPolygonPointCount = p.BasePointsCount;
							CanFilterHeatmap = true;
						}
						else if (p.InitialBasePoints.Count > 0)
						{
							HeatmapPolygonPointCount = p.InitialBasePoints.Count;
							CanFilterHeatmap = true;
							HasHeatmapAnnotations = true;
							DisplayPolygonPointCount = true;
							HeatmapPolygonPointCount = p.InitialBasePoints.Count;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds a palette on a 0..1 scale whose lowest stop is transparent, so empty buckets show
	/// nothing; UpdateHeatmap later replaces Maximum with the grid's peak, stretching the same
	/// stops over real intensities.
	/// </summary>
	private HeatmapColorPalette GetDefaultHeatmapColorPalette()
	{
		return new HeatmapColorPalette()
		{
			Minimum = 0,
			Maximum = 1,
			Precision = _colorMapPrecision,
			GradientStops =
			{
				new GradientStop(Colors.Transparent, 0),
				new GradientStop(this.MainViewModel.DefaultColorScheme0, 0.125),
				new GradientStop(this.MainViewModel.DefaultColorScheme25, 0.25),
				new GradientStop(this.MainViewModel.DefaultColorScheme50, 0.5),
				new GradientStop(this.MainViewModel.DefaultColorScheme75, 0.75),
				new GradientStop(this.MainViewModel.DefaultColorScheme100, 1)
			}
		};
	}

	private void InitializeCommands()
	{
		ExportHeatmapToCSVCommand = new RelayCommand(ExportHeatmapToCSVCommandAux);
		ExportXAxisToCSVCommand = new RelayCommand(ExportXAxisToCSVCommandAux);
		ExportYAxisToCSVCommand = new RelayCommand(ExportYAxisToCSVCommandAux);

		ExportHeatmapToClipboardCommand = new RelayCommand(ExportHeatmapToClipboardCommandAux);
		ExportXAxisToClipboardCommand = new RelayCommand(ExportXAxisToClipboardCommandAux);
		ExportYAxisToClipboardCommand = new RelayCommand(ExportYAxisToClipboardCommandAux);
	}

	private void PrepareForData(PrepareForDataMessage message)
	{
		// Runs on the UI thread because the palettes hold WPF GradientStop objects. Two separate
		// instances let the heatmap's maximum follow each zoom while the legend keeps the
		// full-extent maximum. UpdateHeatmap dereferences both, so this message must arrive before
		// the first redraw.
		Application.Current.Dispatcher.Invoke(() =>
		{
			HeatmapColorPalette = GetDefaultHeatmapColorPalette();
			HeatmapLegendColorPalette = GetDefaultHeatmapColorPalette();
		});
	}

	private void CalibrationResetHandler(CalibrationResetMessage message)
	{
		// Falls back to the default coefficient when none can be derived from the charge states;
		// the new value reaches Raw Charge only when the heatmap is next computed.
		CalibrationCoefficient =
			UtilityService.GetCalibrationCoefficient(message.CalibrationChargeStates) ??
			UtilityService.GetDefaultCoefficient();
	}

	/// <summary>
	/// A global reset first drops all annotations and the filtered flag. Unless the message comes
	/// from a heatmap filter, the ions are snapshotted, every parameter caches its minimum and
	/// maximum (read by UpdateHeatmap for axis bounds) plus any extra data, and the heatmap is
	/// redrawn on the UI thread.
	/// </summary>
	private async void IonsResetHandler(IonsResetMessage message)
	{
		if (message.IsGlobalReset)
		{
			CanFilterHeatmap = false;
			this.MainViewModel.HeatmapHasBeenFiltered = false;
			HasHeatmapAnnotations = false;
			
			HeatmapAnnotations?.Clear();
		}

		if (!message.IsHeatmapFilter)
		{
			// ToArray builds a new array, so later changes to the message's collection don't alter
			// the cached ion list.
			_cachedIons = message.Ions.ToArray();

			foreach (var parameter in Parameters)
			{
				parameter.CacheMinimumAndMaximum(_cachedIons);
				parameter.PerformAdditionalCaching(_cachedIons);
			}

			await Application.Current.Dispatcher.InvokeAsync(async () =>
			{
				// When zoomed in, the current zoom state is redrawn without pushing a history
				// entry; otherwise the full extent is recomputed and history reset to its single
				// null entry.
				if (_currentZoomState > 0)
				{
					await UpdateHeatmap(_zoomStates[_currentZoomState], false);
				}
				else
				{
					await UpdateHeatmap(null, true);
				}
			});
		}
	}

	/// <summary>
	/// Resizes every box annotation around its own center to a size derived from the current data
	/// series range. Declared async but never awaits, so it completes synchronously;
	/// HeatmapDataSeries must already exist.
	/// </summary>
	public async Task ResetAnnotations()
	{
		float dx = GetHeatmapXSize();
		float dy = GetHeatmapYSize();

		if (HeatmapAnnotations is not null)
		{
			foreach (var a in HeatmapAnnotations)
			{
				if (a is BoxAnnotation ba)
				{
					SetBoxAnnotation(dx, dy, ba);
				}
			}
		}
	}

	/// <summary>
	/// Keeps the box's center and sets half-width xSize and half-height ySize. Example: X1 = 10, X2
	/// = 30 and xSize = 2 give center 20, so X1 becomes 18 and X2 becomes 22.
	/// </summary>
	public void SetBoxAnnotation(float xSize, float ySize, BoxAnnotation boxAnnotation)
	{
		var cornerTopLeft = new ComparablePoint(
			(Convert.ToSingle(boxAnnotation.X1) + Convert.ToSingle(boxAnnotation.X2)) / 2 - xSize,
			(Convert.ToSingle(boxAnnotation.Y1) + Convert.ToSingle(boxAnnotation.Y2)) / 2 - ySize);
		var cornerBottomRight = new ComparablePoint(
			(Convert.ToSingle(boxAnnotation.X1) + Convert.ToSingle(boxAnnotation.X2)) / 2 + xSize,
			(Convert.ToSingle(boxAnnotation.Y1) + Convert.ToSingle(boxAnnotation.Y2)) / 2 + ySize);

		boxAnnotation.X1 = cornerTopLeft.X;
		boxAnnotation.X2 = cornerBottomRight.X;
		boxAnnotation.Y1 = cornerTopLeft.Y;
		boxAnnotation.Y2 = cornerBottomRight.Y;
		boxAnnotation.CornerRadius = new CornerRadius(50);
	}

	public float GetHeatmapYSize()
	{
		// Half-height for SetBoxAnnotation: the series' Y span over 256, about two Y steps of the
		// 512-bucket grid, so boxes are about four rows tall.
		return (Convert.ToSingle(HeatmapDataSeries.YMax) - Convert.ToSingle(HeatmapDataSeries.YMin)) / 256.0f;
	}

	public float GetHeatmapXSize()
	{
		// Half-width: the X span over 512, about one X step, so boxes are about two columns wide.
		return (Convert.ToSingle(HeatmapDataSeries.XMax) - Convert.ToSingle(HeatmapDataSeries.XMin)) / 512.0f;
	}

	/// <summary>
	/// Drops the cached ions and every data series, then clears annotations without re-broadcasting
	/// unfiltered ions; the grid array and palettes are kept.
	/// </summary>
	protected override async Task Cleanup()
	{
		CachedIons = null;
		HeatmapDataSeries = null;
		HeatmapXAxisDataSeries = null;
		HeatmapXAxisSelectedDataSeries = null;
		HeatmapYAxisDataSeries = null;
		HeatmapYAxisSelectedDataSeries = null;
		ResetHeatmapAnnotations(false);
	}

	#region Export Generation

	/// <summary>
	/// The six export commands pair a destination (file or clipboard) with a source: the 2D grid,
	/// the X-axis profile or the Y-axis profile.
	/// </summary>
	public RelayCommand ExportHeatmapToCSVCommand { get; set; }

	private async void ExportHeatmapToCSVCommandAux()
	{
		await ExportCsv(writer => ExportPlotIntensity(writer, HeatmapDataSeries));
	}

	public RelayCommand ExportXAxisToCSVCommand { get; set; }

	private async void ExportXAxisToCSVCommandAux()
	{
		await ExportCsv(writer => ExportPlotIntensity(writer, HeatmapXAxisDataSeries));
	}

	public RelayCommand ExportYAxisToCSVCommand { get; set; }

	private async void ExportYAxisToCSVCommandAux()
	{
		await ExportCsv(writer => ExportPlotIntensity(writer, HeatmapYAxisDataSeries));
	}

	public RelayCommand ExportHeatmapToClipboardCommand { get; set; }

	private async void ExportHeatmapToClipboardCommandAux()
	{
		await PushToClipboard(writer => ExportPlotIntensity(writer, HeatmapDataSeries));
	}

	public RelayCommand ExportXAxisToClipboardCommand { get; set; }

	private async void ExportXAxisToClipboardCommandAux()
	{
		await PushToClipboard(writer => ExportPlotIntensity(writer, HeatmapXAxisDataSeries));
	}

	public RelayCommand ExportYAxisToClipboardCommand { get; set; }

	private async void ExportYAxisToClipboardCommandAux()
	{
		await PushToClipboard(writer => ExportPlotIntensity(writer, HeatmapYAxisDataSeries));
	}

	/// <summary>
	/// The save dialog is shown on the calling thread and only the writing runs on a pool thread;
	/// cancelling writes nothing. The StreamWriter is disposed when the lambda ends, flushing the
	/// file.
	/// </summary>
	private async Task ExportCsv(Action<TextWriter> writeData)
	{
		SaveFileDialog sfd = new SaveFileDialog();
		sfd.DefaultExt = ".csv";
		sfd.Filter = "Comma-Separated Values (csv)|*.csv";
		if (sfd.ShowDialog() == true)
		{
			await Task.Run(() =>
			{
				using StreamWriter writer = new StreamWriter(sfd.FileName);
				writeData(writer);
			});
		}
	}

	/// <summary>
	/// Text is built on a pool thread, then placed on the clipboard through the dispatcher, since
	/// WPF clipboard access needs the STA UI thread.
	/// </summary>
	private async Task PushToClipboard(Action<TextWriter> writeData)
	{
		var text = await Task.Run<string>(() =>
		{
			using StringWriter writer = new StringWriter();
			writeData(writer);
			return writer.ToString();
		});

		Application.Current.Dispatcher.Invoke(() => { Clipboard.SetData(DataFormats.CommaSeparatedValue, text); });
	}

	/// <summary>
	/// Copies the grid into a local array while tracking the peak, writes a header with that peak
	/// in E3 notation, then writes one comma-separated line per Y row starting from the highest
	/// row, so the file reads top-down like the plot. An all-zero grid gives a header of
	/// 0.000E+000.
	/// </summary>
	private void ExportPlotIntensity(TextWriter writer, IHeatmapDataSeries heatmap)
	{
		var yCount = heatmap.YValues.Count;
		var xCount = heatmap.XValues.Count;

		var data = new double[yCount, xCount];
		var maxIntensity = 0.0;
		for (int y = 0; y < heatmap.YValues.Count; y++)
		{
			for (int x = 0; x < heatmap.XValues.Count; x++)
			{
				data[y, x] = (double)heatmap.GetZValue(y, x);
				maxIntensity = Math.Max(maxIntensity, data[y, x]);
			}
		}

		writer.WriteLine($"Max Intensity:, {maxIntensity:E3}");

		for (int y = yCount - 1; y >= 0; y--)
		{
			var values = Enumerable.Range(0, data.GetLength(1)).Select(x => data[y, x]).ToArray();
			writer.WriteLine(string.Join(",", values));
		}
	}

	/// <summary>
	/// Writes the series' YMax as a header, then one x,y line per point in series order.
	/// </summary>
	private void ExportPlotIntensity(TextWriter writer, XyDataSeries<double, double> data)
	{
		writer.WriteLine($"Max Intensity:, {data.YMax:E3}");

		var xVals = data.XValues;
		var yVals = data.YValues;

		for (int i = 0; i < data.Count; i++)
		{
			writer.WriteLine($"{xVals[i]},{yVals[i]}");
		}
	}

	#endregion

	#region Swap Parameters

	public ICommand SwapParametersCommand => swapParametersCommand ??=
		new RelayCommand(SwapParameters);

	/// <summary>
	/// IsPerformingSwap silences the property handler during the two assignments so the reset and
	/// redraw happen once here; the finally block clears the flag even if the redraw throws. The
	/// redraw starts from a null zoom state, so history is reset after a swap.
	/// </summary>
	private async void SwapParameters()
	{
		try
		{
			IsPerformingSwap = true;

			var temp = ParameterX;
			ParameterX = ParameterY;
			ParameterY = temp;

			HeatmapHasBeenResized = false;
			ResetHeatmapAnnotations(true);
			await UpdateHeatmap(null, true);
		}
		finally
		{
			IsPerformingSwap = false;
		}
	}

	#endregion

	#region Undo/Redo

	public RelayCommand UndoZoomCommand => undoZoomCommand ??=
		new RelayCommand(UndoZoom, CanUndoZoom);

	/// <summary>
	/// Steps back and redraws that history entry without pushing a new one. CanUndoZoom keeps the
	/// index above 0 before decrementing; stepping back to index 0 passes null, which UpdateHeatmap
	/// treats as an initial load with full-extent axes.
	/// </summary>
	private async void UndoZoom()
	{
		_currentZoomState--;
		await UpdateHeatmap(_zoomStates[_currentZoomState], false);
		// ZoomToFit fits the chart to the rebuilt series, whose ranges now match the restored
		// state.
		HeatmapDataSeries.InvalidateParentSurface(RangeMode.ZoomToFit);
	}

	private bool CanUndoZoom()
	{
		return _currentZoomState > 0;
	}

	public RelayCommand RedoZoomCommand => redoZoomCommand ??=
		new RelayCommand(RedoZoom, CanRedoZoom);

	/// <summary>
	/// Mirror of UndoZoom; CanRedoZoom allows it only while an entry exists after the current one.
	/// </summary>
	private async void RedoZoom()
	{
		_currentZoomState++;
		await UpdateHeatmap(_zoomStates[_currentZoomState], false);
		HeatmapDataSeries.InvalidateParentSurface(RangeMode.ZoomToFit);
	}

	private bool CanRedoZoom()
	{
		// Example: with three entries at index 1, 2 > 1 allows redo; at index 2 it does not.
		return _zoomStates.Count - 1 > _currentZoomState;
	}

	#endregion

	#region Filters

	public RelayCommand ChangeCursorCommand => changeCursorCommand ??=
		new RelayCommand(ChangeCursor);

	/// <summary>
	/// Only switches from Arrow to Pen; the cursor returns to Arrow through ApplyFilters,
	/// ResetHeatmapAnnotations or the HasHeatmapAnnotations setter.
	/// </summary>
	private void ChangeCursor()
	{
		if (HeatmapCursor == Cursors.Arrow)
		{
			HeatmapCursor = Cursors.Pen;
			CanFilterMessage = "Right click on heatmap to select region to consider.";
		}
	}

	public RelayCommand ApplyFiltersCommand => applyFiltersCommand ??=
		new RelayCommand(ApplyFilters);

	/// <summary>
	/// Rebuilds AnnotationFilters with one entry per polygon that has points, built from its first
	/// point, and selects the first. The redraw reuses the current history entry without pushing
	/// one; at index 0 that entry is null, so the full extent is recomputed.
	/// </summary>
	private async void ApplyFilters()
	{
		AnnotationFilters.Clear();
		foreach (var a in HeatmapAnnotations)
		{
			if (a is PolygonAnnotation p)
			{
				if (p.InitialBasePoints.Count > 0)
				{
					AnnotationFilters.Add(new AnnotationFilter(
						Convert.ToSingle(p.InitialBasePoints.First().X),
						Convert.ToSingle(p.InitialBasePoints.First().Y)));
				}
			}
		}

		if (AnnotationFilters.Count > 0)
		{
			SelectedAnnotationFilter = AnnotationFilters.First();
			HasAnnotationFilters = true;
		}

		// This view model is registered for IonsResetMessage, so the selected-ion broadcast also
		// reaches its own IonsResetHandler.
		UpdateSelectedIons();
		CanFilterHeatmap = false;
		// Set before the redraw below, because UpdateXAxisSelectedIons and UpdateYAxisSelectedIons
		// fill their series only while this flag is true.
		this.MainViewModel.HeatmapHasBeenFiltered = true;
		HeatmapCursor = Cursors.Arrow;
		await UpdateHeatmap(_zoomStates[_currentZoomState], false);
	}

	public RelayCommand RemoveFiltersCommand => removeFiltersCommand ??=
		new RelayCommand(RemoveFilters);

	/// <summary>
	/// Clears annotations and filters and re-broadcasts the full cached ion set; that message also
	/// reaches this view model's own IonsResetHandler, whose flags decide whether it recaches and
	/// redraws.
	/// </summary>
	private void RemoveFilters()
	{
		HeatmapAnnotations?.Clear();
		WeakReferenceMessenger.Default.Send(new IonsResetMessage(_cachedIons, false, false, false));
		AnnotationFilters.Clear();
		HasAnnotationFilters = false;
		CanFilterHeatmap = false;
		HasHeatmapAnnotations = false;
		DisplayPolygonPointCount = false;
		HeatmapPolygonPointCount = 0L;
		this.MainViewModel.HeatmapHasBeenFiltered = false;
		CanFilterMessage = "Click to draw polygon filter.";
	}

	public RelayCommand AddNewPolygonCommand => addNewPolygonCommand ??=
		new RelayCommand(AddNewPolygon);

	/// <summary>
	/// Calls ApplyFilters without awaiting it, so its heatmap redraw may still be running while
	/// this method rebuilds the filter list, this time only for polygons with more than two points,
	/// and appends a fresh polygon.
	/// </summary>
	private async void AddNewPolygon()
	{
		ApplyFilters();
		AnnotationFilters.Clear();
		foreach (var a in HeatmapAnnotations)
		{
			if (a is PolygonAnnotation p)
			{
				if (p.InitialBasePoints.Count > 2)
				{
					AnnotationFilters.Add(new AnnotationFilter(
						Convert.ToSingle(p.InitialBasePoints.First().X),
						Convert.ToSingle(p.InitialBasePoints.First().Y)));
				}
			}
		}

		if (AnnotationFilters.Count > 0)
		{
			SelectedAnnotationFilter = AnnotationFilters.First();
			HasAnnotationFilters = true;
		}

		// Example: with two annotations present the new polygon gets Id "3". BasePointsCount 100
		// is the threshold the property handler compares drawn points against.
		var newPolygon = new PolygonAnnotation
		{
			Id = $"{HeatmapAnnotations.Count + 1}",
			BasePointsCount = 100
		};
		HeatmapAnnotations.Add(newPolygon);
	}

	#endregion

	#endregion

	#region Properties

	#region CachedIons Property

	public const string CachedIonsPropertyName = "CachedIons";
	private PlotIonInfo[] _cachedIons;

	/// <summary>
	/// The setter notifies, but IonsResetHandler and UpdateHeatmap use the _cachedIons field
	/// directly, so a snapshot stored there raises no notification.
	/// </summary>
	public PlotIonInfo[] CachedIons
	{
		get => _cachedIons;
		set
		{
			if (_cachedIons == value)
				return;

			_cachedIons = value;
			OnPropertyChanged(CachedIonsPropertyName);
		}
	}

	#endregion

	#region CalibrationCoefficient Property

	public const string CalibrationCoefficientPropertyName = "CalibrationCoefficient";
	/// <summary>
	/// Defaults to 1, so Raw Charge equals Slope until a calibration message arrives.
	/// </summary>
	private double _CalibrationCoefficient = 1;

	public double CalibrationCoefficient
	{
		get => _CalibrationCoefficient;
		set => SetProperty(ref _CalibrationCoefficient, value);
	}

	#endregion

	#region IsGeneratingPlot Property

	public const string IsGeneratingPlotPropertyName = "IsGeneratingPlot";
	private bool _isGeneratingPlot;

	/// <summary>
	/// True while UpdateHeatmap runs; it is set only after that method's early returns.
	/// </summary>
	public bool IsGeneratingPlot
	{
		get => _isGeneratingPlot;
		set
		{
			if (_isGeneratingPlot == value)
				return;

			_isGeneratingPlot = value;
			OnPropertyChanged(IsGeneratingPlotPropertyName);
		}
	}

	#endregion

	#region CanFilterHeatmap Property

	public const string CanFilterHeatmapPropertyName = "CanFilterHeatmap";
	private bool _canFilterHeatmap;

	/// <summary>
	/// Also rewrites CanFilterMessage: true prompts to filter by the region, false prompts to draw
	/// one. Assigning the current value changes nothing, message included.
	/// </summary>
	public bool CanFilterHeatmap
	{
		get => _canFilterHeatmap;
		set
		{
			if (_canFilterHeatmap == value)
				return;

			_canFilterHeatmap = value;
			if (value == true)
			{
				CanFilterMessage = "Filter heatmap by selected region.";
			}
			else
			{
				CanFilterMessage = "Right click on heatmap to select region to consider.";
			}

			OnPropertyChanged(CanFilterHeatmapPropertyName);
		}
	}

	#endregion

	#region HasHeatmapAnnotations Property

	public const string HasHeatmapAnnotationsPropertyName = "HasHeatmapAnnotations";
	private bool _hasHeatmapAnnotations;

	/// <summary>
	/// Also switches the cursor: Pen while annotations exist, Arrow otherwise.
	/// </summary>
	public bool HasHeatmapAnnotations
	{
		get => _hasHeatmapAnnotations;
		set
		{
			if (_hasHeatmapAnnotations == value)
				return;

			_hasHeatmapAnnotations = value;
			if (_hasHeatmapAnnotations)
			{
				HeatmapCursor = Cursors.Pen;
			}
			else
			{
				HeatmapCursor = Cursors.Arrow;
			}

			OnPropertyChanged(HasHeatmapAnnotationsPropertyName);
		}
	}

	#endregion

	#region Parameters Property

	public const string ParametersPropertyName = "Parameters";
	private ObservableCollection<PlotParameterViewModel> _parameters;

	public ObservableCollection<PlotParameterViewModel> Parameters
	{
		get => _parameters;
		set
		{
			if (_parameters == value)
				return;

			_parameters = value;
			OnPropertyChanged(ParametersPropertyName);
		}
	}

	#endregion

	#region ParameterX Property

	public const string ParameterXPropertyName = "ParameterX";
	private PlotParameterViewModel _parameterX;

	/// <summary>
	/// Changing this or ParameterY fires the property handler, which resets annotations and
	/// recomputes the heatmap unless a swap is in progress.
	/// </summary>
	public PlotParameterViewModel ParameterX
	{
		get => _parameterX;
		set
		{
			if (_parameterX == value)
				return;

			_parameterX = value;
			OnPropertyChanged(ParameterXPropertyName);
		}
	}

	#endregion

	#region ParameterY Property

	public const string ParameterYPropertyName = "ParameterY";
	private PlotParameterViewModel _parameterY;

	public PlotParameterViewModel ParameterY
	{
		get => _parameterY;
		set
		{
			if (_parameterY == value)
				return;

			_parameterY = value;
			OnPropertyChanged(ParameterYPropertyName);
		}
	}

	#endregion

	#region StatusMessage Property

	public const string StatusMessagePropertyName = "StatusMessage";
	private string _StatusMessage;

	public string StatusMessage
	{
		get => _StatusMessage;
		set
		{
			if (_StatusMessage == value)
				return;

			_StatusMessage = value;
			OnPropertyChanged(StatusMessagePropertyName);
		}
	}

	#endregion

	#region HeatmapXAxisDataSeries Property

	public const string HeatmapXAxisDataSeriesPropertyName = "HeatmapXAxisDataSeries";
	private XyDataSeries<double, double> _heatmapXAxisDataSeries;

	/// <summary>
	/// X-axis profile: per-column sums of the grid, cleared and refilled in place by
	/// UpdateXAxisKDE.
	/// </summary>
	public XyDataSeries<double, double> HeatmapXAxisDataSeries
	{
		get => _heatmapXAxisDataSeries;
		set
		{
			if (_heatmapXAxisDataSeries == value)
				return;

			_heatmapXAxisDataSeries = value;
			OnPropertyChanged(HeatmapXAxisDataSeriesPropertyName);
		}
	}

	#endregion

	#region HeatmapXAxisSelectedDataSeries Property

	public const string HeatmapXAxisSelectedDataSeriesPropertyName = "HeatmapXAxisSelectedDataSeries";
	private XyDataSeries<double, double> _heatmapXAxisSelectedDataSeries;

	/// <summary>
	/// Per-column sums over buckets inside the polygons; left empty when no filter applies.
	/// </summary>
	public XyDataSeries<double, double> HeatmapXAxisSelectedDataSeries
	{
		get => _heatmapXAxisSelectedDataSeries;
		set
		{
			if (_heatmapXAxisSelectedDataSeries == value)
				return;

			_heatmapXAxisSelectedDataSeries = value;
			OnPropertyChanged(HeatmapXAxisSelectedDataSeriesPropertyName);
		}
	}

	#endregion

	#region HeatmapYAxisDataSeries Property

	public const string HeatmapYAxisDataSeriesPropertyName = "HeatmapYAxisDataSeries";
	private XyDataSeries<double, double> _heatmapYAxisDataSeries;

	public XyDataSeries<double, double> HeatmapYAxisDataSeries
	{
		get => _heatmapYAxisDataSeries;
		set
		{
			if (_heatmapYAxisDataSeries == value)
				return;

			_heatmapYAxisDataSeries = value;
			OnPropertyChanged(HeatmapYAxisDataSeriesPropertyName);
		}
	}

	#endregion

	#region HeatmapYAxisSelectedDataSeries Property

	public const string HeatmapYAxisSelectedDataSeriesPropertyName = "HeatmapYAxisSelectedDataSeries";
	private XyDataSeries<double, double> _heatmapYAxisSelectedDataSeries;

	public XyDataSeries<double, double> HeatmapYAxisSelectedDataSeries
	{
		get => _heatmapYAxisSelectedDataSeries;
		set
		{
			if (_heatmapYAxisSelectedDataSeries == value)
				return;

			_heatmapYAxisSelectedDataSeries = value;
			OnPropertyChanged(HeatmapYAxisSelectedDataSeriesPropertyName);
		}
	}

	#endregion

	#region HeatmapDataSeries Property

	public const string HeatmapDataSeriesPropertyName = "HeatmapDataSeries";
	private UniformHeatmapDataSeries<double, double, double> _heatmapDataSeries;

	/// <summary>
	/// Replaced with a new series on every UpdateHeatmap, built from _heatmapArray; undo, redo and
	/// box sizing read its ranges.
	/// </summary>
	public UniformHeatmapDataSeries<double, double, double> HeatmapDataSeries
	{
		get => _heatmapDataSeries;
		set
		{
			if (_heatmapDataSeries == value)
				return;

			_heatmapDataSeries = value;
			OnPropertyChanged(HeatmapDataSeriesPropertyName);
		}
	}

	#endregion

	#region HeatmapViewportManager Property

	public const string HeatmapViewportManagerPropertyName = "HeatmapViewportManager";
	private IViewportManager _heatmapViewportManager;

	public IViewportManager HeatmapViewportManager
	{
		get => _heatmapViewportManager;
		set
		{
			if (_heatmapViewportManager == value)
				return;

			_heatmapViewportManager = value;
			OnPropertyChanged(HeatmapViewportManagerPropertyName);
		}
	}

	#endregion

	#region HeatmapColorPalette Property

	public const string HeatmapColorPalettePropertyName = "HeatmapColorPalette";
	private HeatmapColorPalette _heatmapColorPalette;

	public HeatmapColorPalette HeatmapColorPalette
	{
		get => _heatmapColorPalette;
		set
		{
			if (_heatmapColorPalette == value)
				return;

			_heatmapColorPalette = value;
			OnPropertyChanged(HeatmapColorPalettePropertyName);
		}
	}

	#endregion

	#region HeatmapLegendColorPalette Property

	public const string HeatmapLegendColorPalettePropertyName = "HeatmapLegendColorPalette";
	private HeatmapColorPalette _heatmapLegendColorPalette;

	public HeatmapColorPalette HeatmapLegendColorPalette
	{
		get => _heatmapLegendColorPalette;
		set
		{
			if (_heatmapLegendColorPalette == value)
				return;

			_heatmapLegendColorPalette = value;
			OnPropertyChanged(HeatmapLegendColorPalettePropertyName);
		}
	}

	#endregion

	#region HeatmapArray Property

	public const string HeatmapArrayPropertyName = "HeatmapArray";
	private double[,] _heatmapArray;

	/// <summary>
	/// Allocated once; later redraws zero it in place instead of replacing it, so this setter fires
	/// only the first time.
	/// </summary>
	public double[,] HeatmapArray
	{
		get => _heatmapArray;
		set
		{
			if (_heatmapArray == value)
				return;

			_heatmapArray = value;
			OnPropertyChanged(HeatmapArrayPropertyName);
		}
	}

	#endregion

	/// <summary>
	/// Set only on an initial load without resize, from the kernel-widened parameter bounds.
	/// </summary>
	public SciChart.Data.Model.DoubleRange OriginalXRange { get; set; }

	public SciChart.Data.Model.DoubleRange OriginalYRange { get; set; }

	/// <summary>
	/// Read as the X axis range for an initial load when HeatmapHasBeenResized is true.
	/// </summary>
	public SciChart.Data.Model.DoubleRange CurrentXRange { get; set; }

	public SciChart.Data.Model.DoubleRange CurrentYRange { get; set; }

	#region HeatmapAxisX Property

	public const string HeatmapAxisXPropertyName = "HeatmapAxisX";
	private AxisInfo _heatmapAxisX;

	public AxisInfo HeatmapAxisX
	{
		get => _heatmapAxisX;
		set
		{
			if (_heatmapAxisX == value)
				return;

			_heatmapAxisX = value;
			OnPropertyChanged(HeatmapAxisXPropertyName);
		}
	}

	#endregion

	#region HeatmapAxisY Property

	public const string HeatmapAxisYPropertyName = "HeatmapAxisY";
	private AxisInfo _heatmapAxisY;

	public AxisInfo HeatmapAxisY
	{
		get => _heatmapAxisY;
		set
		{
			if (_heatmapAxisY == value)
				return;

			_heatmapAxisY = value;
			OnPropertyChanged(HeatmapAxisYPropertyName);
		}
	}

	#endregion

	#region HeatmapMaxValue Property

	public const string HeatmapMaxValuePropertyName = "HeatmapMaxValue";
	private double _heatmapMaxValue;

	/// <summary>
	/// Peak of the grid at the last initial load; the legend scale divides the visible peak by it.
	/// </summary>
	public double HeatmapMaxValue
	{
		get => _heatmapMaxValue;
		set
		{
			if (_heatmapMaxValue == value)
				return;

			_heatmapMaxValue = value;
			OnPropertyChanged(HeatmapMaxValuePropertyName);
		}
	}

	#endregion

	#region HeatmapVisibleMaxValue Property

	public const string HeatmapVisibleMaxValuePropertyName = "HeatmapVisibleMaxValue";
	private double _heatmapVisibleMaxValue;

	/// <summary>
	/// Peak of the current grid; AddToHeatmap raises it through a ref to the field, bypassing this
	/// setter.
	/// </summary>
	public double HeatmapVisibleMaxValue
	{
		get => _heatmapVisibleMaxValue;
		set
		{
			if (_heatmapVisibleMaxValue == value)
				return;

			_heatmapVisibleMaxValue = value;
			OnPropertyChanged(HeatmapVisibleMaxValuePropertyName);
		}
	}

	#endregion

	#region HeatmapActiveCount Property

	public const string HeatmapActiveCountPropertyName = "HeatmapActiveCount";
	private long _heatmapActiveCount;

	/// <summary>
	/// Incremented with Interlocked on the field during binning, so its notifications come from
	/// explicit OnPropertyChanged calls rather than this setter.
	/// </summary>
	public long HeatmapActiveCount
	{
		get => _heatmapActiveCount;
		set
		{
			if (_heatmapActiveCount == value)
				return;

			_heatmapActiveCount = value;
			OnPropertyChanged(HeatmapActiveCountPropertyName);
		}
	}

	#endregion

	#region HeatmapXRange Property

	public const string HeatmapXRangePropertyName = "HeatmapXRange";
	private DoubleRange _heatmapXRange;

	/// <summary>
	/// Set on initial loads to the full axis span in displayed units, from the minimum to minimum
	/// plus step times bucket count.
	/// </summary>
	public DoubleRange HeatmapXRange
	{
		get => _heatmapXRange;
		set
		{
			if (_heatmapXRange == value)
				return;

			_heatmapXRange = value;
			OnPropertyChanged(HeatmapXRangePropertyName);
		}
	}

	#endregion

	#region HeatmapYRange Property

	public const string HeatmapYRangePropertyName = "HeatmapYRange";
	private DoubleRange _heatmapYRange;

	public DoubleRange HeatmapYRange
	{
		get => _heatmapYRange;
		set
		{
			if (_heatmapYRange == value)
				return;

			_heatmapYRange = value;
			OnPropertyChanged(HeatmapYRangePropertyName);
		}
	}

	#endregion

	#region HeatmapAnnotations Property

	public const string HeatmapAnnotationsPropertyName = "HeatmapAnnotations";
	private AnnotationCollection _heatmapAnnotations;

	public AnnotationCollection HeatmapAnnotations
	{
		get => _heatmapAnnotations;
		set
		{
			if (_heatmapAnnotations == value)
				return;

			_heatmapAnnotations = value;
			OnPropertyChanged(HeatmapAnnotationsPropertyName);
		}
	}

	#endregion

	#region AnnotationFilters Property

	public const string AnnotationFiltersPropertyName = "AnnotationFilters";
	private ObservableCollection<AnnotationFilter> _annotationFilters;

	public ObservableCollection<AnnotationFilter> AnnotationFilters
	{
		get => _annotationFilters;
		set
		{
			if (_annotationFilters == value)
				return;

			_annotationFilters = value;
			OnPropertyChanged(AnnotationFiltersPropertyName);
		}
	}

	#endregion
	
	#region SelectedAnnotationFilter Property

	public const string SelectedAnnotationFilterrPropertyName = "SelectedAnnotationFilter";
	private AnnotationFilter _selectedAnnotationFilter;

	/// <summary>
	/// Changing it re-runs the polygon point-count refresh in the property handler.
	/// </summary>
	public AnnotationFilter SelectedAnnotationFilter
	{
		get => _selectedAnnotationFilter;
		set
		{
			if (_selectedAnnotationFilter == value)
				return;

			_selectedAnnotationFilter = value;
			OnPropertyChanged(SelectedAnnotationFilterrPropertyName);
		}
	}

	#endregion

	#region HasAnnotationFilters Property

	public const string HasAnnotationFiltersPropertyName = "HasAnnotationFilters";
	private bool _hasAnnotationFilters;

	public bool HasAnnotationFilters
	{
		get => _hasAnnotationFilters;
		set
		{
			if (_hasAnnotationFilters == value)
				return;

			_hasAnnotationFilters = value;
			OnPropertyChanged(HasAnnotationFiltersPropertyName);
		}
	}

	#endregion

	#region CanFilterMessage Property

	public const string CanFilterMessagePropertyName = "CanFilterMessage";
	private string _canFilterMessage;

	public string CanFilterMessage
	{
		get => _canFilterMessage;
		set
		{
			if (_canFilterMessage == value)
				return;

			_canFilterMessage = value;
			OnPropertyChanged(CanFilterMessagePropertyName);
		}
	}

	#endregion

	#region DisplayPolygonPointCount Property

	public const string DisplayPolygonPointCountPropertyName = "DisplayPolygonPointCount";
	private bool _displayPolygonPointCount;

	public bool DisplayPolygonPointCount
	{
		get => _displayPolygonPointCount;
		set
		{
			if (_displayPolygonPointCount == value)
				return;

			_displayPolygonPointCount = value;
			OnPropertyChanged(DisplayPolygonPointCountPropertyName);
		}
	}

	#endregion

	#region HeatmapCursor Property

	public const string HeatmapCursorPropertyName = "HeatmapCursor";
	private Cursor _heatmapCursor;

	public Cursor HeatmapCursor
	{
		get => _heatmapCursor;
		set
		{
			if (_heatmapCursor == value)
				return;

			_heatmapCursor = value;
			OnPropertyChanged(HeatmapCursorPropertyName);
		}
	}

	#endregion

	#region HeatmapPolygonPointCount Property

	public const string HeatmapPolygonPointCountPropertyName = "HeatmapPolygonPointCount";
	private long _heatmapPolygonPointCount;

	public long HeatmapPolygonPointCount
	{
		get => _heatmapPolygonPointCount;
		set
		{
			if (_heatmapPolygonPointCount == value)
				return;

			_heatmapPolygonPointCount = value;
			OnPropertyChanged(HeatmapPolygonPointCountPropertyName);
		}
	}

	#endregion

	#region HeatmapHasBeenResized Property

	public const string HeatmapHasBeenResizedPropertyName = "HeatmapHasBeenResized";
	private bool _heatmapHasBeenResized;

	/// <summary>
	/// While false, an initial load recomputes axis bounds from the parameters; while true, it
	/// reuses CurrentXRange and CurrentYRange. Parameter changes and swaps clear it.
	/// </summary>
	public bool HeatmapHasBeenResized
	{
		get => _heatmapHasBeenResized;
		set
		{
			if (_heatmapHasBeenResized == value)
				return;

			_heatmapHasBeenResized = value;
			OnPropertyChanged(HeatmapHasBeenResizedPropertyName);
		}
	}

	#endregion

	#endregion

	#region Methods

	public async Task ZoomOutHeatmap()
	{
		// Defaults to a null zoom state, which resets zoom history to its single entry.
		await UpdateHeatmap();
		HeatmapViewportManager.ZoomExtents();
	}

	/// <summary>
	/// An initial load resets history; otherwise the redo tail after the current index is dropped
	/// before the new state is appended and made current. Example: [null, A, B] at index 1 plus C
	/// becomes [null, A, C] at index 2.
	/// </summary>
	private void UpdateZoomStates(bool initialLoad, ZoomState zoomState)
	{
		if (initialLoad)
		{
			ResetZoomStates();
		}
		else
		{
			_zoomStates.RemoveRange(_currentZoomState + 1, _zoomStates.Count - _currentZoomState - 1);
			_zoomStates.Add(zoomState);
			_currentZoomState = _zoomStates.Count - 1;
		}
	}

	/// <summary>
	/// Leaves one null entry at index 0 so undo can always return to the full extent.
	/// </summary>
	public void ResetZoomStates()
	{
		_zoomStates.Clear();
		_zoomStates.Add(null);
		_currentZoomState = 0;
	}

	/// <summary>
	/// Recomputes the grid in stages: choose axes, update zoom history, bin ions and spread them by
	/// kernels on pool threads, then publish palettes, profiles and a new data series. Returns
	/// without changes when either parameter or the ion cache is missing. A null zoomState is an
	/// initial load, which resets the legend's reference maximum and zooms to extents;
	/// updateZoomStates decides whether history is touched.
	/// </summary>
	public async Task UpdateHeatmap(ZoomState zoomState = null, bool updateZoomStates = true)
	{
		if (ParameterX == null || ParameterY == null)
			return;

		var ions = _cachedIons;
		if (ions == null || ions.Length == 0)
			return;

		bool initialLoad = zoomState == null;
		IsGeneratingPlot = true;

		// kDa flags apply only to a mass axis; grid math stays in the parameter's own unit and
		// axes are divided by 1000 only when published.
		bool displayKilodaltonsX = UtilityService.Service.DisplayKilodaltons &&
		                           ParameterX.Parameter == PlotParameter.Mass;
		bool displayKilodaltonsY = UtilityService.Service.DisplayKilodaltons &&
		                           ParameterY.Parameter == PlotParameter.Mass;

		var bucketsX = 512;
		var bucketsY = 512;

		// cutoff is the smallest spread intensity still written; countCutoff caps how many binned
		// ions the counting loop processes before asking to break.
		var cutoff = 0.001f;
		var countCutoff = 30000000;
		// Leaves one processor free: 8 cores give 7 workers, and a single core still gets 1.
		var po = new ParallelOptions() { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1) };

		if (initialLoad && !HeatmapHasBeenResized)
		{
			// Bounds come from kernels centered on the extreme values, passing 3 to their bound
			// methods, so the axis is widened past the smallest and largest values by each
			// kernel's bounds.
			var xMin = ParameterX.GetKernel(ParameterX.GetMinimum()).GetLowerBound(3);
			var xMax = ParameterX.GetKernel(ParameterX.GetMaximum()).GetUpperBound(3);
			var yMin = ParameterY.GetKernel(ParameterY.GetMinimum()).GetLowerBound(3);
			var yMax = ParameterY.GetKernel(ParameterY.GetMaximum()).GetUpperBound(3);
			HeatmapAxisX = new AxisInfo(xMin, xMax, bucketsX);
			HeatmapAxisY = new AxisInfo(yMin, yMax, bucketsY);
			OriginalXRange = new DoubleRange(xMin, xMax);
			OriginalYRange = new DoubleRange(yMin, yMax);
		}
		else if (initialLoad && HeatmapHasBeenResized)
		{
			HeatmapAxisX = new AxisInfo(CurrentXRange.Min, CurrentXRange.Max, bucketsX);
			HeatmapAxisY = new AxisInfo(CurrentYRange.Min, CurrentYRange.Max, bucketsY);
		}
		else if (zoomState?.XRange is not null && zoomState.YRange is not null)
		{
			// Zoom ranges are stored in displayed units, so a mass axis shown in kDa is multiplied
			// back by 1000. A zoom state with a missing range matches no branch and keeps the
			// previous axes.
			if (displayKilodaltonsX)
			{
				HeatmapAxisX = new AxisInfo(zoomState.XRange.Min * 1000, zoomState.XRange.Max * 1000,
					bucketsX);
			}
			else
			{
				HeatmapAxisX = new AxisInfo(zoomState.XRange.Min, zoomState.XRange.Max, bucketsX);
			}

			if (displayKilodaltonsY)
			{
				HeatmapAxisY = new AxisInfo(zoomState.YRange.Min * 1000, zoomState.YRange.Max * 1000,
					bucketsY);
			}
			else
			{
				HeatmapAxisY = new AxisInfo(zoomState.YRange.Min, zoomState.YRange.Max, bucketsY);
			}
		}

		// Restored states (undo, redo, reapplying the current one) pass false so history is not
		// rewritten.
		if (updateZoomStates)
		{
			UpdateZoomStates(initialLoad, zoomState);
		}

		// Re-evaluates undo and redo availability now that history may have changed.
		UndoZoomCommand.NotifyCanExecuteChanged();
		RedoZoomCommand.NotifyCanExecuteChanged();

		// After the first run the grid is reused; zeroing it in place also resets the visible
		// maximum and active count, which start at 0 on the first run.
		if (HeatmapArray == null)
		{
			HeatmapArray = new double[bucketsX, bucketsY];
		}
		else
		{
			for (int i = 0; i < bucketsX; i++)
			{
				for (int j = 0; j < bucketsY; j++)
				{
					_heatmapArray[i, j] = 0;
				}
			}

			HeatmapVisibleMaxValue = 0;
			HeatmapActiveCount = 0;
		}

		await Task.Run(() =>
		{
			/*
			 * Use an array of counts to speed up the kernel density estimator.
			 */
			int[,] countArray = new int[bucketsX, bucketsY];

			// Parallel summation of counts
			Parallel.ForEach(Partitioner.Create(0, ions.Length, 1000), po, (range, state) =>
			{
				// Partitioner chunks hold up to 1000 ions; each ion outside either axis range is
				// skipped before binning.
				for (int i = range.Item1; i < range.Item2; i++)
				{
					var ion = ions[i];
					var valueX = ParameterX.GetValue(ion);
					var valueY = ParameterY.GetValue(ion);

					if (_heatmapAxisX.Minimum > valueX || _heatmapAxisX.Maximum < valueX ||
					    _heatmapAxisY.Minimum > valueY || _heatmapAxisY.Maximum < valueY)
						continue;

					// Bucket index is floor((value - Minimum) / Step). Example: Minimum 100, Step
					// 2, value 105 gives floor(2.5) = 2. A value equal to Maximum can give an
					// index equal to the bucket count, which the next check discards.
					var mzIndex = (int)Math.Floor((valueX - _heatmapAxisX.Minimum) / _heatmapAxisX.Step);
					var fIndex = (int)Math.Floor((valueY - _heatmapAxisY.Minimum) / _heatmapAxisY.Step);

					if (mzIndex >= bucketsX || fIndex >= bucketsY)
						continue;

					// Interlocked keeps the shared total and per-bucket counts exact while workers
					// overlap.
					Interlocked.Add(ref _heatmapActiveCount, 1);
					Interlocked.Add(ref countArray[mzIndex, fIndex], 1);

					// Break stops new chunks from starting once the total reaches countCutoff; the
					// current chunk still finishes its loop.
					if (HeatmapActiveCount >= countCutoff)
						state.Break();
				}

				// Raised once per chunk from the worker thread, so the count updates during
				// binning.
				OnPropertyChanged(HeatmapActiveCountPropertyName);
			});

			int bucketCount = 0;

			// Parallel computation of final KDE values
			Parallel.For(0, bucketsX, po, (bucketX, state) =>
			{
				// Columns run in parallel; xValue and yValue are bucket centers, e.g. Minimum 0
				// and Step 2 give centers 1, 3, 5 and so on.
				double xValue = _heatmapAxisX.Minimum + (bucketX * _heatmapAxisX.Step) + (_heatmapAxisX.Step / 2);
				double yValue = _heatmapAxisY.Minimum + (_heatmapAxisY.Step / 2);

				for (int bucketY = 0; bucketY < bucketsY; bucketY++)
				{
					// Empty buckets contribute nothing, but yValue must still advance to stay on
					// the next row's center.
					if (countArray[bucketX, bucketY] == 0)
					{
						yValue += _heatmapAxisY.Step;
						continue;
					}

					var totalIntensity = countArray[bucketX, bucketY];
					var kernelX = ParameterX.GetKernel(xValue);
					var kernelY = ParameterY.GetKernel(yValue);
					// The kernels are centered on this bucket, so the denominator is the product
					// of their densities at the center; dividing by it makes the bucket itself
					// receive exactly its ion count. A non-positive product skips the bucket.
					var denominator = kernelX.Density(xValue, 1) * kernelY.Density(yValue, 1);
					if (denominator <= 0)
					{
						yValue += _heatmapAxisY.Step;
						continue;
					}

					Interlocked.Add(ref bucketCount, 1);
					AddToHeatmap(ref _heatmapArray, ref _heatmapVisibleMaxValue,
						bucketX, bucketY, totalIntensity);

					// Spreads outward in rings: ring i holds offsets (j, i - j) for j = 0..i,
					// whose column and row steps add up to i. Only positive offsets are evaluated,
					// and each value is mirrored into the other three quadrants. The loop ends at
					// the first ring where no offset reaches cutoff.
					for (int i = 1; i < Int32.MaxValue; i++)
					{
						bool isChanged = false;

						for (int j = 0; j <= i; j++)
						{
							var x = xValue + j * _heatmapAxisX.Step;
							var y = yValue + (i - j) * _heatmapAxisY.Step;
							var xt = bucketX + j;
							var yt = bucketY + (i - j);

							var xIn = xt < bucketsX;
							var yIn = yt < bucketsY;

							var probX = kernelX.Density(x, 1);
							var probY = kernelY.Density(y, 1);
							// Intensity relative to the center: count times the two density
							// ratios, e.g. a count of 5 with both ratios 0.5 gives 1.25.
							var intensity = totalIntensity * probX * probY / denominator;

							// A below-cutoff offset is skipped but the ring continues, since other
							// offsets in the same ring may still reach cutoff.
							if (intensity < cutoff)
								continue;

							// isChanged is set even when every target lies off the grid, so
							// spreading continues past the edges until intensities fall below
							// cutoff.
							isChanged = true;
							if (xIn && yIn)
								AddToHeatmap(ref _heatmapArray, ref _heatmapVisibleMaxValue, xt, yt, intensity);

							// xd and yd reflect the target through the center, giving bucketX - j
							// and bucketY - (i - j).
							var xd = bucketX - xt + bucketX;
							var yd = bucketY - yt + bucketY;

							// Mirrors skip offsets lying on an axis so those buckets are not
							// filled twice: j == i means no row offset, j == 0 no column offset.
							// Example: ring 1 from (10, 20) fills (10, 21), (10, 19), (11, 20) and
							// (9, 20).
							if (j != i && xIn && yd >= 0)
								AddToHeatmap(ref _heatmapArray, ref _heatmapVisibleMaxValue, xt, yd, intensity);

							if (j != 0 && yIn && xd >= 0)
								AddToHeatmap(ref _heatmapArray, ref _heatmapVisibleMaxValue, xd, yt, intensity);

							if (j != 0 && j != i && xd >= 0 && yd >= 0)
								AddToHeatmap(ref _heatmapArray, ref _heatmapVisibleMaxValue, xd, yd, intensity);
						}

						if (!isChanged)
							break;
					}

					yValue += _heatmapAxisY.Step;
				}
			});
		});

		// Only an initial load resets the legend's reference maximum, so after zooming the heatmap
		// colors stretch to the visible peak while the legend keeps the full-extent scale.
		if (initialLoad)
		{
			HeatmapMaxValue = _heatmapVisibleMaxValue;
			HeatmapLegendColorPalette.Maximum = _heatmapVisibleMaxValue;
		}

		HeatmapColorPalette.Maximum = _heatmapVisibleMaxValue;
		UpdateHeatmapLegend();

		// Grid math ran in the parameter's own unit; the published axes are divided by 1000 for
		// kDa, the same units UpdateSelectedIons compares in.
		var xAxisMinimum = _heatmapAxisX.Minimum;
		var xAxisStep = _heatmapAxisX.Step;
		var yAxisMinimum = _heatmapAxisY.Minimum;
		var yAxisStep = _heatmapAxisY.Step;

		if (displayKilodaltonsX)
		{
			xAxisMinimum /= 1000F;
			xAxisStep /= 1000F;
		}

		if (displayKilodaltonsY)
		{
			yAxisMinimum /= 1000F;
			yAxisStep /= 1000F;
		}

		// The profiles and the data series all use the same converted minimum and step.
		UpdateXAxisKDE(bucketsX, bucketsY, xAxisMinimum, xAxisStep);
		UpdateYAxisKDE(bucketsX, bucketsY, yAxisMinimum, yAxisStep);
		UpdateXAxisSelectedIons(bucketsX, bucketsY, xAxisMinimum, xAxisStep, yAxisMinimum, yAxisStep);
		// The Y version takes its own axis's minimum and step first, then the X axis's.
		UpdateYAxisSelectedIons(bucketsX, bucketsY, yAxisMinimum, yAxisStep, xAxisMinimum, xAxisStep);

		HeatmapDataSeries = new UniformHeatmapDataSeries<double, double, double>(
			_heatmapArray,
			xAxisMinimum,
			xAxisStep,
			yAxisMinimum,
			yAxisStep
		);

		if (initialLoad)
		{
			// Full span is minimum plus step times buckets, e.g. minimum 0 and step 0.5 give 0 to
			// 256.
			HeatmapXRange = new DoubleRange(xAxisMinimum, xAxisStep * bucketsX + xAxisMinimum);
			HeatmapYRange = new DoubleRange(yAxisMinimum, yAxisStep * bucketsY + yAxisMinimum);
		}

		OnPropertyChanged(HeatmapMaxValuePropertyName);
		// RangeMode.None redraws without changing the visible range, so a zoomed view stays put;
		// only an initial load zooms to extents afterwards.
		HeatmapDataSeries.InvalidateParentSurface(RangeMode.None);

		if (initialLoad)
		{
			HeatmapViewportManager.ZoomExtents();
		}

		IsGeneratingPlot = false;
	}

	/// <summary>
	/// Sums each column of the grid, stored as [row, column], into one point per X bucket, placed
	/// at the bucket's left edge (minimum plus step times index) rather than its center.
	/// SuspendUpdates holds chart redraws until the using scope ends.
	/// </summary>
	private void UpdateXAxisKDE(int bucketsX, int bucketsY, float xAxisMinimum, float xAxisStep)
	{
		HeatmapXAxisDataSeries ??= new XyDataSeries<double, double>();
		using var _ = HeatmapXAxisDataSeries.SuspendUpdates();
		HeatmapXAxisDataSeries.Clear();

		for (int i = 0; i < bucketsX; i++)
		{
			var intensity = 0.0;
			for (int j = 0; j < bucketsY; j++)
			{
				intensity += _heatmapArray[j, i];
			}

			var axisValue = (xAxisStep * i) + xAxisMinimum;
			HeatmapXAxisDataSeries.Append(axisValue, intensity);
		}
	}

	/// <summary>
	/// Sums each row into one point per Y bucket at the row's lower edge; the loop bound bucketsX
	/// equals bucketsY here, both 512.
	/// </summary>
	private void UpdateYAxisKDE(int bucketsX, int bucketsY, float yAxisMinimum, float yAxisStep)
	{
		HeatmapYAxisDataSeries ??= new XyDataSeries<double, double>();
		using var _ = HeatmapYAxisDataSeries.SuspendUpdates();
		HeatmapYAxisDataSeries.Clear();

		for (int i = 0; i < bucketsX; i++)
		{
			var intensity = 0.0;
			for (int j = 0; j < bucketsY; j++)
			{
				intensity += _heatmapArray[i, j];
			}

			var axisValue = (yAxisStep * i) + yAxisMinimum;
			HeatmapYAxisDataSeries.Append(axisValue, intensity);
		}
	}

	/// <summary>
	/// Fills only while a filter is applied and annotations exist; otherwise the series stays empty
	/// after Clear. Each bucket's lower-left corner is tested against each polygon, and a bucket
	/// inside two polygons is added once per polygon.
	/// </summary>
	private void UpdateXAxisSelectedIons(int bucketsX, int bucketsY, float xAxisMinimum, float xAxisStep,
		float yAxisMinimum, float yAxisStep)
	{
		HeatmapXAxisSelectedDataSeries ??= new XyDataSeries<double, double>();
		using var _ = HeatmapXAxisSelectedDataSeries.SuspendUpdates();
		HeatmapXAxisSelectedDataSeries.Clear();

		if (this.MainViewModel.HeatmapHasBeenFiltered && HeatmapAnnotations is not null &&
		    HeatmapAnnotations.Count > 0)
		{
			var polygons = new List<List<PointF>>();
			foreach (var a in HeatmapAnnotations)
			{
				// Non-polygon or empty annotations add an empty list, which the loop below skips,
				// so IsPointInPolygon never receives an empty polygon.
				var allPoints = new List<PointF>();
				if (a is PolygonAnnotation p && p.InitialBasePoints.Count > 0)
				{
					foreach (var point in p.InitialBasePoints)
					{
						var comparablePoint = new PointF(Convert.ToSingle(point.X), Convert.ToSingle(point.Y));
						allPoints.Add(comparablePoint);
					}
				}

				polygons.Add(allPoints);
			}

			for (int i = 0; i < bucketsX; i++)
			{
				var intensity = 0.0;
				foreach (var polygon in polygons)
				{
					if (polygon.Count > 0)
					{
						for (int j = 0; j < bucketsY; j++)
						{
							if (IsPointInPolygon(polygon,
								    new PointF(xAxisStep * i + xAxisMinimum, yAxisStep * j + yAxisMinimum)))
							{
								intensity += _heatmapArray[j, i];
							}
						}
					}
				}

				var axisValue = (xAxisStep * i) + xAxisMinimum;
				HeatmapXAxisSelectedDataSeries.Append(axisValue, intensity);
			}
		}
	}

	/// <summary>
	/// Same as the X version with the roles swapped: for each row i it sums the buckets of that row
	/// whose corner lies inside a polygon.
	/// </summary>
	private void UpdateYAxisSelectedIons(int bucketsX, int bucketsY, float yAxisMinimum, float yAxisStep,
		float xAxisMinimum, float xAxisStep)
	{
		HeatmapYAxisSelectedDataSeries ??= new XyDataSeries<double, double>();
		using var _ = HeatmapYAxisSelectedDataSeries.SuspendUpdates();
		HeatmapYAxisSelectedDataSeries.Clear();

		if (this.MainViewModel.HeatmapHasBeenFiltered && HeatmapAnnotations is not null &&
		    HeatmapAnnotations.Count > 0)
		{
			var polygons = new List<List<PointF>>();
			foreach (var a in HeatmapAnnotations)
			{
				var allPoints = new List<PointF>();
				if (a is PolygonAnnotation p && p.InitialBasePoints.Count > 0)
				{
					foreach (var point in p.InitialBasePoints)
					{
						var comparablePoint = new PointF(Convert.ToSingle(point.X), Convert.ToSingle(point.Y));
						allPoints.Add(comparablePoint);
					}
				}

				polygons.Add(allPoints);
			}

			for (int i = 0; i < bucketsX; i++)
			{
				var intensity = 0.0;
				foreach (var polygon in polygons)
				{
					if (polygon.Count > 0)
					{
						for (int j = 0; j < bucketsY; j++)
						{
							if (IsPointInPolygon(polygon,
								    new PointF(xAxisStep * j + xAxisMinimum, yAxisStep * i + yAxisMinimum)))
							{
								intensity += _heatmapArray[i, j];
							}
						}
					}
				}

				var axisValue = (yAxisStep * i) + yAxisMinimum;
				HeatmapYAxisSelectedDataSeries.Append(axisValue, intensity);
			}
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static void AddToHeatmap(ref double[,] array, ref double maxValue, int x, int y, double value)
	{
		AtomicAdd(ref array[y, x], value);
		if (array[y, x] > maxValue)
			maxValue = array[y, x];
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static void AtomicAdd(ref double variable, double valueToAdd)
	{
		double initialValue, computedValue;
		do
		{
			initialValue = variable;
			computedValue = initialValue + valueToAdd;
		} while (initialValue != Interlocked.CompareExchange(ref variable,
			         computedValue, initialValue));
	}

	/// <summary>
	/// Scales the heatmap's gradient offsets by visible peak over full-extent peak, since the
	/// legend's range is the full-extent maximum. Example: full peak 200 and visible peak 50 give
	/// factor 0.25, so the stop at 0.5 moves to 0.125.
	/// </summary>
	private void UpdateHeatmapLegend()
	{
		var scaleFactor = HeatmapVisibleMaxValue / HeatmapMaxValue;
		var gradientStops = HeatmapColorPalette.GradientStops
			.Select(x => new GradientStop(x.Color, x.Offset * scaleFactor));
		HeatmapLegendColorPalette.GradientStops = new ObservableCollection<GradientStop>(gradientStops);
	}

	/// <summary>
	/// Collects every non-empty polygon and broadcasts each cached ion lying inside at least one of
	/// them. With polygons present but no ion inside, nothing is sent; with an empty annotation
	/// collection, the whole cached set is sent instead.
	/// </summary>
	public void UpdateSelectedIons()
	{
		if (HeatmapAnnotations is not null && HeatmapAnnotations.Count > 0)
		{
			List<List<PointF>> polygons = new List<List<PointF>>();
			foreach (var a in HeatmapAnnotations)
			{
				List<PointF> allPoints = new List<PointF>();
				if (a is PolygonAnnotation p && p.InitialBasePoints.Count > 0)
				{
					foreach (var point in p.InitialBasePoints)
					{
						var comparablePoint = new PointF(Convert.ToSingle(point.X), Convert.ToSingle(point.Y));
						allPoints.Add(comparablePoint);
					}

					polygons.Add(allPoints);
				}
			}

			// The corners are in the axes' displayed units, so a mass shown in kDa is compared in
			// kDa.
			float unitX = UtilityService.Service.DisplayKilodaltons && ParameterX.Parameter == PlotParameter.Mass ? 1000F : 1F;
			float unitY = UtilityService.Service.DisplayKilodaltons && ParameterY.Parameter == PlotParameter.Mass ? 1000F : 1F;

			var selectedPlotIonInfos = new List<PlotIonInfo>();
			foreach (var plotIonInfo in _cachedIons)
			{
				foreach (var polygon in polygons)
				{
					var valueX = ParameterX.GetValue(plotIonInfo) / unitX;
					var valueY = ParameterY.GetValue(plotIonInfo) / unitY;
					if (IsPointInPolygon(polygon,
						    new PointF(Convert.ToSingle(valueX), Convert.ToSingle(valueY))))
					{
						// The break stops after the first containing polygon, so an ion inside
						// overlapping polygons is added once.
						selectedPlotIonInfos.Add(plotIonInfo);
						break;
					}
				}
			}

			if (selectedPlotIonInfos.Count > 0)
			{
				WeakReferenceMessenger.Default.Send(
					new IonsResetMessage(selectedPlotIonInfos.ToArray(), false,
						false, true));
				this.MainViewModel.SendFilteredThresholdAggregatesResetMessage(true,
					selectedPlotIonInfos.ToArray());
			}
		}
		else if (HeatmapAnnotations is not null && HeatmapAnnotations.Count == 0)
		{
			WeakReferenceMessenger.Default.Send(new IonsResetMessage(_cachedIons, false, true, false));
		}
	}

	/// <summary>
	/// Even-odd ray test: counts polygon edges crossing the point's Y to its left. A point on a
	/// vertex or on a horizontal edge counts as inside. Example: square (0,0),(2,0),(2,2),(0,2) and
	/// point (1,1): only the left edge crosses, at x = 0 ≤ 1, one toggle, so inside. Last() throws
	/// on an empty list, so every caller passes non-empty polygons.
	/// </summary>
	public static bool IsPointInPolygon(List<PointF> polygon, PointF testPoint)
	{
		var result = false;
		var p = polygon.Last();
		foreach (PointF v in polygon)
		{
			if (v.X == testPoint.X && v.Y == testPoint.Y)
				return true;
			if (v.Y == p.Y && testPoint.Y == p.Y)
			{
				if (p.X <= testPoint.X && testPoint.X <= v.X)
					return true;
				if (v.X <= testPoint.X && testPoint.X <= p.X)
					return true;
			}

			if ((v.Y < testPoint.Y && p.Y >= testPoint.Y) || (p.Y < testPoint.Y && v.Y >= testPoint.Y))
			{
				if (v.X + (testPoint.Y - v.Y) / (p.Y - v.Y) * (p.X - v.X) <= testPoint.X)
				{
					result = !result;
				}
			}

			p = v;
		}

		return result;
	}

	/// <summary>
	/// Returns annotations, cursor, point count and prompt to their start state. If a filter was
	/// applied, it clears the flag and, when resetFilteredIons is true, re-broadcasts the full
	/// cached ions and resets the filtered aggregates.
	/// </summary>
	public void ResetHeatmapAnnotations(bool resetFilteredIons)
	{
		HeatmapAnnotations?.Clear();
		CanFilterHeatmap = false;
		HasHeatmapAnnotations = false;
		HeatmapCursor = Cursors.Arrow;
		DisplayPolygonPointCount = false;
		HeatmapPolygonPointCount = 0L;

		// The flag is tested below and cleared there when set.
		CanFilterMessage = "Click to draw polygon filter.";
		if (this.MainViewModel.HeatmapHasBeenFiltered)
		{
			this.MainViewModel.HeatmapHasBeenFiltered = false;
			if (resetFilteredIons)
			{
				WeakReferenceMessenger.Default.Send(
					new IonsResetMessage(_cachedIons, false, false, false));
				this.MainViewModel.SendFilteredThresholdAggregatesResetMessage(false, _cachedIons);
			}
		}
	}

	/// <summary>
	/// Lets code in this assembly raise a change notification by name, for instance to run the
	/// polygon refresh in the property handler after the annotations' contents change, which the
	/// HeatmapAnnotations setter alone does not report.
	/// </summary>
	internal void ManualOnPropertyChanged(string name)
	{
		OnPropertyChanged(name);
	}

	#endregion
}
