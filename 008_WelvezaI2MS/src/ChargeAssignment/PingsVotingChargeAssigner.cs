/*
 * Assigns charge states to single ions by voting on a grid of bins. Each ion first gets candidate
 * charges from how likely its slope is under a normal model per charge. It is then binned by
 * log(m/z − 1.00728), in ppm-wide steps, and by its best charge. Over several rounds each bin
 * votes for the charges of its isotope and charge neighbors, weighted by a Gaussian kernel, and
 * bins are renormalized after each round. After the last round, bins whose even-charge vote share
 * is an outlier are dropped. Each surviving bin's top charge and vote share are then copied to its
 * ions, and ions under the probability or mass cutoff get charge 0 and are left out.
 */
using Welveza.I2MS.ChargeFinder;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welveza.Tools;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Statistics;


namespace Welveza.I2MS.ChargeAssignment;

/// <summary>
/// Entry point that runs the whole voting pipeline. It holds only configuration, and each Assign
/// call builds a fresh grid, so no vote state carries over between calls.
/// </summary>
public class PingsVotingChargeAssigner : IChargeAssigner
{
    private PingsVotingChargeAssigner.Parameters _parameters;
    /// <summary>
    /// Optional sink for counts of ions that pass or fail each cutoff. Every use goes through ?.,
    /// so null just turns the tallies off.
    /// </summary>
    private IThresholdAggregator? _aggregator;
    private IChargeData _chargeData;
    /// <summary>
    /// Passed on to the Parallel.ForEach calls in the nested classes, so it caps parallelism for
    /// charge finding and for all polls.
    /// </summary>
    private ParallelOptions _po;

    public PingsVotingChargeAssigner(IChargeData chargeData, PingsVotingChargeAssigner.Parameters parameters, ParallelOptions po, IThresholdAggregator? aggregator = null)
    {
        _chargeData = chargeData;
        _parameters = parameters;
        _aggregator = aggregator;

        _po = po;
    }

    /// <summary>
    /// Copies the list into an array and hands it to the array overload; the sequence returned is
    /// that overload's array.
    /// </summary>
    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, IProgress<double>? progress = null, CancellationToken token = default)
    {
        var cipsArray = cips.ToArray();
        return Assign(cipsArray, progress, token);
    }

    /// <summary>
    /// Runs the pipeline in a fixed order: build the grid, run nVoteRounds of voting with the
    /// outlier filter folded into the last round, copy winners back to the ions, then apply the
    /// cutoffs. If cancellation is seen at the start of any round, it returns an empty array
    /// instead of partial charges.
    /// </summary>
    public IChargeAssignedIon[] Assign(ISingleIon[] cips, IProgress<double>? progress = null, CancellationToken token = default)
    {
        PingChargeFinder chargeFinder = new PingChargeFinder(_chargeData, _po);
        // Bin width in parts per million. The same value sets the grid's lmz resolution and so
        // decides which ions share a bin.
        double ppm = _parameters.GetParameter<double>(Parameters.PPM);

        // The smallest m/z in the batch maps to index 0, so every input ion gets a nonnegative lmz
        // index.
        LmzIndexer lMzIndexer = new LmzIndexer(FindLogMinMz(cips), ppm);
        // Builds charge neighbor tables for MinCharge..MaxCharge with NumChargeNeighbors entries
        // on each side. The vote rounds ask for that same count, and it must not exceed the table
        // size.
        var zneighborFinder = new ZneighborFinder(
            _parameters.GetParameter<int>(Parameters.MinCharge),
            _parameters.GetParameter<int>(Parameters.MaxCharge),
            _parameters.GetParameter<int>(Parameters.NumChargeNeighbors));

        var lmzGrid = new SlopeLmzGrid(cips, lMzIndexer, zneighborFinder, chargeFinder, _parameters, _aggregator, _po);
        // Must run before any vote. It scores the ions, fills the bins, drops sparse bins and
        // builds the weight kernel that the polls read.
        lmzGrid.CreateGrid();

        var nVoteRounds = _parameters.GetParameter<int>(Parameters.NVoteRounds);
        // Reserves one extra share of progress for the outlier filter. For example, 5 rounds give
        // steps of 1/6: the rounds report from 0 to 4/6 and the filter from 5/6.
        var progressPerRound = 1.0 / (nVoteRounds + 1);

        for (var r = 0; r < nVoteRounds; r++)
        {
            if (token.IsCancellationRequested)
                return Array.Empty<IChargeAssignedIon>();

            lmzGrid.UpdateCounterByVote(_parameters, token, progress, r * progressPerRound, progressPerRound);

            // The even/odd outlier filter runs only once, after the last round has trimmed and
            // normalized the counters. It removes whole bins, so their ions later receive charge
            // 0.
            if (r == nVoteRounds - 1)
            {
                lmzGrid.FilterByAlternatingVoteOutliers(_parameters, token, progress, (r + 1) * progressPerRound, progressPerRound);
            }
        }

        // Returns every ion that produced a candidate and met the minimum initial charge. Ions
        // whose bin was dropped at any stage carry charge 0 and score 0.
        var indexedCips = lmzGrid.AddChargesToCips();

        // With no vote rounds, the winners of the initial normalized per-bin counts are returned
        // without the probability or mass cutoffs, the assigned tally or the final progress
        // report.
        if (nVoteRounds == 0)
        {
            return indexedCips;
        }

        var filteredCips = FilterIons(indexedCips, _parameters.GetParameter<double>(Parameters.ProbabilityCutoff), _parameters.GetParameter<double>(Parameters.MinimumMass));

        // Counted after filtering, so only ions that passed both cutoffs are tallied as assigned.
        _aggregator?.Increment(ThresholdEvent.ChargeAssigned, filteredCips.Length);

        if (progress != null)
        {
            progress.Report(1.0);
        }

        return filteredCips;
    }

    /// <summary>
    /// Both overloads find the smallest m/z and return log(minimum − 1.00728). This matches the lmz
    /// formula in ProcessCIP, so the smallest ion lands on index 0. With no ions, the minimum stays
    /// double.MaxValue.
    /// </summary>
    private static double FindLogMinMz(IEnumerable<ISingleIon> cips)
    {
        double logMzMin = double.MaxValue;
        foreach (var cip in cips)
            logMzMin = Math.Min(logMzMin, cip.Mz);

        return Math.Log(logMzMin - 1.00728);
    }

    /// <summary>
    /// Overload resolution picks this array version for Assign(ISingleIon[]). It gives the same
    /// result as the IEnumerable version but iterates by index.
    /// </summary>
    private static double FindLogMinMz(ISingleIon[] cips)
    {
        double logMzMin = double.MaxValue;
        for (int i = 0; i < cips.Length; i++)
        {
            logMzMin = Math.Min(logMzMin, cips[i].Mz);
        }

        return Math.Log(logMzMin - 1.00728);
    }

    /// <summary>
    /// Keeps an ion only if both its vote share and its mass meet the cutoffs. A rejected ion that
    /// still held a charge is set to charge 0 in place, in the grid's own array. Each rejection is
    /// tallied under one reason, and the probability cutoff takes precedence: a score of 0.4 with
    /// cutoff 0.5 counts as a probability failure even if the mass is also too low.
    /// </summary>
    private IChargeAssignedIon[] FilterIons(IndexedLmzSingleIon[] cips, double probabilityCutoff, double minimumMass)
    {
        var filteredCips = new List<IChargeAssignedIon>();
        for (int i = 0; i < cips.Length; i++)
        {
            var mass = ChargeAssignmentUtility.GetMass(cips[i]);
            if (cips[i].ChargeScore >= probabilityCutoff && mass >= minimumMass)
            {
                filteredCips.Add(cips[i]);
            }
            else
            {
                if(cips[i].Charge > 0) // if it was 0 before getting assigned, theres no need to track what happened to it
                {
                    if(cips[i].ChargeScore < probabilityCutoff)
                    {
                        _aggregator?.Increment(ThresholdEvent.FailedVotingProbabilityCutoff, 1);
                    }
                    else if(mass < minimumMass)
                    {
                        _aggregator?.Increment(ThresholdEvent.FailedMinimumMass, 1);
                    }

                    cips[i].Charge = 0;
                }
            }
        }

        return filteredCips.ToArray();
    }

    #region NestedClasses
    /// <summary>
    /// Wraps an input ion with the grid coordinates and charge results it gains during voting;
    /// other properties pass through to the original ion. ProcessCIP sets LMz, LMzIndex, ZIndex and
    /// the first Charge. AddChargesToCips and FilterIons later overwrite Charge and ChargeScore.
    /// </summary>
    internal class IndexedLmzSingleIon : IChargeAssignedIon
    { 
        public IndexedLmzSingleIon(ISingleIon originalIon, int[] chargeRange)
        { 
            OriginalIon = originalIon;
            // Candidate charges in the order of the result set. Counter(IndexedLmzSingleIon) takes
            // the first element as its start charge and the length as its span.
            ChargeRange = chargeRange;
        }

        public ISingleIon OriginalIon { get; }
        public int ScanNumber => OriginalIon.ScanNumber;
        public int IonNumber => OriginalIon.IonNumber;

        public double Mz => OriginalIon.Mz;

        public double LMz { get; set; }

        /// <summary>
        /// The value that ProcessCIP scores against each charge's normal distribution.
        /// </summary>
        public double Slope => OriginalIon.Slope;

        public int Charge { get; set; }
        public double ChargeScore { get; set; }

        /// <summary>
        /// Together with ZIndex, this forms the (lmz, charge) key of the ion's grid bin.
        /// </summary>
        public int LMzIndex { get; set; }
        public int ZIndex { get; set; }

        public int[] ChargeRange { get;  }

        public double? TimeOfBirth => OriginalIon.TimeOfBirth;
        public double? TimeOfDeath => OriginalIon.TimeOfDeath;
        public double? RSquared => OriginalIon.RSquared;

        /// <summary>
        /// Both intensities are fixed at 1.0 rather than taken from the original ion.
        /// </summary>
        public double MzIntensity => 1.0;
        public double MassIntensity => 1.0;
        public int StoriGroupId => OriginalIon.StoriGroupId;
        public bool IsMultiIonProduct => OriginalIon.IsMultiIonProduct;
        public double InverseInjectionTimeSeconds => OriginalIon.InverseInjectionTimeSeconds;
        public double? FrequencyCorrectionMzDistance => OriginalIon.FrequencyCorrectionMzDistance;
    }

    /// <summary>
    /// Scores one ion's slope against each charge's normal model to produce its candidate charges
    /// and its grid position.
    /// </summary>
    internal class PingChargeFinder
    {
        IChargeData _chargeData;
        readonly ParallelOptions _po;

        public PingChargeFinder(IChargeData chargeData, ParallelOptions po)
        {
            _chargeData = chargeData;
            _po = po;
        }

        /// <summary>
        /// Returns null when no eligible charge scores above 10% of the best. The caller counts
        /// that as a minimum-charge failure.
        /// </summary>
        public IndexedLmzSingleIon? ProcessCIP(ISingleIon singleIon, LmzIndexer lMZIndexer)
        {
            // Slot c holds charge c+1, so the charge data must cover charges 1..Count, one entry
            // per charge. A charge above Count would index past the array.
            var chargeProbs = new double[_chargeData.SingleChargeDatas.Count];

            Parallel.ForEach(_chargeData.SingleChargeDatas, _po, singleChargeData =>
            {
                var mean = singleChargeData.Mean;
                var stddev = singleChargeData.StandardDeviation;

                var normalDist = new Normal(mean, stddev);

                // Adds the density of the ion's slope under that charge's normal distribution; a
                // larger value means the slope sits closer to that charge's mean.
                chargeProbs[singleChargeData.Charge - 1] += normalDist.Density(singleIon.Slope);
            });

            // scaling entire vector to a 0-100%
            var maxProb = chargeProbs.Max();
            // For example, densities 0.002 and 0.0005 become 100 and 25.
            chargeProbs = chargeProbs.Select(x => x / maxProb * 100).ToArray();

            // taking all charges probabilities > 10% and creating an IChargeFinderResul from it
            IList<IChargeFinderResult> probResults = new List<IChargeFinderResult>();
            // The loop runs c from 1 to Length−2, so slot 0 (charge 1) and the last slot never
            // become candidates. A slot qualifies when it scores above 10, i.e. above a tenth of
            // the best.
            for (var c = 1; c < chargeProbs.Length - 1; c++)
                if (chargeProbs[c] > 10.0d)
                    probResults.Add(new ChargeFinderResult(c + 1, chargeProbs[c]));

            if (probResults.Count != 0)
            {
                var chargeProbabilities = new ChargeFinderResultSet(probResults);

                // Uses the same log transform as FindLogMinMz, so the index below is measured from
                // the smallest ion in the batch.
                var lmz = Math.Log(singleIon.Mz - 1.00728);

                // ZIndex is seeded with the best charge, so ions with the same lmz bin and the
                // same best charge share a grid key.
                return new(singleIon, chargeProbabilities.Results.Select(x => x.Charge).ToArray())
                {
                    Charge = chargeProbabilities.BestResult.Charge,
                    LMz = lmz,
                    LMzIndex = lMZIndexer.GetIndex(lmz),
                    ZIndex = chargeProbabilities.BestResult.Charge
                };
            }
            return null;
        }
    }
    /// <summary>
    /// Builds the log-m/z positions of an isotope envelope around a center, spaced by the C12/C13
    /// difference divided by the charge.
    /// </summary>
    internal class IsotopicNegiborhood
    {
        const double mass_c_delta = 1.00335; // difference between C12 and C13

        /// <summary>
        /// Returns the lmz values and each one's signed isotope offset, centered on the pivot. For
        /// example, numberIsotopes 5 and nSkip 0 give 11 slots with offsets −5..5. With nSkip 2
        /// there are 7 slots, and slot pivot+1 sits 3 steps out while still labelled +1.
        /// </summary>
        public static Tuple<double[], int[]> GetIsoNeghbors(double lmz, int charge, int numberIsotopes, int nSkip)
        {
            // lmz is treated as the log of the shifted m/z, so isotope steps are added to exp(lmz)
            // and the sum is logged again.
            var mz = Math.Exp(lmz);

            var neighboorhood = new double[((numberIsotopes - nSkip) * 2) + 1];
            var pivot = numberIsotopes - nSkip;
            var relativeIso = new int[neighboorhood.Length];
            neighboorhood[pivot] = lmz;

            for (int n = 1; n <= numberIsotopes - nSkip; n++)
            {
                neighboorhood[pivot + n] = Math.Log(mz + (((nSkip + n) * mass_c_delta) / charge));
                neighboorhood[pivot - n] = Math.Log(mz - (((nSkip + n) * mass_c_delta) / charge));

                relativeIso[pivot + n] = n;
                relativeIso[pivot - n] = -n;
            }

            return new(neighboorhood, relativeIso);
        }
    }
    /// <summary>
    /// Precomputes, for each allowed charge z, the log-space shifts that move an lmz to nearby
    /// charges while keeping z·exp(lmz) fixed. It then applies those shifts to isotope envelopes.
    /// </summary>
    internal class ZneighborFinder
    {
        int _minCharge, _maxCharge;
        int _nZNeighbors;

        /// <summary>
        /// Keyed by charge. The first array holds z−1..z−n with positive shifts log z − log(z−n);
        /// the second holds z+1..z+n with negative shifts.
        /// </summary>
        Dictionary<int, (ZDeltas[], ZDeltas[])> ZNeighborDeltas { get; set; } = new();

        public ZneighborFinder(int minCharge, int maxCharge, int nZNeighbors = 10)
        {
            _minCharge = minCharge;
            _maxCharge = maxCharge;
            _nZNeighbors = nZNeighbors;

            FillZNeighborhood();
        }

        void FillZNeighborhood()
        {
            for (int z = _minCharge; z <= _maxCharge; z++)
            {
                var neghborh = new ZDeltas[_nZNeighbors];
                var neghborl = new ZDeltas[_nZNeighbors];
                // Adding LzDelta to lmz keeps z·exp(lmz) fixed: for z 10 and neighbor 9, exp(lmz +
                // log 10 − log 9)·9 = exp(lmz)·10. Neighbors at or below charge 0 get a nonfinite
                // shift here and are dropped later by the ZDelta > 0 test.
                var lz = Math.Log(z);
                for (int nz = 1; nz <= _nZNeighbors; nz++)
                {
                    neghborh[nz - 1] = new() { ZDelta = z - nz, LzDelta = lz - Math.Log(z - nz) };
                    neghborl[nz - 1] = new() { ZDelta = z + nz, LzDelta = lz - Math.Log(z + nz) };
                }

                ZNeighborDeltas.Add(z, new(neghborh, neghborl));
            }
        }


        /// <summary>
        /// Returns one ZlmzArray per isotope position. Each lists that position moved to the first
        /// numberZNeighbors lower and higher charges that lie between 1 and _maxCharge, tagged with
        /// its isotope offset and relZ = new charge − z. A charge outside the precomputed range
        /// yields an empty array, so the caller then gets only isotope neighbors.
        /// </summary>
        internal ZlmzArray[] GetChargeRelatedlmz(Tuple<double[], int[]> lmzs, int z, int numberZNeighbors)
        { // assumes that the input is centered around an isotopic neighborhod at z. 
          // numberIsotopes should be odd and the mid point of the isotope neighborhood should be at lmz
            if (!ZNeighborDeltas.ContainsKey(z))
                return Array.Empty<ZlmzArray>();

            List<ZDeltas> Deltas = new List<ZDeltas>();
            var (zneighboroseHigh, zneighboroseLow) = ZNeighborDeltas[z];

            // numberZNeighbors must not exceed the _nZNeighbors the tables were built with, or
            // these reads run past the end of the arrays.
            for (int n = 0; n < numberZNeighbors; n++)
            {
                Deltas.Add(zneighboroseHigh[n]);
                Deltas.Add(zneighboroseLow[n]);
            }


            ZlmzArray[] lmzArray = new ZlmzArray[lmzs.Item1.Length];
            for (int p = 0; p < lmzs.Item1.Length; p++)
            {
                List<ZLmz> outarray = new List<ZLmz>();
                foreach (var delta in Deltas)
                {
                    if (delta.ZDelta > 0 && delta.ZDelta <= _maxCharge)
                    {
                        outarray.Add(new ZLmz()
                        {
                            Charge = delta.ZDelta,
                            LMZ = lmzs.Item1[p] + delta.LzDelta,
                            relIso = lmzs.Item2[p],
                            relZ = delta.ZDelta - z
                        });
                    }
                }

                lmzArray[p] = new ZlmzArray(outarray.ToArray(), lmzs.Item1[p], z);

            }
            return lmzArray;
        }

        /// <summary>
        /// Holds the charge neighbors of one isotope position, along with that position's lmz and
        /// the center charge.
        /// </summary>
        internal class ZlmzArray
        {
            internal ZlmzArray(ZLmz[] zlmzs, double startlmz, int startCharge)
            {
                Zlmzs = zlmzs;
                this.startlmz = startlmz;
                this.startCharge = startCharge;
            }

            internal ZLmz[] Zlmzs { get; set; }
            internal double startlmz { get; set; }
            internal int startCharge { get; set; }

        }

        /// <summary>
        /// One neighbor: its charge, its lmz, and the signed isotope and charge offsets that pick
        /// its vote weight.
        /// </summary>
        internal class ZLmz
        {
            public int Charge { get; set; }
            public double LMZ { get; set; }

            public int relIso { get; set; }

            public int relZ { get; set; }
        }

        internal class ZDeltas
        {
            public int ZDelta { get; set; }
            public double LzDelta { get; set; }
        }
    }

    /// <summary>
    /// Maps log m/z to integer bins of fixed width ppm·1e−6 in log space. Since log differences
    /// approximate relative differences, each bin is about ppm parts per million of the shifted
    /// m/z.
    /// </summary>
    internal class LmzIndexer
    {
        readonly double _logMzMin, _ppm;
        public LmzIndexer(double logMzMin, double ppm = 5)
        {
            _logMzMin = logMzMin;
            _ppm = ppm * 1e-6;
        }

        public int GetIndex(double lmz)
        {
            // Rounds to the nearest bin. For example, ppm 1.5 and an lmz 0.0003 above the minimum
            // give 0.0003 / 1.5e−6 = 200.
            return (int)Math.Round((lmz - _logMzMin) / _ppm);
        }

        public double GetLmzFromIndex(int anIndex)
        {
            // Inverse of GetIndex up to rounding. It returns the bin center, which the vote
            // neighborhoods are built from instead of an ion's exact lmz.
            return anIndex * _ppm + _logMzMin;
        }
    }

    /// <summary>
    /// Holds the vote grid: counters keyed by (lmz index, charge index) bins, the ion count per
    /// bin, and the set of live keys. CreateGrid fills it, the vote rounds rewrite it, and
    /// AddChargesToCips reads it back onto the ions.
    /// </summary>
    internal class SlopeLmzGrid
    {
        readonly IEnumerable<ISingleIon> _lmzIons;
        IndexedLmzSingleIon[] _processedCips;
        readonly LmzIndexer _lMzIndexer; // for a given LogMz wat is the lMzIndex
        readonly ZneighborFinder _zneighborFinder;
        readonly PingChargeFinder _ChargeFinder;
        readonly Parameters _parameters;
        readonly IThresholdAggregator? _aggregator;

        /// <summary>
        /// Charge vote counter per bin. It relies on its indexer supplying a value for an absent
        /// key, which the += in CreateGrid depends on.
        /// </summary>
        internal DefaultDictionary<Tuple<int, int>, Counter> _OCC;
        /// <summary>
        /// Number of ions that fell into each bin. It keeps entries for bins removed later and
        /// scales every vote a bin casts.
        /// </summary>
        internal Dictionary<Tuple<int, int>, int> _VoteMultiplier;
        /// <summary>
        /// Keys still in play. After CreateGrid it is a HashSet used by the Contains filter in
        /// GetNeighborKeys, and RemoveOutlierKeys deletes from it together with _OCC.
        /// </summary>
        ICollection<Tuple<int, int>> _OCCKeys;
        /// <summary>
        /// Vote weight kernel indexed by absolute offsets. It is null until CreateGrid runs, and
        /// each poll throws if it is still null.
        /// </summary>
        private double[,]? _Vote2DMatrix;
        private readonly ParallelOptions _po;

        internal SlopeLmzGrid(IEnumerable<ISingleIon> inputIons, LmzIndexer lMzIndexer, ZneighborFinder zneighborFinder, PingChargeFinder ChargeFinder, Parameters parameters, IThresholdAggregator? aggregator, ParallelOptions po)
        {
            _lmzIons = inputIons;
            _lMzIndexer = lMzIndexer;
            _zneighborFinder = zneighborFinder;
            _ChargeFinder = ChargeFinder;
            _parameters = parameters;
            _aggregator = aggregator;
            _VoteMultiplier = new();

            _OCCKeys = new List<Tuple<int, int>>();
            _processedCips = Array.Empty<IndexedLmzSingleIon>();

            _OCC = new();
            _po = po;
        }


        internal void CreateGrid(bool normalize = true)
        {
            // Builds the kernel from a charge-axis Gaussian (std 2) on the first index and an
            // isotope-axis Gaussian (std 10) on the second.
            _Vote2DMatrix = VoteWeights.Create2dWeights(wtStdZ: 2, wtStdIso: 10) ?? throw new InvalidOperationException("Vote Matrix is null");

            var minimumInitialCharge = _parameters.GetParameter<int>(Parameters.MinimumInitialCharge);

            var ProcessedCips = new ConcurrentBag<IndexedLmzSingleIon>();

            // Ions are scored in parallel into a ConcurrentBag, so _processedCips has no fixed
            // order. Null entries are skipped without being tallied.
            Parallel.ForEach(_lmzIons, _po, cip =>
            {
                if (cip != null)
                {
                    var singleIon = _ChargeFinder.ProcessCIP(cip, _lMzIndexer);
                    if (singleIon != null && singleIon.Charge >= minimumInitialCharge)
                    {
                        ProcessedCips.Add(singleIon);
                    }
                    else
                    {
                        _aggregator?.Increment(ThresholdEvent.FailedMinimumCharge, 1);
                    }
                }
            });

            var voteMultiplier = new Dictionary<Tuple<int, int>, int>();

            // Bins are filled one ion at a time after the parallel pass, since the dictionaries
            // used here are not concurrent.
            foreach (var singleIon in ProcessedCips)
            {
                var lmz_charge = new Tuple<int, int>(singleIon.LMzIndex, singleIon.ZIndex);
                if (voteMultiplier.TryGetValue(lmz_charge, out var count))
                {
                    voteMultiplier[lmz_charge] = count + 1;
                }
                else
                {
                    voteMultiplier.Add(lmz_charge, 1);
                }
                // Each ion adds 1.0 for each of its candidate charges, so a bin's counter holds
                // how many ions list each charge. For example, two ions with candidates 5..7 and
                // 6..8 give [1,2,2,1] starting at charge 5.
                _OCC[lmz_charge] += new Counter(singleIon);
            }

            _processedCips = ProcessedCips.ToArray();

            var minIonsInBin = _parameters.GetParameter<int>(nameof(Parameters.MinIonsInBin));

            // Iterating a copied key list allows bins to be removed from _OCC inside the loop. The
            // tally adds the number of ions discarded with each bin.
            _OCCKeys = _OCC.Keys.ToList();
            foreach (var key in _OCCKeys) //If one bin has fewer than the minimum number of ions, then the ions get thrown away as being to ambiguous for unambiguous charge detection.
            {
                if (voteMultiplier[key] < minIonsInBin)
                {
                    _OCC.Remove(key);
                    _aggregator?.Increment(ThresholdEvent.FailedMinimumIonsInBin, voteMultiplier[key]);
                }
            }

            // Scales each counter to sum to 100 and truncates the scores to whole numbers. Bin
            // size re-enters the polls later through _VoteMultiplier.
            if (normalize)
                foreach (var entry in _OCC)
                    entry.Value.NormalizeCounter();

            // Rebuilt from the surviving bins as a HashSet, which later removals and Contains
            // lookups use.
            _OCCKeys = new HashSet<Tuple<int, int>>(_OCC.Keys);
            _VoteMultiplier = voteMultiplier;
        }


        /// <summary>
        /// Writes each ion's bin winner and vote share onto the ion; ions whose bin is gone get
        /// charge 0 and score 0. It returns the grid's own array, not a copy.
        /// </summary>
        internal IndexedLmzSingleIon[] AddChargesToCips()
        {
            var Poll = GetWinnerStats();
            foreach (var cip in _processedCips)
            {
                var lmz_charge = new Tuple<int, int>(cip.LMzIndex, cip.ZIndex);
                if (Poll.ContainsKey(lmz_charge))
                {
                    var chargeStats = Poll[lmz_charge];
                    cip.Charge = chargeStats.Key;
                    cip.ChargeScore = chargeStats.Value;
                }
                else
                {
                    cip.Charge = 0; // If nothing in the bin survived the vote cut offs
                    cip.ChargeScore = 0;
                }
            }
            return _processedCips;
        }


        /// <summary>
        /// One round: poll every live bin, replace each bin's counter with the votes it received,
        /// keep only the top NTopChargeStates charges if that setting is positive, then renormalize
        /// to 100. If cancellation is requested, the counters are left as they were.
        /// </summary>
        internal void UpdateCounterByVote(Parameters parameters, CancellationToken token, IProgress<double>? progress, double progressShift, double progressMultiplier)
        {
            var numberZNeighbors = parameters.GetParameter<int>(nameof(Parameters.NumChargeNeighbors));
            var numberIsotopeNeighbors = parameters.GetParameter<int>(nameof(Parameters.NumIsotopeNeighbors));
            var keySmear = new Tuple<int, int>(parameters.GetParameter<int>(nameof(Parameters.IWidth)), parameters.GetParameter<int>(nameof(Parameters.ZWidth)));
            var nTopChargeStates = parameters.GetParameter<int>(nameof(Parameters.NTopChargeStates));

            var InputConvulution = RunUnifiedPoll(numberZNeighbors, numberIsotopeNeighbors, keySmear, token, progress, progressShift, progressMultiplier);
            if (token.IsCancellationRequested)
                return;

            // The poll's keys come only from live bins, because GetNeighborKeys filters neighbors
            // to _OCCKeys, and every live bin is then read from the poll.
            ReplaceCounter(InputConvulution, true);

            if (nTopChargeStates > 0)
                TrimCounters(nTopChargeStates);

            NormalizeCounters();

        }

        /// <summary>
        /// For each bin, the winning charge is the start charge of TopN(1), and its probability is
        /// the winner's score over the bin's total. For example, [20,50,30] from charge 5 gives
        /// charge 6 with probability 0.5. Ties go to the lower charge because the sort in TopN is
        /// stable.
        /// </summary>
        internal Dictionary<Tuple<int, int>, KeyValuePair<int, double>> GetWinnerStats()
        {
            var Poll = new Dictionary<Tuple<int, int>, KeyValuePair<int, double>>();

            foreach (var cell in _OCC)
            {
                var cellStat = cell.Value.TopN(1);
                var charge = cellStat.ArrayStartCharge;
                var votesForCharge = cellStat.ChargeStateArray[0];
                var totalVotes = cell.Value.ChargeStateArray.Sum();
                var probability = (votesForCharge / totalVotes);

                Poll[cell.Key] = new(charge, probability);

            }
            return Poll;
        }


        // Voting Algorithms
        internal IDictionary<Tuple<int, int>, Counter> RunUnifiedPoll(int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, CancellationToken token, IProgress<double>? progress, double progressShift, double progressMultiplier)
        {
            var Poll = new ConcurrentDictionary<Tuple<int, int>, Counter>();

            int count = 0;
            bool WeightFix = _parameters.GetParameter<bool>(Parameters.ExperimentalVoteWeights);
            if(_Vote2DMatrix == null)
            {
                throw new InvalidOperationException("Vote Matrix is null");
            }

            Parallel.ForEach(_OCC, _po, (cell, state) =>
            {
                var cellMultiplier = _VoteMultiplier[cell.Key];
                // Cancellation and progress are checked only every 1000 bins. Break stops further
                // bins from starting, but the method still returns its partial poll, which
                // UpdateCounterByVote then discards.
                Interlocked.Increment(ref count);
                if (count % 1000 == 0)
                {
                    if (token.IsCancellationRequested)
                        state.Break();
                    progress?.Report(progressShift +  progressMultiplier * count / _OCCKeys.Count);
                }
                var startCharge = cell.Value.ArrayStartCharge;
                var vote = cell.Value.ChargeStateArray;
                for (int i = 0; i < vote.Length; i++)
                {
                    int charge = startCharge + i;

                    // Charges whose score became zero through truncation or trimming cast no
                    // votes.
                    var counterValue = vote[i] * cellMultiplier;

                    if (counterValue == 0)
                        continue;

                    var neighborhood = GetNeighborKeys(cell.Key, charge, nZNeighbors, nIsoNeighbors, keySmear);
                    foreach (var item in neighborhood)
                    {
                        int currentCharge = item.Key;
                        foreach (var key in item.Value)
                        {
                            int relIso = key.RelIso;
                            int relZ = key.RelZ;

                            
                            Counter toadd;
                            if (WeightFix)
                            {
                                // With ExperimentalVoteWeights, the charge offset indexes the
                                // charge-axis weights (std 2) and the isotope offset indexes the
                                // isotope-axis weights (std 10). The default path below swaps
                                // them.
                                toadd = new Counter(counterValue * _Vote2DMatrix[Math.Abs(key.RelZ), Math.Abs(key.RelIso)], currentCharge);
                            }
                            else
                            {
                                toadd = new Counter(counterValue * _Vote2DMatrix[Math.Abs(key.RelIso), Math.Abs(key.RelZ)], currentCharge);
                            }

                            // AddOrUpdate may rerun the update under contention. Because + builds
                            // a new Counter without changing either operand, a rerun does not add
                            // the vote twice.
                            Poll.AddOrUpdate(key.Key, toadd, (k, currentCounter) => currentCounter + toadd);
                        }
                    }
                }
            });

            return Poll;
        }

        /// <summary>
        /// Gathering form of the poll. A bin's score for a charge is multiplied by its neighbors'
        /// current scores at their charges and by the kernel, and the result is written to the bin
        /// itself rather than to the neighbors.
        /// </summary>
        internal IDictionary<Tuple<int, int>, Counter> RunReverseUnifiedPoll(int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, CancellationToken token, IProgress<double> progress, double progressShift, double progressMultiplier)
        {
            var Poll = new ConcurrentDictionary<Tuple<int, int>, Counter>();

            int count = 0;
            bool WeightFix = _parameters.GetParameter<bool>(Parameters.ExperimentalVoteWeights);
            if (_Vote2DMatrix == null)
            {
                throw new InvalidOperationException("Vote Matrix is null");
            }

            Parallel.ForEach(_OCC, _po, (cell, state) =>
            {
                var cellMultiplier = _VoteMultiplier[cell.Key];
                Interlocked.Increment(ref count);
                if (count % 1000 == 0)
                {
                    if (token.IsCancellationRequested)
                        state.Break();
                    progress.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                }
                var startCharge = cell.Value.ArrayStartCharge;
                var vote = cell.Value.ChargeStateArray;
                for (int i = 0; i < vote.Length; i++)
                {

                    var counterValue = 0d;

                    int charge = startCharge + i;
                    var origVotes = vote[i] * cellMultiplier;

                    var neighborhood = GetNeighborKeys(cell.Key, charge, nZNeighbors, nIsoNeighbors, keySmear);
                    foreach (var item in neighborhood)
                    {
                        int currentCharge = item.Key;
                        foreach (var key in item.Value)
                        {
                            int relIso = key.RelIso;
                            int relZ = key.RelZ;

                            if (WeightFix)
                            {
                                // Reads the neighbor's current score at the neighbor's charge.
                                // Filtered keys are live, so the lookup finds an existing counter.
                                counterValue += _OCC[key.Key].GetValue(currentCharge) * origVotes * _Vote2DMatrix[Math.Abs(key.RelZ), Math.Abs(key.RelIso)];
                            }
                            else
                            {
                                counterValue += _OCC[key.Key].GetValue(currentCharge) * origVotes * _Vote2DMatrix[Math.Abs(key.RelIso), Math.Abs(key.RelZ)];
                            }
                        }
                        var toadd = new Counter(counterValue, charge); // runs each time through a neighborhood inside of each vote category

                        Poll.AddOrUpdate(cell.Key, toadd, (k, currentCounter) => currentCounter + toadd); // Essentialy a weighted sum at each cell in the poll
                    }
                }
            });

            return Poll;
        }


        /// <summary>
        /// Runs only over bins whose winning charge is even. It weighs each neighbor's score and
        /// ion count by the kernel and splits them into neighbors with even isotope and charge
        /// offsets and neighbors where either offset is odd. It then records the even share
        /// evenSum/(evenSum+oddSum) under the winning charge. Bins with an odd winner, and bins
        /// whose total is zero, get no entry.
        /// </summary>
        internal IDictionary<Tuple<int, int>, Counter> RunAlternatingVotes(int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, CancellationToken token, IProgress<double>? progress, double progressShift, double progressMultiplier)
        {
            var EvenPoll = new ConcurrentDictionary<Tuple<int, int>, Counter>();

            int count = 0;
            bool WeightFix = _parameters.GetParameter<bool>(Parameters.ExperimentalVoteWeights);
            if (_Vote2DMatrix == null)
            {
                throw new InvalidOperationException("Vote Matrix is null");
            }

            Parallel.ForEach(_OCC, _po, (cell, state) =>
            {
                var cellMultiplier = _VoteMultiplier[cell.Key];
                Interlocked.Increment(ref count);
                if (count % 1000 == 0)
                {
                    if (token.IsCancellationRequested)
                        state.Break();
                    progress?.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                }


                var winner = cell.Value.TopN(1);
                var evenCounter = 0.0d;

                var startCharge = winner.ArrayStartCharge;

                var counterValue = winner.ChargeStateArray[0];
                if (startCharge % 2 == 0)
                {
                    // The loop adds the bin's own center entry back, at offsets 0,0 where the
                    // kernel weight is 1. Starting evenSum from the negated value cancels that
                    // self-vote exactly.
                    var evenSum = -(counterValue * cellMultiplier);
                    var oddSum = 0d;
                    double totalSum;
                    var neighborhood = GetNeighborKeys(cell.Key, startCharge, nZNeighbors, nIsoNeighbors, keySmear);
                    // this structure allows decoupling of votes caused by charge states relative to isotopic neighbors. 
                    // alternation is achieved by ignoring votes from neighborhoods that are both off in the Z axis and the iso axis
                    // therefore if the true charge is even but is not in this neighborhood, it doesn't get into this analysis
                    foreach (var item in neighborhood)
                    {
                        int currentCharge = item.Key;
                        foreach (var key in item.Value)
                        {
                            int relIso = key.RelIso;
                            int relZ = key.RelZ;

                            if (WeightFix)
                            {
                                evenCounter = _OCC[key.Key].GetValue(currentCharge) * _VoteMultiplier[key.Key] * _Vote2DMatrix[Math.Abs(key.RelZ), Math.Abs(key.RelIso)];
                            }
                            else
                            {
                                evenCounter = _OCC[key.Key].GetValue(currentCharge) * _VoteMultiplier[key.Key] * _Vote2DMatrix[Math.Abs(key.RelIso), Math.Abs(key.RelZ)];
                            }

                            // C# % keeps the sign, so an offset of −1 gives −1 and is still
                            // classed as odd.
                            if ((relIso % 2 != 0) || (relZ % 2 != 0))
                            {
                                oddSum += evenCounter;
                            }
                            else
                            {
                                evenSum += evenCounter;
                            }
                        }
                    }

                    totalSum = evenSum + oddSum;

                    // Bins with a zero total are skipped to avoid dividing by zero. For example,
                    // evenSum 30 and oddSum 10 store 0.75.
                    if (totalSum != 0)
                    {
                        var toadd = new Counter(evenSum / totalSum, startCharge); // evenSum/(totalSum) can be thought of a probability mass for even/high, but it isn't compared against the odd/low.
                        EvenPoll.AddOrUpdate(cell.Key, toadd, (k, currentCounter) => currentCounter + toadd); // This is a running weighted some of probabilities of being even than negative probability of oddness
                    }
                }
            });

            return EvenPoll;
        }

        /// <summary>
        /// Drops bins whose even share lies more than alpha standard deviations from the mean of
        /// all even shares. Removed bins leave both _OCC and _OCCKeys, so AddChargesToCips gives
        /// their ions charge 0, and the tally counts those ions.
        /// </summary>
        internal void RemoveOutlierKeys(IDictionary<Tuple<int, int>, Counter> EvenPoll, CancellationToken token, IProgress<double>? progress, double progressShift, double progressMultiplier, double alpha = 2.326) // (99% one tailed, or 98% two tailed) 
        {
            var charges = new List<double>(EvenPoll.Count);
            foreach (var kvp in EvenPoll)
            {
                // Each EvenPoll counter holds a single value, so slot 0 is the whole even share.
                charges.Add(kvp.Value.ChargeStateArray[0]);
            }

            var (meanSum, stddev) = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(charges);

            // Multiply and Divide by "outlier" z-score table probability
            var LowerClip = stddev * (-alpha) + meanSum;
            var UpperClip = stddev * alpha + meanSum;

            foreach (var kvp in EvenPoll)
            {
                var transform = kvp.Value.ChargeStateArray[0];
                if (transform > UpperClip || transform < LowerClip)
                {
                    var key = kvp.Key;
                    _OCC.Remove(key);
                    _OCCKeys.Remove(key);
                    _aggregator?.Increment(ThresholdEvent.RemovedAsPossibleDoubleIon, _VoteMultiplier[key]);
                }
            }
        }
        /// <summary>
        /// Renormalizes each live bin to whole-number scores summing to at most 100, as in
        /// CreateGrid.
        /// </summary>
        public void NormalizeCounters()
        {
            foreach (var key in _OCCKeys)
                _OCC[key].NormalizeCounter();
        }

        /// <summary>
        /// Replaces each live counter with its trimN highest charges, spanning only from the lowest
        /// to the highest kept charge with zeros in between; see TopN.
        /// </summary>
        public void TrimCounters(int trimN = 3)
        {
            foreach (var key in _OCCKeys)
            {
                var topNCharge = _OCC[key].TopN(trimN);
                _OCC[key] = topNCharge;
            }
        }

        /// <summary>
        /// Swaps in the poll's counter for every live key; a live key missing from newPoll makes
        /// the indexer throw. Passing keepKey false always throws.
        /// </summary>
        public void ReplaceCounter(IDictionary<Tuple<int, int>, Counter> newPoll, bool keepKey = true)
        {
            if (keepKey)
                foreach (var key in _OCCKeys)
                    _OCC[key] = newPoll[key];
            else
                throw new Exception("Must keep the key.");
        }

        /// <summary>
        /// Runs the alternating poll and then the outlier removal, using the same neighborhood
        /// settings as the vote rounds. The progress slot goes to the poll.
        /// </summary>
        public void FilterByAlternatingVoteOutliers(Parameters parameters, CancellationToken token, IProgress<double>? progress, double progressShift, double progressMultiplier)
        {
            var numberZNeighbors = parameters.GetParameter<int>(nameof(Parameters.NumChargeNeighbors));
            var numberIsotopeNeighbors = parameters.GetParameter<int>(nameof(Parameters.NumIsotopeNeighbors));
            var keySmear = new Tuple<int, int>(parameters.GetParameter<int>(nameof(Parameters.IWidth)), parameters.GetParameter<int>(nameof(Parameters.ZWidth)));
            var nTopChargeStates = parameters.GetParameter<int>(nameof(Parameters.NTopChargeStates));

            var evenChargeCalc = RunAlternatingVotes(numberZNeighbors, numberIsotopeNeighbors, keySmear, token, progress, progressShift, progressMultiplier);
            RemoveOutlierKeys(evenChargeCalc, token, progress, progressShift, progressMultiplier);

        }

        /// <summary>
        /// Returns, grouped by charge, the grid keys a bin at startKey votes to when read as charge
        /// startCharge, each tagged with its isotope and charge offsets. The isotope envelope at
        /// startCharge keeps the bin's charge index. Each envelope position is then moved to nearby
        /// charges, and its charge index shifts by the charge difference. With the defaults there
        /// are up to 11 + 44 = 55 base keys, tripled by the charge smear and tripled again by the
        /// isotope smear to 495 before filtering.
        /// </summary>
        internal DefaultDictionary<int, List<NeighborKey>> GetNeighborKeys(Tuple<int, int> startKey, int startCharge, int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, bool filtered = true)
        {
            var (lmzIndex, start_iIndex) = startKey;
            var (isoSmear, ziSmear) = keySmear;
            // Neighborhoods start from the bin center, so all ions in a bin share one
            // neighborhood.
            var startLmz = _lMzIndexer.GetLmzFromIndex(lmzIndex);

            var isotopeNeighbors = IsotopicNegiborhood.GetIsoNeghbors(startLmz, startCharge, nIsoNeighbors, 0);
            var chargeNieghbors = _zneighborFinder.GetChargeRelatedlmz(isotopeNeighbors, startCharge, nZNeighbors);

            DefaultDictionary<int, List<NeighborKey>> neighbors = new();

            List<NeighborKey> startList = new();
            for (int i = 0; i < isotopeNeighbors.Item1.Length; i++)
                startList.Add(new(new(_lMzIndexer.GetIndex(isotopeNeighbors.Item1[i]), start_iIndex), isotopeNeighbors.Item2[i], 0));
            neighbors[startCharge] = startList;


            foreach (var nArray in chargeNieghbors)
                foreach (var n in nArray.Zlmzs)
                {
                    int currCharge = n.Charge;
                    // The charge index moves by the same amount as the charge, keeping the index
                    // and the charge offset aligned.
                    int i = start_iIndex + (currCharge - startCharge);
                    int j = _lMzIndexer.GetIndex(n.LMZ);
                    // Positions below the grid's minimum lmz are dropped; indexes above the grid
                    // are not checked here.
                    if (j >= 0)
                        neighbors[currCharge].Add(new(new(j, i), n.relIso, n.relZ));
                }


            // Charge smear: each entry gets copies at charge index ±1..ziSmear. count is fixed
            // first so the copies are not smeared again, and each copy keeps its source's offsets
            // and therefore its kernel weight.
            if (ziSmear > 0)
                foreach (var item in neighbors)
                { 
                    int count = item.Value.Count;
                    for (int i = 1; i <= ziSmear; i++)
                    {
                        for (int j = 0; j < count; j++)
                        {
                            var pointOfInterest = item.Value[j];
                            var lmz_charge_up = new Tuple<int, int>(pointOfInterest.Key.Item1, pointOfInterest.Key.Item2 + i);
                            var lmz_charge_down = new Tuple<int, int>(pointOfInterest.Key.Item1, pointOfInterest.Key.Item2 - i);

                            item.Value.Add(new(lmz_charge_up, pointOfInterest.RelIso, pointOfInterest.RelZ));
                            item.Value.Add(new(lmz_charge_down, pointOfInterest.RelIso, pointOfInterest.RelZ));
                        }
                    }
                }

            // The isotope smear runs over the already charge-smeared list, so together the two
            // smears cover a rectangle of lmz and charge indices around each entry. Downward
            // copies are made only while the lmz index stays nonnegative.
            if (isoSmear > 0)
                foreach (var item in neighbors)
                {
                    int count = item.Value.Count;
                    for (int i = 1; i <= isoSmear; i++)
                    {
                        for (int j = 0; j < count; j++)
                        {
                            var pointOfInterest = item.Value[j];
                            var lmz_iso_up = new Tuple<int, int>(pointOfInterest.Key.Item1 + i, pointOfInterest.Key.Item2);
                            var lmz_iso_down = new Tuple<int, int>(pointOfInterest.Key.Item1 - i, pointOfInterest.Key.Item2);   // Checks to make sure we don't subtract too much



                            item.Value.Add(new(lmz_iso_up, pointOfInterest.RelIso, pointOfInterest.RelZ));
                            if (pointOfInterest.Key.Item1 >= i)
                                item.Value.Add(new(lmz_iso_down, pointOfInterest.RelIso, pointOfInterest.RelZ));
                        }
                    }
                }

            // Keeping only live keys means every poll writes to and reads from bins that exist.
            if (filtered)
                foreach (var item in neighbors)
                    item.Value.RemoveAll(x => !_OCCKeys.Contains(x.Key));

            return neighbors;
        }
    }

    /// <summary>
    /// Builds the vote kernel from discrete, truncated half-Gaussians.
    /// </summary>
    internal class VoteWeights // Vote Kernel
    {     
        /// <summary>
        /// Returns a 100-long array whose first std·truncate+1 entries hold weights and whose
        /// remaining entries are 0, so std·truncate must stay below 100. With reflect, entry i is
        /// (density(i)+density(i+1))/(density(0)+density(1)), so entry 0 is 1, and the last filled
        /// entry uses density(i) alone. For example, std 2 with truncate 4 fills entries 0..8.
        /// </summary>
        public static double[] get1dWeights(int std, int truncate = 4, bool reflect = true)
        {
            var normalDist = new Normal(0, std);

            double[] output = new double[100];
            if (reflect)
            {
                var max = normalDist.Density(0) + normalDist.Density(1); // "folded normal" for an absolute valued normal dist
                for (int i = 0; i < std * truncate + 1; i++)
                    if (i == std * truncate)
                        output[i] = (normalDist.Density(i) / max);
                    else
                        output[i] = (normalDist.Density(i) + normalDist.Density(i + 1)) / max;

                return output;
            }
            else
            {
                var scalar = normalDist.Density(0);
                for (int i = 0; i < std * truncate + 1; i++)
                    output[i] = normalDist.Density(i) / scalar;

                return output;
            }
        }

        /// <summary>
        /// Outer product: entry [a,b] is charge-axis weight a times isotope-axis weight b. With the
        /// defaults it is nonzero only for a ≤ 8 and b ≤ 40, and [0,0] is 1.
        /// </summary>
        public static double[,] Create2dWeights(int wtStdZ = 2, int wtStdIso = 10)
        {
            var weightsZ = get1dWeights(wtStdZ);
            var weightsIso = get1dWeights(wtStdIso);
            var twoD = new double[100, 100];
            for (int z = 0; z < weightsZ.Length; z++)
                for (int i = 0; i < weightsZ.Length; i++)
                    twoD[z, i] = weightsZ[z] * weightsIso[i];
            return twoD;
        }
    }
    /// <summary>
    /// Score vector over a contiguous charge range: ChargeStateArray[k] is the score for charge
    /// ArrayStartCharge + k.
    /// </summary>
    internal class Counter
    {
        public int ArrayStartCharge { get; private set; }
        /// <summary>
        /// An empty array means no charges, and + treats such a counter as zero.
        /// </summary>
        public double[] ChargeStateArray = Array.Empty<double>();

        public Counter() { }

        public Counter(double Value, int Z)
        {
            ChargeStateArray = new double[] { Value };
            ArrayStartCharge = Z;
        }

        public Counter(double[] chargeStateArray, int arrayStartCharge)
        {
            ChargeStateArray = chargeStateArray;
            ArrayStartCharge = arrayStartCharge;
        }

        public Counter(IndexedLmzSingleIon singleIon)
        {
            ChargeStateArray = Enumerable.Repeat(1.0, singleIon.ChargeRange.Length).ToArray();
            ArrayStartCharge = singleIon.ChargeRange[0];
        }

        /// <summary>
        /// Sums one counter per ion, starting from an empty counter that + replaces with the first
        /// ion's counter.
        /// </summary>
        public Counter(IndexedLmzSingleIon[] singleIons)
        {
            var singleCounter = new Counter();
            foreach (var singleIon in singleIons)
            {
                singleCounter = singleCounter + new Counter(singleIon);
            }

            this.ArrayStartCharge = singleCounter.ArrayStartCharge;
            this.ChargeStateArray = singleCounter.ChargeStateArray;
        }

        /// <summary>
        /// Keeps the N highest scores and returns a new counter spanning from the lowest to the
        /// highest kept charge, with zeros in between. For example, [5,40,10,30] from charge 4 with
        /// N 2 gives [40,0,30] from charge 5. Ties keep the lower charge, and an empty array throws
        /// because Min has nothing to read.
        /// </summary>
        public Counter TopN(int N)
        {
            var toKeep = ChargeStateArray.Select((x, i)      => new KeyValuePair<double, int>(x, i)).OrderByDescending(x => x.Key).Take(N).ToArray();
            var minIndex = toKeep.Min(x => x.Value) + ArrayStartCharge;
            var outputStateArray = new double[toKeep.Max(x => x.Value) + ArrayStartCharge - minIndex + 1];
            
            var orderedToKeep = toKeep.OrderBy(x => x.Value).ToArray();
            var minKey = orderedToKeep[0].Value;
            for (int keyN = 0; keyN < orderedToKeep.Length; keyN++)
            {
                outputStateArray[orderedToKeep[keyN].Value - minKey] = orderedToKeep[keyN].Key;
            }
            return new Counter(outputStateArray, minIndex);
        }

        /// <summary>
        /// Folds the ions in through + and then takes over the sum's start charge and array.
        /// </summary>
        public void Add(IndexedLmzSingleIon[] singleIons)
        {
            var original = this;
            foreach (var singleIon in singleIons)
            {
                original = original + new Counter(singleIon);
            }

            this.ArrayStartCharge = original.ArrayStartCharge;
            this.ChargeStateArray = original.ChargeStateArray;
        }

        /// <summary>
        /// In-place merge of an integer score array. Both arrays are laid on the lower start
        /// charge, over a length covering both spans, and summed. An empty counter adopts the new
        /// start charge instead of its own.
        /// </summary>
        void updateArray(int[] newChargeStateArray, int newArrayStartCharge)
        {
            var originalChargeStateArray = this.ChargeStateArray;
            var originalArrayStartCharge = originalChargeStateArray.Length == 0 ? newArrayStartCharge : this.ArrayStartCharge;

            var lowCharge = newArrayStartCharge >= originalArrayStartCharge ? originalArrayStartCharge : newArrayStartCharge;
            var outputArrayLength = newArrayStartCharge - lowCharge + newChargeStateArray.Length >= originalArrayStartCharge - lowCharge + originalChargeStateArray.Length ? newArrayStartCharge - lowCharge + newChargeStateArray.Length : originalArrayStartCharge - lowCharge + originalChargeStateArray.Length;

            double[] newArray = new double[outputArrayLength];
            for (int i = 0; i < originalChargeStateArray.Length; i++)
                newArray[i + originalArrayStartCharge - lowCharge] += originalChargeStateArray[i];
            for (int i = 0; i < newChargeStateArray.Length; i++)
                newArray[i + newArrayStartCharge - lowCharge] += newChargeStateArray[i];

            this.ArrayStartCharge = lowCharge;
            this.ChargeStateArray = newArray;
        }

        public void Add(IndexedLmzSingleIon singleIon)
        {
            var newChargeStateArray = Enumerable.Repeat(1, singleIon.ChargeRange.Length).ToArray();
            var newArrayStartCharge = singleIon.ChargeRange[0];
            updateArray(newChargeStateArray, newArrayStartCharge);
        }

        /// <summary>
        /// Scales to a sum of 100 and truncates each score. For example, [1,1,1] becomes
        /// [33,33,33], so the sum can fall below 100.
        /// </summary>
        public void NormalizeCounter()
        {
            var norm = 100.0 / ChargeStateArray.Sum();
            for (int i = 0; i < ChargeStateArray.Length; i++)
            {
                var floatingPoint = ChargeStateArray[i] * norm;
                ChargeStateArray[i] = (int)floatingPoint;
            }
        }

        /// <summary>
        /// Charges outside the stored span read as 0.
        /// </summary>
        public double GetValue(int charge)
        {
            if (charge >= ArrayStartCharge && charge <= ArrayStartCharge + ChargeStateArray.Length - 1)
                return ChargeStateArray[charge - ArrayStartCharge];
            else
                return 0;
        }

        /// <summary>
        /// Returns a new counter on the lower start charge without changing either operand. For
        /// example, [1,1] from charge 4 plus [2] from charge 6 gives [1,1,2] from charge 4.
        /// </summary>
        public static Counter operator +(Counter a, Counter b)
        {
            // A null array (set from outside) and the empty array of a default Counter both hold
            // no charges, so b is returned rather than a span from the default start of 0.
            if (a.ChargeStateArray == null || a.ChargeStateArray.Length == 0)
                return b;
            var aarray = a.ChargeStateArray;
            var arangeStart = a.ArrayStartCharge;

            var barray = b.ChargeStateArray;
            var brangeStart = b.ArrayStartCharge;

            var lowCharge = brangeStart >= arangeStart ? arangeStart : brangeStart;
            // The length is set by whichever span reaches the higher charge, measured from
            // lowCharge.
            var outputArrayLength = brangeStart - lowCharge + barray.Length >= arangeStart - lowCharge + aarray.Length ? brangeStart - lowCharge + barray.Length : arangeStart - lowCharge + aarray.Length;

            double[] newArray = new double[outputArrayLength];
            for (int i = 0; i < aarray.Length; i++)
                newArray[i + arangeStart - lowCharge] += aarray[i];
            for (int i = 0; i < barray.Length; i++)
                newArray[i + brangeStart - lowCharge] += barray[i];

            return new Counter(newArray, lowCharge);
        }
    }

    /// <summary>
    /// Parameter keys and defaults for this assigner. Each key's string equals its field name,
    /// which lets the grid look it up either by the field or by nameof(Parameters.X).
    /// </summary>
    public class Parameters : ParametersBase
    {
        /// <summary>
        /// Defaults: charges 4 to 250, bins 1.5 ppm wide, at least 2 ions per bin, 2 charge and 5
        /// isotope neighbors with smears of 1, top 3 charges kept over 5 rounds, a 0.5 probability
        /// cutoff and a 2000 minimum mass.
        /// </summary>
        public override void EnsureDefaultValues()
        {
            base.SetParameter(MinCharge, 4, false);
            base.SetParameter(MinimumInitialCharge, 4, false);
            base.SetParameter(MaxCharge, 250, false);
            base.SetParameter(MinSlope, 0, false);
            base.SetParameter(MaxSlope, 1e7, false);
            base.SetParameter(PPM, 1.5, false);
            base.SetParameter(MinIonsInBin, 2, false);
            base.SetParameter(NumChargeNeighbors, 2, false);
            base.SetParameter(NumIsotopeNeighbors, 5, false);
            base.SetParameter(ZWidth, 1, false);
            base.SetParameter(IWidth, 1, false);
            base.SetParameter(NTopChargeStates, 3, false);
            base.SetParameter(NVoteRounds, 5, false);
            base.SetParameter(ProbabilityCutoff, 0.5, false);
            base.SetParameter(ExperimentalVoteWeights, false, false);
            base.SetParameter(MinimumMass, 2000.0d, false);
        }
        /// <summary>
        /// Used only as the lower bound of the charge neighbor tables; neighbor charges themselves
        /// are limited to 1..MaxCharge.
        /// </summary>
        [CadmiumParameter(Name = "Minimum Charge", Description = "The minimum charge possible. This is usually set to 4-6, as STORI plot determination becomes more difficult at lower charges due to signal to noise. Used by the Z neighbor finder.", Type = typeof(int))]
        public static string MinCharge = "MinCharge";

        [CadmiumParameter(Name = "Maximum Charge", Description = "The max charge possible. Used by the Z neighbor finder.", Type = typeof(int))]
        public static string MaxCharge = "MaxCharge";

        [CadmiumParameter(Name = "Minimum Slope", Description = "The min slope possible.", Type = typeof(double))]
        public static string MinSlope = "MinSlope";

        [CadmiumParameter(Name = "Maximum Slope", Description = "The max slope possible.", Type = typeof(double))]
        public static string MaxSlope = "MaxSlope";

        [CadmiumParameter(Name = "Bin Size (ppm)", Description = "The size of bins in which ions are counted and vote together. Larger bins can lead to more cells being thrown away as they can become more ambiguous if they contain ions from different species. This can be beneficial if trying to observe the most abundant peaks and if one is not concerned with relative quantification.", DecimalPlaces = 2, Type = typeof(double))]
        public static string PPM = "PPM";

        /// <summary>
        /// Compared with each bin's ion count right after binning. The default of 2 drops every bin
        /// that holds a single ion.
        /// </summary>
        [CadmiumParameter(Name = "Minimum Ions In Bin", Description = "A cut off for bins. Bins with fewer than this number of ions are removed from the voting process.", Type = typeof(int))]
        public static string MinIonsInBin = "MinIonsInBin";

        /// <summary>
        /// In Assign this also sizes the ZneighborFinder tables, so the count used in voting
        /// matches them.
        /// </summary>
        [CadmiumParameter(Name = "Number of Charge Neighbors", Description = "How many Charge neighbors to use in voting on a charge (the same isotope in an envelope, but +/- n charge states.", Type = typeof(int))]
        public static string NumChargeNeighbors = "NumChargeNeighbors";

        [CadmiumParameter(Name = "Number of Isotope Neighbors", Description = "How many isotope neighbors to use when voting on a charge.", Type = typeof(int))]
        public static string NumIsotopeNeighbors = "NumIsotopeNeighbors";

        [CadmiumParameter(Name = "Charge Smear", Description = "Determines the 'smear' in the charge axis when finding bins to vote on. (i.e. look at +/- n charges from each bin determined by NumIsotopeNeighbors).", Type = typeof(int))]
        public static string ZWidth = "ZWidth";

        [CadmiumParameter(Name = "Isotope Smear", Description = "Determines the 'smear' in the isotope envelope when finding bins to vote on. (i.e. look at +/- n isotope neighbors from each bin determined by NumChargeNeighbors).", Type = typeof(int))]
        public static string IWidth = "IWidth";

        /// <summary>
        /// A value of 0 or below skips trimming in UpdateCounterByVote.
        /// </summary>
        [CadmiumParameter(Name = "Number of Top Charge States", Description = "Number of charge states kept after the votes are tallied for a bin (higher scores are kept).", Type = typeof(int))]
        public static string NTopChargeStates = "NTopChargeStates";

        /// <summary>
        /// A value of 0 returns the initial bin winners with no cutoffs applied.
        /// </summary>
        [CadmiumParameter(Name = "Number of Vote Rounds", Description = "The number of rounds of votes that the algorithm goes through. There are diminishing returns on more rounds, so there is a balance between rounds and processing time.", Type = typeof(int))]
        public static string NVoteRounds = "NVoteRounds";

        /// <summary>
        /// Compared with the winner's share of its bin's total score, which lies between 0 and 1.
        /// </summary>
        [CadmiumParameter(Name = "Probability Cutoff", Description = "The minimum probability that the best charge state is the right answer.", DecimalPlaces = 2, Type = typeof(double))]
        public static string ProbabilityCutoff = "ProbabilityCutoff";

        /// <summary>
        /// Applied to the best candidate charge from the slope model before binning. Ions that fail
        /// it are tallied together with ions that had no candidate.
        /// </summary>
        [CadmiumParameter(Name = "Minimum Initial Charge", Description = "The minimum initial charge an ion must have in order to be considered for voting.", Type = typeof(int))]
        public static string MinimumInitialCharge = "MinimumInitialCharge";

        /// <summary>
        /// Swaps which kernel axis the isotope and charge offsets index in every poll.
        /// </summary>
        [CadmiumParameter(Name = "Experimental Vote Weights", Description = "Modifies the weighting for isotopic neighbor voting.", Type = typeof(bool))]
        public static string ExperimentalVoteWeights = "ExperimentalVoteWeights";

        /// <summary>
        /// Applied after voting, to the mass from ChargeAssignmentUtility.GetMass.
        /// </summary>
        [CadmiumParameter(Name = "Minimum Mass", Description = "The minimum mass an ion must have in order to be returned.", Type = typeof(double))]
        public static string MinimumMass = "MinimumMass";
    }

    #endregion
}
