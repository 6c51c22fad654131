using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Welveza.I2MS.ChargeFinder;
using Welveza.Tools;

namespace Welveza.I2MS.ChargeAssignment;

/// <summary>
/// Determines the charge of a set of ions. Totally agnostic to the manner of charge finding.
/// </summary>
public class OriginalChargeAssigner : IChargeAssigner
{
    private IThresholdAggregator? _aggregator;

    public class Parameters : ParametersBase
    {
        [CadmiumParameter(Name = "Number of Averaged Ions", Description = "The number of ions to average, ZERO means to ask the charge finder.", Type = typeof(int))]
        public static string NumberOfAveragedIons = nameof(NumberOfAveragedIons);

        [CadmiumParameter(Name = "m/z Tolerance", Description = "The tolerance to use when grouping ions by m/z.", Type = typeof(double), DecimalPlaces = 2)]
        public static string MzTolerance = nameof(MzTolerance);

        [CadmiumParameter(Name = "Minimum Mass", Description = "The minimum mass an ion must have in order to be returned.", Type = typeof(double))]
        public static string MinimumMass = nameof(MinimumMass);

        public override void EnsureDefaultValues()
        {
            SetParameter(NumberOfAveragedIons, 0, false);
            SetParameter(MzTolerance, 5.0, false);
            SetParameter(MinimumMass, 2000.0, false);
        }
    }

    public OriginalChargeAssigner(Parameters parameters, MultiSampleChargeFinder chargeFinder, IThresholdAggregator? aggregator = null)
    {
        NumberOfAveragedIons = parameters.GetParameter<int>(Parameters.NumberOfAveragedIons);
        MzTolerance = parameters.GetParameter<double>(Parameters.MzTolerance);
        MinimumMass = parameters.GetParameter<double>(Parameters.MinimumMass);
        ChargeFinder = chargeFinder;
        _aggregator = aggregator;

        if (NumberOfAveragedIons == 0)
        {
            // Zero means the charge finder decides the batch size, making NumberOfAveragedIons
            // positive for the modulo in Assign.
            NumberOfAveragedIons = chargeFinder.FindRequiredNumberSamples();
        }
    }

    /// <summary>
    /// The number of ions to average, ZERO means to ask the charge finder.
    /// </summary>
    public int NumberOfAveragedIons { get; }

    public double MzTolerance { get; }
    public double MinimumMass { get; }
    private MultiSampleChargeFinder ChargeFinder { get; }

    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> ions, IProgress<double>? progress = null, CancellationToken token = default)
    {
        List<double> ionSlopes = [];
        List<double> ionSlopesForChargeFinding = [];

        var ionsInBatch = 0;
        if (ions.Count < 1)
        {
            return Array.Empty<IChargeAssignedIon>();
        }

        var ionsOrdered = ions.ToArray();

        // Order ions by their mass to charge, this is necessary for the following algorithm to work correctly.
        Array.Sort(ionsOrdered, (x, y) => x.Mz.CompareTo(y.Mz));

        // The batched lowest mz 
        var lowestMzInBatch = ionsOrdered[0].Mz;

        // Holds all ions getting processed in a batch
        var ionsToPossiblyAssign = new List<ISingleIon>();

        // Output 
        var ionsToReturn = new List<IChargeAssignedIon>(ionsOrdered.Length);

        // At least 1, so the modulo never divides by zero; 250 ions report every 2nd index.
        var batchProgress = Math.Max(ionsOrdered.Length, 100) / 100;

        for (var index = 0; index < ionsOrdered.Length; index++)
        {
            if (token.IsCancellationRequested)
            {
                return Array.Empty<IChargeAssignedIon>();
            }

            #region Handle Batch Processing 

            // A batch is processed only when it reaches exactly NumberOfAveragedIons ions all
            // within MzTolerance of its lowest mz.
            if (ionsInBatch % NumberOfAveragedIons == 0 && ionsInBatch != 0)
            {
                // Get the number of ions
                var batchedIonCount = ionsToPossiblyAssign.Count;

                // Get the middle two slopes by slope and average them.
                var ordered = ionsToPossiblyAssign
                    .OrderBy(p => p.Slope);
                
                // The median slope: for an even count the two middle values, for an odd count the
                // middle one twice.
                var averageMiddleSlopeCalc =
                    (float)(ordered.ElementAt(batchedIonCount / 2).Slope +
                            ordered.ElementAt((batchedIonCount - 1) / 2).Slope);

                averageMiddleSlopeCalc /= 2;

                // Filter out  ions if their slope varies more than 30 percent from

                // the mean of the middles two
                var ionsToRemoveFromBatch = new List<ISingleIon>();
                foreach (var ion in ionsToPossiblyAssign)
                {
                    // Keeps ions within a factor of 1.3 of the median, e.g. median 100000 keeps
                    // 76923 to 130000.
                    if (ion.Slope > averageMiddleSlopeCalc * 1.3 ||
                        ion.Slope < averageMiddleSlopeCalc / 1.3)
                    {
                        ionsToRemoveFromBatch.Add(ion);
                    }
                }

                _aggregator?.Increment(ThresholdEvent.RemovedAsSlopeOutlier, ionsToRemoveFromBatch.Count);

                foreach (var ion in ionsToRemoveFromBatch)
                {
                    ionsToPossiblyAssign.Remove(ion);
                }

                // Assign slopes that are associated with 
                ionSlopesForChargeFinding = new List<double>();
                foreach (var ion in ionsToPossiblyAssign)
                {
                    ionSlopesForChargeFinding.Add(ion.Slope);
                }

                if (ionSlopesForChargeFinding.Count > 0)
                {
                    var bestResult = ChargeFinder.FindCharge(ionSlopesForChargeFinding).BestResult;

                    var massesNotInRange = 0;

                    foreach (var ion in ionsToPossiblyAssign)
                    {
                        // Mass from mz and charge with the proton mass; ions below MinimumMass are
                        // counted but not returned.
                        if (ProteomicsUtility.ConvertMzToMass(ion.Mz, bestResult.Charge, 1.007276466) >=
                            MinimumMass)
                        {
                            ionsToReturn.Add(new WrappingChargeAssignedIon(ion, bestResult.Charge, 1, 1));
                        }
                        else
                        {
                            massesNotInRange++;
                        }
                    }

                    _aggregator?.Increment(ThresholdEvent.ChargeAssigned, ionsToPossiblyAssign.Count - massesNotInRange);

                    if (massesNotInRange > 0)
                    {
                        _aggregator?.Increment(ThresholdEvent.FailedMinimumMass, massesNotInRange);
                    }

                }

                // Reset ion information for the processor on the next batch
                ionsToPossiblyAssign = new List<ISingleIon>();
                ionSlopesForChargeFinding = new List<double>();

                // Reset the ion counter for the batched information
                ionsInBatch = 0;
            }

            #endregion

            if (ionsInBatch == 0)
            {
                // If it is beginning a batch start things off!
                lowestMzInBatch = ionsOrdered[index].Mz;
                ionsToPossiblyAssign.Add(ionsOrdered[index]);
                ionSlopes.Add(ionsOrdered[index].Slope);
                ionsInBatch++;
            }
            else if (ionsOrdered[index].Mz < lowestMzInBatch + MzTolerance)
            {
                // Add the current ion to the batch, 
                // if it is within tolerance, it will already be sorted by mz
                ionsToPossiblyAssign.Add(ionsOrdered[index]);
                ionSlopes.Add(ionsOrdered[index].Slope);
                ionsInBatch++;
            }
            else
            {
                // Over the tolerance, a new batch is assigned 
                _aggregator?.Increment(ThresholdEvent.NotEnoughIonsInBatch, ionsToPossiblyAssign.Count);

                lowestMzInBatch = ionsOrdered[index].Mz;
                ionsToPossiblyAssign = new List<ISingleIon>() { ionsOrdered[index] };
                ionSlopes = new List<double>() { ionsOrdered[index].Slope };
                ionsInBatch = 1;
            }

            if (progress is not null && index % batchProgress == 0)
            {
                progress.Report((double)index / ionsOrdered.Length);
            }
        }


        // Batches still open after the loop are never assigned.
        if (progress is not null)
        {
            progress.Report(1.0);
        }

        return ionsToReturn;
    }
}
