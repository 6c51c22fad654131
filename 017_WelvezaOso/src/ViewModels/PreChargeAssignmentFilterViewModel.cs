/*
 * Lets a user filter single-ion measurements by two thresholds and see how that changes the
 * resulting spectrum. GenerateCharts first bins SingleIons into 50-bin histograms of R-squared and
 * time of disappearance, then sets both thresholds, which color the histograms through
 * ThresholdPaletteProvider; after that first pass, each threshold change rebuilds the spectrum. A
 * build filters the ions and assigns charges on a thread-pool task, with the assigner chosen by
 * the runtime type of ChargeAssignerParameters and the calibration data by InputCalibrationFile,
 * and turns the result into a line series. A version counter lets only the latest of overlapping
 * builds publish its series and clear the busy flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Welveza.Oso.PaletteProviders;
using Welveza.I2MS;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.ChargeFinder;
using Welveza.MassSpectrometry;
using Welveza.SpectralViewing.ViewModels;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Data.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Welveza.Oso.ViewModels
{
    public class PreChargeAssignmentFilterViewModel : ObservableObject
    {
        /// <summary>
        /// Must be set and non-empty before GenerateCharts: both histograms take their ranges from
        /// .Value of its Min and Max, and each spectrum build reads it again on a pool thread.
        /// </summary>
        public ISingleIon[] SingleIons { get; set; }

        /// <summary>
        /// Its runtime type decides which charge assigner a spectrum build uses; any type other
        /// than the two handled there makes the build throw.
        /// </summary>
        public ParametersBase ChargeAssignerParameters { get; set; }

        #region Fields

        private Color _includeColor;
        private Color _excludeColor;

        private string inputDirectory = string.Empty;
        /// <summary>
        /// True until GenerateTabs has set the initial thresholds, so those first assignments only
        /// recolor the histograms and start no spectrum build.
        /// </summary>
        private bool _firstRSquaredUpdate;
        private bool _firstTimeOfDisappearanceUpdate;
        private UtilityService _utilityService;
        /// <summary>
        /// Incremented by each spectrum build; a build whose captured number no longer matches this
        /// field has been superseded.
        /// </summary>
        private int _spectrumBuildVersion;
        #endregion

        #region Constructors

        public PreChargeAssignmentFilterViewModel()
        {
            Initialize();
            InitializeCommands();
        }

        private void Initialize()
        {
            // Only _includeColor is passed on, to both palette providers created in this class.
            _includeColor = App.GetColor("DefaultColorScheme100");
            _excludeColor = App.GetColor("DefaultColorScheme0");

            RSquaredHistogramSeries = new ObservableCollection<IRenderableSeriesViewModel>();
            TimeOfDisappearanceHistogramSeries = new ObservableCollection<IRenderableSeriesViewModel>();
            SpectrumRenderableSeries = new ObservableCollection<IRenderableSeriesViewModel>();

            RSquaredHistogramViewportManager = new DefaultViewportManager();
            TimeOfDisappearanceHistogramViewportManager = new DefaultViewportManager();
            SpectrumViewportManager = new DefaultViewportManager();

            _firstRSquaredUpdate = true;
            _firstTimeOfDisappearanceUpdate = true;

            _utilityService = App.GetUtilityService();
        }

        private void InitializeCommands()
        {
            ProcessInputDirectoryCommand = new RelayCommand(ProcessInputDirectoryCommandAux);
        }
        #endregion

        #region Public Properties / Commands

        public RelayCommand ProcessInputDirectoryCommand { get; set; }
        #endregion

        #region Commands

        /// <summary>
        /// GenerateCharts returns once the histograms are done and the spectrum build has been
        /// started, so this await does not wait for the spectrum; build errors are shown by
        /// GenerateSpectrum.
        /// </summary>
        public async void ProcessInputDirectoryCommandAux()
        {
            await GenerateCharts();

        }

        #endregion

        #region Private Methods
        #endregion

        #region Supporting Methods
        #endregion


        /// <summary>
        /// Unlike the guarded setters below, this one notifies even when the value is unchanged.
        /// </summary>
        public string InputDirectory
        {
            get
            {
                return inputDirectory;
            }
            set
            {
                inputDirectory = value;
                OnPropertyChanged("InputDirectory");
            }
        }
        #region Histogram Properties

        public const string SpectrumRenderableSeriesPropertyName = "SpectrumRenderableSeries";
        private ObservableCollection<IRenderableSeriesViewModel> _spectrumRenderableSeries;

        public const string SpectrumViewportManagerPropertyName = "SpectrumViewportManager";
        private IViewportManager _spectrumViewportManager;

        public const string VisibleRangeYPropertyName = "VisibleRangeY";
        private IRange _VisibleRangeY;

        public const string SpectrumChartViewModelPropertyName = "SpectrumChartViewModel";
        private SpectralChartViewModel _SpectrumChartViewModel;

        public const string TimeOfDisappearanceHistogramSeriesPropertyName = "TimeOfDisappearanceHistogramSeries";
        private ObservableCollection<IRenderableSeriesViewModel> _timeOfDisappearanceHistogramSeries;

        public const string TimeOfDisappearanceHistogramViewportManagerPropertyName = "TimeOfDisappearanceHistogramViewportManager";
        private IViewportManager _timeOfDisappearanceHistogramViewportManager;

        public const string RSquaredHistogramSeriesSeriesPropertyName = "RSquaredHistogramSeries";
        private ObservableCollection<IRenderableSeriesViewModel> _rSquaredHistogramSeries;

        public const string RSquaredHistogramViewportManagerPropertyName = "RSquaredHistogramViewportManager";
        private IViewportManager _rSquaredHistogramViewportManager;

        private ThresholdPaletteProvider _rSqauredPaletteProvider;
        private ThresholdPaletteProvider _timeOfDisappearancePaletteProvider;

        private double _timeOfDisappearanceThreshold;
        private double _rSquaredHistgramThreshold;

        public const string IsSpectrumBusyPropertyName = "IsSpectrumBusy";
        private bool _isSpectrumBusy;

        public const string SpectrumBusyMessagePropertyName = "SpectrumBusyMessage";
        private string _spectrumBusyMessage;
        #endregion

        #region Public Properties / Commands

        private string inputCalibrationFile = string.Empty;
        public string InputCalibrationFile
        {
            get
            {
                return inputCalibrationFile;
            }
            set
            {
                inputCalibrationFile = value;
                OnPropertyChanged("InputCalibrationFile");
            }
        }

        #endregion

        #region Generate Charts
        public async Task GenerateCharts()
        {
            // Order matters: the two histogram methods contain no await, so GenerateTabs runs to
            // its end synchronously and the thresholds are already set when GenerateSpectrum
            // starts its build.
            GenerateTabs();
            GenerateSpectrum();
        }

        private async void GenerateTabs()
        {
            // The histograms must exist before the thresholds are set, because both threshold
            // setters write to the palette providers created here.
            await CreateRSquaredHistogram();
            await CreateTimeOfDisappearanceHistogramSeries();

            // Assigned while the first-update flags are still true, so these only recolor and
            // notify; the single initial build comes from GenerateCharts, and every later
            // threshold change starts its own.
            RSquaredHistgramThreshold = 0.996;
            TimeOfDisappearanceThreshold = 1;

            _firstRSquaredUpdate = false;
            _firstTimeOfDisappearanceUpdate = false;
        }

        public async Task CreateRSquaredHistogram()
        {
            RSquaredHistogramSeries.Clear();

            var min = SingleIons.Min(x => x.RSquared);
            var max = SingleIons.Max(x => x.RSquared);

            int numBins = 50;
            int[] bins = new int[numBins];

            // The interval spreads [min, max] over 50 equal bins. Example: R-squared from 0.9 to
            // 1.0 gives interval 0.002; an ion at 0.95 lands in bin 25, and an ion at exactly 1.0
            // computes index 50, which the clamp below moves into the last bin, 49.
            double interval = (max.Value - min.Value) / numBins;

            foreach (var ion in SingleIons)
            {
                // A null RSquared would make this int cast throw, so every ion needs a value here.
                var index = (int)((ion.RSquared - min) / interval);

                if (index >= numBins)
                {
                    index = numBins - 1;
                }

                bins[index]++;
            }

            var xyCount = new XyDataSeries<double, int>();

            double[] xArray = new double[numBins];
            int[] yArray = new int[numBins];

            for (int i = 0; i < bins.Length; i++)
            {
                // Each bar sits at its bin's upper edge: with min 0.9 and interval 0.002, bin 0 is
                // drawn at 0.902 and bin 49 at 1.0.
                xArray[i] = ((i + 1) * interval + min.Value);
                yArray[i] = bins[i];
            }
            xyCount.Append(xArray, yArray);

            // Kept in a field so RSquaredHistgramThreshold can later change its threshold and
            // recolor this series.
            _rSqauredPaletteProvider = new ThresholdPaletteProvider(_includeColor);

            RSquaredHistogramSeries.Add(new ColumnRenderableSeriesViewModel { DataSeries = xyCount, DataPointWidth = .99, PaletteProvider = _rSqauredPaletteProvider });
        }

        public async Task CreateTimeOfDisappearanceHistogramSeries()
        {
            TimeOfDisappearanceHistogramSeries.Clear();

            // This range starts at 0 rather than at the data minimum. Example: a largest
            // TimeOfDeath of 100 gives interval 2; an ion at 7 goes to bin 3, drawn at 8, and an
            // ion at 100 computes 50 and is clamped to 49.
            var min = 0;
            var max = SingleIons.Max(x => x.TimeOfDeath);

            int numBins = 50;
            int[] bins = new int[numBins];

            double interval = (max.Value - min) / numBins;

            foreach (var ion in SingleIons)
            {
                var index = (int)((ion.TimeOfDeath - min) / interval);

                if (index >= numBins)
                {
                    index = numBins - 1;
                }

                bins[index]++;
            }

            var xyCount = new XyDataSeries<double, int>();

            double[] xArray = new double[numBins];
            int[] yArray = new int[numBins];

            for (int i = 0; i < bins.Length; i++)
            {
                xArray[i] = ((i + 1) * interval + min);
                yArray[i] = bins[i];
            }
            xyCount.Append(xArray, yArray);

            _timeOfDisappearancePaletteProvider = new ThresholdPaletteProvider(_includeColor);

            TimeOfDisappearanceHistogramSeries.Add(new ColumnRenderableSeriesViewModel { DataSeries = xyCount, DataPointWidth = .99, PaletteProvider = _timeOfDisappearancePaletteProvider });
        }

        /// <summary>
        /// Called by GenerateCharts and by both threshold setters without being awaited, so every
        /// failure of a build, the unknown-parameters case included, ends here as a message box.
        /// </summary>
        private async void GenerateSpectrum()
        {
            try
            {
                await CreateSpectrumRenderableSeries();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async Task CreateSpectrumRenderableSeries()
        {
            // Captures this build's number before any await; a later call, such as one from a
            // threshold change while this build runs, increments the counter and makes this build
            // stale.
            var buildVersion = ++_spectrumBuildVersion;
            IsSpectrumBusy = true;
            SpectrumBusyMessage = "Generating Spectrum...";

            // Cleared at once on the calling thread, so the chart stays empty until the latest
            // build finishes and adds its series.
            SpectrumRenderableSeries.Clear();


            // Created here and filled inside the task, but attached to the chart only after the
            // await, and only by the latest build.
            var spectralData = new XyDataSeries<double, double>();


            // Everything in this lambda runs on a thread-pool thread, including the filter, which
            // reads the threshold properties at the time the task runs.
            var buildTask = Task.Run(() =>
            {
                var maxCharge = App.GetMaximumPossibleCharge();


                IChargeData data;
                // An empty path or the default calibration name selects data built from the
                // default coefficient and maxCharge; any other path is loaded as an empirical
                // calibration file, and charges missing from it up to maxCharge are filled by
                // Gaussian interpolation.
                if (string.IsNullOrEmpty(InputCalibrationFile) || InputCalibrationFile == UtilityService.DefaultCalibrationFileName)
                {
                    data = AutocalibrationChargeData.FromCalibrationCoefficientFixedRatio(UtilityService.GetDefaultCoefficient(), maxCharge, 25);
                }
                else
                {
                    data = EmpiricalChargeData.CreateFromCalibrationFile(InputCalibrationFile);

                    data = GaussianInterpolatedChargeData.InterpolateMissingCharges(data, maxCharge);
                }


                // This token source is never cancelled in this method, so each Assign call runs to
                // completion.
                var cancellationTokenSource = new CancellationTokenSource();
                IChargeAssignedIon[] assignedIons = null;
                // Only ions that pass both thresholds are given to the charge assigner.
                var filtered = FilterSingleIons(SingleIons);

                ParallelOptions parallelOptions = new ParallelOptions();
                parallelOptions.MaxDegreeOfParallelism = Environment.ProcessorCount - 1;

                // Pattern matching on the runtime type selects the pairing: original parameters
                // use OriginalChargeAssigner with a MultiSampleChargeFinder, and single-ion
                // parameters use SingleIonChargeAssigner with a BayesianChargeFinder.
                if (ChargeAssignerParameters is Welveza.I2MS.ChargeAssignment.OriginalChargeAssigner.Parameters originalParameters)
                {
                    var chargeFinder = new MultiSampleChargeFinder(data);
                    IChargeAssigner chargeAssigner = new OriginalChargeAssigner(originalParameters, chargeFinder, null);

                    if (chargeAssigner.Assign(filtered, null, cancellationTokenSource.Token) != null)
                    {
                        assignedIons = chargeAssigner.Assign(filtered, null, cancellationTokenSource.Token).ToArray();
                    }

                }
                else if (ChargeAssignerParameters is Welveza.I2MS.ChargeAssignment.SingleIonChargeAssigner.Parameters singleIonParameters)
                {
                    var chargeFinder = new BayesianChargeFinder(data);
                    IChargeAssigner chargeAssigner = new SingleIonChargeAssigner(chargeFinder);

                    if (chargeAssigner.Assign(filtered, null, cancellationTokenSource.Token) != null)
                    {
                        assignedIons = chargeAssigner.Assign(filtered, null, cancellationTokenSource.Token).ToArray();
                    }
                }
                else
                {
                    // Thrown inside Task.Run, so it surfaces at the await, which clears
                    // IsSpectrumBusy for the latest build; GenerateSpectrum shows the message.
                    throw new Exception("Couldn't find parameters for charge assignment.");
                }

                // Builds the spectrum from the assigned ions and copies its m/z and intensity
                // arrays into spectralData.
                var spectrum = SpectrumUtility.CreateSpectrum<IChargeAssignedIon>(assignedIons, false, 1);

                spectralData.Append(spectrum.GetMz(), spectrum.GetIntensity());
            });

            try
            {
                await buildTask;
            }
            catch
            {
                if (buildVersion == _spectrumBuildVersion)
                {
                    IsSpectrumBusy = false;
                }
                throw;
            }

            // A superseded build drops its result and leaves IsSpectrumBusy alone, since the newer
            // build still owns that flag.
            if (buildVersion != _spectrumBuildVersion)
            {
                return;
            }

            SpectrumRenderableSeries.Add(new LineRenderableSeriesViewModel
            {
                DataSeries = spectralData,
                Stroke = Colors.Black
            });

            // Only the latest build reaches this line, so the busy flag clears only when the
            // newest spectrum is shown.
            IsSpectrumBusy = false;
        }

        /// <summary>
        /// Keeps ions whose R-squared and time of disappearance are both at or above their
        /// thresholds; a null value compares false and drops the ion. Example: thresholds 0.996 and
        /// 1 keep an ion with 0.998 and 3 but drop one with 0.998 and 0.5.
        /// </summary>
        private ISingleIon[] FilterSingleIons(ISingleIon[] singleIons)
        {
            var filtered = new System.Collections.Generic.List<ISingleIon>();

            foreach (var ion in singleIons)
            {
                var isInRSquared = ion.RSquared >= RSquaredHistgramThreshold;
                var isInTimeOfDisappearance = ion.TimeOfDeath >= TimeOfDisappearanceThreshold;

                if (isInRSquared && isInTimeOfDisappearance)
                {
                    filtered.Add(ion);
                }
            }
            return filtered.ToArray();
        }
        public ObservableCollection<IRenderableSeriesViewModel> SpectrumRenderableSeries
        {
            get
            {
                return _spectrumRenderableSeries;
            }
            set
            {
                if (_spectrumRenderableSeries == value)
                {
                    return;
                }

                _spectrumRenderableSeries = value;
                OnPropertyChanged(SpectrumRenderableSeriesPropertyName);
            }
        }

        public IViewportManager SpectrumViewportManager
        {
            get
            {
                return _spectrumViewportManager;
            }
            set
            {
                if (_spectrumViewportManager == value)
                {
                    return;
                }

                _spectrumViewportManager = value;
                OnPropertyChanged(SpectrumViewportManagerPropertyName);
            }
        }

        public IRange VisibleRangeY
        {
            get
            {
                return _VisibleRangeY;
            }
            set
            {
                if (_VisibleRangeY == value)
                {
                    return;
                }

                _VisibleRangeY = value;
                OnPropertyChanged(VisibleRangeYPropertyName);
            }
        }

        public SpectralChartViewModel SpectrumChartViewModel
        {
            get
            {
                return _SpectrumChartViewModel;
            }
            set
            {
                if (_SpectrumChartViewModel == value)
                {
                    return;
                }

                _SpectrumChartViewModel = value;
                OnPropertyChanged(SpectrumChartViewModelPropertyName);
            }
        }

        public ObservableCollection<IRenderableSeriesViewModel> TimeOfDisappearanceHistogramSeries
        {
            get
            {
                return _timeOfDisappearanceHistogramSeries;
            }
            set
            {
                if (_timeOfDisappearanceHistogramSeries == value)
                {
                    return;
                }

                _timeOfDisappearanceHistogramSeries = value;
                OnPropertyChanged(TimeOfDisappearanceHistogramSeriesPropertyName);
            }
        }

        public IViewportManager TimeOfDisappearanceHistogramViewportManager
        {
            get
            {
                return _timeOfDisappearanceHistogramViewportManager;
            }
            set
            {
                if (_timeOfDisappearanceHistogramViewportManager == value)
                {
                    return;
                }

                _timeOfDisappearanceHistogramViewportManager = value;
                OnPropertyChanged(TimeOfDisappearanceHistogramViewportManagerPropertyName);
            }
        }

        public ObservableCollection<IRenderableSeriesViewModel> RSquaredHistogramSeries
        {
            get
            {
                return _rSquaredHistogramSeries;
            }
            set
            {
                if (_rSquaredHistogramSeries == value)
                {
                    return;
                }

                _rSquaredHistogramSeries = value;
                OnPropertyChanged(RSquaredHistogramSeriesSeriesPropertyName);
            }
        }

        public IViewportManager RSquaredHistogramViewportManager
        {
            get
            {
                return _rSquaredHistogramViewportManager;
            }
            set
            {
                if (_rSquaredHistogramViewportManager == value)
                {
                    return;
                }

                _rSquaredHistogramViewportManager = value;
                OnPropertyChanged(RSquaredHistogramViewportManagerPropertyName);
            }
        }

        /// <summary>
        /// Returns the same provider object that CreateRSquaredHistogram attached to the series; it
        /// is null until that method has run.
        /// </summary>
        public IPaletteProvider RSqauredPaletteProvide
        {
            get
            {
                return _rSqauredPaletteProvider;
            }
        }

        public IPaletteProvider TimeOfDisappearancePaletteProvider
        {
            get
            {
                return _timeOfDisappearancePaletteProvider;
            }
        }

        /// <summary>
        /// Must not be set before CreateTimeOfDisappearanceHistogramSeries has run, because the
        /// setter writes to the palette provider field, which is null until then.
        /// </summary>
        public double TimeOfDisappearanceThreshold
        {
            get
            {
                return _timeOfDisappearanceThreshold;
            }
            set
            {
                _timeOfDisappearanceThreshold = value;
                _timeOfDisappearancePaletteProvider.Threshold = value;
                // Redraws the histogram surface with RangeMode.None, so the new colors appear
                // without changing the visible ranges.
                TimeOfDisappearanceHistogramViewportManager.InvalidateParentSurface(RangeMode.None);
                OnPropertyChanged("TimeOfDisappearanceThreshold");

                // Each change after the first starts a new spectrum build; quick successive
                // changes start overlapping builds, and the version counter keeps only the last
                // one.
                if (!_firstTimeOfDisappearanceUpdate)
                {
                    GenerateSpectrum();
                }
            }
        }

        /// <summary>
        /// Follows the same rules as TimeOfDisappearanceThreshold: the palette provider must
        /// already exist, and after the first update each change starts a spectrum build, here
        /// before the redraw and the notification.
        /// </summary>
        public double RSquaredHistgramThreshold
        {
            get
            {
                return _rSquaredHistgramThreshold;
            }
            set
            {
                _rSquaredHistgramThreshold = value;
                _rSqauredPaletteProvider.Threshold = value;

                if (!_firstRSquaredUpdate)
                {
                    GenerateSpectrum();
                }

                RSquaredHistogramViewportManager.InvalidateParentSurface(RangeMode.None);
                OnPropertyChanged("RSquaredHistgramThreshold");
            }
        }

        public bool IsSpectrumBusy
        {
            get
            {
                return _isSpectrumBusy;
            }
            set
            {
                if (_isSpectrumBusy == value)
                {
                    return;
                }

                _isSpectrumBusy = value;
                OnPropertyChanged(IsSpectrumBusyPropertyName);
            }
        }

        public string SpectrumBusyMessage
        {
            get
            {
                return _spectrumBusyMessage;
            }
            set
            {
                if (_spectrumBusyMessage == value)
                {
                    return;
                }

                _spectrumBusyMessage = value;
                OnPropertyChanged(SpectrumBusyMessagePropertyName);
            }
        }

        #endregion
    }

    public class HistorgramBin
    {
        public double Start { get; set; }

        public double End { get; set; }
    }
}
