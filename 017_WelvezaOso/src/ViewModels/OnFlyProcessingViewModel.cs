/*
 * Watches a chosen folder for .stori files, turns each file into ions, charge assignments and a
 * spectrum, and streams the results into bound chart series until the run is cancelled, then
 * writes everything to an SQLite output file. RealTime builds the chart series, queues the files
 * already in the folder, and hooks a FileSystemWatcher that queues new, changed or renamed files.
 * It then awaits ProcessQueue, which takes one file at a time, waits until the file can be opened
 * exclusively, and runs RunOneFile on a worker thread. It merges the result into a per-scan table
 * that feeds _ions and _scanCounts, and redraws the chromatogram, autocalibration and spectrum
 * plots. The cancel command sets the token, and WriteOutputFile saves _ions, _scanCounts and the
 * parameter sets before closing the dialog with a true result.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.Database;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.Kernel;
using Welveza.I2MS.SpectrumCreation;
using Welveza.I2MS.Transients;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.SpectralViewing.ViewModels;
using Welveza.Tools;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.Filters;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using SQLite;
using Application = System.Windows.Application;
using Window = System.Windows.Window;

namespace Welveza.Oso.ViewModels;
public partial class OnFlyProcessingViewModel : ObservableObject
{
    /// <summary>
    /// Set up in RealTime. Its event handlers push paths into _queue. The previous instance is
    /// disposed at the start of each RealTime call so that its events stop feeding the queue.
    /// </summary>
    private FileSystemWatcher? _watcher;
    /// <summary>
    /// Hands files from the initial folder scan and from watcher threads to the single consumer
    /// loop in ProcessQueue. Calling CompleteAdding on it ends that loop.
    /// </summary>
    private BlockingCollection<FileInfo>? _queue;
    /// <summary>
    /// Full paths already taken for processing. The watcher can raise several events for one file,
    /// and this set makes later copies of the same path skip processing. Initialize fills it once
    /// and RealTime does not clear it.
    /// </summary>
    private HashSet<string>? _processedFiles;

    private string inputDirectory = string.Empty;
    private string statusMessage = string.Empty;
    private bool cancelOnTheFly;
    /// <summary>
    /// Flat list of ions rebuilt after every file from the per-scan table. Only entries with a
    /// nonzero slope, birth time or death time are kept. RefreshSpectrum and WriteOutputFile read
    /// it.
    /// </summary>
    private List<IChargeAssignedIon> _ions;
    /// <summary>
    /// Per-scan counts keyed by 1-based scan number, replaced after every file by
    /// GenerateScanCounts and written out by LoadScanIonCounts.
    /// </summary>
    private Dictionary<int, ScanCountsInfo> _scanCounts;

    /// <summary>
    /// Default m/z window and charge range. ProcessQueue reads the m/z bounds and mass bounds once
    /// per run, while RunOneFile reads MaximumCharge again for every file.
    /// </summary>
    private double _minimumMz = 400;
    private double _maximumMz = 2000;
    private int _minimumCharge = 5;
    private int _maximumCharge = 100;

    /// <summary>
    /// Default-constructed in Initialize. The transient and spectrum-creator sets configure the
    /// processors built in ProcessQueue, and all three sets are saved as parameter groups by
    /// WriteOutputFile.
    /// </summary>
    private RollingKdeChargeAssigner.Parameters _chargeAssignerPatameters;
    private StoriTransientProcessor.Parameters _transientParameters;
    private RollingKdeMzToMassSpectrumCreator.Parameters _rollingSpectrumCreatorParameters;

    public OnFlyProcessingViewModel()
    {
        Initialize();
        InitializeCommands();
    }

    /// <summary>
    /// Only the constructor calls this, so the cancellation source created here serves every run of
    /// this instance.
    /// </summary>
    private void Initialize()
    {
        _utilityService = App.GetUtilityService();

        // Chart collections the view binds to. RealTime fills the chromatogram and spectrum
        // collections, and UpdateAutoCal fills the autocalibration ones.
        ChromatogramRenderableSeries = [];
        SpectrumRenderableSeries = [];
        SpectrumViewportManager = new DefaultViewportManager();

        AutocalibrationRenderableSeries = [];
        AutocalibrationAnnotations = [];

        _processedFiles = [];
        OriginalQueueProcessingProgress = 0;
        TotalProcessedCount = 0;
        TotalFileCount = 0;
        _ions = [];
        _scanCounts = [];

        _chargeAssignerPatameters = new();
        _transientParameters = new();
        _rollingSpectrumCreatorParameters = new();
        _cancellationTokenSource = new CancellationTokenSource();
    }

    private void InitializeCommands()
    {
        PickInputDirectoryCommand = new RelayCommand(PickInputDirectoryCommandAux);
        CancelOnTheFlyCommand = new RelayCommand(CancelOnTheFlyCommandAux);
    }

    public RelayCommand PickInputDirectoryCommand { get; set; }
    /// <summary>
    /// Runs as an async void command handler. After the folder is confirmed it awaits RealTime, so
    /// the handler stays suspended for the whole processing run. Any exception escaping RealTime is
    /// raised on the captured synchronization context.
    /// </summary>
    private async void PickInputDirectoryCommandAux()
    {
        // Configured as a single-folder picker. Only the chosen path, dialog.FileName, is used.
        CommonOpenFileDialog dialog = new CommonOpenFileDialog
        {
            Title = "My Title",
            IsFolderPicker = true,
            AddToMostRecentlyUsedList = false,
            AllowNonFileSystemItems = false,
            EnsureFileExists = true,
            EnsurePathExists = true,
            EnsureReadOnly = false,
            EnsureValidNames = true,
            Multiselect = false,
            ShowPlacesList = true
        };

        // Dismissing the dialog leaves the folder and any running processing untouched.
        if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
        {
            InputDirectory = dialog.FileName;
            await RealTime();
        }
    }

    public RelayCommand CancelOnTheFlyCommand { get; set; }
    /// <summary>
    /// Sets the token and then writes the output right away from the current _ions and _scanCounts.
    /// It does not wait for ProcessQueue; that loop notices the token at its next check.
    /// </summary>
    private void CancelOnTheFlyCommandAux()
    {
        _cancellationTokenSource.Cancel();
        WriteOutputFile();
    }

    /// <summary>
    /// Starts one processing run. It resets the chromatogram, replaces the watcher and queue, seeds
    /// the queue with the folder's existing .stori files, and awaits ProcessQueue. The method
    /// returns only when that loop exits.
    /// </summary>
    public async Task RealTime()
    {    
        // Only the chromatogram series are cleared here. Each call appends another line to
        // SpectrumRenderableSeries, and RefreshSpectrum draws into the first entry of that
        // collection.
        ChromatogramRenderableSeries.Clear(); // Bottom Graph
        _ions.Clear();

        // Disposing the old watcher stops it queuing files. Completing the old queue makes a
        // previous ProcessQueue loop exit at its next check, and makes a Take that is already
        // blocked throw InvalidOperationException, which that loop catches.
        _watcher?.Dispose();
        if (_queue != null)
        {
            _queue.CompleteAdding();
        }

        // Spectrum line that UpdateSpectrum rewrites after each file.
        var rawIonSeries = new XyDataSeries<double, double>();
        SpectrumRenderableSeries.Add(new LineRenderableSeriesViewModel
        {
            DataSeries = rawIonSeries,
            Stroke = Colors.Black
        });

        // One point per processed file, taken from ProcessingInfo.Preprocessed, Processed and
        // ChargeAssigned. The x value is the processing order.
        var rawCounts = new XyDataSeries<int, double> { SeriesName = "Raw Ions" };
        var processedCounts = new XyDataSeries<int, double> { SeriesName = "Processed Ions" };
        var chargeAssignedCounts = new XyDataSeries<int, double> { SeriesName = "Charged Assigned Ions" };
        // Each count series and its trend line share one colour.
        var redColor = (Color)ColorConverter.ConvertFromString("#8434ba");
        var greenColor = (Color)ColorConverter.ConvertFromString("#36bfa1");
        var blueColor = (Color)ColorConverter.ConvertFromString("#0576BA");

        // Trend lines that UpdateChromatogram rewrites in full after every file from a 5-point
        // moving average of the matching count series.
        var rawIonsTrendData = new XyDataSeries<int, double> { SeriesName = "Raw Ions Trend" };
        var processedIonsTrendData = new XyDataSeries<int, double> { SeriesName = "Processed Ions Trend" };
        var chargedAssignedIonsTrendData = new XyDataSeries<int, double> { SeriesName = "Charged Assigned Ions Trend" };

        // Three scatter series come first, then three trend lines. UpdateChromatogram receives the
        // data series directly, so this order matters only for drawing.
        ChromatogramRenderableSeries.Add(new XyScatterRenderableSeriesViewModel
        {
            DataSeries = rawCounts,
            PointMarker = new EllipsePointMarker
            {
                Height = 5,
                Width = 5,
                Opacity = 1,
                Fill = redColor,
                Stroke = redColor,
            },
            Stroke = redColor
        });

        ChromatogramRenderableSeries.Add(new XyScatterRenderableSeriesViewModel
        {
            DataSeries = processedCounts,
            PointMarker = new EllipsePointMarker
            {
                Height = 5,
                Width = 5,
                Opacity = 1,
                Fill = greenColor,
                Stroke = greenColor,
            },
            Stroke = greenColor
        });

        ChromatogramRenderableSeries.Add(new XyScatterRenderableSeriesViewModel
        {
            DataSeries = chargeAssignedCounts,
            PointMarker = new EllipsePointMarker
            {
                Height = 5,
                Width = 5,
                Opacity = 1,
                Fill = blueColor,
                Stroke = blueColor,
            },
            Stroke = blueColor
        });

        ChromatogramRenderableSeries.Add(new LineRenderableSeriesViewModel
        {
            StrokeThickness = 1,
            AntiAliasing = true,
            DataSeries = rawIonsTrendData,
            Stroke = redColor
        });

        ChromatogramRenderableSeries.Add(new LineRenderableSeriesViewModel
        {
            StrokeThickness = 1,
            AntiAliasing = true,
            DataSeries = processedIonsTrendData,
            Stroke = greenColor
        });

        ChromatogramRenderableSeries.Add(new LineRenderableSeriesViewModel
        {
            StrokeThickness = 1,
            AntiAliasing = true,
            DataSeries = chargedAssignedIonsTrendData,
            Stroke = blueColor
        });

        // Fresh queue for this run. ProcessQueue keeps its own reference to it.
        _queue = new BlockingCollection<FileInfo>();

        DirectoryInfo dir = new DirectoryInfo(InputDirectory);
        // The output file goes into the watched folder. Its .dmt extension keeps the *.stori
        // watcher from picking it up. The hh format is a 12-hour clock with no AM or PM, so
        // 14:05:09 and 02:05:09 both give a time part of 02-05-09.
        _outputDatabasePath = Path.Combine(dir.FullName, $"output_{DateTime.Now:yyyy-MM-dd-hh-mm-ss}.dmt");

        // Pick up any existing files
        foreach (var file in dir.GetFiles("*.stori"))
        {
            // Existing files are queued in the order GetFiles returns them.
            _queue.Add(file);
        }
        OriginalQueueProcessingProgress = 0.0;
        // Snapshot of the backlog size. ProcessQueue uses it for the progress fraction and as the
        // point where TotalFileCount starts counting newly arriving files.
        OriginalQueueSize = _queue.Count;
        TotalFileCount = _queue.Count;
        OriginalStroiFilesRemaining = _queue.Count;

        // Watch for new files
        _watcher = new FileSystemWatcher(InputDirectory, "*.stori")
        {
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess,
            EnableRaisingEvents = true
        };
        // These handlers run on thread-pool threads. BlockingCollection.Add is safe to call from
        // them. Reading _queue when the event fires sends files to whichever queue is current at
        // that moment.
        _watcher.Changed += (_, e) =>
        {
            _queue?.Add(new FileInfo(e.FullPath));
        };
        _watcher.Created += (_, e) =>
        {
            _queue?.Add(new FileInfo(e.FullPath));
        };
        _watcher.Renamed += (_, e) =>
        {
            _queue?.Add(new FileInfo(e.FullPath));
        };

        // Shows the backlog progress view while the initial files are processed. ProcessQueue
        // hides it once the backlog is done.
        ShowProcessingMessage = false;
        ShowOriginalQueueProcessing = true;

        // Awaits until the loop ends through cancellation or through a later RealTime completing
        // this run's queue.
        await ProcessQueue(rawIonSeries, rawCounts, processedCounts, chargeAssignedCounts, 
                            rawIonsTrendData, processedIonsTrendData, chargedAssignedIonsTrendData);
        ShowOriginalQueueProcessing = false;
        ShowProcessingMessage = true;
    }

    /// <summary>
    /// Finds every open window whose DataContext is this view model. WPF throws
    /// InvalidOperationException when DialogResult is set on a window that was not shown with
    /// ShowDialog.
    /// </summary>
    private void CloseWindow()
    {
        foreach (Window window in Application.Current.Windows)
        {
            if (window.DataContext == this)
            {
                // A true result closes the dialog and tells MainViewModel to open the written file.
                window.DialogResult = true;
            }
        }
    }

    /// <summary>
    /// Consumer loop for one run. The processors are built once, so state such as the
    /// autocalibration ions and the rolling assigner and spectrum creator builds up across files.
    /// Each file is awaited before the next one is taken, so no two RunOneFile calls share these
    /// objects at the same time.
    /// </summary>
    private async Task ProcessQueue(
        XyDataSeries<double, double> spectralData,
        XyDataSeries<int, double> preprocessedChartData,
        XyDataSeries<int, double> processedChartData,
        XyDataSeries<int, double> chargeAssignedChartData,
        XyDataSeries<int, double> preprocessedChartDataTrend,
        XyDataSeries<int, double> processedChartDataTrend,
        XyDataSeries<int, double> chargeAssignedChartDataTrend)
    {
        // Caps the parallel work inside transient processing, charge assignment and spectrum
        // creation for every file of the run.
        var po = new ParallelOptions { MaxDegreeOfParallelism = 7 };

        var minimumMz = MinimumMz;
        var maximumMz = MaximumMz;
        // Widest mass range the window allows: the lowest m/z at the lowest charge and the highest
        // m/z at the highest charge. With the defaults this pairs 400 with charge 5 and 2000 with
        // charge 100.
        var minimumMass = ProteomicsUtility.ConvertMzToMass(MinimumMz, MinimumCharge, 1.007276466);
        var maximumMass = ProteomicsUtility.ConvertMzToMass(MaximumMz, MaximumCharge, 1.007276466);
        // One kernel factory is shared by the charge assigner and the spectrum creator.
        var kernelFactory = new NormalDistributionFactory(SpectrumUtility.GetBandwidthCalculator(1.0));

        // Include filter: the reader keeps only peaks whose m/z falls in the window.
        var mzFilter = new MzFilter
        {
            IsIncludeFilter = true,
            Ranges = new List<Range> { new Range(minimumMz, maximumMz) }
        };
        var reader = new StoriBytesReader(mzFilter);

        // The matrix depends only on the transient parameters, so it is built once and reused for
        // every file.
        var heavisideMatrix = StoriTransientProcessor.BuildMatrix(_transientParameters);
        var transientProcessor = new StoriTransientProcessor(_transientParameters, heavisideMatrix);
        // This single instance receives every file's ions through AppendIons, so each GetScores
        // call covers everything appended so far in the run.
        var autocalibration = new RollingAutocalibration(UtilityService.GetDefaultCoefficient());

        // Built with default parameters rather than _chargeAssignerPatameters. RunOneFile replaces
        // its ChargeFinder before each append.
        var assigner = RollingKdeChargeAssigner.Create(new RollingKdeChargeAssigner.Parameters(), kernelFactory, minimumMz, maximumMz, po);

        INoiseCalculator? noiseCalculator =  null;

        var creator = RollingKdeMzToMassSpectrumCreator.Create(_rollingSpectrumCreatorParameters, kernelFactory, minimumMass, maximumMass, MinimumCharge, MaximumCharge, po, noiseCalculator);

        // Per-scan table. Index scan number minus 1 holds an array indexed by ion number minus 1,
        // plus a retention value. Scans not yet seen hold (null, null).
        var scanIonNumber = new List<Tuple<IChargeAssignedIon[]?, double?>>();

        // Every file is tagged with group 1, which matches the group written by LoadScanIonCounts.
        var storiGroupId = 1;
        // Local copy so this loop keeps following its own queue even after a later RealTime
        // replaces _queue.
        var queue = _queue;
        // Exits when this queue is completed or, at the check below, when the token is cancelled.
        // A cancel does not interrupt a Take that is already waiting.
        while (queue.IsAddingCompleted == false)
        {
            var token = _cancellationTokenSource.Token;
            if (token.IsCancellationRequested)
            {
                break;
            }

            FileInfo? fileInfo = null;

            // Fraction of the backlog already taken. With 10 initial files and 4 still queued this
            // gives (10 - 4) / 10 = 0.6. With an empty folder the result is 0 / 0, which is NaN.
            OriginalQueueProcessingProgress = ((OriginalQueueSize - queue.Count) / OriginalQueueSize);

            // Until we catch up to the original queue size, TotalFilesCount doesn't increase 
            if(TotalProcessedCount >= OriginalQueueSize)
            {
                TotalFileCount++;
            }

            try
            {
                // Take blocks until a file arrives, so it runs on the thread pool to keep the UI
                // thread free. The continuation resumes on the captured context, where the chart
                // updates happen.
                fileInfo = await Task.Run(() => queue.Take());
            }
            catch (InvalidOperationException)
            {
                // Queue was marked as complete and is empty
            }
            // A null result from a completed queue, or an already-seen path, skips processing but
            // still reaches the TotalProcessedCount increment below.
            if (fileInfo != null && _processedFiles.Contains(fileInfo.FullName) == false)
            {
                // A file that no longer exists is skipped before it is recorded. A later event for
                // the same path can still process it, and this pass does not increment the
                // processed count.
                if (fileInfo.Exists == false)
                {
                    continue;
                }

                // Recorded before waiting for the lock, so Changed events raised while the writer
                // finishes the file are treated as duplicates.
                _processedFiles.Add(fileInfo.FullName);

                // Polls every 50 ms until IsFileLocked can open the file for exclusive read and
                // write. Only then does RunOneFile read it on a worker thread.
                while (IsFileLocked(fileInfo))
                {
                    await Task.Delay(50);
                }

                // Process the Stori file

                var processingInfo = await RunOneFile(storiGroupId, fileInfo.FullName, reader, transientProcessor, autocalibration, assigner, creator, po);

                // Merges the file's results into the per-scan table. Any exception is shown in a
                // message box, and the chart updates after this block still run.
                try
                {
                    // Pads the table so the file's scan index exists. Scan 5 arriving first adds
                    // five (null, null) slots, and slot 4 is then filled.
                    while (scanIonNumber.Count < processingInfo.ScanNumber)
                    {
                        scanIonNumber.Add(Tuple.Create<IChargeAssignedIon[]?, double?>(null, null));
                    }
                    // Replaces the whole slot with this file's ion array, storing 0.0 as its
                    // retention value.
                    scanIonNumber[processingInfo.ScanNumber - 1] = Tuple.Create<IChargeAssignedIon[]?, double?>(processingInfo.Ions, 0.0);

                    // Writes each assigned ion's charge into the array of the scan it belongs to,
                    // which can be a scan from an earlier file. If that scan's slot holds no
                    // array, this throws and the exception lands in the catch above.
                    foreach (var chargeAssignedIon in processingInfo.ChargeAssignedIons)
                    {
                        scanIonNumber[chargeAssignedIon.ScanNumber - 1].Item1[chargeAssignedIon.IonNumber - 1] = new I2msIon(
                            chargeAssignedIon.StoriGroupId,
                            chargeAssignedIon.ScanNumber,
                            chargeAssignedIon.IonNumber,
                            chargeAssignedIon.Mz,
                            chargeAssignedIon.Slope,
                            0.0,
                            chargeAssignedIon.TimeOfBirth.GetSafe(0.0),
                            chargeAssignedIon.TimeOfDeath.GetSafe(0.0),
                            chargeAssignedIon.Charge,
                            0,
                            false,
                            1.0);
                    }

                    // Rebuilt from the whole table after every file, so the work grows with the
                    // total number of ions seen in the run.
                    _ions = [];
                    foreach (var (chargeAssignedIons, retentionTime) in scanIonNumber)
                    {
                        // A cancellation stops the rebuild and leaves _ions partly filled.
                        // GenerateScanCounts below still runs.
                        token = _cancellationTokenSource.Token;
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }

                        if (chargeAssignedIons != null)
                        {
                            foreach (var chargedAssignedIon in chargeAssignedIons)
                            {
                                // Peak-only placeholders from RunOneFile have zero slope, birth
                                // and death times, so they are left out. Only ions that went
                                // through transient processing are kept.
                                if (chargedAssignedIon != null && (chargedAssignedIon.Slope != 0 || chargedAssignedIon.TimeOfBirth != 0 || chargedAssignedIon.TimeOfDeath != 0))
                                {
                                    token = _cancellationTokenSource.Token;
                                    if (token.IsCancellationRequested)
                                    {
                                        break;
                                    }

                                    _ions.Add(chargedAssignedIon);
                                }
                            }
                        }
                    }

                    // Recomputed over every scan, not just the scan of the current file.
                    _scanCounts = GenerateScanCounts(scanIonNumber);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }


                var spectrum = processingInfo.Spectrum;

                // The chromatogram, autocalibration plot and spectrum are redrawn from this file's
                // results even if the merge above failed.
                UpdateChromatogram(processingInfo, preprocessedChartData, processedChartData, chargeAssignedChartData, preprocessedChartDataTrend, processedChartDataTrend, chargeAssignedChartDataTrend);
                UpdateAutoCal(processingInfo.AutoCalScores, processingInfo.Coefficient);
                UpdateSpectrum(spectrum, processingInfo.MaxIntensity, spectralData);
            }

            // Counts loop passes, including skipped duplicates and empty takes, not just files
            // actually processed.
            TotalProcessedCount++;

            // Once the backlog is done, the status switches to waiting and the backlog progress
            // view is hidden.
            if (TotalProcessedCount >= OriginalQueueSize)
            {
                StatusMessage = "Waiting for next stori file ...";
                ShowOriginalQueueProcessing = false;
            }

            // Equality means the file counted at the top of this pass has been handled, so the
            // waiting message is shown until the next file arrives.
            if(TotalProcessedCount == TotalFileCount)
            {
                StatusMessage = "Waiting for next stori file ...";
                ShowProcessingMessage = true;
            }
        }
    }

    /// <summary>
    /// For each scan that has an array, the counts are: non-null entries, entries with nonzero
    /// slope, birth or death, and entries with a nonzero charge. The key is the 1-based scan
    /// number. An array holding one placeholder, one uncharged processed ion, one ion of charge 12
    /// and one null gives [3, 2, 1].
    /// </summary>
    private Dictionary<int, ScanCountsInfo> GenerateScanCounts(List<Tuple<IChargeAssignedIon[]?, double?>> scanIonNumber)
    {
        var counts = new Dictionary<int, ScanCountsInfo>();
        for (int i = 0; i < scanIonNumber.Count; i++)
        {
            var ions = scanIonNumber[i].Item1;
            if (ions == null)
            {
                continue;
            }
            var raw = ions.Where(x => x != null && (x.Slope != 0 || x.TimeOfBirth != 0 || x.TimeOfDeath != 0)).Count();
            var charged = ions.Where(x => x != null && x.Charge != 0).Count();

            // Item2, the retention value stored with the scan, is passed through unchanged.
            counts.Add(i + 1, new ScanCountsInfo([ions.Count(x => x != null), raw, charged], scanIonNumber[i].Item2));
        }

        return counts;
    }

    /// <summary>
    /// Shows the m/z spectrum of the ions assigned so far (the IsMzSpectrum setter calls this
    /// when m/z is switched on); the next processed file draws the mass spectrum again.
    /// </summary>
    private void RefreshSpectrum()
    {
        // Does nothing when no ions are assigned yet, or when the first spectrum series is not a
        // double/double XY series.
        if (_ions.Count == 0 || SpectrumRenderableSeries?.FirstOrDefault()?.DataSeries is not XyDataSeries<double, double> spectralData)
        {
            return;
        }

        var spectrum = SpectrumUtility.CreateSpectrum<PlotIonInfo>(_ions.Select(PlotIonInfo.CreateFromChargeAssignedIon).ToArray(), isMzSpectrum: true);
        // DefaultIfEmpty(0) makes the maximum 0 for an empty spectrum instead of letting Max
        // throw.
        UpdateSpectrum(spectrum, spectrum.GetIntensity().DefaultIfEmpty(0).Max(), spectralData);
    }

    /// <summary>
    /// Replaces the plotted spectrum and raises the top of the Y range to 110% of maxIntensity
    /// while keeping the current bottom. A maximum of 2000 gives 2200. SuspendUpdates lets the
    /// clear and the append redraw once.
    /// </summary>
    private void UpdateSpectrum(IProfileSpectrum spectrum, double maxIntensity, XyDataSeries<double, double> spectralData)
    {
        using (spectralData.SuspendUpdates())
        {
            // Plot the spectrum as it builds
            spectralData.Clear(false);
            spectralData.Append(spectrum.GetMz(), spectrum.GetIntensity());
            VisibleRangeY = new DoubleRange(VisibleRangeY.Min, maxIntensity * 1.1);
        }
    }

    /// <summary>
    /// Runs from the cancel command on the UI thread. It creates the database at
    /// _outputDatabasePath, writes the entry assembly's name and version as metadata, and loads the
    /// parameter groups, scan counts and ions. The loader is disposed before CloseWindow hands the
    /// file back.
    /// </summary>
    private void WriteOutputFile()
    {
        StatusMessage = "On the fly processing cancelled.";
        ShowProcessingMessage = true;

        var admin = new SQLiteI2msDatabaseAdmin(_outputDatabasePath);
        admin.CreateDatabase(true);

        var assemblyName = Assembly.GetEntryAssembly().GetName();
        admin.WriteMetadata(assemblyName.Name, assemblyName.Version.ToString(), false);

        using (var loader = new SQLiteI2msLoader(_outputDatabasePath))
        {
            LoadParameters(loader, UtilityService.FlatBufferProcessing, _transientParameters);
            LoadParameters(loader, UtilityService.ChargeAssigner, _chargeAssignerPatameters);
            LoadParameters(loader, UtilityService.KDE, _rollingSpectrumCreatorParameters);
            // The number of scans with stored arrays is passed together with the input folder
            // path.
            loader.AddStoriGroupLoader(InputDirectory, _scanCounts.Count);
            LoadScanIonCounts(loader, _scanCounts);
            // The same _ions list is loaded both as single ions and as charge-assigned ions.
            loader.LoadSingleIons(_ions);
            loader.LoadChargeAssignedIons(_ions);
            loader.FinalizeIons();
        }

        CloseWindow();
    }

    /// <summary>
    /// Flattens a parameter set into rows tagged with the group name, one row per key-value pair
    /// from GetAllParameters.
    /// </summary>
    private void LoadParameters(SQLiteI2msLoader loader, string groupName, ParametersBase parameters)
    {
        loader.LoadParameters(parameters.GetAllParameters()
            .Select(x => new I2msParameter(groupName, x.Key, x.Value)));
    }

    private void LoadScanIonCounts(SQLiteI2msLoader loader, Dictionary<int, ScanCountsInfo> counts)
    {
        var scanIonCounts = new List<IScanIonCount>();

        foreach (var c in counts)
        {
            var ionCounts = c.Value.Counts;
            // Group 1 and the scan-number key, then the retention value, the non-null count passed
            // twice, the processed count and the charged count.
            scanIonCounts.Add(new ScanIonCount(1, c.Key, c.Value.RetentionTime, ionCounts[0], ionCounts[0], ionCounts[1], ionCounts[2]));
        }

        loader.LoadScanIonCounts(scanIonCounts);
    }

    /// <summary>
    /// Processes one file on a thread-pool thread. It reads the peaks, runs transient processing,
    /// updates autocalibration, picks a calibration coefficient, charge-assigns the new ions, and
    /// builds a spectrum from the assigned ions. The token and progress parameters are passed on,
    /// but ProcessQueue leaves them at their defaults.
    /// </summary>
    private async Task<ProcessingInfo> RunOneFile(
        int storiGroupId,
        string filePath,
        StoriBytesReader reader,
        StoriTransientProcessor transientProcessor,
        RollingAutocalibration autocalibration,
        IRollingChargeAssigner rollingChargeAssigner,
        IRollingSpectrumCreator rollingSpectrumCreator,
        ParallelOptions po,
        CancellationToken token = default,
        IProgress<double>? progress = null)
    {
        return await Task.Run(() =>
        {
            var info = reader.ReadFlatBuffer(filePath);

            // Ion numbers keep the gaps of the m/z filter, so the array spans the unfiltered ions.
            var ions = new IChargeAssignedIon[info.UnfilteredPeakCount];

            foreach (var peak in info.Peaks)
            {
                // Placeholder for every filtered peak, with zero slope, times and charge. Peaks
                // that transient processing does not return stay counted only as non-null entries.
                ions[peak.IonNumber - 1] = new I2msIon(storiGroupId, info.ScanNumber, peak.IonNumber, peak.Mz, 0, 0, 0, 0, 0, 0, false, 1.0);
            }

            // The single ions from this file are appended to the shared autocalibration before
            // scores are read.
            var singleIons = transientProcessor.ProcessTransient(storiGroupId, info, po, null, token).ToArray();
            autocalibration.AppendIons(singleIons);
            var scores = autocalibration.GetScores();

            // A result of 0.0 from an empty score list, or from a best score at coefficient 0,
            // falls back to the autocalibration's ChargeToSlope.
            double coefficient = FindCoefficientEasy(scores);
            if (coefficient == 0.0)
            {
                coefficient = autocalibration.ChargeToSlope;
            }

            // A new charge finder is built for every file from that file's coefficient and the
            // current MaximumCharge.
            var chargeFinder = new MultiSampleChargeFinder(AutocalibrationChargeData.FromCalibrationCoefficientFixedRatio(coefficient, MaximumCharge, 25.0));
            rollingChargeAssigner.ChargeFinder = chargeFinder;

            // The result can include ions from earlier files. ChargeAssigned later counts only
            // those whose PreviousCharge is null.
            var assignedIons = rollingChargeAssigner.AppendAndAssign(singleIons, progress, token).ToArray();

            // Overwrites placeholders with the processed ions, with charge left at 0; ProcessQueue
            // writes the assigned charges later. The empty catch discards any exception, such as
            // an ion number beyond the array, and the remaining ions in the loop are not written.
            try
            {
                foreach (var single in singleIons)
                {
                    ions[single.IonNumber - 1] = new I2msIon(
                        storiGroupId,
                        single.ScanNumber,
                        single.IonNumber,
                        single.Mz,
                        single.Slope,
                        0.0,
                        single.TimeOfBirth.GetSafe(0.0),
                        single.TimeOfDeath.GetSafe(0.0),
                        0,
                        0.0,
                        false,
                        single.InverseInjectionTimeSeconds);
                }
            }
            catch (Exception) 
            {

            }

            var spectrum = rollingSpectrumCreator.AdjustAndCreate(assignedIons);
            var intensities = spectrum.GetIntensity();

            // Clamps negative values to 0 in the array GetIntensity returned and tracks the
            // largest value. For [-3, 5, 2] this gives [0, 5, 2] with a maximum of 5. An empty
            // spectrum leaves the maximum at double.MinValue.
            double maxIntensity = double.MinValue;
            for (int i = 0; i < spectrum.Length; ++i)
            {
                if (intensities[i] < 0)
                {
                    intensities[i] = 0;
                }
                else if (intensities[i] > maxIntensity)
                {
                    maxIntensity = intensities[i];
                }
            }

            // Zero trimming runs only when the file produced single ions.
            if (singleIons.Length > 0)
            {
                spectrum = Welveza.SpectralProcessing.SpectrumUtility.TrimZeros(spectrum, 1);
            }

            // Preprocessed is the filtered peak count, Processed is the single-ion count, and Ions
            // is the per-peak array that ProcessQueue stores for the scan.
            return new ProcessingInfo(
                spectrum,
                info.RetentionTime,
                maxIntensity,
                scores,
                coefficient,
                info.Peaks.Count,
                singleIons.Length,
                assignedIons.Count(x => x.PreviousCharge == null),
                ions,
                assignedIons,
                info.ScanNumber);
        });
    }

    /// <summary>
    /// Treats the file as locked when an exclusive read-write open throws IOException. The finally
    /// block closes the stream when the open succeeds.
    /// </summary>
    private static bool IsFileLocked(FileInfo file)
    {
        FileStream? stream = null;
        try
        {
            stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException)
        {
            return true;
        }
        finally
        {
            stream?.Close();
        }

        return false;
    }

    /// <summary>
    /// Returns the coefficient of the highest score. The strict comparison keeps the first of equal
    /// scores, so (1.1, 0.4), (1.2, 0.9), (1.3, 0.9) gives 1.2. An empty list gives 0.0.
    /// </summary>
    private double FindCoefficientEasy(List<ScorePair> scores)
    {
        var score = double.MinValue;
        var coefficient = 0.0;
        foreach (var s in scores)
        {
            if (s.Score > score)
            {
                score = s.Score;
                coefficient = s.Coefficient;
            }
        }
        return coefficient;
    }
    /// <summary>
    /// Raises IsGeneratingSpectrum around the synchronous creation of a chart that has the ruler
    /// enabled and the spectrum added under the series name "Spectrum".
    /// </summary>
    public SpectralChartViewModel CreateSpectrumPlot(IMzSpectrum spectrumKernal)
    {
        IsGeneratingSpectrum = true;

        var plot = new SpectralChartViewModel
        {
            RulerEnabled = true
        };

        plot.AddSpectralData(spectrumKernal, "Spectrum");

        IsGeneratingSpectrum = false;

        return plot;
    }

    /// <summary>
    /// Min-max scales the scores to the range 0 to 1, so scores 2, 5 and 8 plot as 0, 0.5 and 1.
    /// Equal scores give 0 / 0, which is NaN, and an empty list makes Min throw.
    /// </summary>
    private void UpdateAutoCal(List<ScorePair> scores, double coefficient)
    {
        var min = scores.Min(x => x.Score);
        var max = scores.Max(x => x.Score) - min;

        XyDataSeries<double, double> xyData;
        // The first call creates the series with each score's coefficient as X. Later calls change
        // only the Y values by index, so they keep the first call's X values and expect the same
        // number of scores.
        if (AutocalibrationRenderableSeries.Count == 0)
        {
            xyData = new XyDataSeries<double, double>(scores.Count);

            AutocalibrationRenderableSeries.Add(new LineRenderableSeriesViewModel
            {
                StrokeThickness = 1,
                Stroke = (Color)ColorConverter.ConvertFromString("#012032"),
                DataSeries = xyData
            });


            for (int i = 0; i < scores.Count; ++i)
            {
                var x = scores[i];
                xyData.Append(x.Coefficient, (x.Score - min) / max);
            }
        }
        else
        {
            xyData = (XyDataSeries<double, double>)AutocalibrationRenderableSeries.First().DataSeries;
            for (int i = 0; i < scores.Count; ++i)
            {
                var x = scores[i];
                xyData.Update(i, (x.Score - min) / max);
            }
        }

        // The single annotation is replaced so that one vertical line marks the coefficient chosen
        // for this file.
        AutocalibrationAnnotations.Clear();
        AutocalibrationAnnotations.Add(new VerticalLineAnnotationViewModel
        {
            ShowLabel = true,
            LabelValue = "Peak",
            Tooltip = $"{0.5:n0}",
            Stroke = (Color)ColorConverter.ConvertFromString("#012032"),
            StrokeThickness = 1,
            Foreground = new SolidColorBrush(Colors.White),
            X1 = coefficient,
            X2 = coefficient,
            Y1 = 0,
            Y2 = double.MaxValue,
        });
    }

    /// <summary>
    /// Appends this file's three counts at x equal to the current point count (0, 1, 2 and so on in
    /// processing order, not by scan number), and rebuilds each trend line from its whole series.
    /// Only the charge-assigned append triggers a zoom-to-fit.
    /// </summary>
    private void UpdateChromatogram(ProcessingInfo processingInfo,
        XyDataSeries<int, double> preprocessedChartData,
        XyDataSeries<int, double> processedChartData,
        XyDataSeries<int, double> chargeAssignedChartData,
        XyDataSeries<int, double> preprocessedChartDataTrend,
        XyDataSeries<int, double> processedChartDataTrend,
        XyDataSeries<int, double> chargeAssignedChartDataTrend)
    {
        var index = preprocessedChartData.Count;

        preprocessedChartData.Append(index, processingInfo.Preprocessed);
        var preProcessedTrendPoints = GenerateTrendPoints(preprocessedChartData);
        preprocessedChartDataTrend.Clear(false);
        preprocessedChartDataTrend.Append(preProcessedTrendPoints.XValues, preProcessedTrendPoints.YValues);

        processedChartData.Append(index, processingInfo.Processed);
        var processedTrendPoints = GenerateTrendPoints(processedChartData);
        processedChartDataTrend.Clear(false);
        processedChartDataTrend.Append(processedTrendPoints.XValues, processedTrendPoints.YValues);

        chargeAssignedChartData.Append(index, processingInfo.ChargeAssigned);
        chargeAssignedChartData.InvalidateParentSurface(RangeMode.ZoomToFit, true);
        var chargeAssignedTrendPoints = GenerateTrendPoints(chargeAssignedChartData);
        chargeAssignedChartDataTrend.Clear(false);
        chargeAssignedChartDataTrend.Append(chargeAssignedTrendPoints.XValues, chargeAssignedTrendPoints.YValues);
    }

    /// <summary>
    /// Copies SciChart's 5-point moving average of the series into plain lists, casting X back to
    /// int for the int-keyed trend series.
    /// </summary>
    public XyValues GenerateTrendPoints(XyDataSeries<int, double> chartData)
    {
        var trendData = chartData.ToMovingAverage(5);

        var values = new XyValues
        {
            XValues = new List<int>(),
            YValues = new List<double>()
        };

        for (var i = 0; i < trendData.XValues.Count; i++)
        {
            values.XValues.Add((int)trendData.XValues[i]);
            values.YValues.Add((double)trendData.YValues[i]);
        }

        return values;
    }

    /// <summary>
    /// Counts holds, in order: non-null entries, processed entries and charged entries, as built by
    /// GenerateScanCounts.
    /// </summary>
    private record ScanCountsInfo(int[] Counts, double? RetentionTime);

    public struct XyValues
    {
        public IList<int> XValues;
        public IList<double> YValues;
    }

    /// <summary>
    /// Carries one file's results from the worker thread back to ProcessQueue for merging and
    /// drawing.
    /// </summary>
    private record ProcessingInfo(
        IProfileSpectrum Spectrum,
        double? RetentionTime,
        double MaxIntensity,
        List<ScorePair> AutoCalScores,
        double Coefficient,
        int Preprocessed,
        int Processed,
        int ChargeAssigned,
        IChargeAssignedIon[] Ions,
        IChargeDeltaIon[] ChargeAssignedIons,
        int ScanNumber);


    public string InputDirectory
    {
        get => inputDirectory;
        set
        {
            inputDirectory = value;
            OnPropertyChanged(nameof(InputDirectory));
        }
    }

    public string StatusMessage
    {
        get => statusMessage;
        set
        {
            statusMessage = value;
            OnPropertyChanged(nameof(StatusMessage));
        }
    }

    /// <summary>
    /// Stored as a double so the progress division in ProcessQueue yields a fraction rather than an
    /// integer.
    /// </summary>
    public double OriginalQueueSize
    {
        get => originalQueueSize; 
        set 
        { 
            originalQueueSize = value;
            OnPropertyChanged(nameof(OriginalQueueSize));
        }
    }

    public int TotalProcessedCount
    {
        get => totalProcessedCount; 
        set 
        { 
            totalProcessedCount = value;
            OnPropertyChanged(nameof(TotalProcessedCount));
        }
    }

    public int TotalFileCount
    {
        get => totalFileCount; 
        set 
        { 
            totalFileCount = value;
            OnPropertyChanged(nameof(TotalFileCount));
        }
    }

    public int OriginalStroiFilesRemaining
    {
        get => originalStroiFilesRemaining; 
        set 
        { 
            originalStroiFilesRemaining = value;
            OnPropertyChanged(nameof(OriginalStroiFilesRemaining));
        }
    }

    /// <summary>
    /// Fraction of the initial backlog already taken from the queue, updated at the top of each
    /// loop pass.
    /// </summary>
    public double OriginalQueueProcessingProgress
    {
        get => originalQueueProcessingProgress; 
        set 
        { 
            originalQueueProcessingProgress = value;
            OnPropertyChanged(nameof(OriginalQueueProcessingProgress));
        }
    }

    public bool ShowProcessingMessage
    {
        get => showProcessingMessage; 
        set
        {
            showProcessingMessage = value;
            OnPropertyChanged(nameof(ShowProcessingMessage));
        }
    }

    public bool ShowOriginalQueueProcessing
    {
        get => showOriginalQueueProcessing;
        set
        {
            showOriginalQueueProcessing = value;
            OnPropertyChanged(nameof(ShowOriginalQueueProcessing));
        }
    }

    UtilityService _utilityService;
    private double originalQueueSize;
    private int totalProcessedCount;
    private int totalFileCount;
    private int originalStroiFilesRemaining;
    private double originalQueueProcessingProgress;
    private bool showProcessingMessage;
    private bool showOriginalQueueProcessing;
    private CancellationTokenSource _cancellationTokenSource;

    public const string IsMzSpectrumPropertyName = nameof(IsMzSpectrum);
    private bool _isMzSpectrum;
    /// <summary>
    /// Switching on redraws the m/z spectrum through RefreshSpectrum before the new value is
    /// stored. Switching off does not redraw anything.
    /// </summary>
    public bool IsMzSpectrum
    {
        get => _isMzSpectrum;
        set
        {
            if (_isMzSpectrum == value)
                return;

            if (value)
            {
                RefreshSpectrum();
            }

            _isMzSpectrum = value;
            OnPropertyChanged(IsMzSpectrumPropertyName);
        }
    }

    public const string ChromatogramRenderableSeriesPropertyName = nameof(ChromatogramRenderableSeries);
    private ObservableCollection<IRenderableSeriesViewModel> _chromatogramRenderableSeries;
    public ObservableCollection<IRenderableSeriesViewModel> ChromatogramRenderableSeries
    {
        get => _chromatogramRenderableSeries;
        set
        {
            if (_chromatogramRenderableSeries == value)
                return;

            _chromatogramRenderableSeries = value;
            OnPropertyChanged(ChromatogramRenderableSeriesPropertyName);
        }
    }

    public const string SpectrumRenderableSeriesPropertyName = nameof(SpectrumRenderableSeries);
    private ObservableCollection<IRenderableSeriesViewModel> _spectrumRenderableSeries;
    public ObservableCollection<IRenderableSeriesViewModel> SpectrumRenderableSeries
    {
        get => _spectrumRenderableSeries;
        set
        {
            if (_spectrumRenderableSeries == value)
                return;

            _spectrumRenderableSeries = value;
            OnPropertyChanged(SpectrumRenderableSeriesPropertyName);
        }
    }

    public const string ChromatogramViewportManagerPropertyName = nameof(ChromatogramViewportManager);
    private IViewportManager _chromatogramViewportManager;
    public IViewportManager ChromatogramViewportManager
    {
        get => _chromatogramViewportManager;
        set
        {
            if (_chromatogramViewportManager == value)
                return;

            _chromatogramViewportManager = value;
            OnPropertyChanged(ChromatogramViewportManagerPropertyName);
        }
    }

    public const string SpectrumViewportManagerPropertyName = nameof(SpectrumViewportManager);
    private IViewportManager _spectrumViewportManager;
    public IViewportManager SpectrumViewportManager
    {
        get => _spectrumViewportManager;
        set
        {
            if (_spectrumViewportManager == value)
                return;

            _spectrumViewportManager = value;
            OnPropertyChanged(SpectrumViewportManagerPropertyName);
        }
    }

    public const string VisibleRangeYPropertyName = nameof(VisibleRangeY);
    private IRange _VisibleRangeY;
    public IRange VisibleRangeY
    {
        get => _VisibleRangeY;
        set
        {
            if (_VisibleRangeY == value)
                return;

            _VisibleRangeY = value;
            OnPropertyChanged(VisibleRangeYPropertyName);
        }
    }

    public const string SpectrumChartViewModelPropertyName = nameof(SpectrumChartViewModel);
    private SpectralChartViewModel _SpectrumChartViewModel;
    public SpectralChartViewModel SpectrumChartViewModel
    {
        get => _SpectrumChartViewModel;
        set
        {
            if (_SpectrumChartViewModel == value)
                return;

            _SpectrumChartViewModel = value;
            OnPropertyChanged(SpectrumChartViewModelPropertyName);
        }
    }

    public const string IsGeneratingSpectrumPropertyName = nameof(IsGeneratingSpectrum);
    private bool _isGeneratingSpectrum;
    public bool IsGeneratingSpectrum
    {
        get => _isGeneratingSpectrum;
        set
        {
            if (_isGeneratingSpectrum == value)
                return;

            _isGeneratingSpectrum = value;
            OnPropertyChanged(IsGeneratingSpectrumPropertyName);
        }
    }

    public const string IsAutocalibrationRunningPropertyName = nameof(IsAutocalibrationRunning);
    private bool _isAutocalibrationRunning;
    public bool IsAutocalibrationRunning
    {
        get => _isAutocalibrationRunning;
        set
        {
            if (_isAutocalibrationRunning == value)
                return;

            // Also notifies CanRunAutocalibration, because that property is derived from this one.
            _isAutocalibrationRunning = value;
            OnPropertyChanged(IsAutocalibrationRunningPropertyName);
            OnPropertyChanged(nameof(CanRunAutocalibration));
        }
    }

    public bool CanRunAutocalibration => IsAutocalibrationRunning == false;

    public const string AutocalibrationRenderableSeriesPropertyName = nameof(AutocalibrationRenderableSeries);
    private ObservableCollection<IRenderableSeriesViewModel> _autocalibrationRenderableSeries;
    public ObservableCollection<IRenderableSeriesViewModel> AutocalibrationRenderableSeries
    {
        get => _autocalibrationRenderableSeries;
        set
        {
            if (_autocalibrationRenderableSeries == value)
                return;

            _autocalibrationRenderableSeries = value;
            OnPropertyChanged(AutocalibrationRenderableSeriesPropertyName);
        }
    }

    public const string AutocalibrationAnnotationsPropertyName = nameof(AutocalibrationAnnotations);
    private ObservableCollection<IAnnotationViewModel> _autocalibrationAnnotations;
    public ObservableCollection<IAnnotationViewModel> AutocalibrationAnnotations
    {
        get => _autocalibrationAnnotations;
        set
        {
            if (_autocalibrationAnnotations == value)
                return;

            _autocalibrationAnnotations = value;
            OnPropertyChanged(AutocalibrationAnnotationsPropertyName);
        }
    }

    public const string MinimumMzPropertyName = nameof(MinimumMz);
    public const string MaximumMzPropertyName = nameof(MaximumMz);
    public const string MinimumChargePropertyName = nameof(MinimumCharge);
    public const string MaximumChargePropertyName = nameof(MaximumCharge);

    /// <summary>
    /// ProcessQueue reads these bounds once at the start of a run, so changes made during a run
    /// apply from the next RealTime call.
    /// </summary>
    public double MinimumMz 
    { 
        get => _minimumMz;
        set
        {
            if (_minimumMz == value) return;
            _minimumMz = value;
            OnPropertyChanged(MinimumMzPropertyName);
        }
    }

    public double MaximumMz
    {
        get => _maximumMz;
        set
        {
            if (_maximumMz == value) return;
            _maximumMz = value;
            OnPropertyChanged(MaximumMzPropertyName);
        }
    }

    public int MinimumCharge
    {
        get => _minimumCharge;
        set
        {
            if (_minimumCharge == value) return;
            _minimumCharge = value;
            OnPropertyChanged(MinimumChargePropertyName);
        }
    }

    /// <summary>
    /// Besides being read at run start, this value is read again for every file when RunOneFile
    /// builds the charge finder.
    /// </summary>
    public int MaximumCharge
    {
        get => _maximumCharge;
        set
        {
            if (_maximumCharge == value) return;
            _maximumCharge = value;
            OnPropertyChanged(MaximumChargePropertyName);
        }
    }

    /// <summary>
    /// RealTime writes the backing field directly, so that assignment raises no change
    /// notification.
    /// </summary>
    public const string OutputDatabasePathPropertyName = nameof(OutputDatabasePath);
    private string _outputDatabasePath;
    public string OutputDatabasePath
    {
        get => _outputDatabasePath;
        set
        {
            if (_outputDatabasePath == value)
                return;

            _outputDatabasePath = value;
            OnPropertyChanged(OutputDatabasePathPropertyName);
        }
    }
}
