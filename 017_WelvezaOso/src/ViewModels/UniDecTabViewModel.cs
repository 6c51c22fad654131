/*
 * Runs an external UniDec deconvolution on ions received by message, then shows the result as an
 * m/z-by-charge heatmap and a summed mass spectrum. When an IonsResetMessage arrives,
 * IonsResetHandler turns each ion's Slope into a charge by dividing by CalibrationCoefficient. It
 * bins the counts into a normalised grid in a temp input file, writes a matching config file,
 * launches UniDec.exe and reads the "_decon.txt" output back in the same m/z-major, charge-minor
 * order. LoadOutput fills HeatmapDataSeries and projects each charge row onto 10-unit mass bins
 * for SpectrumChartViewModel. PrepareForDataMessage clears both displays, and the coefficient
 * comes from the latest CalibrationResetMessage.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using Welveza.Oso.Messages;
using Serilog;
using SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.SpectralViewing;
using TopDown.SpectralViewing.ViewModels;
using TopDown.Tools;

namespace Welveza.Oso.ViewModels;

public class UniDecTabViewModel : ChildViewModelBase
{
    /// <summary>
    /// Id handed back by SpectrumUtility.AddOrUpdateSpectrum and passed into it on the next load;
    /// PrepareForData resets it to null.
    /// </summary>
    private Guid? spectrumId;
    /// <summary>
    /// Passes a null main view model and registers for no messages, so an instance built this way
    /// never receives data.
    /// </summary>
    public UniDecTabViewModel() : base(null, "Test UniDec", "") { }
    public UniDecTabViewModel(MainViewModel mainViewModel, string tabName, string imageSource) :
        base(mainViewModel, tabName, imageSource)
    {
        Messenger.Default.Register<PrepareForDataMessage>(this, PrepareForData);
        Messenger.Default.Register<CalibrationResetMessage>(this, CalibrationResetHandler);
        Messenger.Default.Register<IonsResetMessage>(this, IonsResetHandler);
        InitializeCommands();
    }
    private void InitializeCommands()
    { }

    #region Public Properties

    public const string SpectrumChartViewModelPropertyName = "SpectrumChartViewModel";
    private SpectralChartViewModel _spectrumChartViewModel = null;
    /// <summary>
    /// Like the other notifying properties here, the setter returns early on an equal value, so
    /// bindings see no redundant PropertyChanged.
    /// </summary>
    public SpectralChartViewModel SpectrumChartViewModel
    {

        get { return _spectrumChartViewModel; }

        set
        {
            if (_spectrumChartViewModel == value) { return; }

            _spectrumChartViewModel = value;
            RaisePropertyChanged(SpectrumChartViewModelPropertyName);
        }
    }

    public const string HeatmapDataSeriesPropertyName = "HeatmapDataSeries";

    /// <summary>
    /// Z values are laid out [charge, m/z]; LoadOutput builds it with x starting at minMz and y
    /// starting at minCharge, both with step 1.
    /// </summary>
    private UniformHeatmapDataSeries<double, double, double> _heatmapDataSeries = null;

    public UniformHeatmapDataSeries<double, double, double> HeatmapDataSeries
    {

        get { return _heatmapDataSeries; }

        set
        {
            if (_heatmapDataSeries == value) { return; }

            _heatmapDataSeries = value;
            RaisePropertyChanged(HeatmapDataSeriesPropertyName);
        }
    }

    public const string HeatmapViewportManagerPropertyName = "HeatmapViewportManager";

    private IViewportManager _heatmapViewportManager = null;

    public IViewportManager HeatmapViewportManager
    {

        get { return _heatmapViewportManager; }

        set
        {
            if (_heatmapViewportManager == value) { return; }

            _heatmapViewportManager = value;
            RaisePropertyChanged(HeatmapViewportManagerPropertyName);
        }
    }

    public const string HeatmapColorPalettePropertyName = "HeatmapColorPalette";

    private HeatmapColorPalette _heatmapColorPalette = null;

    public HeatmapColorPalette HeatmapColorPalette
    {
        get { return _heatmapColorPalette; }
        set
        {
            if (_heatmapColorPalette == value) { return; }
            _heatmapColorPalette = value;
            RaisePropertyChanged(HeatmapColorPalettePropertyName);
        }
    }

    public const string LogTextPropertyName = nameof(LogText);
    /// <summary>
    /// Built up line by line by Log and emptied at the start of each run that gets past the busy
    /// check.
    /// </summary>
    private string _logText;
    public string LogText
    {
        get { return _logText; }
        set
        {
            if (_logText == value) { return; }

            _logText = value;
            RaisePropertyChanged(LogTextPropertyName);
        }
    }

    public const string IsBusyPropertyName = nameof(IsBusy);
    /// <summary>
    /// True for the whole run; IonsResetHandler returns early while it is set, so a message
    /// arriving mid-run starts no second run.
    /// </summary>
    private bool _IsBusy = false;
    public bool IsBusy
    {
        get { return _IsBusy; }

        set
        {
            if (_IsBusy == value) { return; }
            _IsBusy = value;
            RaisePropertyChanged(IsBusyPropertyName);
        }
    }

    private bool _IsRunning = default;
    public bool IsRunning
    {
        get => _IsRunning;
        set => Set(ref _IsRunning, value);
    }

    /// <summary>
    /// Divisor that turns an ion's Slope into a charge; it is also written to the config as CDslope
    /// and selects subtype.
    /// </summary>
    private double _CalibrationCoefficient = default;
    public double CalibrationCoefficient
    {
        get => _CalibrationCoefficient;
        set => Set(ref _CalibrationCoefficient, value);
    }

    #endregion

    #region Private Properties

    /// <summary>
    /// Gradient precision handed to the heatmap palette.
    /// </summary>
    private int _colorMapPreceision = 100000;

    #endregion

    #region Methods
    /// <summary>
    /// Declared async void because it is a messenger callback; the palette and viewport manager are
    /// created through the dispatcher so they belong to the UI thread.
    /// </summary>
    private async void PrepareForData(PrepareForDataMessage message)
    {
        HeatmapDataSeries = null;
        SpectrumChartViewModel?.Clear();
        spectrumId = default;

        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            HeatmapColorPalette = GetDefaultHeatmapColorPalette();
            HeatmapViewportManager = new DefaultViewportManager();
        });
    }

    private void CalibrationResetHandler(CalibrationResetMessage message)
    {
        // Falls back to 50000 when no coefficient can be derived from the given charge states.
        CalibrationCoefficient = UtilityService.GetCalibrationCoefficient(message.CalibrationChargeStates) ?? 50000;
    }

    private async void IonsResetHandler(IonsResetMessage message)
    {
        // An empty ion set does nothing: no chart, no log reset and no temp files.
        if (message.Ions.Length == 0)
        {
            return;
        }

        // The chart view model is created once, on the UI thread; ??= only assigns when it is
        // still null.
        SpectrumChartViewModel ??= await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            var viewModel = new SpectralChartViewModel()
            {
                RulerEnabled = true,

                ShowLegend = false,
                SelectionEnabled = false,
                StrokeThickness = 1,
                XAxisTitle = (string)Application.Current.Resources["axisTitleMass"],
                YAxisTitle = null,
                NormalizationMode = NormalizationMode.Max
            };

            return viewModel;
        });

        // The axis title is re-read from application resources on every message, even when the
        // chart already exists.
        SpectrumChartViewModel.XAxisTitle = (string)Application.Current.Resources["axisTitleMass"];

        // The busy check comes after chart creation, so a rejected message still leaves a chart in
        // place.
        if (IsBusy) { return; }

        LogText = string.Empty;

        // Deliberately wide starting limits: the first pass in CreateInputFile keeps every ion
        // with m/z ≥ 0 and charge ≥ 1, then returns the tightened observed bounds, which replace
        // these.
        var minMz = 0;
        var maxMz = int.MaxValue;
        var minCharge = 1;
        var maxCharge = int.MaxValue;

        // GetTempFileName creates each file. The second path serves only as a prefix, and UniDec
        // writes prefix + "_decon.txt" and "_fitdat.bin" next to it.
        string inputFilePath = Path.GetTempFileName();
        string outputFilePrefixPath = Path.GetTempFileName();
        string configFilePath = Path.GetTempFileName();

        try
        {
            IsBusy = true;
            Log("Creating input file.");

            (minMz, maxMz, minCharge, maxCharge) = await CreateInputFile(message.Ions, inputFilePath, minMz, maxMz, minCharge, maxCharge, CalibrationCoefficient);

            Log("Creating UniDec config file.");

            // The config must use the same tightened bounds as the input grid, or UniDec's charge
            // and m/z axes would not match the file.
            await WriteConfig(configFilePath, inputFilePath, outputFilePrefixPath, minMz, maxMz, minCharge, maxCharge, CalibrationCoefficient);

            await RunUniDec(configFilePath);


            Log("Loading UniDec result file.");

            // LoadOutput expects exactly one value per grid cell, in the order CreateInputFile
            // wrote them.
            await LoadOutput(outputFilePrefixPath + "_decon.txt", minMz, maxMz, minCharge, maxCharge);

            Log("Finished.");
        }
        catch (Exception ex)
        {
            // Every failure, including the too-many-points error, ends up as text in LogText and
            // is not rethrown.
            Log(ex.ToString());
        }
        finally
        {
            // File.Delete raises no error for a file that does not exist, so cleanup also runs
            // when UniDec produced no output.
            File.Delete(inputFilePath);
            File.Delete(outputFilePrefixPath + "_decon.txt");
            File.Delete(outputFilePrefixPath + "_fitdat.bin");
            File.Delete(configFilePath);

            IsBusy = false;
        }
    }

    /// <summary>
    /// Invariant formatting keeps decimal points as '.' whatever the user's culture. numz is the
    /// inclusive charge count, e.g. startz 5 and endz 24 give numz 20. The mass limits pair the
    /// largest m/z with the largest charge and the smallest with the smallest.
    /// </summary>
    private async Task WriteConfig(string configPath, string inputPath, string outputPath,
        int minMz, int maxMz, int minCharge, int maxCharge, double coefficient)
    {
        #region UniDecParameters

        string parameters =
FormattableString.Invariant($@"version 5.1.0
imflag 0
cdmsflag 1
input {inputPath}
output {outputPath}
numit 100
numz {maxCharge - minCharge + 1}
endz {maxCharge}
startz {minCharge}
zzsig 0.0
psig 0.0
beta 0.0
mzsig 0.85
psfun 0
zpsfun 0
discreteplot 0
massub {ProteomicsUtility.ConvertMzToMass(maxMz, maxCharge, 1.007276466)}
masslb {ProteomicsUtility.ConvertMzToMass(minMz, minCharge, 1.007276466)}
msig 0.0
molig 0.0
massbins 10.0
mtabsig 0.0
minmz {minMz}
maxmz {maxMz}
subbuff 0.0
subtype {(coefficient < 1 ? 0 : 1)}
smooth 0.0
mzbins 1.0
peakwindow 500.0
peakthresh 0.1
peakplotthresh 0.1
plotsep 0.025
intthresh 0.0
reductionpercent 0.0
aggressive 0
rawflag 0
adductmass 1.007276467
nativezub 1000.0
nativezlb -1000.0
poolflag 1
accvol 0.0
peakshapeinflate 1.0
noiseflag 0.0
linflag 2
cmap nipy_spectral
peakcmap rainbow
spectracmap rainbow
publicationmode 1
isotopemode 0
peaknorm 1.0
datanorm 1.0
baselineflag 1.0
orbimode 0.0
integratelb -7.0
integrateub 10.0
filterwidth 20.0
zerolog -12.0
doubledec 0
kernel 
CDslope {coefficient}
CDzbins 1.0
CDres 0.0
csig 0.0
smoothdt 0.0
subbufdt 0.0
");
        #endregion

        await File.WriteAllTextAsync(configPath, parameters);
    }

    /// <summary>
    /// The parameters are captured by the lambda, so the reassignments made inside it are what the
    /// tuple at the end returns after the await.
    /// </summary>
    private async Task<Tuple<int, int, int, int>> CreateInputFile(ReadOnlyMemory<PlotIonInfo> data, string filePath, int minMz, int maxMz,
        int minCharge, int maxCharge, double coefficient)
    {
        await Task.Run(async () =>
        {
            var minObservedMz = double.MaxValue;
            var maxObservedMz = double.MinValue;
            var minObservedCharge = double.MaxValue;
            var maxObservedCharge = double.MinValue;
            var charges = new double[data.Length];

            var bins = 100;
            Gmax2(data, bins);
            for (int i = 0; i < data.Length; i++)
            {
                var id = data.Span[i];
                // First pass: records the observed m/z and charge extremes among values inside the
                // incoming limits.
                if (id.Mz >= minMz)
                {
                    minObservedMz = Math.Min(id.Mz, minObservedMz);
                }
                if (id.Mz <= maxMz)
                {
                    maxObservedMz = Math.Max(id.Mz, maxObservedMz);
                }

                // For example, a slope of 1,000,000 with coefficient 50000 gives charge 20.
                charges[i] = id.Slope / coefficient;
                if (charges[i] >= minCharge)
                {
                    minObservedCharge = Math.Min(charges[i], minObservedCharge);
                }
                if (charges[i] <= maxCharge)
                {
                    maxObservedCharge = Math.Max(charges[i], maxObservedCharge);
                }
            }

            // Truncate the lower bounds and add 1 to the upper ones. Observed m/z 1234.7 to 5678.2
            // gives minMz 1234 and maxMz 5679, so mzCount is 4446.
            minMz = (int)minObservedMz;
            maxMz = (int)maxObservedMz + 1;
            minCharge = (int)minObservedCharge;
            maxCharge = (int)maxObservedCharge + 1;

            var mzCount = maxMz - minMz + 1;
            var chargeCount = maxCharge - minCharge + 1;

            // Caps the grid at one million cells before allocating it.
            if (mzCount * chargeCount > 1000000)
            {
                throw new Exception($"ERROR: Too many points: {mzCount * chargeCount}");
            }

            var input = new double[mzCount, chargeCount];
            var maxCount = 0.0;
            for (int i = 0; i < data.Length; i++)
            {
                var id = data.Span[i];

                // Second pass uses the tightened bounds, so every remaining ion maps inside the
                // grid.
                if (id.Mz < minMz
                    || id.Mz > maxMz)
                {
                    continue;
                }

                var charge = id.Slope / coefficient;

                if (charge < minCharge
                    || charge > maxCharge)
                {
                    continue;
                }

                // Rounds to the nearest integer cell. With minMz 1234, m/z 1234.7 rounds to 1235
                // and lands at index 1; with minCharge 19, charge 19.6 rounds to 20 and also lands
                // at index 1.
                var mzIndex = (int)Math.Round(id.Mz) - (int)minObservedMz;
                var chargeIndex = (int)Math.Round(charge) - minCharge;
                input[mzIndex, chargeIndex]++;
                // The largest cell count becomes the normaliser, so written values run from 0 to
                // 1.
                if (input[mzIndex, chargeIndex] > maxCount)
                {
                    maxCount = input[mzIndex, chargeIndex];
                }
            }

            // Writes every cell, zeros included, m/z outer and charge inner. A count of 3 against
            // a maximum of 6 at m/z 1235, charge 20 is written as "1235 20 0.5".
            using (var writer = new StreamWriter(File.Create(filePath)))
            {
                for (int mzIndex = 0; mzIndex < mzCount; mzIndex++)
                {
                    var mz = (int)minObservedMz + mzIndex;
                    for (int chargeIndex = 0; chargeIndex < chargeCount; chargeIndex++)
                    {
                        await writer.WriteLineAsync(FormattableString.Invariant($"{mz} {chargeIndex + minCharge} {input[mzIndex, chargeIndex] / maxCount}"));
                    }
                }
            }
        });

        return Tuple.Create(minMz, maxMz, minCharge, maxCharge);
    }

    /// <summary>
    /// The executable is resolved under ExternalTools/UniDec in the application base directory. The
    /// config path is quoted so spaces survive.
    /// </summary>
    private async Task RunUniDec(string confFilePath)
    {
        var exeFilePath = Path.Combine(AppContext.BaseDirectory ?? throw new Exception("Couldn't find application base directory."), "ExternalTools", "UniDec", "UniDec.exe");

        var info = new ProcessStartInfo(exeFilePath, $"\"{confFilePath}\"")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true
        };

        await Task.Run(async () =>
        {
            var p = Process.Start(info);
            // If the process failed to start or has already exited, the method returns without
            // reading output or waiting.
            if (p == null || p.HasExited)
            {
                return;
            }

            // Each stdout line is appended to the log; the null sent at end of stream is dropped
            // by Log.
            p.OutputDataReceived += (s, e) => Log(e.Data);
            p.BeginOutputReadLine();

            await p.WaitForExitAsync();
        });
    }

    /// <summary>
    /// Reads mzCount × chargeCount lines, one value each, and stores them transposed as [charge,
    /// m/z] so each heatmap row is one charge. It also records the mass of every cell and the
    /// overall mass range.
    /// </summary>
    private async Task LoadOutput(string filePath, int minMz, int maxMz, int minCharge, int maxCharge)
    {
        var massbins = 10;
        var mzCount = maxMz - minMz + 1;
        var chargeCount = maxCharge - minCharge + 1;

        var minMass = double.MaxValue;
        var maxMass = double.MinValue;

        var (mzHeatmap, massesTemp) = await Task.Run(async () =>
        {
            var mzHeatmap = new double[chargeCount, mzCount];
            var massesTemp = new double[chargeCount, mzCount];

            using (var reader = new StreamReader(File.OpenRead(filePath)))
            {
                var mzCount = maxMz - minMz + 1;
                var chargeCount = maxCharge - minCharge + 1;
                for (int mzIndex = 0; mzIndex < mzCount; mzIndex++)
                {
                    for (int chargeIndex = 0; chargeIndex < chargeCount; chargeIndex++)
                    {

                        var s = await reader.ReadLineAsync();

                        mzHeatmap[chargeIndex, mzIndex] = Convert.ToDouble(s, CultureInfo.InvariantCulture);

                        var mass = ProteomicsUtility.ConvertMzToMass(minMz + mzIndex, minCharge + chargeIndex, 1.007276466);
                        minMass = Math.Min(mass, minMass);
                        maxMass = Math.Max(mass, maxMass);

                        massesTemp[chargeIndex, mzIndex] = mass;
                    }
                }
            }

            return Tuple.Create(mzHeatmap, massesTemp);
        });

        await Application.Current.Dispatcher.BeginInvoke(() =>
        {
            // Created on the UI thread because the series is bound to the chart.
            var series = new UniformHeatmapDataSeries<double, double, double>(mzHeatmap, minMz, 1, minCharge, 1);
            HeatmapDataSeries = series;
        });


        var spectrum = await Task.Run(() =>
        {
            // Pads by three 10-unit bins and snaps to a multiple of 10. Min mass 9873 gives
            // round(984.3)×10 = 9840; max 20118 gives round(2014.8)×10 = 20150. That yields
            // (20150−9840)/10+1 = 1032 bins.
            minMass = Math.Round((minMass - massbins * 3) / massbins) * massbins;
            maxMass = Math.Round((maxMass + massbins * 3) / massbins) * massbins;


            var count = (int)((maxMass - minMass) / massbins + 1);

            var xs = new double[count];
            var ys = new double[count];

            var xIndex = 0;
            for (var x = (int)minMass; x <= maxMass; x += massbins)
            {
                xs[xIndex++] = x;
            }

            // Each charge row adds to every mass bin its masses span, using a linear interpolation
            // between the nearest non-zero points on either side of the bin.
            for (var chargeIndex = 0; chargeIndex < chargeCount; chargeIndex++)
            {
                var mz = 0;
                var idLow = 0;
                // The cast applies before the division, so this is integer division. A first mass
                // of 9873.4 with minMass 9840 gives round(33.4)=33, then 33/10 = bin 3.
                var idHigh = (int)Math.Round(massesTemp[chargeIndex, 0] - minMass) / massbins;
                var idHigh2 = (int)Math.Round(massesTemp[chargeIndex, mzCount - 1] - minMass) / massbins + 1;

                for (int i = idHigh; i <= idHigh2; i++)
                {
                    var x = xs[i];
                    // Advances to the first point at or above the bin's mass, remembering the last
                    // positive-intensity point passed as the lower neighbour.
                    while (mz < mzCount && massesTemp[chargeIndex, mz] < x)
                    {
                        if (mzHeatmap[chargeIndex, mz] > 0)
                        {
                            idLow = mz;
                        }

                        mz++;
                    }
                    if (mz >= mzCount)
                    {
                        break;
                    }

                    // When the remembered lower point has no intensity, this row adds nothing to
                    // the bin.
                    if (mzHeatmap[chargeIndex, idLow] <= 0)
                    {
                        continue;
                    }

                    // Searches forward from the current point for the next positive intensity to
                    // serve as the upper neighbour.
                    var idHigh3 = mz;
                    while (idHigh3 < mzCount && mzHeatmap[chargeIndex, idHigh3] <= 0)
                    {
                        idHigh3++;
                    }

                    if (idHigh3 >= mzCount)
                    {
                        break;
                    }

                    var intensity = MathUtility.LinearInterpolationToFindY(x, massesTemp[chargeIndex, idLow],
                            mzHeatmap[chargeIndex, idLow], massesTemp[chargeIndex, idHigh3],
                            mzHeatmap[chargeIndex, idHigh3]);

                    // A NaN interpolation result is not added.
                    if (!(double.IsNaN(intensity)))
                    {
                        ys[i] += intensity;
                    }
                }
            }

            // In kilodalton mode only the x values are scaled; bin positions and widths are
            // unchanged.
            if (UtilityService.Service.DisplayKilodaltons)
            {
                for (var i = 0; i < xs.Length; i++)
                {
                    xs[i] /= 1000;
                }
            }

            IProfileSpectrum spectrum = new ProfileSpectrum(xs, ys);
            // Leading and trailing zeros are trimmed only when there is more than one point.
            if (spectrum.Length > 1)
            {
                spectrum = spectrum.TrimZeros();
            }

            return spectrum;
        });

        // Runs on the UI thread and stores the returned id for the next update.
        await Application.Current.Dispatcher.BeginInvoke(async () =>
            spectrumId = await SpectrumUtility.AddOrUpdateSpectrum(spectrumId, SpectrumChartViewModel, spectrum));
    }
    #endregion

    #region Private Helpers

    private void Log(string message)
    {
        // Null messages, such as the end-of-stream event from the process, are skipped.
        if (message != null)
        {
            LogText += message + Environment.NewLine;
        }
    }

    private HeatmapColorPalette GetDefaultHeatmapColorPalette()
    {
        // Maps 0 to transparent so empty cells show nothing; the first visible color starts just
        // above zero at 0.01118.
        return new HeatmapColorPalette
        {
            Minimum = 0,
            Maximum = 1,
            Precision = _colorMapPreceision,
            GradientStops =
                            {
                                new GradientStop(Colors.Transparent, 0),
                                new GradientStop(MainViewModel.DefaultColorScheme0, 0.01118),
                                new GradientStop(MainViewModel.DefaultColorScheme25, 0.25),
                                new GradientStop(MainViewModel.DefaultColorScheme50, 0.5),
                                new GradientStop(MainViewModel.DefaultColorScheme75, 0.75),
                                new GradientStop(MainViewModel.DefaultColorScheme100, 1)
                            }
        };
    }

    /// <summary>
    /// Estimates a slope position from the ions. It sorts them by slope, drops everything from the
    /// first slope at or above twice the median, and builds a 100-bin histogram of the rest. It
    /// then smooths the histogram with a Gaussian kernel and returns the centre of the bin with the
    /// largest second derivative at or after the raw histogram's peak.
    /// </summary>
    private double Gmax2(ReadOnlyMemory<PlotIonInfo> ions, int bins)
    {
        var obs = ions.ToArray();

        // An empty ion set returns 0 before any indexing.
        if (ions.Length == 0)
        {
            return 0;
        }

        Array.Sort<PlotIonInfo>(obs, (x, y) => x.Slope.CompareTo(y.Slope));
        var median = obs.Length % 2 == 0 ? (obs[obs.Length / 2].Slope + obs[obs.Length / 2 - 1].Slope) / 2 : obs[obs.Length / 2].Slope;
        var cutoffIndex = obs.Length / 2;
        // Scanning starts at the middle, since the median itself is below the 2× cutoff whenever
        // it is positive.
        for (; cutoffIndex < obs.Length; cutoffIndex++)
        {
            if (obs[cutoffIndex].Slope >= median * 2)
            {
                break;
            }
        }

        var smallerThanCutoff = obs.AsSpan()[..cutoffIndex];
        float[] nonGaussianHist = new float[bins];
        var binSize = (smallerThanCutoff[^1].Slope - smallerThanCutoff[0].Slope) / bins;
        int count = 0;
        double cutoff = smallerThanCutoff[0].Slope + binSize;
        for (int i = 0; i < smallerThanCutoff.Length; i++)
        {
            // An ion past the current bin edge advances the histogram by one bin, and the last bin
            // absorbs anything beyond it.
            if (smallerThanCutoff[i].Slope > cutoff && count != nonGaussianHist.Length - 1)
            {
                count++;
                cutoff += binSize;
            }
            nonGaussianHist[count]++;
        }

        var normalDistribution = new Normal(0.0, 1.0);

        var gausWidth = 4;
        double[] gausHist = new double[bins];

        // Standard normal densities at distances 0 to 4, used as kernel weights.
        var pdf = new double[gausWidth + 1];
        for (var i = 0; i < pdf.Length; i++)
        {
            pdf[i] = normalDistribution.Density(i);
        }

        for (var i = 0; i < bins; i++)
        {
            // Offsets run from −4 to +3. Indices falling off either end are mirrored back: j=−2
            // reads bin 1, and j=bins reads bin bins−1.
            for (var j = i - gausWidth; j < i + gausWidth; j++)
            {
                if (j < 0)
                {
                    gausHist[i] += pdf[i - j] * nonGaussianHist[-j - 1];
                }
                else if (j >= bins)
                {
                    gausHist[i] += pdf[j - i] * nonGaussianHist[bins + bins - j - 1];
                }
                else
                {
                    gausHist[i] += pdf[Math.Abs(i - j)] * nonGaussianHist[j];
                }
            }
        }

        for (var i = 0; i < gausHist.Length; i++)
        {
            gausHist[i] = Math.Round(gausHist[i]);
        }

        var hist_diff = gradient(gausHist);
        var hist_diff2 = gradient(hist_diff);

        var nonGausPeakIndex = MathUtility.IndexOfMax<float>(nonGaussianHist, x => x);
        double[] shif_2nddiff;
        shif_2nddiff = hist_diff2.AsSpan()[nonGausPeakIndex..].ToArray();
        var gausMode = MathUtility.IndexOfMax<double>(shif_2nddiff, x => x);

        // Converts the bin index to a slope at the bin centre. With a lowest slope of 100, a bin
        // size of 2, a peak index of 10 and a mode offset of 3, the result is 100 + 13.5×2 = 127.
        return smallerThanCutoff[0].Slope + (nonGausPeakIndex + gausMode + 0.5) * binSize;

    }

    /// <summary>
    /// Uses one-sided differences at the ends and central differences elsewhere; [1, 4, 9] becomes
    /// [3, 4, 5]. An input of length 0 or 1 is returned as the same array.
    /// </summary>
    private double[] gradient(double[] input)
    {
        if (input.Length <= 1)
        {
            return input;
        }
        var diff = new double[input.Length];
        diff[0] = input[1] - input[0];
        diff[diff.Length - 1] = input[input.Length - 1] - input[input.Length - 2];
        for (int i = 1; i < input.Length - 1; i++)
        {
            diff[i] = (input[i + 1] - input[i - 1]) / 2;
        }

        return diff;
    }
    #endregion
}
