using System.Collections.Concurrent;

namespace Welveza.I2MS.ChargeAssignment;

/// <summary>
/// Charge assigner wrapper that can handle massive numbers of ions.
/// Breaks large numbers of ions into batches to reduce memory usage,
/// while optionally running reprocessing in background threads to
/// curtail lost accuracy due to the batching.
/// Periodically reports charge assigned ions so that downstream processing
/// can begin before all ions are charge assigned.
/// </summary>
public class BatchChargeAssigner : IChargeAssigner
{
    /// <summary> Reporter args for ChargeAssignedIonsUpdated. </summary>
    public class ChargeAssignedIonsUpdatedEventArgs : EventArgs
    {
        public ChargeAssignedIonsUpdatedEventArgs(IList<IChargeAssignedIon> assignedIons, int? scansAdded, object context)
        {
            AssignedIons = assignedIons;
            ScansAdded = scansAdded;
            Context = context;
        }

        /// <summary> Provides all the currently accumulated charge assigned ions. May include new results or revised assignments from background reprocessing. </summary>
        public IList<IChargeAssignedIon> AssignedIons { get; }
        /// <summary> Provides the number of scans added to the system before charge assigning new ions. </summary>
        public int? ScansAdded { get; }
        /// <summary> The context object that was provided with this last set of ions. </summary>
        public object Context { get; }
    }

    /// <summary> Reporter args for PercentBatchChargeAssigned. </summary>
    public class PercentBatchChargeAssignedEventArgs : EventArgs
    {
        public PercentBatchChargeAssignedEventArgs(double percent, object context)
        {
            Percent = percent;
            Context = context;
        }
        /// <summary> The percentage of the batch that was charge assigned. Values above 1.0 are possible if matches were found outside their associated batch. </summary>
        public double Percent { get; }
        /// <summary> The context object that was provided with this last set of ions. </summary>
        public object Context { get; }
    }

    /// <summary> Enables reporting the update on the status of the unfilled batch. </summary>
    public event EventHandler<double> PercentBatchFilledUpdated;
    /// <summary> Enables reporting the completed percentage of the batch charge assigned. <see cref="PercentBatchChargeAssignedEventArgs"/> </summary>
    public event EventHandler<PercentBatchChargeAssignedEventArgs> PercentBatchChargeAssigned;
    /// <summary> Enables reporting when there are newly charge assigned ions to process. </summary>
    public event EventHandler<ChargeAssignedIonsUpdatedEventArgs> ChargeAssignedIonsUpdated;

    public BatchChargeAssigner(Parameters parameters, IChargeAssigner chargeAssigner) : this(parameters, chargeAssigner, chargeAssigner) { }
    public BatchChargeAssigner(Parameters parameters, IChargeAssigner syncChargeAssigner, IChargeAssigner asyncChargeAssigner)
    {
        _syncChargeAssigner = syncChargeAssigner;
        _asyncChargeAssigner = asyncChargeAssigner;
        BatchThreshold = parameters.GetParameter<int>(Parameters.BatchThreshold);
        AsyncReprocessingThreshold = parameters.GetParameter<int>(Parameters.AsyncReprocessingThreshold);
        // The async threshold must be a whole multiple of the batch size, and this is only checked
        // when async reprocessing is on. With a batch size of 64000, 192000 passes and 100000
        // throws.
        if (UsingAsyncReprocessing() && AsyncReprocessingThreshold % BatchThreshold != 0)
            throw new ArgumentException("Async Reprocessing batches size must fit evenly into synchronous batch size.");
    }
    public int BatchThreshold { get; }

    public int AsyncReprocessingThreshold { get; }

    /// <summary> Provides a simple check to see if AsyncReprocessing is being used. </summary>
    private bool UsingAsyncReprocessing() { return AsyncReprocessingThreshold > 0; }

    /// <summary> Sync processing chargeAssigner. </summary>
    private readonly IChargeAssigner _syncChargeAssigner;
    /// <summary> Async processing chargeAssigner. (May be the same instance.) </summary>
    private readonly IChargeAssigner _asyncChargeAssigner;

    #region Async Reprocessing Run
    /// <summary> Holds batches waiting for async processing. </summary>
    private BlockingCollection<ProcessingBatch> _asyncProcessingQueue = new();
    /// <summary> Async processing task.(Will be null if not processing.) </summary>
    private Task _asyncProcessingTask = null;
    #endregion Async Reprocessing Run

    #region Sync Run information
    /// <summary> The number of scans added since last charge assign. </summary>
    private int _syncScanCount = 0;
    /// <summary> Holds the current batch to charge assign. </summary>
    private readonly List<ISingleIon> _syncBatchQueue = [];
    #endregion Sync Run information

    #region Async Reprocessing information
    /// <summary> Holds the batch to asynchronously reprocess. </summary>
    private List<ISingleIon> _asyncBatchQueue = [];
    #endregion Async Reprocessing information

    /// <summary> Used to accumulate temporary data while work continues.</summary>
    private readonly ConcurrentQueue<List<IChargeAssignedIon>> _tempResults = [];
    private readonly List<IChargeAssignedIon> _finalBatchResults = [];

    /// <summary> Charge assign the provided ions by adding them scan by scan
    /// to the batches and finalizing afterwards. Supports progress reporting as well.
    /// </summary>
    /// <param name="ions"> Ions to charge assign. </param>
    /// <param name="progress"> Progress reporting. </param>
    /// <param name="token"> Cancellation token. </param>
    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> ions, IProgress<double> progress = null, CancellationToken token = default)
    {
        if (progress != null)
            progress?.Report(0);
        int processedIonsCount = 0;
        // Scans are fed in ascending scan-number order, so batches fill in scan order.
        var ionGroups = ions.GroupBy(x => x.ScanNumber)
            .OrderBy(x => x.Key);
        foreach (var group in ionGroups)
        {
            var groupList = group.ToList();
            AddIonsFromScan(groupList, group.Key, token);
            processedIonsCount += groupList.Count;
            if (progress != null)
                progress?.Report((double)processedIonsCount / ions.Count);
        }
        return AssignRemainingIonsAndFinalize(token: token);
    }

    /// <summary> Adds the ions from the scan and processes them as available. </summary>
    /// <param name="ions"> The ions from the scan. </param>
    /// <param name="context"> Information providing context for the ions. </param>
    /// <param name="token"> Cancellation token. </param>
    public bool AddIonsFromScan(IList<ISingleIon> ions, object context = null, CancellationToken token = default)
    {
        // Update counters.
        _syncScanCount++;

        // Add to sync batch.
        _syncBatchQueue.AddRange(ions);
        // The fill ratio can exceed 1.0 when a scan overshoots the threshold. For example, 32000
        // of 64000 ions gives 0.5.
        double percentBatchFilled = (double)_syncBatchQueue.Count / BatchThreshold;
        PercentBatchFilledUpdated?.Invoke(this, percentBatchFilled);

        // Check if sync batch should be processed now.
        if (_syncBatchQueue.Count >= BatchThreshold)
            ProcessSyncBatch(context, token);

        // Are we processing async reprocessing?
        if (UsingAsyncReprocessing())
        {
            // If we haven't started processing yet, start it now.
            _asyncProcessingTask ??= Task.Run(() => ProcessBatches(token), CancellationToken.None);

            // Add to async batch.
            _asyncBatchQueue.AddRange(ions);

            // Check if async batch should be processed now.
            if (_asyncBatchQueue.Count >= AsyncReprocessingThreshold)
            {
                // Records the newest temporary result list at the moment this async batch is
                // queued. The background loop later removes temporary results only up to this
                // list. It is null when no sync batch has finished yet.
                var tempStoppingPoint = _tempResults.LastOrDefault();
                // The list itself is handed to the background queue. That is why a fresh list is
                // assigned below instead of clearing this one, which would empty the queued batch.
                _asyncProcessingQueue.Add(new(_asyncBatchQueue, tempStoppingPoint, context), token);

                // Clear lists.
                _asyncBatchQueue = [];
            }
        }

        // Returns true only when this call processed the sync batch, leaving it empty.
        return _syncBatchQueue.Count == 0;
    }

    /// <summary> Processes the remaining ions in the sync and async batches, and then finalizes 
    /// processing.
    /// <para> CALL WHEN THERE ARE NO MORE IONS TO PROCESS! </para>
    /// </summary>
    /// <param name="context"> Information providing context for the ions. </param>
    /// <param name="token"> Cancellation token. </param>
    public IList<IChargeAssignedIon> AssignRemainingIonsAndFinalize(object context = null, CancellationToken token = default)
    {
        try
        {
            List<IChargeAssignedIon> tempStoppingPoint = null;
            if (_syncBatchQueue.Count > 0)
                tempStoppingPoint = ProcessSyncBatch(context, token);
            if (_asyncBatchQueue.Count > 0)
                _asyncProcessingQueue.Add(new(_asyncBatchQueue, tempStoppingPoint, context), token);
            // Ends the consuming enumeration in the background loop once the queue is empty.
            // Adding to the queue after this call throws.
            _asyncProcessingQueue.CompleteAdding();
            // Blocks until the background loop has drained every queued batch, so the returned
            // list holds all reprocessed results. On cancellation, the exceptions are swallowed
            // and whatever has accumulated so far is returned.
            _asyncProcessingTask?.Wait(token);
        }
        catch (TaskCanceledException) { }
        catch (OperationCanceledException) { }
        List<IChargeAssignedIon> results;
        lock (padlock)
        {
            results = [.. _finalBatchResults];
            _finalBatchResults.Clear();
            _tempResults.Clear();
        }
        _syncBatchQueue.Clear();
        _syncScanCount = 0;
        _asyncBatchQueue = [];
        _asyncProcessingQueue = new();
        _asyncProcessingTask = null;
        return results;
    }
    /// <summary> Uses the latest pure synchronous method to charge
    /// assign the ions in the batch queue.
    /// </summary>
    private List<IChargeAssignedIon> ProcessSyncBatch(object context, CancellationToken token)
    {
        var assignedIons = _syncChargeAssigner.Assign(_syncBatchQueue, token: token).ToList();
        // The ratio can exceed 1.0. For example, 64500 assigned out of a 64000-ion batch gives
        // about 1.008. The queue is never empty here, because callers process only when it reaches
        // the threshold or has items.
        PercentBatchChargeAssigned?.Invoke(this, new((double)assignedIons.Count / _syncBatchQueue.Count, context));

        if (UsingAsyncReprocessing())
        {
            // With reprocessing on, sync results are only provisional. They stay in the temporary
            // queue until a background batch covering them completes.
            _tempResults.Enqueue(assignedIons);
            // Subscribers receive the merged view of final results plus all provisional ones.
            ChargeAssignedIonsUpdated?.Invoke(this, new(GatherResults(), _syncScanCount, context));
        }
        else
        {
            // Without reprocessing, each sync batch's results are final as soon as they are
            // produced.
            _finalBatchResults.AddRange(assignedIons);
            ChargeAssignedIonsUpdated?.Invoke(this, new(_finalBatchResults, _syncScanCount, context));
        }
        // Clear accumulators now that they have been updated.
        _syncScanCount = 0;

        // Clear batch.
        _syncBatchQueue.Clear();

        return assignedIons;
    }

    /// <summary> Continuously pulls from _asyncProcessingQueue and processes the ions
    /// in the background. Charge assignment process is substantially similar to the
    /// synchronous process. This process will run until _asyncProcessingQueue is marked
    /// CompleteAdding().
    /// </summary>
    /// <param name="token"> Cancellation token. </param>
    private void ProcessBatches(CancellationToken token)
    {
        try
        {
            foreach (var batchInfo in _asyncProcessingQueue.GetConsumingEnumerable(token))
            {
                // cancel early.
                if (token.IsCancellationRequested)
                    break;

                // Process the batch.
                var results = _asyncChargeAssigner.Assign(batchInfo.Ions, token: token);

                // Holds the lock so that adding final results and removing temporary ones appear
                // as one step to GatherResults.
                lock (padlock)
                {
                    // Add the ions.
                    _finalBatchResults.AddRange(results);

                    // Remove temporary batches.
                    while (_tempResults.TryDequeue(out var temp) && temp != batchInfo.TempStoppingPoint) ;

                    // Update.
                    var gatheredResults = GatherResults();
                    // ScansAdded is null for background updates, since no new scans accompany a
                    // revision.
                    ChargeAssignedIonsUpdated?.Invoke(this, new(gatheredResults, null, batchInfo.Context));
                }
            }
        }
        catch (OperationCanceledException) { }
    }

    private List<IChargeAssignedIon> GatherResults()
    {
        // When nothing is provisional, the live final list is returned directly rather than a
        // copy.
        if (_tempResults.IsEmpty) return _finalBatchResults;
        lock (padlock)
        {
            List<IChargeAssignedIon> gatheredResults = [];
            gatheredResults.AddRange(_finalBatchResults);
            gatheredResults.AddRange(_tempResults.SelectMany(x => x));
            return gatheredResults;
        }
    }

    /// <summary> Handles locking for synchronous processing. </summary>
    private static readonly object padlock = new();

    private record ProcessingBatch(List<ISingleIon> Ions, List<IChargeAssignedIon> TempStoppingPoint, object Context);

    /// <summary>
    /// Contains parameters for batch processing.
    /// </summary>
    public class Parameters : ParametersBase
    {
        /// <summary> The minimum number of ions in each batch when synchronously processing. </summary>
        [CadmiumParameter(Name = "Batch Threshold", Description = "The minimum number of ions to batch when synchronously processing.", Type = typeof(int))]
        public const string BatchThreshold = nameof(BatchThreshold);

        /// <summary> The number of ions to batch when asynchronously reprocessing ions combined with previous results. Refocuses purity of batching. Must be multiple of BatchThreshold. </summary>
        [CadmiumParameter(Name = "Async Reprocessing Threshold", Description = "The minimum number of ions to batch when reprocessing ions in the background to create a better final result. ZERO means to not run async background processing.", Type = typeof(int))]
        public const string AsyncReprocessingThreshold = nameof(AsyncReprocessingThreshold);


        /// <summary> Set the default values for various parameters. </summary>
        public override void EnsureDefaultValues()
        {
            // Both defaults are written with false, and async reprocessing stays off because its
            // threshold defaults to zero.
            SetParameter(BatchThreshold, 64000, false);
            SetParameter(AsyncReprocessingThreshold, 0, false);
        }
    }
}
