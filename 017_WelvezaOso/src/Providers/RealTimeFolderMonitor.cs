/*
 * Watches a folder for .raw acquisition files and turns each accepted file into a live
 * charge-detection spectrum while the file is still being written. BeginMonitoringFolder starts
 * MonitorFolder on the thread pool. MonitorFolder hooks a FileSystemWatcher and also sweeps the
 * files already present, and both routes go through AddFileIfValid, which deduplicates by path,
 * retries validation and then starts GenerateSpectrum. GenerateSpectrum reads scans one by one and
 * turns each transient into single ions stored through a SQLite loader. It passes the ions to
 * HandleCurrentIons, which charge-assigns them and pushes the results to the UI through
 * WeakReferenceMessenger. One cancellation token source, replaced on each BeginMonitoringFolder,
 * stops the watcher loop, the validation retries, the scan loop and the live-edge polling.
 */
using CommunityToolkit.Mvvm.Messaging;
using Welveza.I2MS;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.ChargeFinder;
using Welveza.I2MS.Database;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.IO;
using Welveza.I2MS.Kernel;
using Welveza.I2MS.SpectrumCreation;
using Welveza.I2MS.Transients;
using Welveza.KernelDensityEstimation.Binner;
using Welveza.Oso.Messages;
using Welveza.Oso.ViewModels;
using Welveza.SpectralProcessing;
using Welveza.Brimerel;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Welveza.Oso.Providers
{
    public class RealTimeFolderMonitor : IDisposable
    {
        private CancellationTokenSource? _cancellationTokenSource;

        public ParameterTemplate ParameterTemplate { get; set; } = null!;
        public CalibrationFileSummary? CalibrationFileSummary { get; set; } = null!;

        /// <summary>
        /// Before BeginMonitoringFolder creates a source, this yields the default token, which
        /// never reports cancellation.
        /// </summary>
        private CancellationToken _Token => _cancellationTokenSource != null ? _cancellationTokenSource.Token : default(CancellationToken);
        private Task _MonitoringTask { get; set; } = null!;
        private FileSystemWatcher? _watcher;
        private Task? _ProcessingTask { get; set; } = null!;
        public string? FolderPath { get; set; }
        /// <summary>
        /// Ion count at which the non-original assigner path charge-assigns the queued ions; for
        /// example, 9,998 queued ions plus 5 from the next scan gives 10,003 and triggers a batch.
        /// </summary>
        private const int batchSize = 10000;
        /// <summary>
        /// Milliseconds between RawFileReader refreshes while waiting at the live edge of an
        /// acquisition.
        /// </summary>
        private const int refreshRawRate = 5000;
        /// <summary>
        /// Together with the attempt limit below, a new file gets up to 20 tries 250 ms apart,
        /// roughly 5 seconds, to become readable before it is given up on.
        /// </summary>
        private const int fileValidationRetryDelay = 250;
        private const int maxFileValidationAttempts = 20;

        public RealTimeFolderMonitor(string folderPath, ParameterTemplate parameterTemplate, CalibrationFileSummary? calibrationFileSummary)
        {
            // For one specific account the static IsOnline flag is turned off; because it is
            // static, this then applies to every instance in the process.
            if (Environment.UserName == @"labuser01")
            {
                IsOnline = false;
            }
            this.ParameterTemplate = parameterTemplate;
            this.CalibrationFileSummary = calibrationFileSummary;
            this.FolderPath = folderPath;
        }

        public void BeginMonitoringFolder()
        {
            // Clearing the path set lets a restarted monitor pick up files that were handled in an
            // earlier run.
            lock (_processedOrPendingFilesLock)
            {
                _processedOrPendingFiles.Clear();
            }

            // The previous source is disposed and replaced, so tokens read through _Token from
            // here on belong to the new run.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            _MonitoringTask = Task.Run(MonitorFolder);
        }

        public async Task Cancel()
        {
            // Cancellation is signalled first so the awaits below end promptly; the monitoring
            // loop and the retries catch their own TaskCanceledException, so these catches only
            // cover what still escapes.
            _cancellationTokenSource?.Cancel();

            try
            {
                if (_MonitoringTask != null)
                {
                    await _MonitoringTask;
                }
            }
            catch (TaskCanceledException)
            {
                // Monitoring task was cancelled as expected
            }

            try
            {
                // Only the task from the most recently accepted file is stored in this field, so
                // that is the one awaited here.
                if (_ProcessingTask != null)
                {
                    await _ProcessingTask;
                }
            }
            catch (TaskCanceledException)
            {
                // Processing task was cancelled as expected
            }
        }

        private async Task MonitorFolder()
        {
            if (this.FolderPath == null)
            {
                return;
            }

            // A watcher left from a previous run is released before a new one is created.
            DisposeWatcher();
            _watcher = new FileSystemWatcher(this.FolderPath!)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.Size
                 | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime
                 | NotifyFilters.Security
            };

            // The Created handler is attached and enabled before existing files are listed, so a
            // file appearing during the sweep is still seen; if it is seen twice, the path set in
            // AddFileIfValid drops the second call.
            _watcher.Created += Watcher_Created;
            _watcher.EnableRaisingEvents = true;

            var existingFiles = Directory.GetFiles(this.FolderPath!);
            foreach (var existingFile in existingFiles)
            {
                // Existing files are validated one after another, each possibly waiting about 5
                // seconds, before the idle loop starts.
                await AddFileIfValid(existingFile);
            }

            // This loop only keeps the watcher alive: it wakes once per second and exits when the
            // token is cancelled, after which the watcher is disposed.
            while (!_Token.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(1000, _Token);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }

            DisposeWatcher();
        }

        private void DisposeWatcher()
        {
            // Setting the field to null before unhooking means a second call finds nothing to
            // release.
            var watcher = _watcher;
            _watcher = null;
            if (watcher == null)
            {
                return;
            }

            // Raising is turned off and the handler removed before Dispose, so no further Created
            // events reach this instance.
            watcher.EnableRaisingEvents = false;
            watcher.Created -= Watcher_Created;
            watcher.Dispose();
        }

        /// <summary>
        /// Runs on a watcher thread for each created file; an exception is written to the console
        /// before being rethrown.
        /// </summary>
        private async void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                Console.WriteLine($"Just saw {e.FullPath}");
                await AddFileIfValid(e.FullPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ERROR: {ex}");
                throw;
            }
        }

        private async Task<bool> IsFileValid(string fullPath)
        {
            // IsOnline is passed as requireInAcquisition, so in online mode only files the reader
            // reports as still acquiring are accepted.
            return await FlatBufferInfo.IsI2msRawFile(fullPath, IsOnline);
        }

        /// <summary>
        /// Paths that are accepted or currently being validated, compared case-insensitively so the
        /// same file seen with different casing is handled once.
        /// </summary>
        private readonly HashSet<string> _processedOrPendingFiles = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards every read and write of the path set, since watcher events and the sweep in
        /// MonitorFolder can call AddFileIfValid at the same time.
        /// </summary>
        private static readonly object _processedOrPendingFilesLock = new();

        private async Task AddFileIfValid(string fullPath)
        {
            // Only .raw files are considered, in any letter case; everything else in the folder,
            // such as the .dmt output written beside the raw file, is ignored.
            if (Path.GetExtension(fullPath).ToLower() != ".raw")
            {
                return;
            }

            lock (_processedOrPendingFilesLock)
            {
                // Add returns false when the path is already claimed, so the first caller wins and
                // later callers return at once.
                if (!_processedOrPendingFiles.Add(fullPath))
                {
                    return;
                }
            }

            var isValid = false;

            // A file that was just created may not yet be readable or have scans, so validation
            // repeats until it passes, the attempts run out or cancellation is requested.
            for (var attempt = 0; attempt < maxFileValidationAttempts; attempt++)
            {
                if (await IsFileValid(fullPath))
                {
                    isValid = true;
                    break;
                }

                if (_Token.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    await Task.Delay(fileValidationRetryDelay, _Token);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }

            if (isValid)
            {
                Console.WriteLine($"Adding {fullPath} to blocking collection.");
                // GenerateSpectrum is started without awaiting so this caller returns; the task is
                // kept so Cancel and Dispose can reach it.
                _ProcessingTask = GenerateSpectrum(fullPath, _Token);
                return;
            }

            // A file that never validated is released from the set, so a later event or a restart
            // can try it again.
            lock (_processedOrPendingFilesLock)
            {
                _processedOrPendingFiles.Remove(fullPath);
            }
        }
        /// <summary>
        /// Leaves two cores for other work with a floor of one: 8 processors give 6, and 2
        /// processors give max(1, 0) = 1. The spectrum creator, transient processing and charge
        /// assignment all share it.
        /// </summary>
        private static readonly ParallelOptions po = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 2) };
        /// <summary>
        /// Public and static, so a change affects every instance; HandleCurrentIons reads it on
        /// each call to decide how many scans pass between full reprocessing runs.
        /// </summary>
        public static int NonBatchUpdateRate = 10;
        /// <summary>
        /// Controls both file validation and what CreateBytesInfo does when a scan has no stored
        /// data.
        /// </summary>
        private static bool IsOnline { get; set; } = true;
        /// <summary>
        /// Processes one validated .raw file from start to end, writing results to a .dmt file
        /// named after it in FolderPath. The options, charge data, transient processor and assigner
        /// are built first, then PrepareForDataMessage and the parameter and calibration messages
        /// are sent, and only then are scans read. Any exception is written to the console, the
        /// busy indicator is cleared and the message is shown in a message box.
        /// </summary>
        private async Task GenerateSpectrum(string filePath, CancellationToken token)
        {
            UtilityService _utilityService = App.GetUtilityService();
            if (this.FolderPath == null)
            {
                return;
            }

            try
            {
                var i2msFilePath = Path.Combine(FolderPath, Path.GetFileNameWithoutExtension(filePath) + ".dmt");

                using var loader = new SQLiteI2msLoader(i2msFilePath);

                // The same aggregator instance goes to the bytes reader, the transient processor
                // and the assigner; agg starts as that instance and is replaced by a clone only on
                // the original-assigner path.
                var processorAggregator = new ThresholdAggregator(true);
                var agg = processorAggregator;
                var bandwidthCalculator = SpectrumUtility.GetBandwidthCalculator(1);
                var kernelFactory = new NormalDistributionFactory(bandwidthCalculator);

                // While the template loads, each parameter set caps the voting assigner's
                // MinIonsInBin and NeighborsThreshold at 1; values already at or below 1 are left
                // unchanged.
                var optionsViewModel = _utilityService.GetSelectedTemplateParameters(ParameterTemplate.FullPath,
                    parameters =>
                    {
                        if (parameters != null)
                        {
                            foreach (var p in parameters)
                            {
                                EnsureRealtimeParameterValueMax(p, PingsVotingChargeAssignerV3.Parameters.MinIonsInBin, 1,
                                    "Voting: MinIonsInBin");
                                EnsureRealtimeParameterValueMax(p, PingsVotingChargeAssignerV3.Parameters.NeighborsThreshold, 1,
                                    "Voting: NeighborsThreshold");
                            }
                        }
                    });
                // A template that yields no options ends processing before any message is sent.
                if (optionsViewModel == null)
                {
                    return;
                }

                var chargeData = _utilityService.GetChargeData(CalibrationFileSummary, null, loader, log: null);
                var transientProcessor =
                    await _utilityService.GetTransientProcessor(optionsViewModel, processorAggregator, loader);
                var assigner = _utilityService.GetChargeAssigner(optionsViewModel, chargeData,
                    processorAggregator, po, loader);

                var currentIons = new List<ISingleIon>();
                var chargeAssignedIons = new List<IChargeAssignedIon>();
                var plotIonInfos = new List<PlotIonInfo>();
                var currentScanCounts = new Dictionary<int, ScanIonCount>();

                MzFilter? mzFilter = null;
                var bytesReader = new StoriBytesReader(mzFilter, processorAggregator);
                INoiseCalculator? noiseCalculator = null;
                var parameters = new KdeMassSpectrumCreator.Parameters();
                var binnerFactory = new BinnerFactory((minMass, maxMass, cutOffSigma) => new PPMBinner(0.45, minMass, maxMass, cutOffSigma));
                var massSpectrumCreator = new KdeMassSpectrumCreator(parameters, kernelFactory, binnerFactory, po, noiseCalculator);

                var storiGroupLoader =
                    loader.AddStoriGroupLoader(FolderPath, 0);
                var centroider = new Centroider();
                var converter = new RawTransientConverter();

                WeakReferenceMessenger.Default.Send(new PrepareForDataMessage());

                SendParametersMessage(optionsViewModel);
                SendCalibrationMessage(chargeData);

                using var reader = new RawFileReader(filePath, averager: null);
                var continuousAcquisitionStartScan = 0;
                var inCatchUpMode = false;

                int scanNumber;
                // LastScanNumber is read on every iteration, so scans appended while the file is
                // still acquiring extend this loop once BlockOnLastScan refreshes the reader.
                for (scanNumber = reader.FirstScanNumber; scanNumber <= reader.LastScanNumber; scanNumber++)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    var info = await CreateBytesInfo(filePath, reader, scanNumber);

                    // A scan with no data, which only occurs offline, is still recorded with -1 as
                    // its unfiltered peak count and zero peaks and ions, so the scan counts stay
                    // continuous.
                    if (info == null)
                    {
                        currentScanCounts.Add(scanNumber, new ScanIonCount(storiGroupLoader.Id, scanNumber, null, -1, 0, 0, 0));
                    }
                    else
                    {
                        // Each scan's info holds freshly read bytes, so the transient may keep them.
                        var transient = bytesReader.Read(info);
                        storiGroupLoader.LoadTotalTransientPeakCount(transient);
                        storiGroupLoader.LoadFilteredTransientPeakCount(transient);
                        // ToList materialises the ions once, because they are stored, queued and
                        // counted below.
                        var ions = transientProcessor.ProcessTransient(storiGroupLoader.Id, transient, po, null, token).ToList();
                        storiGroupLoader.LoadSingleIons(ions);
                        currentIons.AddRange(ions);
                        currentScanCounts.Add(scanNumber, new ScanIonCount(storiGroupLoader.Id, scanNumber, null, transient.UnfilteredPeakCount, transient.Peaks.Count, ions.Count, 0));

                        HandleCurrentIons(_utilityService, processorAggregator, ref agg, optionsViewModel, chargeData, assigner, currentIons, chargeAssignedIons, plotIonInfos, currentScanCounts, reader, scanNumber, info, ref continuousAcquisitionStartScan, token, ref inCatchUpMode);
                    }

                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    // Between scans, this waits at the live edge until more scans arrive or
                    // acquisition ends.
                    await BlockOnLastScan(reader, scanNumber, token);
                }

                // Process final batch
                Console.WriteLine($"Process last batch.");
                // The final flush passes no info and sets checkBatchSize to false so the batch
                // path assigns whatever remains below batchSize; CancellationToken.None lets this
                // last assignment run even after cancellation.
                HandleCurrentIons(_utilityService, processorAggregator, ref agg, optionsViewModel, chargeData, assigner, currentIons, chargeAssignedIons, plotIonInfos, currentScanCounts, reader, scanNumber, null, ref continuousAcquisitionStartScan, CancellationToken.None, ref inCatchUpMode, checkBatchSize: false);

                // The charge-assigned ions, the aggregates held in agg and the finalize step are
                // written on a thread-pool thread after the scan loop ends.
                await Task.Run(() =>
                {
                    loader?.LoadChargeAssignedIons(chargeAssignedIons);
                    loader?.LoadThresholdAggregates(agg);
                    loader?.FinalizeIons();
                    loader?.Dispose();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                WeakReferenceMessenger.Default.Send(new BusyMessage(false));
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Scan bytes come from the raw file's CDMS subsection when it has data, and otherwise from
        /// a separate .stori flatbuffer file for that scan.
        /// </summary>
        private async Task<IStoriBytesInfo?> CreateBytesInfo(string rawFilePath, RawFileReader reader, int scanNumber)
        {
            var data = reader.GetCdmsSubsection(scanNumber);
            if (data == null || data.Length == 0)
            {
                var storiFolder = GetStoriFolderPath(rawFilePath);
                var storiPath = string.Empty;
                // File names are tried with 0 to 5 leading zeros: for scan 42 the candidates run
                // from flatbuffer_42.stori and flatbuffer_042.stori up to
                // flatbuffer_0000042.stori, stopping at the first that exists.
                for (var i = 0; i < 6; i++)
                {
                    var padding = new string(Enumerable.Repeat('0', i).ToArray());
                    storiPath = Path.Combine(storiFolder, $"flatbuffer_{padding}{scanNumber}.stori");
                    if (File.Exists(storiPath))
                    {
                        break;
                    }
                }

                // After the loop storiPath holds the last candidate, so this check is true only
                // when none of the six names exist.
                if (!File.Exists(storiPath))
                {
                    // Online, a missing scan file is an error that ends GenerateSpectrum through
                    // its catch; offline, the scan is skipped by returning null.
                    if (IsOnline)
                    {
                        throw new Exception($"Can't find .stori file for scan number '{scanNumber}'.");
                    }
                    else
                    {
                        return null;
                    }
                }

                return new FlatBufferInfo(storiPath, await File.ReadAllBytesAsync(storiPath), StoriBytesFormat.Flatbuffers, null);
            }

            var rawAdditionalData = await FlatBufferProvider.GetRawAdditionalData(reader, scanNumber);

            return new FlatBufferInfo(rawFilePath, data, StoriBytesFormat.StoriRaw, rawAdditionalData);
        }

        /// <summary>
        /// For a raw file named a.raw, a sibling folder a_data is preferred, then a folder named a;
        /// if neither exists, an exception is thrown, which IsI2msRawFile catches to reject the
        /// file.
        /// </summary>
        private static string GetStoriFolderPath(string rawFilePath)
        {
            var folder = Path.GetDirectoryName(rawFilePath);
            if (folder == null)
            {
                throw new Exception("Can't get folder for RAW file.");
            }
                
            var newFolder = Path.Combine(folder, Path.GetFileNameWithoutExtension(rawFilePath) + "_data");
            if (!Directory.Exists(newFolder))
            {
                newFolder = Path.Combine(folder, Path.GetFileNameWithoutExtension(rawFilePath));
                if (!Directory.Exists(newFolder))
                {
                    throw new Exception("Can't find folder that contains .stori files.");
                }
            }

            return newFolder;
        }

        /// <summary>
        /// Acts only at the last known scan. It refreshes the reader and, while no new scan has
        /// appeared and the file is still acquiring, polls every 5 seconds. It returns when a new
        /// scan shows up, acquisition stops or the token is cancelled.
        /// </summary>
        private static async Task BlockOnLastScan(RawFileReader reader, int scanNumber, CancellationToken token)
        {
            if (scanNumber == reader.LastScanNumber)
            {
                reader.RefreshViewOfFile();

                while (scanNumber == reader.LastScanNumber && reader.InAcquisition)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    try
                    {
                        await Task.Delay(refreshRawRate, token);
                    }
                    catch (TaskCanceledException)
                    {
                        break;
                    }

                    reader.RefreshViewOfFile();
                }
            }
        }

        /// <summary>
        /// Decides when queued ions are charge-assigned and published. Its state lives in the
        /// caller's lists and ref values, so every call for one file must pass the same objects.
        /// </summary>
        private void HandleCurrentIons(
            UtilityService _utilityService,
            ThresholdAggregator processorAggregator, ref ThresholdAggregator agg,
            OptionsViewModel optionsViewModel,
            IChargeData chargeData,
            IChargeAssigner assigner,
            List<ISingleIon> currentIons,
            List<IChargeAssignedIon> chargeAssignedIons,
            List<PlotIonInfo> plotIonInfos,
            Dictionary<int, ScanIonCount> currentScanCounts,
            RawFileReader reader, int scanNumber, IStoriBytesInfo? info,
            ref int continuousAcquisitionStartScan,
            CancellationToken token,
            ref bool inCatchUpMode,
            bool checkBatchSize = true)
        {
            // If using original charge assigner, the first pass covers all ions once acquisition is caught up, then all ions are reprocessed every NonBatchUpdateRate scans.
            // If not, just use batch size.
            if (assigner is OriginalChargeAssigner)
            {
                // Wait until continuous scanning starts before starting to process ions.
                if (continuousAcquisitionStartScan == 0 && scanNumber != reader.LastScanNumber)
                {
                    // In catch-up mode the UI shows a busy state, and no assignment happens until
                    // the scan loop first reaches the last scan known to the reader.
                    WeakReferenceMessenger.Default.Send(new BusyMessage(true, "Catching up to Acquisition"));
                    inCatchUpMode = true;
                    return;
                }

                // Hide busy modal after we catch up to continuous scanning.
                if (inCatchUpMode)
                {
                    WeakReferenceMessenger.Default.Send(new BusyMessage(false));
                    inCatchUpMode = false;
                }

                // then only reprocess when NonBatchUpdateRate scans have been acquired.
                if (continuousAcquisitionStartScan > 0 && (scanNumber - continuousAcquisitionStartScan) < NonBatchUpdateRate && checkBatchSize)
                {
                    // Example with the default rate of 10: after a pass at scan 120, scans 121 to
                    // 129 return here and scan 130 triggers the next full pass.
                    return;
                }

                if (info != null)
                {
                    Console.WriteLine($"Reprocess all ions of size {currentIons.Count} after {info.FileName}");
                }

                // Each pass rebuilds its results from every ion gathered so far, because
                // currentIons is never cleared on this path, so the previous outputs are dropped
                // first.
                chargeAssignedIons.Clear();
                plotIonInfos.Clear();

                // The pass's assigner gets a clone of the processing aggregator, and agg is set to
                // that clone, so the aggregates published and finally saved come from the latest
                // pass.
                var lastAgg = processorAggregator.Clone();

                var tempAssigner = _utilityService.GetChargeAssigner(optionsViewModel, chargeData, lastAgg, po);
                agg = lastAgg;

                var results = tempAssigner.Assign(currentIons, progress: null, token);
                // ChargeAssigned is raised only for ions from scans after the previous pass's
                // scan, so ions that are reassigned from earlier scans are not counted again.
                var processed = continuousAcquisitionStartScan;

                if (results != null)
                {
                    foreach (var result in results)
                    {
                        chargeAssignedIons.Add(result);
                        plotIonInfos.Add(PlotIonInfo.CreateFromChargeAssignedIon(result));
                        if (result.ScanNumber > processed)
                        {
                            currentScanCounts[result.ScanNumber].ChargeAssigned++;
                        }
                    }
                }

                // These messages replace the UI's ion set and aggregates wholesale; the scan
                // counts sent are then cleared so each one is sent once.
                if (plotIonInfos.Count > 0)
                {
                    WeakReferenceMessenger.Default.Send(new ThresholdAggregatesResetMessage(CreateInfos(processorAggregator: agg)));
                    WeakReferenceMessenger.Default.Send(new IonsResetMessage(plotIonInfos.ToArray()));
                    WeakReferenceMessenger.Default.Send(new ScanCountsAddedMessage(currentScanCounts.Values.ToList()));
                    currentScanCounts.Clear();
                }

                continuousAcquisitionStartScan = scanNumber;
            }
            else
            {
                // Assignment runs once batchSize ions are queued, or unconditionally for the final
                // flush.
                if (currentIons.Count >= batchSize || !checkBatchSize)
                {
                    if (info != null)
                    {
                        Console.WriteLine($"Process batch of size {currentIons.Count} after {info.FileName}");
                    }

                    // A copy is passed so the queue can be cleared afterwards.
                    var results = assigner.Assign(currentIons.ToList(), progress: null, token);
                    if (results != null)
                    {
                        foreach (var result in results)
                        {
                            chargeAssignedIons.Add(result);

                            // plotIonInfos is not cleared on this path, so each IonsResetMessage
                            // carries every ion assigned so far for the file.
                            plotIonInfos.Add(PlotIonInfo.CreateFromChargeAssignedIon(result));
                            currentScanCounts[result.ScanNumber].ChargeAssigned++;
                        }
                    }

                    if (plotIonInfos.Count > 0)
                    {
                        WeakReferenceMessenger.Default.Send(new ThresholdAggregatesResetMessage(CreateInfos(processorAggregator: agg)));
                        WeakReferenceMessenger.Default.Send(new IonsResetMessage(plotIonInfos.ToArray()));
                        WeakReferenceMessenger.Default.Send(new ScanCountsAddedMessage(currentScanCounts.Values.ToList()));
                        // Queued ions and scan counts are cleared only when something was
                        // assigned; otherwise they stay queued for the next attempt.
                        currentIons.Clear();
                        currentScanCounts.Clear();
                    }
                }
                else
                {
                    if (info != null)
                    {
                        Console.WriteLine($"Queue size of {currentIons.Count} after {info.FileName}, scan {scanNumber}");
                    }
                }
            }
        }

        /// <summary>
        /// Sends one calibration state per single-charge entry, carrying its charge, mean and
        /// standard deviation, as a single reset.
        /// </summary>
        private static void SendCalibrationMessage(IChargeData chargeData)
        {
            var calibrationChargeStates = new List<CalibrationChargeState>();
            foreach (var single in chargeData.SingleChargeDatas)
            {
                calibrationChargeStates.Add(new CalibrationChargeState(
                    single.Charge, single.Mean, single.StandardDeviation, null));
            }

            WeakReferenceMessenger.Default.Send(new CalibrationResetMessage(calibrationChargeStates));
        }

        /// <summary>
        /// Flattens the selected parameter set of every group into name, key and value entries and
        /// sends them as one reset.
        /// </summary>
        private static void SendParametersMessage(OptionsViewModel optionsViewModel)
        {
            var parameters = new List<II2msParameter>();
            foreach (var group in optionsViewModel.ParameterGroups)
            {
                foreach (var (key, value) in group.SelectedParameters.ParametersBase.GetAllParameters())
                {
                    parameters.Add(new I2msParameter(group.SelectedParameters.ParametersBase.Name, key, value));
                }
            }
            WeakReferenceMessenger.Default.Send(new ParametersResetMessage(parameters));
        }

        /// <summary>
        /// Builds one info per distinct ThresholdEvent value, with its labels taken from
        /// ThresholdAttribute and its count and charge-assignment flag taken from the given
        /// aggregator.
        /// </summary>
        private IEnumerable<ThresholdAggregateInfo> CreateInfos(ThresholdAggregator processorAggregator)
        {
            var infos = new List<ThresholdAggregateInfo>();

            foreach (var x in Enum.GetValues<ThresholdEvent>().Distinct())
            {
                infos.Add(new ThresholdAggregateInfo
                {
                    Id = Enum.GetName(x)!,
                    Name = ThresholdAttribute.GetName(x),
                    Description = ThresholdAttribute.GetDescription(x),
                    Parameter = ThresholdAttribute.GetParameter(x),
                    Count = processorAggregator.GetCount(x),
                    IsChargeAssignment = processorAggregator.GetIsChargeAssignment(x),
                });
            }
            return infos;
        }

        /// <summary>
        /// Leaves the parameter untouched when TryGetParameter finds no value of type T; otherwise
        /// it clamps downward only, so MinIonsInBin 3 becomes 1 while 0 stays 0.
        /// </summary>
        private static void EnsureRealtimeParameterValueMax<T>(ParametersBase p, string key, T maxAllowed, string parameterLabel)
            where T : struct, IComparable<T>
        {
            if (!p.TryGetParameter<T>(key, out var value))
            {
                return;
            }

            if (Comparer<T>.Default.Compare(value, maxAllowed) > 0)
            {
                p.SetParameter(key, maxAllowed);
                return;
            }
        }

        private static void EnsureRealtimeParameterValueMin<T>(ParametersBase p, string key, T minAllowed, string parameterLabel)
            where T : struct, IComparable<T>
        {
            if (!p.TryGetParameter<T>(key, out var value))
            {
                return;
            }

            if (Comparer<T>.Default.Compare(value, minAllowed) < 0)
            {
                p.SetParameter(key, minAllowed);
                return;
            }
        }

        /// <summary>
        /// Cancels any running work. The token source is disposed only when no monitoring task
        /// exists or it has finished, and each task is disposed only once completed; a task that is
        /// still running is left undisposed.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            _cancellationTokenSource?.Cancel();
            if (_MonitoringTask == null || _MonitoringTask.IsCompleted)
            {
                _cancellationTokenSource?.Dispose();
            }
            if (_MonitoringTask?.IsCompleted == true)
            {
                _MonitoringTask.Dispose();
            }
            if (_ProcessingTask?.IsCompleted == true)
            {
                _ProcessingTask.Dispose();
            }
        }

        /// <summary>
        /// Carries one scan's bytes, either a raw CDMS subsection or a whole .stori file, together
        /// with its format and optional raw extras for StoriBytesReader.
        /// </summary>
        private class FlatBufferInfo(
            string fileName, byte[] data, StoriBytesFormat format, IStoriRawAdditionalData? additionalData)
            : IStoriBytesInfo
        {
            private byte[] _data = data;
            private IStoriRawAdditionalData? _additionalData = additionalData;

            /// <summary>
            /// Accepts a file only if it opens, has at least one scan and is still acquiring when
            /// that is required, and if either its first scan has a debug section or a .stori
            /// folder sits beside it. Any exception, including the one GetStoriFolderPath throws
            /// when no such folder exists, yields false, which AddFileIfValid treats as a reason to
            /// retry.
            /// </summary>
            public static async Task<bool> IsI2msRawFile(string rawFilePath, bool requireInAcquisition)
            {
                if (!File.Exists(rawFilePath))
                {
                    return false;
                }

                try
                {
                    using var reader = new RawFileReader(rawFilePath, averager: null);
                    // Reading scan 1 here means a file whose scans cannot be read yet throws and
                    // is rejected.
                    await reader.GetScanInfo(1);

                    if (reader.LastScanNumber == 0)
                    {
                        return false;
                    }

                    if (requireInAcquisition &&
                        !reader.InAcquisition)
                    {
                        return false;
                    }

                    var cdms = await reader.GetDebugSection(reader.FirstScanNumber);
                    if (cdms is { Length: > 0 })
                    {
                        return true;
                    }

                    // Fallback: accept the file when a folder of Stori flatbuffer files sits beside it.
                    return !string.IsNullOrEmpty(GetStoriFolderPath(rawFilePath));
                }
                catch
                {
                    return false;
                }
            }

            public string FileName { get; set; } = fileName;
            public StoriBytesFormat Format { get; } = format;
            /// <summary>
            /// Returns the stored array itself, not a copy.
            /// </summary>
            public byte[] GetBytes()
            {
                return _data;
            }

            public IStoriRawAdditionalData? GetRawAdditionalData()
            {
                return _additionalData;
            }
        }
    }
}
