/*
 * Splits the ions into contiguous index ranges of BatchThreshold size, runs the wrapped assigner
 * on each range in parallel, and gathers all results in a concurrent bag, so output order is not
 * kept. Progress is the share of ranges finished.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using Welveza.Tools;

namespace Welveza.I2MS.ChargeAssignment;

public class OfflineBatchChargeAssigner : IChargeAssigner
{
    private readonly IChargeAssigner _assigner;
    private readonly ParallelOptions _po;
    private readonly Parameters _parameters;

    public OfflineBatchChargeAssigner(Parameters parameters, IChargeAssigner assigner, ParallelOptions po)
    {
        _assigner = assigner;
        _po = po;
        _parameters = parameters;
    }

    public class Parameters : ParametersBase
    {
        [CadmiumParameter(Name = "Batch Threshold", Description = "The minimum number of ions to batch when processing.", Type = typeof(int))]
        public const string BatchThreshold = nameof(BatchThreshold);

        public override void EnsureDefaultValues()
        {
            SetParameter(BatchThreshold, 64000, false);
        }
    }

    /// <inheritdoc />
    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> ions, IProgress<double>? progress = null, CancellationToken token = default)
    {


        var threshold = _parameters.GetParameter<int>(Parameters.BatchThreshold);

        var results = new ConcurrentBag<IChargeAssignedIon>();
        var count = 0;
        // Example: 100000 ions with a threshold of 64000 give ranges 0–64000 and 64000–100000, and
        // batches is 2.
        var batches = (ions.Count / threshold) + 1;
        if (ions.Count == 0)
        {
            return results;
        }
        Parallel.ForEach(Partitioner.Create(0, ions.Count, threshold),_po, range =>
        {
            var ionSpan = ions.ToArray().AsSpan()[range.Item1..(range.Item2)];

            // The inner assigner gets no progress reporter but shares the same cancellation token.
            foreach (var assignedIon in _assigner.Assign(ionSpan.ToArray(), null, token))
            {
                results.Add(assignedIon);
            }

           
            // Interlocked keeps the finished count consistent across ranges running in parallel.
            Interlocked.Add(ref count,1);
            progress?.Report((double)count / batches);
        });

        return results;
    }
}
