/*
 * Assigns each ion the charge state whose mean slope lies nearest to the ion's own slope,
 * searching a fixed table of charge states given at construction. Results are yielded lazily, so
 * cancellation checks, aggregator counts and progress reports happen only as the caller
 * enumerates.
 */
using System.Runtime.CompilerServices;
using Welveza.I2MS.ChargeFinder;

namespace Welveza.I2MS.ChargeAssignment;

public class RawSlopeChargeAssigner : IChargeAssigner
{
    #region Constructor

    /// <summary>
    /// Rejects an empty charge table because Assign seeds its nearest-mean search with the first
    /// entry.
    /// </summary>
    public RawSlopeChargeAssigner(IChargeData chargeData, Parameters parameters, IThresholdAggregator? aggregator = null)
    {
        if (chargeData.SingleChargeDatas.Count == 0)
            throw new ArgumentException("Charge data must contain at least one charge state.", nameof(chargeData));

        _chargeData = chargeData;
        _aggregator = aggregator;
    }

    #endregion

    #region Fields

    private readonly IChargeData _chargeData;
    private readonly IThresholdAggregator? _aggregator;

    #endregion

    #region Members

    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> ions, IProgress<double>? progress = null,
        CancellationToken token = new())
    {
        // Sets how often progress is reported. For example, 250 ions give a batch of 2, so every
        // second ion reports, while any count under 200 gives 1, so every ion reports.
        var progressBatch = Math.Max(ions.Count, 100) / 100;
        for (var i = 0; i < ions.Count; i++)
        {
            if (token.IsCancellationRequested)
                yield break;

            var ion = ions[i];
            var bestChargeData = _chargeData.SingleChargeDatas[0];
            var bestChargeDiff = Math.Abs(bestChargeData.Mean - ion.Slope);
            for (var j = 1; j < _chargeData.SingleChargeDatas.Count; j++)
            {
                var diff = Math.Abs(_chargeData.SingleChargeDatas[j].Mean - ion.Slope);
                // Strict less-than keeps the earlier charge state when two means are equally
                // close.
                if (diff < bestChargeDiff)
                {
                    bestChargeDiff = diff;
                    bestChargeData = _chargeData.SingleChargeDatas[j];
                }
            }

            yield return new WrappingChargeAssignedIon(ion, bestChargeData.Charge, 1, 1);
            _aggregator?.Increment(ThresholdEvent.ChargeAssigned, 1);

            if (progress != null && i % progressBatch == 0)
                progress.Report(i / (double)ions.Count);
        }

        // This final report is skipped when cancellation ends the loop through yield break.
        progress?.Report(1);
    }

    #endregion

    public class Parameters : ParametersBase
    {
        public override void EnsureDefaultValues()
        {
        }
    }
}
