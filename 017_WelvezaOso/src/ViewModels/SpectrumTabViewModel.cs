/*
 * Builds and shows a spectrum from a cached ion set, together with a per-scan ion-count
 * chromatogram, for one tab of the viewer. Data arrives through WeakReferenceMessenger. Ion resets
 * replace the cached ions and rebuild the spectrum, scan-count batches extend the chromatogram,
 * and calibration and parameter messages set the state used when ions are re-assigned. Boxes drawn
 * on the chromatogram pick scan ranges whose ions come back as a new ion set. In fit mode,
 * selected points get a Gaussian fit through a quadratic on log intensity, and relay commands
 * export or open dialogs.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using log4net;
using Microsoft.Win32;
using Welveza.I2MS;
using Welveza.I2MS.ChargeFinder;
using static Welveza.I2MS.ChargeAssignment.OriginalChargeAssigner;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.Database;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.IO;
using Welveza.I2MS.Kernel;
using Welveza.I2MS.SpectralProcessing;
using Welveza.I2MS.SpectrumCreation;
using Welveza.IO.Mzml;
using Welveza.MassSpectrometry;
using Welveza.Oso.Dialogs;
using Welveza.Oso.Messages;
using Welveza.SpectralProcessing;
using Welveza.SpectralViewing.Controls;
using Welveza.SpectralViewing.Models;
using Welveza.SpectralViewing.ViewModels;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using SciChart.Data.Model.DataSeries.SmartDownsampling;
using SciChart.Charting.Model.Filters;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using TopDownProteomics.MassSpectrometry;
using Color = System.Windows.Media.Color;
using ChromatogramMetadata = Welveza.SpectralViewing.Models.ChromatogramMetadata;
using Syncfusion.Windows.Controls.Input;
using Syncfusion.Windows.Shared;
using System.IO;
using System.Diagnostics;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries.Overrides;
using Welveza.Oso.Properties;
using Welveza.Tools;
#pragma warning disable CS0168 // Variable is declared but never used
#pragma warning disable CS0219 // Variable is assigned but its value is never used
#pragma warning disable CS4014 // Call is not awaited

namespace Welveza.Oso.ViewModels
{
    /// <summary>
    /// Keeps state for two charts. The spectrum is drawn either in SpectrumChartViewModel or, in
    /// fit mode, through SpectrumRenderableSeries; the chromatogram is drawn through
    /// ChromatogramRenderableSeries. After the first initial load, this instance listens to its own
    /// PropertyChanged event, so several setters below indirectly start a spectrum rebuild.
    /// </summary>
    public class SpectrumTabViewModel : ChildObservableObject
    {
        private UtilityService _utilityService;

        /// <summary>
        /// Charge data built by CalibrationResetHandler from the calibration charge states and
        /// handed to the charge assigner in UpdateSpectrum. It is null until a calibration message
        /// with charge states arrives, and it keeps its previous value when a later message has
        /// none.
        /// </summary>
        private IChargeData _chargeDatas;
        /// <summary>
        /// Axis ranges last accepted in the axes dialog. The first dialog opening fills them from
        /// the current spectrum, and Cleanup sets them back to null, so a new data set starts from
        /// its own extents.
        /// </summary>
        private DoubleRange _xRange;
        private DoubleRange _yRange;
        /// <summary>
        /// Filled only by ParametersResetHandler. UpdateSpectrum takes its first element, so it
        /// needs at least one entry before the user draws a chromatogram selection.
        /// </summary>
        private IEnumerable<II2msParameter> _parameters;
        /// <summary>
        /// Ids of the main series and the raw-charge overlay inside SpectrumChartViewModel. They
        /// are passed back to SpectrumUtility.AddOrUpdateSpectrum so a refresh updates the existing
        /// series instead of adding another one. Both ids are cleared whenever the chart view model
        /// is replaced, because an old id would point into a discarded chart.
        /// </summary>
        private Guid? spectrumId;
        private Guid? rawSpectrumId;

        /// <summary>
        /// Chromatogram data series keyed by integer scan number.
        /// InitializeScanTableChromatogramPlot replaces all four and
        /// UpdateScanTableChromatogramPlot appends to them, so the initialisation has to run before
        /// any update.
        /// </summary>
        private XyDataSeries<int, double> PreprocessedChartData { get; set; }
        private XyDataSeries<int, double> ProcessedChartData { get; set; }
        private XyDataSeries<int, double> ChargeAssignedChartData { get; set; }
        private XyDataSeries<int, double> FilteredIonsChartData { get; set; }

        private IDictionary<IRenderableSeries, List<DataPoint>> _selectedDataPoints;
        /// <summary>
        /// Only the first series' points are fitted. The setter passes them straight to
        /// FitPointsSelectionChanged, so assigning an empty dictionary would fail at First().
        /// FittingSelectedDataPoints assigns this property only when its selection holds points.
        /// </summary>
        public IDictionary<IRenderableSeries, List<DataPoint>> SelectedDataPoints
        {
            get { return _selectedDataPoints; }
            set
            {
                if (value != _selectedDataPoints)
                {
                    _selectedDataPoints = value;
                    FitPointsSelectionChanged(_selectedDataPoints.First().Value);
                }
            }
        }

        public const string ReadyToUpdatePropertyName = "ReadyToUpdate";
        private bool _readyToUpdate = false;

        /// <summary>
        /// True once RefreshSpectrum has attached SpectrumTabViewModel_PropertyChanged after an
        /// initial load, and false again after Cleanup detaches it. Checking it keeps the handler
        /// from being attached twice.
        /// </summary>
        public bool ReadyToUpdate
        {
            get
            {
                return this._readyToUpdate;
            }

            set
            {
                if (this._readyToUpdate == value)
                {
                    return;
                }

                this._readyToUpdate = value;
                this.OnPropertyChanged(ReadyToUpdatePropertyName);
            }
        }

        public const string CachedIonsPropertyName = "CachedIons";
        private ReadOnlyMemory<PlotIonInfo> _cachedIons = default;

        /// <summary>
        /// The ion set the spectrum is built from. ReadOnlyMemory equality compares the underlying
        /// buffer, start and length, not the ion values, so a new array with the same contents
        /// still raises a notification. The message handlers write _cachedIons directly and so
        /// raise none.
        /// </summary>
        public ReadOnlyMemory<PlotIonInfo> CachedIons
        {
            get
            {
                return this._cachedIons;
            }

            set
            {
                if (this._cachedIons.Equals(value))
                {
                    return;
                }

                this._cachedIons = value;
                this.OnPropertyChanged(CachedIonsPropertyName);
            }
        }

        private List<IScanIonCount> _scanCountsCache;

        /// <summary>
        /// Every scan-count batch received since the last PrepareForData, kept in arrival order.
        /// RefreshChromatogramPlot replots from it and the chromatogram CSV export writes it, so
        /// rebuilding the chart must not shorten it.
        /// </summary>
        public List<IScanIonCount> ScanCountsCache
        {
            get { return _scanCountsCache; }
            set
            {
                SetProperty(ref _scanCountsCache, value);
            }
        }

        public const string ChromatogramRenderableSeriesPropertyName = "ChromatogramRenderableSeries";
        private ObservableCollection<IRenderableSeriesViewModel> _chromatogramRenderableSeries;

        public ObservableCollection<IRenderableSeriesViewModel> ChromatogramRenderableSeries
        {
            get
            {
                return this._chromatogramRenderableSeries;
            }

            set
            {
                if (this._chromatogramRenderableSeries == value)
                {
                    return;
                }

                this._chromatogramRenderableSeries = value;
                this.OnPropertyChanged(ChromatogramRenderableSeriesPropertyName);
            }
        }

        public const string ChromatogramViewportManagerPropertyName = "ChromatogramViewportManager";
        private IViewportManager _chromatogramViewportManager;

        public IViewportManager ChromatogramViewportManager
        {
            get { return _chromatogramViewportManager; }
            set
            {
                if (_chromatogramViewportManager == value)
                {
                    return;
                }

                _chromatogramViewportManager = value;
                this.OnPropertyChanged(ChromatogramViewportManagerPropertyName);
            }
        }

        public const string IsRawNumbersPropertyName = "IsRawNumbers";

        private bool _isRawNumbers = true;

        public bool IsRawNumbers
        {
            get
            {
                return this._isRawNumbers;
            }

            set
            {
                if (this._isRawNumbers == value)
                {
                    return;
                }

                this._isRawNumbers = value;
                this.OnPropertyChanged(IsRawNumbersPropertyName);
            }
        }

        public const string IsStackedPercentPropertyName = "IsStackedPercent";
        private bool _isStackedPercent = false;

        /// <summary>
        /// Chooses between fractions of the preprocessed count (true) and raw counts (false). It
        /// takes effect only through UpdateChromatogramCommand, which switches the axis format and
        /// rebuilds the chromatogram series.
        /// </summary>
        public bool IsStackedPercent
        {
            get
            {
                return this._isStackedPercent;
            }

            set
            {
                if (this._isStackedPercent == value)
                {
                    return;
                }

                this._isStackedPercent = value;
                this.OnPropertyChanged(IsStackedPercentPropertyName);
            }
        }

        public const string IsGeneratingChromatogramChartPropertyName = "IsGeneratingChromatogramChart";
        private bool _isGeneratingChromatogramChart = false;

        public bool IsGeneratingChromatogramChart
        {
            get
            {
                return this._isGeneratingChromatogramChart;
            }

            set
            {
                if (this._isGeneratingChromatogramChart == value)
                {
                    return;
                }

                this._isGeneratingChromatogramChart = value;
                this.OnPropertyChanged(IsGeneratingChromatogramChartPropertyName);
            }
        }

        public const string SpectrumChartViewModelPropertyName = "SpectrumChartViewModel";
        private SpectralChartViewModel _SpectrumChartViewModel;

        public SpectralChartViewModel SpectrumChartViewModel
        {
            get
            {
                return this._SpectrumChartViewModel;
            }

            set
            {
                if (this._SpectrumChartViewModel == value)
                {
                    return;
                }

                this._SpectrumChartViewModel = value;
                this.OnPropertyChanged(SpectrumChartViewModelPropertyName);
            }
        }

        public const string MeasurementDataSeriesPropertyName = "MeasurementDataSeries";
        private XyDataSeries<double, double> _measurementDataSeries;

        public XyDataSeries<double, double> MeasurementDataSeries
        {
            get
            {
                return this._measurementDataSeries;
            }

            set
            {
                if (this._measurementDataSeries == value)
                {
                    return;
                }

                this._measurementDataSeries = value;
                this.OnPropertyChanged(MeasurementDataSeriesPropertyName);
            }
        }

        public const string IsSpectrumBusyPropertyName = "IsSpectrumBusy";

        private bool _isSpectrumBusy;
        /// <summary>
        /// Busy overlay for the spectrum. Spectrum generation, decon and scan-range filtering set
        /// it together with SpectrumBusyMessage and clear it at their end.
        /// </summary>
        public bool IsSpectrumBusy
        {
            get
            {
                return this._isSpectrumBusy;
            }

            set
            {
                if (this._isSpectrumBusy == value)
                {
                    return;
                }

                this._isSpectrumBusy = value;
                this.OnPropertyChanged(IsSpectrumBusyPropertyName);
            }
        }


        public const string SpectrumBusyMessagePropertyName = "SpectrumBusyMessage";
        private string _spectrumBusyMessage;

        public string SpectrumBusyMessage
        {
            get
            {
                return this._spectrumBusyMessage;
            }

            set
            {
                if (this._spectrumBusyMessage == value)
                {
                    return;
                }

                this._spectrumBusyMessage = value;
                this.OnPropertyChanged(SpectrumBusyMessagePropertyName);
            }
        }





        private bool _useRawCharge;
        /// <summary>
        /// Every assignment is also written to the app settings, even when the value does not
        /// change, and the constructor reads it back from there. Once the property handler is
        /// attached, changing it rebuilds the spectrum, which adds or removes the raw-charge
        /// overlay.
        /// </summary>
        public bool UseRawCharge
        {
            get
            {
                return _useRawCharge;
            }

            set
            {
                _ = SetProperty(ref _useRawCharge, value);
                Settings.Default.DisplayRawChargeSpectrum = value;
            }
        }

        private double _CalibrationCoefficient;
        /// <summary>
        /// Set by CalibrationResetHandler. It is used when building the raw-charge overlay and is
        /// handed to the compare dialog.
        /// </summary>
        public double CalibrationCoefficient
        {
            get
            {
                return this._CalibrationCoefficient;
            }

            set
            {
                SetProperty(ref this._CalibrationCoefficient, value);
            }
        }

        public const string IsMassSpectrumPropertyName = "IsMassSpectrum";

        private bool _isMassSpectrum;
        /// <summary>
        /// IsMassSpectrum and IsMzSpectrum are separate flags. Only a change to true triggers a
        /// refresh in the property handler, so a view switch that flips both rebuilds once.
        /// CreateSpectrum reads IsMzSpectrum, while the exports and decon request the current
        /// spectrum by IsMassSpectrum.
        /// </summary>
        public bool IsMassSpectrum
        {
            get
            {
                return this._isMassSpectrum;
            }

            set
            {
                if (this._isMassSpectrum == value)
                {
                    return;
                }

                this._isMassSpectrum = value;
                this.OnPropertyChanged(IsMassSpectrumPropertyName);
            }
        }

        public const string IsMzSpectrumPropertyName = "IsMzSpectrum";

        private bool _isMzSpectrum;
        public bool IsMzSpectrum
        {
            get
            {
                return this._isMzSpectrum;
            }

            set
            {
                if (this._isMzSpectrum == value)
                {
                    return;
                }

                this._isMzSpectrum = value;
                this.OnPropertyChanged(IsMzSpectrumPropertyName);
            }
        }


        public const string DeconResultsPropertyName = "DeconResults";
        private ICollection<IInferredNeutralMass> _deconResults;

        /// <summary>
        /// Results of the last decon run. ExportDeconResultsCommand writes them and does nothing
        /// while this is null or empty.
        /// </summary>
        public ICollection<IInferredNeutralMass> DeconResults
        {
            get
            {
                return this._deconResults;
            }

            set
            {
                if (this._deconResults == value)
                {
                    return;
                }

                this._deconResults = value;
                this.OnPropertyChanged(DeconResultsPropertyName);
            }
        }

        public const string ChromatogramYAxisTextFormattingPropertyName = "ChromatogramYAxisTextFormatting";
        private string _chromatogramYAxisTextFormatting;

        /// <summary>
        /// Number format for the chromatogram y labels: n0 for counts and n2 for fractions.
        /// UpdateChromatogramCommandAux chooses it.
        /// </summary>
        public string ChromatogramYAxisTextFormatting
        {
            get
            {
                return this._chromatogramYAxisTextFormatting;
            }

            set
            {
                if (this._chromatogramYAxisTextFormatting == value)
                {
                    return;
                }

                this._chromatogramYAxisTextFormatting = value;
                this.OnPropertyChanged(ChromatogramYAxisTextFormattingPropertyName);
            }
        }

        public const string ResolutionAdjustPropertyName = "ResolutionAdjust";

        private double _resolutionAdjust = Settings.Default.DefaultResolutionAdjust;
        /// <summary>
        /// Spectrum builders use weight = 1 / ResolutionAdjust. Values at or below 0.0001 are
        /// clamped to 0.0001, but the weight code divides only when the value is strictly above
        /// 0.0001, so the clamped value gives weight 1 rather than 10000. For example, 2 gives
        /// weight 0.5 and 0.5 gives weight 2. Each accepted value is saved to settings.
        /// </summary>
        public double ResolutionAdjust
        {
            get
            {
                return this._resolutionAdjust;
            }

            set
            {
                if (this._resolutionAdjust == value)
                {
                    return;
                }

                this._resolutionAdjust = value;

                if (this._resolutionAdjust <= 0.0001)
                {
                    this._resolutionAdjust = 0.0001;
                }

                Settings.Default.DefaultResolutionAdjust = this._resolutionAdjust;

                this.OnPropertyChanged(ResolutionAdjustPropertyName);
            }
        }

        public const string ResolutionAdjustMinPropertyName = "ResolutionAdjustMin";

        private double _resolutionAdjustMin = 0.001;
        /// <summary>
        /// Lower bound offered for the resolution control. It is separate from the 0.0001 clamp
        /// applied in the ResolutionAdjust setter.
        /// </summary>
        public double ResolutionAdjustMin
        {
            get
            {
                return this._resolutionAdjustMin;
            }

            set
            {
                if (this._resolutionAdjustMin == value)
                {
                    return;
                }

                this._resolutionAdjustMin = value;
                this.OnPropertyChanged(ResolutionAdjustMinPropertyName);
            }
        }

        public const string ResolutionLabelsPropertyName = "ResolutionLabels";
        private ObservableCollection<Items> _resolutionLabels;

        /// <summary>
        /// Filled once by InitializeResolutionLabels with 199 entries, from the value -99 to the
        /// value 99.
        /// </summary>
        public ObservableCollection<Items> ResolutionLabels
        {
            get
            {
                return this._resolutionLabels;
            }

            set
            {
                if (this._resolutionLabels == value)
                {
                    return;
                }

                this._resolutionLabels = value;
                this.OnPropertyChanged(ResolutionLabelsPropertyName);
            }
        }

        public const string FittingSelectedDataPointsPropertyName = "FittingSelectedDataPoints";
        private ObservableCollection<DataPointInfo> _fittingSelectedDataPoints;

        /// <summary>
        /// Setting a null or empty collection only updates the property. Fitting starts only for a
        /// selection that contains points.
        /// </summary>
        public ObservableCollection<DataPointInfo> FittingSelectedDataPoints
        {
            get
            {
                return this._fittingSelectedDataPoints;
            }

            set
            {
                if (this._fittingSelectedDataPoints == value)
                {
                    return;
                }

                this._fittingSelectedDataPoints = value;
                this.OnPropertyChanged(FittingSelectedDataPointsPropertyName);

                // Each selection on the fit chart arrives as a new collection; its points, series by
                // series, become the points to fit.
                if (value?.Count > 0)
                {
                    this.SelectedDataPoints = value.GroupBy(p => p.RenderableSeries).ToDictionary(g => g.Key, g => g.Select(p =>
                        new DataPoint { XValue = Convert.ToDouble(p.XValue), YValue = Convert.ToDouble(p.YValue), Index = p.DataSeriesIndex }).ToList());
                }
            }
        }

        public const string SpectrumRenderableSeriesPropertyName = "SpectrumRenderableSeries";
        private ObservableCollection<IRenderableSeriesViewModel> _spectrumRenderableSeries;

        /// <summary>
        /// Series of the fit-mode spectrum chart. Index 0 is the measurement line added by
        /// InitializeSpectra. ClearFittingCommandAux keeps only that entry, and AddFitLine uses its
        /// x extent as the limit when it extends a fit's tails.
        /// </summary>
        public ObservableCollection<IRenderableSeriesViewModel> SpectrumRenderableSeries
        {
            get
            {
                return this._spectrumRenderableSeries;
            }

            set
            {
                if (this._spectrumRenderableSeries == value)
                {
                    return;
                }

                this._spectrumRenderableSeries = value;
                this.OnPropertyChanged(SpectrumRenderableSeriesPropertyName);
            }
        }

        public const string SpectrumViewportManagerPropertyName = "SpectrumViewportManager";
        private IViewportManager _spectrumViewportManager;

        public IViewportManager SpectrumViewportManager
        {
            get { return _spectrumViewportManager; }
            set
            {
                if (_spectrumViewportManager == value)
                {
                    return;
                }

                _spectrumViewportManager = value;
                this.OnPropertyChanged(SpectrumViewportManagerPropertyName);
            }
        }

        public const string InFitModePropertyName = "InFitMode";
        private bool _inFitMode;

        /// <summary>
        /// Makes CreateSpectrumPlot draw into MeasurementDataSeries instead of
        /// SpectrumChartViewModel. A change rebuilds the spectrum but keeps the current zoom.
        /// </summary>
        public bool InFitMode
        {
            get
            {
                return this._inFitMode;
            }

            set
            {
                if (this._inFitMode == value)
                {
                    return;
                }

                this._inFitMode = value;
                this.OnPropertyChanged(InFitModePropertyName);
            }
        }

        public const string IsResolvedDataPropertyName = "IsResolvedData";
        private bool _isResolvedData;

        /// <summary>
        /// Decides whether a point selection is centroided before fitting. CreateSpectrum resets it
        /// to AutoIsResolvedData on every rebuild, and the three fitting commands set it by hand in
        /// between.
        /// </summary>
        public bool IsResolvedData
        {
            get
            {
                return this._isResolvedData;
            }

            set
            {
                if (this._isResolvedData == value)
                {
                    return;
                }

                this._isResolvedData = value;
                this.OnPropertyChanged(IsResolvedDataPropertyName);
            }
        }

        public const string AutoIsResolvedDataPropertyName = "AutoIsResolvedData";
        private bool _autoIsResolvedData;

        public bool AutoIsResolvedData
        {
            get
            {
                return this._autoIsResolvedData;
            }

            set
            {
                if (this._autoIsResolvedData == value)
                {
                    return;
                }

                this._autoIsResolvedData = value;
                this.OnPropertyChanged(AutoIsResolvedDataPropertyName);
            }
        }

        public const string AnnotationsPropertyName = "Annotations";
        private ObservableCollection<IAnnotationViewModel> _annotations;

        public ObservableCollection<IAnnotationViewModel> Annotations
        {
            get
            {
                return this._annotations;
            }

            set
            {
                if (this._annotations == value)
                {
                    return;
                }

                this._annotations = value;
                this.OnPropertyChanged(AnnotationsPropertyName);
            }
        }

        public const string VisibleRangeXPropertyName = "VisibleRangeX";
        private DoubleRange _visibleRangeX;

        /// <summary>
        /// Ranges bound to the fit-mode chart axes. CreateSpectrumPlot sets them from the spectrum
        /// extents, and the axes dialog can also set the x range.
        /// </summary>
        public DoubleRange VisibleRangeX
        {
            get
            {
                return this._visibleRangeX;
            }

            set
            {
                if (this._visibleRangeX == value)
                {
                    return;
                }

                this._visibleRangeX = value;
                this.OnPropertyChanged(VisibleRangeXPropertyName);
            }
        }

        public const string VisibleRangeXLimitPropertyName = "VisibleRangeXLimit";
        private DoubleRange _visibleRangeXLimit;

        public DoubleRange VisibleRangeXLimit
        {
            get
            {
                return this._visibleRangeXLimit;
            }

            set
            {
                if (this._visibleRangeXLimit == value)
                {
                    return;
                }

                this._visibleRangeXLimit = value;
                this.OnPropertyChanged(VisibleRangeXLimitPropertyName);
            }
        }

        public const string VisibleRangeYPropertyName = "VisibleRangeY";
        private DoubleRange _visibleRangeY;

        public DoubleRange VisibleRangeY
        {
            get
            {
                return this._visibleRangeY;
            }

            set
            {
                if (this._visibleRangeY == value)
                {
                    return;
                }

                this._visibleRangeY = value;
                this.OnPropertyChanged(VisibleRangeYPropertyName);
            }
        }

        private DoubleRange _chromatogramGrowByY;

        /// <summary>
        /// Extra space above the chromatogram data: 10% for counts and none for fractions, whose
        /// largest value is 1.
        /// </summary>
        public DoubleRange ChromatogramGrowByY
        {
            get
            {
                return this._chromatogramGrowByY;
            }

            set
            {
                SetProperty(ref this._chromatogramGrowByY, value);
            }
        }

        public const string ChromatogramVisibleRangeXPropertyName = "ChromatogramVisibleRangeX";
        private DoubleRange _chromatogramVisibleRangeX;

        public DoubleRange ChromatogramVisibleRangeX
        {
            get
            {
                return this._chromatogramVisibleRangeX;
            }

            set
            {
                if (this._chromatogramVisibleRangeX == value)
                {
                    return;
                }

                this._chromatogramVisibleRangeX = value;
                this.OnPropertyChanged(ChromatogramVisibleRangeXPropertyName);
            }
        }

        public const string FitMassesPropertyName = "FitMasses";
        private ObservableCollection<FitMass> _fitMasses;

        /// <summary>
        /// One entry per completed fit, added by AddFitLine when isNew is true.
        /// ExportFitMassesCommand writes them to CSV.
        /// </summary>
        public ObservableCollection<FitMass> FitMasses
        {
            get
            {
                return this._fitMasses;
            }

            set
            {
                if (this._fitMasses == value)
                {
                    return;
                }

                this._fitMasses = value;
                this.OnPropertyChanged(FitMassesPropertyName);
            }
        }


        public const string SelectedFitMassPropertyName = "SelectedFitMass";
        private FitMass _selectedFitMass;

        /// <summary>
        /// Selecting an entry redraws its fit from the raw points it stored, through AddFitLine,
        /// without adding a new entry. Clearing the selection removes the drawn fit only when no
        /// entries remain.
        /// </summary>
        public FitMass SelectedFitMass
        {
            get
            {
                return this._selectedFitMass;
            }

            set
            {
                if (this._selectedFitMass == value)
                {
                    return;
                }

                this._selectedFitMass = value;
                if (this._selectedFitMass != null)
                {
                    AddFitLine(this._selectedFitMass.XValues, this._selectedFitMass.YValues);
                } else if (this._fitMasses.Count == 0)
                {
                    ClearFittingCommandAux();
                }
                this.OnPropertyChanged(SelectedFitMassPropertyName);
            }
        }




        public const string ChromatogramAnnotationsPropertyName = "ChromatogramAnnotations";
        /// <summary>
        /// Boxes drawn on the chromatogram. Each change filters the spectrum by their scan ranges.
        /// The boxes are removed through RemoveScanRangeFilterCommand or a global ion reset.
        /// </summary>
        private AnnotationCollection _chromatogramAnnotations = new();

        public AnnotationCollection ChromatogramAnnotations
        {
            get
            {
                return this._chromatogramAnnotations;
            }

            set
            {
                if (this._chromatogramAnnotations == value)
                {
                    return;
                }

                this._chromatogramAnnotations = value;
                this.OnPropertyChanged(ChromatogramAnnotationsPropertyName);
            }
        }

        public const string ScanRangeFilterAppliedPropertyName = "ScanRangeFilterApplied";

        private bool _scanRangeFilterApplied;
        /// <summary>
        /// True after UpdateSpectrum finishes. RemoveScanRangeFilterCommandAux and a global ion
        /// reset set it back to false.
        /// </summary>
        public bool ScanRangeFilterApplied
        {
            get
            {
                return this._scanRangeFilterApplied;
            }

            set
            {
                if (this._scanRangeFilterApplied == value)
                {
                    return;
                }

                this._scanRangeFilterApplied = value;
                this.OnPropertyChanged(ScanRangeFilterAppliedPropertyName);
            }
        }

        /// <summary>
        /// Creates an instance with no main view model and no message registrations. The
        /// collections, the utility service and the commands are left null.
        /// </summary>
        public SpectrumTabViewModel() : base(null, "Test Spectrum", "")
        {
        }

        /// <summary>
        /// WeakReferenceMessenger holds the recipient weakly, and each lambda calls the handler on
        /// r instead of capturing this. The collections are created before the annotation
        /// CollectionChanged hook is attached, and the commands are built last. The PropertyChanged
        /// handler is not attached here; RefreshSpectrum attaches it after the first initial load.
        /// </summary>
        public SpectrumTabViewModel(MainViewModel mainViewModel, string tabName, string imageSource) : base(mainViewModel, tabName, imageSource)
        {
            WeakReferenceMessenger.Default.Register<SpectrumTabViewModel, PrepareForDataMessage>(this, (r, m) =>
            {
                r.PrepareForData(m);
            });

            WeakReferenceMessenger.Default.Register<SpectrumTabViewModel, CalibrationResetMessage>(this, (r, m) =>
            {
                r.CalibrationResetHandler(m);
            });

            WeakReferenceMessenger.Default.Register<SpectrumTabViewModel, IonsResetMessage>(this, (r, m) =>
            {
                r.IonsResetHandler(m);
            });

            WeakReferenceMessenger.Default.Register<SpectrumTabViewModel, ChromatogramIonsResetMessage>(this, (r, m) =>
            {
                r.ChromatogramIonsResetHandler(m);
            });

            WeakReferenceMessenger.Default.Register<SpectrumTabViewModel, ScanCountsAddedMessage>(this, (r, m) =>
            {
                r.ScanCountsAddedHandler(m);
            });

            WeakReferenceMessenger.Default.Register<SpectrumTabViewModel, ParametersResetMessage>(this, (r, m) =>
            {
                r.ParametersResetHandler(m);
            });

            this.ChromatogramYAxisTextFormatting = "n0";
            this.ChromatogramRenderableSeries = new ObservableCollection<IRenderableSeriesViewModel>();
            this.ChromatogramViewportManager = new DefaultViewportManager();
            this.SpectrumRenderableSeries = new ObservableCollection<IRenderableSeriesViewModel>();
            this.SpectrumViewportManager = new DefaultViewportManager();
            this.InFitMode = false;
            this.Annotations = new ObservableCollection<IAnnotationViewModel>();
            this.FitMasses = new ObservableCollection<FitMass>();

            this._utilityService = App.GetUtilityService();

            // Loading the stored value through the property setter also writes it back to
            // settings.
            this.UseRawCharge = Settings.Default.DisplayRawChargeSpectrum;
            this.ScanRangeFilterApplied = false;

            this.ChromatogramAnnotations.CollectionChanged += this.ChromatogramAnnotationsAnnotations_CollectionChanged!;

            this.InitializeResolutionLabels();

            this.InitializeCommands();
        }

        /// <summary>
        /// Expands the message parameters into the full list of charge-assignment parameter sets,
        /// which UpdateSpectrum reads.
        /// </summary>
        private void ParametersResetHandler(ParametersResetMessage message)
        {
            this._parameters = _utilityService.GetAllChargeAssignmentParameters(message.Parameters);
        }

        public override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// Runs the rebuild on the dispatcher so chart objects are touched on the UI thread.
        /// Switching views, toggling raw charge and changing the charge range rebuild the spectrum
        /// and then zoom to its extents. Entering or leaving fit mode and changing the resolution
        /// rebuild it but keep the zoom.
        /// </summary>
        private async void SpectrumTabViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            await Application.Current.Dispatcher.BeginInvoke(async () =>
            {
                if (e.PropertyName == IsMzSpectrumPropertyName && IsMzSpectrum)
                {
                    await RefreshSpectrum();
                    this.SpectrumChartViewModel?.AnimateZoomExtents();
                }
                else if (e.PropertyName == IsMassSpectrumPropertyName && IsMassSpectrum)
                {
                    await RefreshSpectrum();
                    this.SpectrumChartViewModel?.AnimateZoomExtents();
                }
                else if (e.PropertyName == "UseRawCharge")
                {
                    await RefreshSpectrum();
                    this.SpectrumChartViewModel?.AnimateZoomExtents();
                }
                else if (e.PropertyName == InFitModePropertyName || e.PropertyName == ResolutionAdjustPropertyName)
                {
                    await RefreshSpectrum();
                }
                else
                {
                    // StartCharge and EndCharge are matched by name and cause a rebuild only while
                    // the main view model is not updating in real time.
                    if (!this.MainViewModel.IsRealTimeUpdating && (e.PropertyName == "StartCharge" || e.PropertyName == "EndCharge"))
                    {
                        await RefreshSpectrum();
                        this.SpectrumChartViewModel?.AnimateZoomExtents();
                    }
                }
            });
        }

        /// <summary>
        /// The handler is detached before the properties are reset, so setting IsMassSpectrum and
        /// the others here does not start a rebuild of data being torn down. Collections are
        /// cleared rather than replaced, so the objects bound by the view stay the same.
        /// </summary>
        protected override async Task Cleanup()
        {
            if (this.ReadyToUpdate)
            {
                this.PropertyChanged -= SpectrumTabViewModel_PropertyChanged!;
                this.ReadyToUpdate = false;
            }

            this.InFitMode = false;

            this.IsMassSpectrum = true;
            this.IsMzSpectrum = false;
            this.ResolutionAdjust = Settings.Default.DefaultResolutionAdjust;
            // Assigning null to a ReadOnlyMemory gives an empty memory, so CreateSpectrumPlot
            // returns early until new ions arrive.
            this.CachedIons = null!;
            this.SpectrumChartViewModel = null!;
            this.spectrumId = null;
            this.rawSpectrumId = null;

            this.FitMasses.Clear();
            this.Annotations.Clear();
            this.SpectrumRenderableSeries.Clear();
            this.ChromatogramRenderableSeries.Clear();
            this.ChromatogramAnnotations!.Clear();

            this._xRange = null!;
            this._yRange = null!;
        }

        /// <summary>
        /// Adds the black measurement line that fit mode draws into. It becomes the first spectrum
        /// series, which clearing a fit keeps and fit extension reads for its x bounds.
        /// </summary>
        private void InitializeSpectra()
        {
            this.MeasurementDataSeries = new XyDataSeries<double, double> { SeriesName = "Spectrum" };
            this.SpectrumRenderableSeries.Add(new LineRenderableSeriesViewModel { DataSeries = this.MeasurementDataSeries, Stroke = Colors.Black });
        }

        /// <summary>
        /// Values run from -99 to 99, and 0 is labelled with UtilityService.Original. A negative
        /// value i reads 1/(|i|+1)x and a positive value i reads (i+1)x, so -1 is 1/2x, -99 is
        /// 1/100x, 1 is 2x and 99 is 100x.
        /// </summary>
        private void InitializeResolutionLabels()
        {
            this.ResolutionLabels = new ObservableCollection<Items>();

            for (int i = -99; i <= -1; i++)
            {
                this.ResolutionLabels.Add(new Items { label = $"1/{Math.Abs(i) + 1}x", value = i });
            }

            this.ResolutionLabels.Add(new Items { label = UtilityService.Original, value = 0 });

            for (int i = 1; i <= 99; i++)
            {
                this.ResolutionLabels.Add(new Items { label = $"{i + 1}x", value = i });
            }
        }

        /// <summary>
        /// Each command wraps a private Aux method. The async void ones run without returning a
        /// task the command could wait on.
        /// </summary>
        private void InitializeCommands()
        {
            this.ExportChromatogramToCSVCommand = new RelayCommand(ExportChromatogramToCSVCommandAux);
            this.ExportCentroidMHPlusCommand = new RelayCommand(ExportCentroidMHPlusCommandAux);
            this.ExportCentroidMNeutralCommand = new RelayCommand(ExportCentroidMNeutralCommandAux);
            this.ExportCentroidSpectrumCSVCommand = new RelayCommand(ExportCentroidSpectrumCSVCommandAux);
            this.ExportProfileMHPlusCommand = new RelayCommand(ExportProfileMHPlusCommandAux);
            this.ExportProfileMNeutralCommand = new RelayCommand(ExportProfileMNeutralCommandAux);
            this.ExportProfileSpectrumCSVCommand = new RelayCommand(ExportProfileSpectrumCSVCommandAux);
            this.ExportCentroidSpectrumRawCommand = new RelayCommand(ExportCentroidSpectrumRawCommandAux);
            this.UpdateChromatogramCommand = new RelayCommand(UpdateChromatogramCommandAux);
            this.MirrorCompareSpectraCommand = new RelayCommand(MirrorCompareSpectraCommandAux);
            this.LaunchSetAxesRangesDialog = new RelayCommand(LaunchSetAxesRangesDialogAux);
            this.RunDeconCommand = new RelayCommand(RunDeconCommandAux);
            this.ExportDeconResultsCommand = new RelayCommand(ExportDeconResultsCommandAux);
            this.RunAutoFittingCommand = new RelayCommand(RunAutoFittingCommandAux);
            this.RunResolvedFittingCommand = new RelayCommand(RunResolvedFittingCommandAux);
            this.RunUnresolvedFittingCommand = new RelayCommand(RunUnresolvedFittingCommandAux);
            this.ClearFittingCommand = new RelayCommand(ClearFittingCommandAux);
            this.GoToFitModeCommand = new RelayCommand(GoToFitModeCommandAux);
            this.GoToStandardFitModeCommand = new RelayCommand(GoToStandardFitModeCommandAux);
            this.RemoveScanRangeFilterCommand = new RelayCommand(RemoveScanRangeFilterCommandAux);
            this.ExportFitMassesCommand = new RelayCommand(ExportFitMassesCommandAux);
        }

        public RelayCommand GoToFitModeCommand { get; set; }

        private void GoToFitModeCommandAux()
        {
            this.InFitMode = true;
        }

        public RelayCommand GoToStandardFitModeCommand { get; set; }

        private void GoToStandardFitModeCommandAux()
        {
            this.InFitMode = false;
        }

        public RelayCommand RunAutoFittingCommand { get; set; }

        /// <summary>
        /// Restores the resolved or unresolved choice that CreateSpectrum made from the data. It
        /// only sets the flag; the next point selection uses it.
        /// </summary>
        private void RunAutoFittingCommandAux()
        {
            this.IsResolvedData = this.AutoIsResolvedData;
        }

        public RelayCommand RunResolvedFittingCommand { get; set; }

        private void RunResolvedFittingCommandAux()
        {
            this.IsResolvedData = true;
        }

        public RelayCommand RunUnresolvedFittingCommand { get; set; }

        private void RunUnresolvedFittingCommandAux()
        {
            this.IsResolvedData = false;
        }

        public RelayCommand ClearFittingCommand { get; set; }

        /// <summary>
        /// Keeps the first spectrum series, the measurement line, and drops every fit line after
        /// it, together with all annotations. With no series at all, First() throws, so
        /// InitializeSpectra must have run.
        /// </summary>
        private void ClearFittingCommandAux()
        {
            var first = this.SpectrumRenderableSeries.First();
            this.SpectrumRenderableSeries.Clear();
            this.SpectrumRenderableSeries.Add(first);
            this.Annotations.Clear();
        }

        public RelayCommand ExportChromatogramToCSVCommand { get; set; }


        /// <summary>
        /// Writes ScanCountsCache in arrival order, not in the sorted order the chart uses.
        /// </summary>
        private async void ExportChromatogramToCSVCommandAux()
        {
            SaveFileDialog saveFileDialog = new()
            {
                DefaultExt = ".csv",
                Filter = "Comma-Separated Values (csv)|*.csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                await this.WriteChromatogramPlot(saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Collects every scan covered by any box and filters the spectrum in the background. An
        /// empty collection does nothing here, so the filter stays until
        /// RemoveScanRangeFilterCommand restores the full ion set.
        /// </summary>
        public void ChromatogramAnnotationsAnnotations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this.ChromatogramAnnotations.Count > 0)
            {
                HashSet<int> scanNumbers = new();

                foreach (var annotation in this.ChromatogramAnnotations!)
                {
                    // X1 and X2 are converted to integers and expanded inclusively. For X1 = 10
                    // and X2 = 14 the count is 14 - 10 + 1 = 5, giving scans 10 to 14. The HashSet
                    // merges scans shared by overlapping boxes.
                    var range = Enumerable.Range(Convert.ToInt32(annotation.X1), Convert.ToInt32(Convert.ToDouble(annotation.X2) - Convert.ToInt32(annotation.X1) + 1));
                    scanNumbers.AddRange(range);
                }

                // Runs off the UI thread because the first branch of UpdateSpectrum reads the
                // project database and re-assigns charges.
                Task.Run(() =>
                {
                    UpdateSpectrum(scanNumbers);
                });
            }
        }

        /// <summary>
        /// Keeps only the ions of the given scans and resets the spectrum with them.
        /// </summary>
        /// <param name="scanNumbers">The scan numbers whose ions are kept.</param>
        private void UpdateSpectrum(HashSet<int> scanNumbers)
        {
            this.IsSpectrumBusy = true;
            this.SpectrumBusyMessage = "Generating Spectrum...";

            // Only the group of the first parameter set is looked up, so _parameters needs at
            // least one entry from a ParametersResetMessage.
            var parameters = _parameters.First();
            ParametersBase parms = _utilityService.GetChargeAssignmentParameters((parameters).GroupName, _parameters);

            // This is an exact type test. Only parameters of type Parameters take the
            // re-assignment path; any other type, derived types included, filters the already
            // charged ions in MainViewModel.CachedIons instead.
            if (parms.GetType() == typeof(Parameters))
            {
                // Reads every single ion from the loaded project file, keeps those in the chosen
                // scans, and assigns their charges using the calibration charge data in
                // _chargeDatas.
                SQLiteI2msReader reader = new(this.MainViewModel.LoadedProjectFullFileName);

                List<ISingleIon> singleIons = new();
                singleIons.AddRange(reader.CreateSingleIons().Where(x => scanNumbers.Contains(x.ScanNumber)));
                var chargeAssigner = this._utilityService.GetChargeAssigner(parms, null!, this._chargeDatas, null!, null!, null!);
                IProgress<double> progress = null!;
                var results = chargeAssigner.Assign(singleIons.ToArray(), progress: progress);

                if (results != null)
                {
                    List<PlotIonInfo> ions = [];

                    foreach (var ion in results)
                    {
                        // Lifetime is death time minus birth time. Both times and RSquared must be
                        // present, because reading the value of an empty nullable throws. A
                        // missing frequency-correction distance becomes 0.
                        ions.Add(new PlotIonInfo
                        {
                            Charge = ion.Charge,
                            ChargeScore = ion.ChargeScore,
                            Lifetime = ion.TimeOfDeath!.Value - ion.TimeOfBirth!.Value,
                            MassIntensity = ion.MassIntensity,
                            Mz = ion.Mz,
                            MzIntensity = ion.MzIntensity,
                            NeutralMass = ion.GetMass(),
                            RSquared = (float)ion.RSquared!,
                            ScanNumber = ion.ScanNumber,
                            Slope = ion.Slope,
                            StoriGroup = ion.StoriGroupId,
                            FrequencyCorrectionMzDistance = (float)(ion.FrequencyCorrectionMzDistance ?? 0)
                        });
                    }

                    // Marks the global ion set as filtered and shows the re-assigned count. The
                    // cached-ion branch below leaves both untouched.
                    this.MainViewModel.GlobalIonsHaveBeenFiltered = true;
                    this.MainViewModel.FilteredIonCount = ions.Count;

                    if (ions.Count > 0)
                    {
                        // This class handles ChromatogramIonsResetMessage itself: it replaces its
                        // cached ions and rebuilds the spectrum. When no ion matched, nothing is
                        // sent and the previous spectrum stays.
                        WeakReferenceMessenger.Default.Send(new ChromatogramIonsResetMessage(ions.ToArray()));
                    }
                }
            }
            else
            {
                List<PlotIonInfo> ions = [];
                foreach (var ion in this.MainViewModel.CachedIons.ToArray())
                {
                    if (scanNumbers.Contains(ion.ScanNumber))
                        ions.Add(ion);
                }

                if (ions.Count > 0)
                {
                    WeakReferenceMessenger.Default.Send(new ChromatogramIonsResetMessage(ions.ToArray()));
                }
            }

            // Set even when no ion matched and nothing was sent.
            this.ScanRangeFilterApplied = true;
            this.IsSpectrumBusy = false;
        }

        public RelayCommand RemoveScanRangeFilterCommand { get; set; }

        /// <summary>
        /// Undoes a scan-range selection. The counts go back to the total, the boxes are cleared
        /// and the full MainViewModel.CachedIons set is sent again. Clearing the boxes raises
        /// CollectionChanged with no boxes, which does nothing.
        /// </summary>
        private async void RemoveScanRangeFilterCommandAux()
        {
            this.MainViewModel.GlobalIonsHaveBeenFiltered = false;
            this.MainViewModel.FilteredIonCount = this.MainViewModel.TotalIonCount;
            this.ChromatogramAnnotations.Clear();
            this.ScanRangeFilterApplied = false;
            WeakReferenceMessenger.Default.Send(new IonsResetMessage(this.MainViewModel.CachedIons, false, false, false));
        }

        /// <summary>
        /// Copies the ions whose scan number lies in the inclusive range into an array sized for
        /// all cached ions, then shrinks it to the number found. For scans 10 to 14 with startScan
        /// 11 and endScan 13, three ions remain. An empty cache or no match gives an empty result,
        /// and ion order is kept.
        /// </summary>
        public ReadOnlyMemory<PlotIonInfo> FilterIonsByScanNumber(int startScan, int endScan)
        {
            PlotIonInfo[] filteredIons = new PlotIonInfo[this._cachedIons.Length];

            var span = this._cachedIons.Span;
            int index = 0;

            for (int i = 0; i < span.Length; i++)
            {
                if (span[i].ScanNumber >= startScan && span[i].ScanNumber <= endScan)
                {
                    filteredIons[index++] = span[i];
                }
            }

            Array.Resize(ref filteredIons, index);

            return filteredIons;
        }

        public RelayCommand ExportCentroidSpectrumCSVCommand { get; set; }

        private void ExportCentroidSpectrumCSVCommandAux()
        {
            this.ExportSpectrumCSV(true);
        }

        public RelayCommand ExportProfileSpectrumCSVCommand { get; set; }

        private void ExportProfileSpectrumCSVCommandAux()
        {
            this.ExportSpectrumCSV();
        }

        /// <summary>
        /// Exports the spectrum that the main view model holds for the current view. It must be a
        /// profile spectrum; otherwise an exception is thrown after the file was chosen. isCentroid
        /// asks SpectrumUtility for centroided output.
        /// </summary>
        private void ExportSpectrumCSV(bool isCentroid = false)
        {
            SaveFileDialog saveFileDialog = new()
            {
                DefaultExt = ".csv",
                Filter = "Comma-Separated Values (csv)|*.csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                var spectrum = this.MainViewModel.GetCurrentSpectrum(this.IsMassSpectrum) as IProfileSpectrum;

                if (spectrum == null)
                {
                    throw new Exception("Not profile spectrum!");
                }

                SpectrumUtility.ExportSpectrumCSV(spectrum, saveFileDialog.FileName, isCentroid);
            }
        }

        public RelayCommand ExportCentroidMHPlusCommand { get; set; }

        private async void ExportCentroidMHPlusCommandAux()
        {
            await this.ExportSpectrumMzml(true, true);
        }

        public RelayCommand ExportCentroidMNeutralCommand { get; set; }

        private async void ExportCentroidMNeutralCommandAux()
        {
            await this.ExportSpectrumMzml(false, true);
        }

        public RelayCommand ExportProfileMHPlusCommand { get; set; }

        private async void ExportProfileMHPlusCommandAux()
        {
            await this.ExportSpectrumMzml(true, false);
        }

        public RelayCommand ExportProfileMNeutralCommand { get; set; }

        private async void ExportProfileMNeutralCommandAux()
        {
            await this.ExportSpectrumMzml(false, false);
        }

        /// <summary>
        /// Serves the four mzML menu commands. isMHPlus converts to the [M+H]+ form and isCentroid
        /// centroids on write. These exports are zlib compressed and include a noise estimate.
        /// </summary>
        private async Task ExportSpectrumMzml(bool isMHPlus, bool isCentroid)
        {
            SaveFileDialog saveFileDialog = new()
            {
                DefaultExt = ".mzML",
                Filter = "Mass Spectrometer Output File (mzML)|*.mzML"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                await this.WriteMzml(saveFileDialog.FileName, isMHPlus, isCentroid, mzMLCompressionModes.Zlib, true);
            }
        }

        /// <summary>
        /// The profile check runs on the caller, and the conversion and writing run on a pool
        /// thread. The steps build on each other: the [M+H]+ conversion comes before the noise, so
        /// the noise is computed for the converted spectrum. The file gets one instrument
        /// configuration, and the Centroider is supplied for centroided output.
        /// </summary>
        private async Task WriteMzml(string fileName, bool isMHPlus, bool isCentroid, mzMLCompressionModes compressionModes, bool addNoise)
        {
            var spectrum = this.MainViewModel.GetCurrentSpectrum(this.IsMassSpectrum) as IProfileSpectrum;

            if (spectrum == null)
            {
                throw new Exception("Not profile spectrum!");
            }

            var spectrumToRead = spectrum;

            await Task.Run(() =>
            {
                if (isMHPlus)
                {
                    spectrumToRead = PlusProtonProfileSpectrum.Create(spectrumToRead);
                }

                if (addNoise)
                {
                    spectrumToRead = this.AddNoise(spectrumToRead);
                }

                SingleSpectrumFileReader reader = new(spectrumToRead, null, fileName);
                MzmlCvParameter instrument = new("MS:1003245", "Q Exactive UHMR", string.Empty, string.Empty);

                                MzmlInstrumentConfiguration config = new([instrument], null, null, null);

                List<MzmlInstrumentConfiguration> configs = [config];

                MzmlWriter.ConvertToMzml(reader, "source.raw", fileName, centroider: new Centroider(), isCentroid, compressionMode: compressionModes, instrumentConfigurations: configs);
            });

        }

        /// <summary>
        /// The noise range spans the lowest to the highest m/z among the cached ions, not the
        /// spectrum's own axis. With no cached ions the loop never runs and the range stays at
        /// MaxValue and MinValue. The result is a new profile spectrum with the same points and
        /// scan range plus the calculated noise.
        /// </summary>
        private IProfileSpectrum AddNoise(IProfileSpectrum spectrum)
        {
            double lowestMz = double.MaxValue;
            double highestMz = double.MinValue;
            var ions = this.CachedIons.Span;

            for (int i = 0; i < ions.Length; i++)
            {
                lowestMz = Math.Min(lowestMz, ions[i].Mz);
                highestMz = Math.Max(highestMz, ions[i].Mz);
            }

            IBandwidthCalculator bandwidthCalculator = SpectrumUtility.GetBandwidthCalculator(1);
            ConstIonCountNoiseCalculator noiseCalculator = new(1, lowestMz, highestMz, 100, bandwidthCalculator, this.MainViewModel.InformationProvider);
            return new ProfileSpectrum(spectrum.GetMz(), spectrum.GetIntensity(), spectrum.ScanRangeLow, spectrum.ScanRangeHigh, noiseCalculator.CalculateNoise(spectrum));
        }

        public RelayCommand ExportCentroidSpectrumRawCommand { get; set; }

        /// <summary>
        /// Writes an uncompressed, centroided [M+H]+ mzML to a temp file without noise. It then
        /// runs the console converter found in ExternalTools under the app base directory to turn
        /// it into the chosen file. Any file already at the target path is deleted first. The temp
        /// file is removed only after the process exits, and it stays if the process could not be
        /// started.
        /// </summary>
        private async void ExportCentroidSpectrumRawCommandAux()
        {
            SaveFileDialog saveFileDialog = new()
            {
                DefaultExt = ".raw",
                Filter = "Brimerel Raw file (raw)|*.raw"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                string tempPath = Path.GetTempFileName();
                await this.WriteMzml(tempPath, true, true, mzMLCompressionModes.None, false);

                var currentPath = AppContext.BaseDirectory ?? throw new Exception("Couldn't find application base directory.");
                string converter = Path.Combine(currentPath, "ExternalTools", "RawFileUtility", "BrimerelFisher.RawFileUtility_console.exe");

                File.Delete(saveFileDialog.FileName);
                using var process = Process.Start(new ProcessStartInfo(converter, $"\"-X{tempPath}\" \"-R{saveFileDialog.FileName}\" -to_raw -nogui") { UseShellExecute = false, CreateNoWindow = true });

                if (process != null)
                {
                    await process.WaitForExitAsync();
                    File.Delete(tempPath);
                }
            }
        }

        public RelayCommand UpdateChromatogramCommand { get; set; }

        /// <summary>
        /// Applies IsStackedPercent: fractions get two decimals and counts get none. The rebuild
        /// then picks the series types for the mode.
        /// </summary>
        private async void UpdateChromatogramCommandAux()
        {
            if (this.IsStackedPercent)
            {
                this.ChromatogramYAxisTextFormatting = "n2";
            }
            else
            {
                this.ChromatogramYAxisTextFormatting = "n0";
            }

            await this.RefreshChromatogramPlot();
        }

        public RelayCommand LaunchSetAxesRangesDialog { get; set; }

        /// <summary>
        /// The dialog edits _xRange and _yRange. The original ranges come from the current
        /// spectrum's first and last x values and from the chart's absolute y limits.
        /// UsingOriginalRanges is true only when all four bounds are exactly equal.
        /// </summary>
        private void LaunchSetAxesRangesDialogAux()
        {
            var rangeLimit = this._SpectrumChartViewModel?.GetRangeLimit();

            // Only set these if they are null so we don't change axes ranges unknowingly
            this._xRange ??= new(this.MainViewModel.CurrentSpectrum!.FirstMz, this.MainViewModel.CurrentSpectrum!.LastMz);

            this._yRange ??= new DoubleRange(rangeLimit!.MinYAbsolute, rangeLimit!.MaxYAbsolute);


            AxesRangeViewModel axesRangeViewModel = new()
            {
                XAxisType = this.IsMassSpectrum ? "Mass" : "m/z",
                YAxisType = "Intensity",
                XStart = this._xRange.Min,
                XEnd = this._xRange.Max,
                OriginalXRange = new DoubleRange(this.MainViewModel.CurrentSpectrum!.FirstMz, this.MainViewModel.CurrentSpectrum!.LastMz),
                OriginalYRange = new DoubleRange(rangeLimit!.MinYAbsolute, rangeLimit!.MaxYAbsolute),
                YStart = this._yRange.Min,
                YEnd = this._yRange.Max,
                UsingOriginalRanges = (this._xRange.Min == this.MainViewModel.CurrentSpectrum.FirstMz && this._xRange.Max == this.MainViewModel.CurrentSpectrum.LastMz && this._yRange.Min == rangeLimit.MinYAbsolute && this._yRange.Max == rangeLimit.MaxYAbsolute)
            };

            SetAxesRangeDialog dialog = new()
            {
                DataContext = axesRangeViewModel,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            dialog.ShowDialog();

            // On OK the chosen ranges are kept for the next opening. Fit mode applies only the x
            // range. Otherwise original ranges are set directly, and other ranges are reached
            // through an animated zoom.
            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
            {
                this._xRange = new DoubleRange(axesRangeViewModel.XStart, axesRangeViewModel.XEnd);
                this._yRange = new DoubleRange(axesRangeViewModel.YStart, axesRangeViewModel.YEnd);

                if (this.InFitMode)
                {
                    this.VisibleRangeX = this._xRange;
                }
                else if (axesRangeViewModel.UsingOriginalRanges)
                {
                    this._SpectrumChartViewModel!.UpdateVisibleRanges(this._xRange.Min, this._xRange.Max, this._yRange.Min, this._yRange.Max);
                }
                else
                {
                    this._SpectrumChartViewModel!.AnimateZoomXYAxis(this._xRange, this._yRange, true);
                }
            }
        }

        public RelayCommand MirrorCompareSpectraCommand { get; set; }

        /// <summary>
        /// Passes the current ion set and view settings so the modal compare dialog builds its own
        /// copy of this spectrum.
        /// </summary>
        private async void MirrorCompareSpectraCommandAux()
        {
            var vm = await CompareDialogViewModel.CreateFromSpectrum(this._isMzSpectrum, this._cachedIons, this.ResolutionAdjust, this.UseRawCharge, this.CalibrationCoefficient);

            CompareDialog dialog = new()
            {
                DataContext = vm,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            dialog.ShowDialog();
        }


        public RelayCommand RunDeconCommand { get; set; }

        private async void RunDeconCommandAux()
        {
            this.IsSpectrumBusy = true;
            this.SpectrumBusyMessage = "Running decon...";

            // Decon works on the spectrum shown, masses in daltons. A mass-view spectrum is
            // deconvolved as its [M+H]+ form with a charge range of 1 to 1, so the masses found
            // are the masses shown, while the m/z view uses the main view model's charge range.
            // THRASH needs noise, so the spectrum gets the estimate the mzML export gives it.
            var spectrum = (IProfileSpectrum)this.MainViewModel.GetCurrentSpectrum(this.IsMassSpectrum);
            if (this.IsMassSpectrum)
            {
                spectrum = PlusProtonProfileSpectrum.Create(spectrum);
            }

            spectrum = await Task.Run(() => this.AddNoise(spectrum));
            var results = await DeconTabViewModel.RunThrash(spectrum, this.MainViewModel.InformationProvider, this.IsMassSpectrum ? 1 : this.MainViewModel.StartCharge, this.IsMassSpectrum ? 1 : this.MainViewModel.EndCharge);
            this.DeconResults = results;
            // The mass view's fits sit at the neutral masses, in the chart's unit.
            await DeconTabViewModel.AddFitAnnotations(this.DeconResults, this.SpectrumChartViewModel, this.MainViewModel.InformationProvider, this.IsMassSpectrum ? 0 : 1.007276466, this.IsMassSpectrum && UtilityService.Service.DisplayKilodaltons ? 1000 : 1);

            this.IsSpectrumBusy = false;
        }

        public RelayCommand ExportDeconResultsCommand { get; set; }

        private async void ExportDeconResultsCommandAux()
        {
            if (this.DeconResults == null || this.DeconResults.Count == 0)
            {
                return;
            }

            SaveFileDialog saveFileDialog = new()
            {
                DefaultExt = ".csv",
                Filter = "Comma-Separated Values (csv)|*.csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                await this.WriteDeconResults(saveFileDialog.FileName);
            }
        }

        public RelayCommand ExportFitMassesCommand { get; set; }

        /// <summary>
        /// Writes one row per fit, in FitMasses order, with default number formatting.
        /// </summary>
        private async void ExportFitMassesCommandAux()
        {
            SaveFileDialog saveFileDialog = new()
            {
                DefaultExt = ".csv",
                Filter = "Comma-Separated Values (csv)|*.csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                using StreamWriter writer = new(saveFileDialog.FileName);
                await writer.WriteLineAsync("Center,Top,FWHM,AUC");

                foreach (var fitMass in this.FitMasses)
                {
                    await writer.WriteLineAsync($"{fitMass.Center},{fitMass.Top},{fitMass.FWHM},{fitMass.AUC}");
                }
            }
        }

        /// <summary>
        /// Picks the boxes with a transparent background by comparing the string forms of the
        /// brushes, since two brush instances are different objects. Every annotation is cast to
        /// BoxAnnotation, so the collection must hold only boxes.
        /// </summary>
        private List<BoxAnnotation> GetAnnotationsToRemove(AnnotationCollection annotationCollection)
        {
            List<BoxAnnotation> toReturn = new(0);

            foreach (var annotation in annotationCollection!)
            {
                BoxAnnotation? fromCollection = (BoxAnnotation?)annotation;

                SolidColorBrush comparison = new(Colors.Transparent);

                if (fromCollection.Background.ToString() == comparison.ToString())
                {
                    toReturn.Add(fromCollection);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Resets for a new data set: back to the mass view, no scan counts, and new chromatogram
        /// and spectrum series built on the UI thread. The flags are reset before the dispatcher
        /// call.
        /// </summary>
        private async void PrepareForData(PrepareForDataMessage message)
        {
            this.IsMassSpectrum = true;
            this.IsMzSpectrum = false;
            this.ScanCountsCache = null!;

            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                this.InitializeScanTableChromatogramPlot();
                this.InitializeSpectra();
            });
        }

        /// <summary>
        /// A global reset also drops every chromatogram selection and restores the total ion count.
        /// The chart view model is replaced by a new one created on the UI thread, and the old
        /// series ids are cleared with it. The ions are stored in the field, so CachedIons raises
        /// no notification. The spectrum is then rebuilt on the dispatcher, and the initial-load
        /// flag lets RefreshSpectrum attach the property handler.
        /// </summary>
        private async void IonsResetHandler(IonsResetMessage message)
        {
            if (message.IsGlobalReset)
            {
                this.MainViewModel.HasBeenChargeRangeFiltered = false;
                this.MainViewModel.GlobalIonsHaveBeenFiltered = false;
                this.MainViewModel.FilteredIonCount = this.MainViewModel.TotalIonCount;
                this.ChromatogramAnnotations.Clear();
                this.ScanRangeFilterApplied = false;
            }

            this.SpectrumChartViewModel = null!;
            this.spectrumId = null;
            this.rawSpectrumId = null;

            if (this.SpectrumChartViewModel == null)
            {
                this.SpectrumChartViewModel = await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    return new SpectralChartViewModel()
                    {
                        ShowLegend = false,
                        SelectionEnabled = false,
                        RulerEnabled= true,
                        StrokeThickness = 1,
                        XAxisTitle = null,
                        AutoAdjustAnnotationPlacements = true,
                        NumberOfAnnotations = 5
                    };
                });
            }

            this._cachedIons = message.Ions;

            await Application.Current.Dispatcher.BeginInvoke(async () =>
            {
                await this.RefreshSpectrum(message.IsInitialLoad);
            });
        }

        /// <summary>
        /// Does the same rebuild as IonsResetHandler for a scan-range subset. It leaves the filter
        /// state alone and never passes the initial-load flag.
        /// </summary>
        private async void ChromatogramIonsResetHandler(ChromatogramIonsResetMessage message)
        {
            this.SpectrumChartViewModel = null!;
            this.spectrumId = null;
            this.rawSpectrumId = null;

            if (this.SpectrumChartViewModel == null)
            {
                this.SpectrumChartViewModel = await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    return new SpectralChartViewModel()
                    {
                        ShowLegend = false,
                        SelectionEnabled = false,
                        RulerEnabled = true,
                        StrokeThickness = 1,
                        XAxisTitle = null,
                        AutoAdjustAnnotationPlacements = true,
                        NumberOfAnnotations = 5
                    };
                });
            }

            this._cachedIons = message.Ions;

            await Application.Current.Dispatcher.BeginInvoke(async () =>
            {
                await this.RefreshSpectrum();
            });
        }

        /// <summary>
        /// Falls back to the default coefficient when no coefficient can be derived. Charge data
        /// are rebuilt only when charge states arrive: empirical data from the states, then
        /// Gaussian interpolation fills missing charges up to the app's maximum.
        /// </summary>
        private void CalibrationResetHandler(CalibrationResetMessage message)
        {
            var coefficient = UtilityService.GetCalibrationCoefficient(message.CalibrationChargeStates);
            this.CalibrationCoefficient = coefficient.HasValue ? coefficient.GetValueOrDefault() : UtilityService.GetDefaultCoefficient();

            if (message.CalibrationChargeStates?.Count > 0)
            {
                this._chargeDatas = EmpiricalChargeData.CreateFromChargeStates(message.CalibrationChargeStates);
                this._chargeDatas = GaussianInterpolatedChargeData.InterpolateMissingCharges(this._chargeDatas, App.GetMaximumPossibleCharge());
            }
        }

        /// <summary>
        /// Only the new batch is appended to the existing series; RefreshChromatogramPlot is the
        /// only place that replots the whole cache. The busy flag is cleared after the dispatcher
        /// work has finished.
        /// </summary>
        private async void ScanCountsAddedHandler(ScanCountsAddedMessage message)
        {
            if (this.ScanCountsCache == null)
            {
                this.ScanCountsCache = new List<IScanIonCount>();
            }

            this.ScanCountsCache.AddRange(message.ScanCounts);

            this.IsGeneratingChromatogramChart = true;
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                await this.UpdateScanTableChromatogramPlot(message.ScanCounts);
            });
            this.IsGeneratingChromatogramChart = false;
        }

        /// <summary>
        /// Returns without touching the chart when there are no ions; CreateSpectrum relies on this
        /// guard to read the first ion. The built spectrum becomes MainViewModel.CurrentSpectrum,
        /// which the exports, decon and the axes dialog read.
        /// </summary>
        private async Task CreateSpectrumPlot(bool isInitialLoad = false)
        {
            if (_cachedIons.Length == 0)
            {
                return;
            }

            this.IsSpectrumBusy = true;
            this.SpectrumBusyMessage = "Generating Spectrum...";

            IMzSpectrum? spectrum = await this.CreateSpectrum(isInitialLoad);

            if (spectrum == null)
            {
                this.IsSpectrumBusy = false;
                return;
            }

            this.MainViewModel.CurrentSpectrum = spectrum;

            if (this.InFitMode)
            {
                await Task.Run(() =>
                {
                    var xValues = spectrum.GetMz();
                    var yValues = spectrum.GetIntensity();
                    // For a first x of 2000 and a last x of 3000, the x range is 1800 to 3300. The
                    // y range runs from 0 to 10% above the highest intensity.
                    this.VisibleRangeX = new DoubleRange(spectrum.FirstMz * 0.9, spectrum.LastMz * 1.1);
                    this.VisibleRangeXLimit = new DoubleRange(spectrum.FirstMz * 0.9, spectrum.LastMz * 1.1);
                    this.VisibleRangeY = new DoubleRange(0, yValues.Max() * 1.1);

                    // SuspendUpdates batches the clear and all the appends into one chart update.
                    using (this.MeasurementDataSeries.SuspendUpdates())
                    {
                        this.MeasurementDataSeries.Clear(false);

                        for (int i = 0; i < xValues.Length; i++)
                        {
                            this.MeasurementDataSeries.Append(xValues[i], yValues[i]);
                        }
                    }
                });

                this.SpectrumViewportManager.BeginInvoke(() =>
                {
                    this.SpectrumViewportManager.AnimateZoomExtentsY(TimeSpan.FromMilliseconds(250));
                }, DispatchPriority.Background);
            }
            else if (this.SpectrumChartViewModel != null)
            {
                // The returned id is kept so the next refresh updates this series in place.
                this.spectrumId = await SpectrumUtility.AddOrUpdateSpectrum(this.spectrumId, this.SpectrumChartViewModel, spectrum);
                await this.UpdateRawChargeSpectrum(spectrum);

                // Annotations follow only the main spectrum, not the raw-charge overlay.
                this.SpectrumChartViewModel!.AnnotatedSeries.Clear();
                this.SpectrumChartViewModel.AnnotatedSeries.Add(this.SpectrumChartViewModel.GetById(this.spectrumId!.Value).Chart.ViewModel);
                this.SpectrumChartViewModel.DisplayNumberOfAnnotationsBasedOnChartSelection();
                this.SpectrumChartViewModel.DisplayAnnotationsBasedOnChartSelection(null!);
                this.SpectrumChartViewModel.AllowManualRangeLimits = true;

                this.SpectrumViewportManager.BeginInvoke(() =>
                {
                    this.SpectrumViewportManager.AnimateZoomExtentsY(TimeSpan.FromMilliseconds(250));
                }, DispatchPriority.Background);
            }

            this.IsSpectrumBusy = false;
        }

        /// <summary>
        /// The overlay is drawn only in the mass view with UseRawCharge set; otherwise an existing
        /// overlay is removed and its id cleared. It is built from the ions without quantization,
        /// using the calibration coefficient and the same weight rule as CreateSpectrum.
        /// </summary>
        private async Task UpdateRawChargeSpectrum(IMzSpectrum spectrum)
        {
            if (this.SpectrumChartViewModel == null)
            {
                return;
            }

            if (this.UseRawCharge && !this.IsMzSpectrum)
            {
                var weight = 1d;

                if (this.ResolutionAdjust > 0.0001)
                {
                    weight = 1.0 / this.ResolutionAdjust;
                }

                var rawIonProfileSpectrum = await Task.Run(() =>
                {
                    return SpectrumUtility.CreateNonQuantizedSpectrum(this._cachedIons, this.CalibrationCoefficient, weight, UtilityService.Service.DisplayKilodaltons, 1);
                });

                if (rawIonProfileSpectrum.Length == 0)
                {
                    return;
                }

                var YValues = rawIonProfileSpectrum.GetIntensity();
                // Scales the overlay so that its highest point equals the main spectrum's. A main
                // maximum of 800 and an overlay maximum of 200 give scale 4.
                var scale = spectrum.GetIntensity().Max() / YValues.Max();

                for (int i = 0; i < YValues.Length; i++)
                {
                    YValues[i] *= scale;
                }

                this.rawSpectrumId = await SpectrumUtility.AddOrUpdateSpectrum(this.rawSpectrumId, this.SpectrumChartViewModel, rawIonProfileSpectrum, stroke: App.GetColor("DefaultColorScheme100"));
            }
            else if (this.rawSpectrumId != null)
            {
                await this.SpectrumChartViewModel.RemoveSpectralData(this.rawSpectrumId.Value);
                this.rawSpectrumId = null;
            }
        }

        /// <summary>
        /// Decides between resolved and unresolved data from the mass of the first cached ion: a
        /// mass below 500000 counts as resolved. This overrides any manual fitting choice on every
        /// rebuild. The x-axis title follows IsMzSpectrum, and the spectrum is built on a pool
        /// thread.
        /// </summary>
        private async Task<IMzSpectrum> CreateSpectrum(bool isInitialLoad = false)
        {
            this.AutoIsResolvedData = ChargeAssignmentUtility.GetMass(this._cachedIons.Span[0]) < 500000;
            this.IsResolvedData = this.AutoIsResolvedData;
            var weight = 1d;

            if (this.ResolutionAdjust > 0.0001)
            {
                weight = 1.0 / this.ResolutionAdjust;
            }

            if (this.SpectrumChartViewModel != null)
            {
                this.SpectrumChartViewModel.XAxisTitle = this.IsMzSpectrum ? (string)Application.Current.Resources["axisTitleMz"] : (string)Application.Current.Resources["axisTitleMass"];
            }

            return await Task.Run(() =>
            {
                return SpectrumUtility.CreateSpectrum(this._cachedIons, this.IsMzSpectrum, weight);
            });
        }

        /// <summary>
        /// After the first initial load, the tab starts reacting to its own property changes.
        /// ReadyToUpdate keeps the handler from being attached twice.
        /// </summary>
        private async Task RefreshSpectrum(bool isInitialLoad = false)
        {
            await this.CreateSpectrumPlot(isInitialLoad);

            if (isInitialLoad && !this.ReadyToUpdate)
            {
                this.PropertyChanged += SpectrumTabViewModel_PropertyChanged!;
                this.ReadyToUpdate = true;
            }
        }

        /// <summary>
        /// Rebuilds the series for the current mode and then replots every cached batch, so
        /// ScanCountsCache must hold data by then.
        /// </summary>
        private async Task RefreshChromatogramPlot()
        {
            this.IsGeneratingChromatogramChart = true;
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                this.InitializeScanTableChromatogramPlot();
                await this.UpdateScanTableChromatogramPlot(this.ScanCountsCache);
            });
            this.IsGeneratingChromatogramChart = false;
        }

        /// <summary>
        /// Stacked mode draws three filled mountains. Count mode draws scatter points plus a
        /// five-point moving-average trend for each count, and a red scatter for scans that have
        /// only a total count. The filtered series is created in both modes but shown only in count
        /// mode.
        /// </summary>
        public void InitializeScanTableChromatogramPlot()
        {
            this.ChromatogramRenderableSeries.Clear();
            this.PreprocessedChartData = new() { SeriesName = "Raw Ions" };
            this.ProcessedChartData = new() { SeriesName = "Processed Ions" };
            this.ChargeAssignedChartData = new() { SeriesName = "Charged Assigned Ions" };
            this.FilteredIonsChartData = new() { SeriesName = "Filtered Stori Raw Ions" };
            
            if (this.IsStackedPercent)
            {
                AddMountainRenderableSeriesViewModel(this.PreprocessedChartData, this.MainViewModel.DefaultColorScheme100);
                AddMountainRenderableSeriesViewModel(this.ProcessedChartData, this.MainViewModel.DefaultColorScheme50);
                AddMountainRenderableSeriesViewModel(this.ChargeAssignedChartData, this.MainViewModel.DefaultColorScheme0);
            }
            else
            {
                AddXyScatterRenderableSeriesViewModel(this.PreprocessedChartData, this.MainViewModel.DefaultColorScheme100);
                AddLineRenderableSeriesViewModel(this.PreprocessedChartData, this.MainViewModel.DefaultColorScheme100, 5);

                AddXyScatterRenderableSeriesViewModel(this.ProcessedChartData, this.MainViewModel.DefaultColorScheme50);
                AddLineRenderableSeriesViewModel(this.ProcessedChartData, this.MainViewModel.DefaultColorScheme50, 5);

                AddXyScatterRenderableSeriesViewModel(this.ChargeAssignedChartData, this.MainViewModel.DefaultColorScheme0);
                AddLineRenderableSeriesViewModel(this.ChargeAssignedChartData, this.MainViewModel.DefaultColorScheme0, 5);

                AddXyScatterRenderableSeriesViewModel(this.FilteredIonsChartData, (Color)ColorConverter.ConvertFromString("#ff0000"));
            }
        }

        /// <summary>
        /// Sorts by group and then by scan on a pool thread, then appends to the four series with
        /// their updates suspended.
        /// </summary>
        public async Task UpdateScanTableChromatogramPlot(IEnumerable<IScanIonCount> scanTableIons)
        {
            var orderedIons = await Task.Run(() =>
            {
                return scanTableIons.OrderBy(x => x.StoriGroupId).ThenBy(x => x.ScanNumber).ToArray();
            });

            using (this.PreprocessedChartData.SuspendUpdates())
            {
                using (this.ProcessedChartData.SuspendUpdates())
                {
                    using (this.ChargeAssignedChartData.SuspendUpdates())
                    {
                        using (this.FilteredIonsChartData.SuspendUpdates())
                        {
                            for (var i = 0; i < orderedIons.Length; i++)
                            {
                                // A scan with no preprocessed ions but a non-zero total appears
                                // only in the filtered series. NaN leaves gaps in the other three.
                                if (orderedIons[i].Preprocessed == 0 && orderedIons[i].Total != 0)
                                {
                                    this.PreprocessedChartData.Append(orderedIons[i].ScanNumber, double.NaN);
                                    this.ProcessedChartData.Append(orderedIons[i].ScanNumber, double.NaN);
                                    this.ChargeAssignedChartData.Append(orderedIons[i].ScanNumber, double.NaN);
                                    this.FilteredIonsChartData.Append(orderedIons[i].ScanNumber, orderedIons[i].Total);
                                    continue;
                                }

                                // With Preprocessed 200, Processed 150 and ChargeAssigned 50, the
                                // fractions are 0.75 and 0.25. Stacked mode plots 1, 0.75 and 0.25
                                // with the counts in the metadata. Count mode plots 200, 150 and
                                // 50 with the fractions shown as percentages.
                                var denominator = (double)orderedIons[i].Preprocessed;
                                var processed = orderedIons[i].Processed / denominator;

                                var chargeAssigned = orderedIons[i].ChargeAssigned / denominator;

                                if (this.IsStackedPercent)
                                {
                                    this.PreprocessedChartData.Append(orderedIons[i].ScanNumber, 1, metadata: new ChromatogramMetadata($"{denominator:n0} Ions"));
                                    this.ProcessedChartData.Append(orderedIons[i].ScanNumber, processed, metadata: new ChromatogramMetadata($"{orderedIons[i].Processed:n0} Ions"));
                                    this.ChargeAssignedChartData.Append(orderedIons[i].ScanNumber, chargeAssigned, metadata: new ChromatogramMetadata($"{orderedIons[i].ChargeAssigned:n0} Ions"));
                                }
                                else
                                {
                                    this.PreprocessedChartData.Append(orderedIons[i].ScanNumber, denominator, metadata: new ChromatogramMetadata($"{1:p2} Ions"));
                                    this.ProcessedChartData.Append(orderedIons[i].ScanNumber, orderedIons[i].Processed, metadata: new ChromatogramMetadata($"{processed:p2} Ions"));
                                    this.ChargeAssignedChartData.Append(orderedIons[i].ScanNumber, orderedIons[i].ChargeAssigned, metadata: new ChromatogramMetadata($"{chargeAssigned:p2} Ions"));
                                    this.FilteredIonsChartData.Append(orderedIons[i].ScanNumber, double.NaN);
                                }
                            }

                            // The x range runs from 0 to the highest scan in this batch, not in
                            // the whole cache.
                            this.ChromatogramVisibleRangeX = new DoubleRange(0, scanTableIons.Max(x => x.ScanNumber));
                            this.ChromatogramGrowByY = new DoubleRange(0, this.IsStackedPercent ? 0 : 0.1);

                            this.ChromatogramViewportManager.BeginInvoke(() =>
                            {
                                this.ChromatogramViewportManager.AnimateZoomExtents(TimeSpan.FromMilliseconds(250));
                            }, DispatchPriority.Background);
                        }
                    }
                }
            }
        }


        private void AddXyScatterRenderableSeriesViewModel(XyDataSeries<int, double> chartData, Color color)
        {
            this.ChromatogramRenderableSeries.Add(new XyScatterRenderableSeriesViewModel
            {
                DataSeries = chartData,
                PointMarker = new EllipsePointMarker { Width = 5, Height = 5, Opacity = 1, Fill = color, Stroke = color },
                Stroke = color,
            });
        }

        /// <summary>
        /// The trend line is a moving average over movingAverage points. Its name drops " Ions" and
        /// adds " Trend", so "Raw Ions" becomes "Raw Trend".
        /// </summary>
        private void AddLineRenderableSeriesViewModel(XyDataSeries<int, double> chartData, Color color, int movingAverage = 0)
        {
            IDataSeries dataSeries = chartData.ToMovingAverage(movingAverage);
            dataSeries.SeriesName = chartData.SeriesName.Replace(" Ions", "") + " Trend";

            ObservableCollection<IRenderableSeriesViewModel> chromatogramRenderableSeries = this.ChromatogramRenderableSeries;
            chromatogramRenderableSeries.Add(new LineRenderableSeriesViewModel
            {
                StrokeThickness = 1,
                AntiAliasing = true,
                DataSeries = dataSeries,
                Stroke = color,
            });
        }

        /// <summary>
        /// Adds one extra line to the fit-mode chart; ClearFittingCommandAux removes all of these
        /// lines.
        /// </summary>
        private void AddFitLineRenderableSeriesViewModel(XyDataSeries<double, double> chartData, Color color, int strokeThickness = 1, double[] strokeDashArray = null!)
        {
            ObservableCollection<IRenderableSeriesViewModel> spectrumRenderableSeries = this.SpectrumRenderableSeries;
            spectrumRenderableSeries.Add(new LineRenderableSeriesViewModel
            {
                StrokeDashArray = strokeDashArray,
                StrokeThickness = strokeThickness,
                AntiAliasing = true,
                DataSeries = chartData,
                Stroke = color,
            });
        }

        private void AddMountainRenderableSeriesViewModel(XyDataSeries<int, double> chartData, Color color)
        {
            ObservableCollection<IRenderableSeriesViewModel> chromatogramRenderableSeries = this.ChromatogramRenderableSeries;
            chromatogramRenderableSeries.Add(new MountainRenderableSeriesViewModel
            {
                DataSeries = chartData,
                StrokeThickness = 2,
                AntiAliasing = true,
                Stroke = color,
                Fill = new SolidColorBrush(color),
                ZeroLineY = 0,
            });
        }

        private async Task WriteChromatogramPlot(string filepath)
        {
            await this.WriteChromatogramData(filepath, this.ScanCountsCache);
        }

        /// <summary>
        /// Writes one row per scan in the order given, with the percents as fractions: 200, 150 and
        /// 50 give 1, 0.75 and 0.25. A scan with no preprocessed ions gets all zeros.
        /// </summary>
        public async Task WriteChromatogramData(string filePath, IEnumerable<IScanIonCount> scanIonsCounts)
        {
            using StreamWriter writer = new(filePath);
            await writer.WriteLineAsync("Stori Group,Scan,Raw Ion Count,Processed Ion Count,Charge Assigned Ion Count,Raw Ion Percent,Processed Ion Percent,Charge Assigned Ion Percent");

            foreach (var ionCounts in scanIonsCounts)
            {
                if (ionCounts.Preprocessed == 0)
                {
                    await writer.WriteLineAsync($"{ionCounts.StoriGroupId},{ionCounts.ScanNumber},0,0,0,0,0,0");
                }
                else
                {
                    await writer.WriteLineAsync($"{ionCounts.StoriGroupId},{ionCounts.ScanNumber},{ionCounts.Preprocessed},{ionCounts.Processed},{ionCounts.ChargeAssigned},{1},{(double)ionCounts.Processed / ionCounts.Preprocessed},{(double)ionCounts.ChargeAssigned / ionCounts.Preprocessed}");
                }
            }
        }

        public async Task WriteDeconResults(string filePath)
        {
            using StreamWriter writer = new(filePath);
            await writer.WriteLineAsync("Mass,Intensity,Score");

            foreach (var decon in this.DeconResults)
            {
                await writer.WriteLineAsync($"{decon.Mass},{decon.Intensity},{decon.Score}");
            }
        }

        /// <summary>
        /// Drops points below 1% of the highest selected intensity; a maximum of 5000 gives a
        /// cutoff of 50. Resolved data are centroided first so the fit sees one point per peak,
        /// while unresolved data are fitted on the profile points. Either way a new fit entry is
        /// added.
        /// </summary>
        private void FitPointsSelectionChanged(List<DataPoint> selectedPoints)
        {
            var cutOff = selectedPoints.Max(x => x.YValue) * 0.01;
            List<double> xNew = [];
            List<double> yNew = [];

            for (int i = 0; i < selectedPoints.Count; i++)
            {
                var yValue = (double)selectedPoints[i].YValue;

                if (yValue >= cutOff)
                {
                    xNew.Add((double)selectedPoints[i].XValue);
                    yNew.Add(yValue);
                }
            }

            if (IsResolvedData)
            {
                var tempProfile = new ProfileSpectrum(xNew.ToArray(), yNew.ToArray());
                var tempCentroid = new Centroider().CalculateCentroidData(tempProfile);
                var xCent = tempCentroid.GetMz();
                var yCent = tempCentroid.GetIntensity();

                AddFitLine(xCent, yCent, true);
            }
            else
            {
                AddFitLine(xNew.ToArray(), yNew.ToArray(), true);
            }
        }

        /// <summary>
        /// Fits a Gaussian by fitting ln(y) = a + b·x + c·x² with a QR least-squares quadratic. The
        /// old fit lines are cleared first, even if the new fit produces nothing. Only c &lt; 0
        /// describes a peak; otherwise nothing is drawn.
        /// </summary>
        private void AddFitLine(double[] xValues, double[] yValues, bool isNew = false)
        {
            ClearFittingCommandAux();

            List<double> xList = [];
            List<double> yList = [];

            // Zero intensities give an infinite log and are skipped. The first and last kept
            // points define the fitted span, so the input is expected in x order.
            for (int i = 0; i < xValues.Length; i++)
            {
                double y = Math.Log(yValues[i]);

                if (!double.IsInfinity(y))
                {
                    xList.Add(xValues[i]);
                    yList.Add(y);
                }
            }

            var poly = MathNet.Numerics.Polynomial.Fit(xList.ToArray(), yList.ToArray(), 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
            double c = poly.Coefficients[2];
            double b = poly.Coefficients[1];

            if (c < 0)
            {
                // The parabola's vertex is the peak centre, at x = -b/(2c), and exp of the
                // polynomial there is the peak top.
                var vertexX = -1 * (b / (2 * c));
                var vertexY = Math.Exp(poly.Evaluate(vertexX));

                // From y = top·exp(c(x - centre)²), half height is reached at |x - centre| =
                // sqrt(ln2/(-c)), so FWHM = 2·sqrt(ln2/(-c)). For example, c = -0.5 gives
                // 2·sqrt(1.386), about 2.355.
                double realWidth = 2 * Math.Sqrt(Math.Log(2) / (-c));

                List<double> fitX = [];
                List<double> fitY = [];
                var xSmallest = xList[0];
                var xLargest = xList[^1];
                var ySmallest = Math.Exp(poly.Evaluate(xSmallest));
                var yLargest = Math.Exp(poly.Evaluate(xLargest));

                // The step is the fitted span divided by 100. With fewer than 100 points, the span
                // is resampled to 100 x values so the curve and AUC are smooth. A span from 1000
                // to 1010 gives step 0.1 and samples 1000, 1000.1 and so on, with the last forced
                // to 1010.
                int stepsForAUC = 100;
                double step = (xLargest - xSmallest) / stepsForAUC;

                if (xList.Count < stepsForAUC)
                {
                    double[] newX = new double[stepsForAUC];
                    newX[0] = xSmallest;
                    for (int i = 1; i < stepsForAUC - 1; i++)
                    {
                        newX[i] = xSmallest + (i * step);
                    }
                    newX[stepsForAUC - 1] = xLargest;
                    xList = [.. newX];
                }

                // The tails are extended past the span one step at a time until the fit drops to
                // 10% of the top or passes the x extent of the measurement series.
                var threshold = vertexY * 0.1;
                double start = Convert.ToDouble(this.SpectrumRenderableSeries.First().DataSeries.XMin);
                double end = Convert.ToDouble(this.SpectrumRenderableSeries.First().DataSeries.XMax);

                List<double> xListLeft = [xSmallest];
                List<double> yListLeft = [ySmallest];
                while (ySmallest > threshold && ySmallest > 0 && xSmallest >= start)
                {
                    xListLeft.Add(xSmallest - step);
                    yListLeft.Add(Math.Exp(poly.Evaluate(xSmallest - step)));
                    ySmallest = Math.Exp(poly.Evaluate(xSmallest - step));
                    xSmallest -= step;
                }
                xListLeft.Reverse();
                yListLeft.Reverse();

                List<double> xListRight = [xLargest];
                List<double> yListRight = [yLargest];
                while (yLargest > threshold && yLargest > 0 && xLargest <= end)
                {
                    xListRight.Add(xLargest + step);
                    yListRight.Add(Math.Exp(poly.Evaluate(xLargest + step)));
                    yLargest = Math.Exp(poly.Evaluate(xLargest + step));
                    xLargest += step;
                }

                // xM is the index of the first sample right of the centre, so the vertex can be
                // inserted between samples when it lies inside the span.
                var xM = 0;
                for (int i = 0; i < xList.Count; i++)
                {
                    if (xList[i] > vertexX)
                    {
                        xM = i;
                        break;
                    }
                }

                // AUC is the plain sum of the sampled fit intensities, vertex included, with no
                // step width applied.
                double aucTotal = 0;

                for (int i = 0; i < xM; i++)
                {
                    fitX.Add(xList[i]);
                    var intensity = Math.Exp(poly.Evaluate(xList[i]));
                    fitY.Add(intensity);
                    aucTotal += intensity;
                }

                if (xList[0] <= vertexX && xList[^1] >= vertexX)
                {
                    fitX.Add(vertexX);
                    fitY.Add(vertexY);
                    aucTotal += vertexY;
                }

                for (int i = xM; i < xList.Count; i++)
                {
                    fitX.Add(xList[i]);
                    var intensity = Math.Exp(poly.Evaluate(xList[i]));
                    fitY.Add(intensity);
                    aucTotal += intensity;
                }

                // Stores the raw input points rather than the fit, so the entry can be fitted
                // again later. Selecting the new entry runs the SelectedFitMass setter, which
                // calls this method again with isNew false.
                if (isNew)
                {
                    FitMass massFit = new()
                    {
                        Center = vertexX,
                        Top = vertexY,
                        FWHM = realWidth,
                        AUC = aucTotal,
                        XValues = xValues,
                        YValues = yValues,
                    };
                    this.FitMasses.Add(massFit);
                    this.SelectedFitMass = this.FitMasses.Where(x => x.Center == vertexX).FirstOrDefault();
                }

                // The lines are the fit over the span, dashed tail extensions, a vertical line
                // from 0 to the top at the centre, and a horizontal line at half height.
                XyDataSeries<double, double> xyDataSeries = new();
                xyDataSeries.Append(fitX, fitY);
                XyDataSeries<double, double> xyDataSeriesLeft = new();
                xyDataSeriesLeft.Append(xListLeft, yListLeft);
                XyDataSeries<double, double> xyDataSeriesRight = new();
                xyDataSeriesRight.Append(xListRight, yListRight);
                XyDataSeries<double, double> xyDataSeriesVertex = new();
                xyDataSeriesVertex.Append([vertexX, vertexX], [0, vertexY]);

                xSmallest = xList[0];
                xLargest = xList[^1];
                var fwhmLeft = vertexX - (realWidth / 2);
                var fwhmRight = vertexX + (realWidth / 2);

                // When the half-height width reaches past the fitted span, the part outside is
                // drawn dashed and the solid line stops at the span end. Otherwise the solid line
                // covers exactly the FWHM.
                if (fwhmLeft < xSmallest)
                {
                    XyDataSeries<double, double> xyDataSeriesLeftFWHM = new();
                    xyDataSeriesLeftFWHM.Append([fwhmLeft, xSmallest], [vertexY / 2, vertexY / 2]);
                    AddFitLineRenderableSeriesViewModel(xyDataSeriesLeftFWHM, this.MainViewModel.FWHMColor, 2, new double[] { 10, 5 });
                }
                else
                {
                    xSmallest = fwhmLeft;
                }

                if (fwhmRight > xLargest)
                {
                    XyDataSeries<double, double> xyDataSeriesRightFWHM = new();
                    xyDataSeriesRightFWHM.Append([xLargest, fwhmRight], [vertexY / 2, vertexY / 2]);
                    AddFitLineRenderableSeriesViewModel(xyDataSeriesRightFWHM, this.MainViewModel.FWHMColor, 2, new double[] { 10, 5 });
                }
                else
                {
                    xLargest = fwhmRight;
                }

                XyDataSeries<double, double> xyDataSeriesFWHM = new();
                xyDataSeriesFWHM.Append(new List<double> { xSmallest, xLargest }, new List<double> { vertexY / 2, vertexY / 2 });

                AddFitLineRenderableSeriesViewModel(xyDataSeriesLeft, this.MainViewModel.SpectrumFitColor, 2, new double[] { 10, 5 });
                AddFitLineRenderableSeriesViewModel(xyDataSeriesRight, this.MainViewModel.SpectrumFitColor, 2, new double[] { 10, 5 });
                AddFitLineRenderableSeriesViewModel(xyDataSeriesVertex, this.MainViewModel.MainColorLight, 3);
                AddFitLineRenderableSeriesViewModel(xyDataSeriesFWHM, this.MainViewModel.FWHMColor, 3);
                AddFitLineRenderableSeriesViewModel(xyDataSeries, this.MainViewModel.SpectrumFitColor, 5);
            }
        }
    }
}
