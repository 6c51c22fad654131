/*
 * Assigns a charge to each single ion by letting ions vote on each other's charges. Ions are
 * binned on a grid keyed by (log m/z index, initial charge index), and each bin holds a normalized
 * score per candidate charge plus its ion count. In each round every bin sends weighted votes to
 * the filled bins around its isotope and charge neighbours, and each bin then keeps only its top
 * charges and renormalizes. After the last round an even-charge poll removes outlier bins, and
 * each bin's best charge and its share of the score become its winner. Calls must run in the order
 * AddIons, ProcessCurrentIons, Assign, since Assign reads the winner stats that processing leaves
 * on each bin.
 */
#nullable enable
using System;
using System.Buffers;
using System.Linq;
using System.Runtime.InteropServices;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Statistics;
using Welveza.I2MS.ChargeFinder;
using Welveza.Tools;
using TopDownProteomics;
using static Welveza.I2MS.ChargeAssignment.PingsVotingChargeAssigner;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections.Generic;
 
 namespace Welveza.I2MS.ChargeAssignment;
using System.Threading.Tasks;
/// <summary>
/// Holds only settings and builds a fresh voter per call, so no ion state carries over between
/// calls to Assign.
/// </summary>
public class QuickVoteChargeAssigner : IChargeAssigner
{
    private IChargeData _chargeData;
    private Parameters _parameters;
    private ParallelOptions _po;
    /// <summary>
    /// Optional counter of how many ions fail or pass each filter; every use goes through ?. so a
    /// null aggregator just means nothing is counted.
    /// </summary>
    private IThresholdAggregator? _aggregator;

    public QuickVoteChargeAssigner(IChargeData chargeData, Parameters parameters, ParallelOptions po, IThresholdAggregator? aggregator = null)
    {
        _chargeData = chargeData;
        _parameters = parameters;
        _po = po;
        _aggregator = aggregator;
    }

    /// <summary>
    /// The given minimum m/z fixes the origin of the log m/z index for the returned voter, so every
    /// ion later added to it is indexed against that same origin.
    /// </summary>
    public QuickVoteFlexibleChargeAssigner CreateFlexibleChargeAssigner(double minimumMz)
    {
        return QuickVoteFlexibleChargeAssigner.BuildVoter(_parameters, minimumMz, _chargeData, _aggregator, _po);
    }

    /// <summary>
    /// The assigner will add all ions into a usable OccDictionary format and record the votes within each bin.
    /// Once all votes are completed, a charge with the highest normalized vote will be chosen.
    /// Ions can be assigned after all ions are added, but not while new ions are still being added.
    /// </summary>
    /// <returns>An IEnumerable of the ions that pass all filters</returns>
    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips,
         IProgress<double>? progress = null,
        CancellationToken token = default)
    {
        // The index origin comes from the smallest m/z in the batch; LINQ Min throws on an empty
        // list, so an empty input fails here rather than returning nothing.
        var occBuilder = QuickVoteFlexibleChargeAssigner.BuildVoter(_parameters, cips.Min(x => x.Mz), _chargeData, _aggregator, _po);
        occBuilder.AddIons(cips, token);
        occBuilder.ProcessCurrentIons(progress, token);
        // The add and vote steps above run eagerly, but the returned sequence is an iterator, so
        // the probability and mass filters and their aggregator counts only happen as the caller
        // enumerates it.
        return occBuilder.Assign(cips, progress, token);
    }

    /// <summary>
    /// Keeps the bin dictionary across calls, so ions can be added in several batches before
    /// voting; bins are read and written from parallel loops, which is why the dictionary is
    /// concurrent and per-bin merges take a lock.
    /// </summary>
    public class QuickVoteFlexibleChargeAssigner : IFlexibleChargeAssigner
    {
        /// <summary>
        /// Grid of flags sized to the largest bin keys, true where a bin exists; neighbour searches
        /// test it instead of the dictionary, removals set entries back to false, and merging a new
        /// batch clears it so ProcessCurrentIons rebuilds it.
        /// </summary>
        private bool[,]? _lookupCache;
        readonly Parameters _parameters;
        readonly ParallelOptions _po;
        /// <summary>
        /// Weight applied to a vote, indexed by [absolute charge offset, absolute isotope offset]
        /// between the voting bin and the receiving bin.
        /// </summary>
        readonly float[,] _vote2DMatrix;
        readonly LmzIndexer _lMzIndexer;
        readonly ZneighborFinder _zneighborFinder;
        readonly IChargeData _chargeData;
        IThresholdAggregator? _aggregator;

        internal static QuickVoteFlexibleChargeAssigner BuildVoter(Parameters parameters, double minimumMz, 
            IChargeData chargeData, IThresholdAggregator? aggregator, ParallelOptions po)
        {
            var vote2DMatrix = VoteWeightsF.Create2dWeights(2, 10) ?? throw new InvalidOperationException("Vote Matrix is null");
            
            //lmz = ln(mz - 1.00728)
            var ppm = parameters.GetParameter<double>(QuickVoteChargeAssigner.Parameters.PPM);
            // Same log transform that ProcessCIP applies to each ion, so the indexer's origin and
            // the ions' log m/z values are measured the same way.
            var minimumLmz = Math.Log(minimumMz - 1.00728);
            var zneighborFinder = new ZneighborFinder(parameters.GetParameter<int>(QuickVoteChargeAssigner.Parameters.MinCharge), parameters.GetParameter<int>(QuickVoteChargeAssigner.Parameters.MaxCharge), parameters.GetParameter<int>(QuickVoteChargeAssigner.Parameters.NumChargeNeighbors));

            // The ppm setting is handed to the indexer, which turns a log m/z into a bin index.
            LmzIndexer LmziNF = new LmzIndexer(minimumLmz, ppm);
            return new QuickVoteFlexibleChargeAssigner(parameters, LmziNF, zneighborFinder, vote2DMatrix, po, chargeData, aggregator);
        }

        /// <summary>
        /// Bin store keyed by (log m/z index, initial charge index); each value carries the bin's
        /// ion count, its current charge scores, incoming votes and, after processing, its winner.
        /// </summary>
        ConcurrentDictionary<(int, int), BinInfo> _occ = [];

        private QuickVoteFlexibleChargeAssigner(Parameters parameters, LmzIndexer lMzIndexer, ZneighborFinder zneighborFinder, float[,] vote2DMatrix, 
            ParallelOptions po, IChargeData chargeData, IThresholdAggregator? aggregator)
        {
            _parameters = parameters;
            _lMzIndexer = lMzIndexer;
            _zneighborFinder = zneighborFinder;
            _vote2DMatrix = vote2DMatrix;
            _po = po;
            _chargeData = chargeData;
            _aggregator = aggregator;
        }

        /// <summary>
        /// Add ions to the known ion set, and start the process of calculating votes for all ions everytime that
        /// AddIons is called and completes. Ions may be added first and the charges calculated once a large batch
        /// of ions is added.
        /// </summary>
        /// <param name="ions"></param>
        /// <param name="token"></param>
        public void AddIons(IEnumerable<ISingleIon> ions, CancellationToken token = default)
        {
            // With no bins yet, ions go straight into the store; otherwise the batch is built
            // apart and merged afterwards, so the batch is normalized on its own and then weighted
            // against existing bins by ion count.
            var occCurrent = _occ.IsEmpty ? _occ : new ConcurrentDictionary<(int, int), BinInfo>();
            
            var ich = _parameters.GetParameter<int>(Parameters.MinimumInitialCharge); //important parameter to set
            Parallel.ForEach(ions, _po, (ion, state) =>
            {
                var ionDetails = ProcessCIP(ion, _chargeData, _lMzIndexer, ich);
                if (ionDetails != null)
                {
                    (int lmzi, int ZI) key = (ionDetails.LMzIndex, ionDetails.ZIndex);
                    // The first ion in a bin becomes its BinInfo and its score array becomes the
                    // bin's storage; later ions lock that BinInfo, because AddOrUpdate runs its
                    // update delegate outside its own locking and several threads can hit the same
                    // bin.
                    occCurrent.AddOrUpdate(key, 
                        k => new BinInfo { IonCount = 1, PreviousResults = new VotingResults(ionDetails) }, 
                        (k, info) =>
                        {
                            lock(info)
                            {
                                info.IonCount++;
                                info.PreviousResults.MergeIon(ionDetails);
                                return info;
                            }
                        });
                }
                else
                {
                    // ProcessCIP only returns null when the rounded initial charge is below the
                    // minimum, so this count covers exactly those ions.
                    _aggregator?.Increment(ThresholdEvent.FailedMinimumCharge, 1);
                }

            });

            // Turns each bin's summed scores into a distribution while IonCount keeps the weight;
            // for example two ions at start charge 10 with scores [1, 0.5] sum to [2, 1] and
            // normalize to [0.667, 0.333].
            Parallel.ForEach(occCurrent, _po, (cell, state) =>
            {
                cell.Value.PreviousResults.NormalizeScores();
            });

            // Only a separate batch needs merging; when the batch was written straight into the
            // store this step is skipped.
            if (occCurrent != _occ)
            {
                MergeCurrentIntoOcc(occCurrent);
                _lookupCache = null; //reset cache with new information
            }
        }

        /// <summary>
        /// Process all ions previously added with AddIons.
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="token"></param>
        public void ProcessCurrentIons(IProgress<double>? progress = null, CancellationToken token = default)
        {
            // The cache must exist before filtering, since filtering marks removed bins false in
            // it.
            if (_lookupCache == null)
            {
                _lookupCache = CreateLookupCache();
            }
            FilterIonsPreprocessing();

            var nVoteRounds = _parameters.GetParameter<int>(Parameters.NVoteRounds);
            var nZNeighbors = _parameters.GetParameter<int>(Parameters.NumChargeNeighbors); //really "charge" but "Z" is hardcoded in the function.
            var nIsoNeighbors = _parameters.GetParameter<int>(Parameters.NumIsotopeNeighbors); //isotope
            var keySmear = (Iwidth: _parameters.GetParameter<int>(Parameters.IWidth), Zwidth: _parameters.GetParameter<int>(Parameters.ZWidth));
            var ntopChargeStates = _parameters.GetParameter<int>(Parameters.NTopChargeStates); //default 3

            // Progress is split into nVoteRounds plus one equal slices, the extra slice being the
            // outlier poll; with 5 rounds each slice is 1/6 and the poll starts at 5/6.
            double progressDivisor = 1.0 / (nVoteRounds + 1);

            if (progress != null) progress.Report(0);
            for (int i = 0; i < nVoteRounds; i++)
            {
                // An early return skips the winner computation below, so Assign throws for any bin
                // that never received winner stats.
                if (token.IsCancellationRequested) return;
                // The top-charge count is the trim size, so after each round every bin keeps about
                // that many charges.
                RunVote(_vote2DMatrix, _zneighborFinder, _lMzIndexer, _occ, nZNeighbors, nIsoNeighbors, keySmear, ntopChargeStates, i * progressDivisor, progressDivisor, progress, token);
                // The outlier poll runs once, right after the final round; with zero rounds
                // neither runs and winners come straight from the initial density scores.
                if (i == nVoteRounds - 1)
                {
                    RunAlternatingOutliersVote(_vote2DMatrix, _zneighborFinder, _lMzIndexer, _occ, nZNeighbors, nIsoNeighbors, keySmear, (i + 1) * progressDivisor, progressDivisor, progress, token);
                }
            }

            // Winners are computed for every bin still present, after all removals, so Assign
            // finds stats on each bin it can reach.
            foreach (var (key, info) in _occ)
            {
                info.CalculateWinnerStats();
            }

            if (progress != null) progress.Report(1);
        }

        /// <summary>
        /// Create an array indicating if a key is filled or not (for quick lookups to avoid expensive hits to the occ dictionary)
        /// </summary>
        bool[,] CreateLookupCache()
        {
            // Both maxima start at 0, so an empty store yields a 1 by 1 grid with no flag set;
            // keys (3,5) and (10,2) give an 11 by 6 grid.
            int maxMzi = 0;
            int maxZi = 0;
            foreach ((int mz, int z) in _occ.Keys)
            {
                maxMzi = Math.Max(maxMzi, mz);
                maxZi = Math.Max(maxZi, z);
            }
            var cache = new bool[maxMzi + 1, maxZi + 1];
            foreach ((var key, var val) in _occ)
            {
                (int mz, int z) = key;
                cache[mz, z] = true;
            }
            return cache;
        }

        void FilterIonsPreprocessing()
        {
            //Pre filter cells based on minIonsPerBin
            var minIonsPerBin = _parameters.GetParameter<int>(Parameters.MinIonsInBin);

            // A minimum of 1 or less keeps every bin, since every stored bin holds at least one
            // ion.
            if (minIonsPerBin > 1)
            {
                // Keys are copied to a list first so bins can be removed while walking them.
                foreach (var key in _occ.Keys.ToList())
                {
                    if (_occ[key].IonCount < minIonsPerBin)
                    {
                        if (_occ.TryRemove(key, out var info))
                        {
                            // Clearing the flag hides the removed bin from neighbour searches,
                            // which index the store directly once a flag is true; the aggregator
                            // counts the bin's ions, not one bin.
                            _lookupCache![key.Item1, key.Item2] = false;
                            _aggregator?.Increment(ThresholdEvent.FailedMinimumIonsInBin, info.IonCount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Process all specified ions previously by AddIons()
        /// </summary>
        public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> ions,
            IProgress<double>? progress = null,
            CancellationToken token = default)
        {
            // Each ion is re-binned with ProcessCIP to find its bin, so the ions passed here
            // should be the ones added earlier and indexed with the same settings.
            var probCutoff = _parameters.GetParameter<double>(Parameters.ProbabilityCutoff);
            var minMass = _parameters.GetParameter<double>(Parameters.MinimumMass);

            var ich = _parameters.GetParameter<int>(Parameters.MinimumInitialCharge); //important parameter to set
            foreach (var ion in ions)
            {
                var ionDetails = ProcessCIP(ion, _chargeData, _lMzIndexer, ich);
                if (ionDetails != null)
                {
                    if (_occ.TryGetValue((ionDetails.LMzIndex, ionDetails.ZIndex), out var info))
                    {
                        var wsInfo = info.WinnerStats;
                        if (wsInfo == null)
                        {
                            // A bin without winner stats means ProcessCurrentIons did not finish
                            // since this bin was created or merged.
                            throw new TopDownException($"Can't find charge or score for ion number {ion.IonNumber}.");
                        }
                        else if (wsInfo.Probability < probCutoff)
                        {
                            // The comparison is strict: a winner probability exactly equal to the
                            // cutoff is kept.
                            _aggregator?.Increment(ThresholdEvent.FailedVotingProbabilityCutoff, 1);
                            continue;
                        }
                        else
                        {
                            var wrappedIon = new WrappingChargeAssignedIon(ion, wsInfo.Charge, 1, wsInfo.Probability);

                            // Mass is computed from the assigned charge, so it can only be checked
                            // after wrapping the ion.
                            var mass = ChargeAssignmentUtility.GetMass(wrappedIon);

                            if (mass < minMass)
                            {
                                _aggregator?.Increment(ThresholdEvent.FailedMinimumMass, 1);
                                continue;
                            }

                            _aggregator?.Increment(ThresholdEvent.ChargeAssigned, 1);
                            yield return wrappedIon;
                        }
                    }
                    else
                    {
                        // Ions whose bin was removed by the minimum-ions filter or the outlier
                        // poll land here and are counted under the probability event.
                        _aggregator?.Increment(ThresholdEvent.FailedVotingProbabilityCutoff, 1);
                    }
                }
                else
                {
                    _aggregator?.Increment(ThresholdEvent.FailedMinimumCharge, 1);
                }
            }
        }

        /// <summary>
        /// NOT FOR USER: provides access to the internals of the assigner. subject to change without notice.
        /// </summary>
        /// <returns></returns>
        internal ConcurrentDictionary<(int, int), BinInfo> GetOCC() => _occ;

        /// <summary>
        /// Estimates an initial charge by dividing the ion's slope by the mean slope of charge 1,
        /// then scores neighbouring charges by the normal density of the slope under each charge's
        /// distribution. The result holds the bin key (log m/z index, initial charge) plus a score
        /// array beginning at the lowest accepted charge.
        /// </summary>
        internal static IonDetails? ProcessCIP(ISingleIon singleIon, IChargeData chargeData,
            LmzIndexer lMZIndexer, int minimumCharge)
        {
            //LMZI (Log m/z(?) index) contains array indices for that mz
            //ZI (Z index) - the starting charge value for the ion

            double singleChargeMean = chargeData.SingleChargeDatas[0].Mean;
            // For example a slope of 12.4 over a charge 1 mean of 1.0 rounds to 12.
            int ZI = (int)Math.Round(singleIon.Slope / singleChargeMean);
            

            if (ZI < minimumCharge) //dont allow ions below the minimum charge, these are just noise.
            {
                return null;
            }
            else if (ZI > chargeData.SingleChargeDatas.Count)
            {
                // Clamped to the top charge so the lookup below, which uses ZI - 1, stays inside
                // the list.
                ZI = chargeData.SingleChargeDatas.Count; //this should never happen, and is just to prevent it from crashing here.
            }


            List<(int index, float density)> densityScores = new();
            //get probability
            float maxProb = GetDensity(chargeData.SingleChargeDatas[ZI - 1], singleIon.Slope); //this is a slope is not a charge state, it is converted in the charge data
            // Neighbouring charges are kept only while their density exceeds 10% of the density at
            // the initial charge.
            float probabilityCutoff = maxProb * 0.1f;
            
            //starting ZI, get probabilityScore (0->1)
            densityScores.Add((ZI, 1f));


            //to the left
            int zi = ZI - 1;
            // Walks down from ZI - 1 and stops at the first charge below the cutoff or at charge
            // 1; for ZI 12 with charge 11 at 0.5 and charge 10 at 0.05 of the peak, only charge 11
            // is added.
            while (zi > 0)
            {
                float prob = GetDensity(chargeData.SingleChargeDatas[zi - 1], singleIon.Slope);
                if (prob > probabilityCutoff)
                {
                    // Inserting at the front keeps charges ascending, so score i belongs to charge
                    // StartCharge + i.
                    densityScores.Insert(0, (zi--, prob / maxProb));
                }
                else
                {
                    break;
                }
            }

            zi = ZI + 1;
            // Walks up the same way and stops at the first charge below the cutoff; with charge 13
            // at 0.3 and 14 at 0.08 of the peak, the scores become [0.5, 1, 0.3] starting at
            // charge 11.
            while (zi < chargeData.SingleChargeDatas.Count)
            {
                float prob = GetDensity(chargeData.SingleChargeDatas[zi - 1], singleIon.Slope);
                if (prob > probabilityCutoff)
                {
                    densityScores.Add((zi++, prob / maxProb));
                }
                else
                {
                    break;
                }
            }

            if (densityScores.Count == 0)
            {
                return null;
            }

            double lmz = Math.Log(singleIon.Mz - 1.00728);
            var index = lMZIndexer.GetIndex(lmz); //lmz index

            // ZIndex is the initial charge itself, so the charge axis of the bin grid is in charge
            // units.
            return new IonDetails(index, ZI, densityScores[0].index, densityScores.Select(x => x.density).ToArray());
        }

        /// <summary>
        /// Normal density of the slope under one charge's slope distribution, used only for
        /// relative comparison between charges.
        /// </summary>
        static float GetDensity(ISingleChargeData data, double slope)
        {
            double mean = data.Mean;
            double stdDev = data.StandardDeviation;
            var normal = new Normal(mean, stdDev);
            return (float)normal.Density(slope);
        }

        /// <summary>
        /// New keys take the batch's BinInfo as is; existing keys merge it under a lock for the
        /// same reason as in AddIons.
        /// </summary>
        internal void MergeCurrentIntoOcc(ConcurrentDictionary<(int, int), BinInfo> current)
        {
            Parallel.ForEach(current, _po, (cell, state) =>
            {
                var (key, newInfo) = cell;
                _occ.AddOrUpdate(key, k => newInfo, (k, occInfo) =>
                {
                    lock (occInfo)
                    {
                        occInfo.MergeBinInfo(newInfo);
                        return occInfo;
                    }
                });
            });
        }

        /// <summary>
        /// Two phases: first every bin sends votes into its neighbours' Votes from its current
        /// scores, then every bin turns its collected votes into new scores. Keeping them apart
        /// means no bin's scores change while others are still reading them.
        /// </summary>
        void RunVote(float[,] vote2DMatrix, ZneighborFinder zneighborFinder, LmzIndexer lMzIndexer, ConcurrentDictionary<(int Lmz, int Z), BinInfo> occ,
            int nZNeighbors, int nIsoNeighbors, (int Lmz, int Z) keySmear, int trimN, double progressShift, double progressMultiplier,
            IProgress<double>? progress = null, CancellationToken token = default)
        {
            int total = occ.Count;
            int count = 0;

            //Add votes for ions in bin
            Parallel.ForEach(occ, _po, (cell, state) =>
            {
                (int, int) key = cell.Key;
                var info = cell.Value;
                VotingResults ps = info.PreviousResults;
                // The rented array must hold every neighbour found for one charge, since
                // AddNeighbor writes without checking the count against its length.
                Neighbor[] neighborsValues = ArrayPool<Neighbor>.Shared.Rent(500);

                for (int chargeIndex = 0; chargeIndex < ps.Scores.Length; chargeIndex++) //for each charge
                {
                    var charge = ps.StartCharge + chargeIndex;

                    // A bin votes with its ion count times its score; a 3-ion bin scoring 0.6 at
                    // charge 20 has weight 1.8, and a neighbour at charge offset 1 and isotope
                    // offset 2 gets 1.8 times matrix[1,2] added to its vote for charge 21.
                    float initialScore = info.IonCount * ps.Scores[chargeIndex];

                    var neighborCount = GetNeighbors_Legacy(neighborsValues, key,
                        charge, nZNeighbors, nIsoNeighbors, keySmear, occ, _lookupCache!, lMzIndexer, zneighborFinder, _lookupCache!.GetLength(0), _lookupCache!.GetLength(1));

                    for (int i = 0; i < neighborCount; i++)
                    {
                        var val = neighborsValues[i];
                        var relIsotope = val.RelativeIsotope;
                        var relZ = val.RelativeCharge;

                        int neighborCharge = charge + relZ;
                        float score = initialScore * vote2DMatrix[Math.Abs(relZ), Math.Abs(relIsotope)];
                        // The direct lookup relies on the cache flag, since neighbours are only
                        // listed when their flag is true, and AddOrUpdate on the concurrent vote
                        // map keeps simultaneous votes from several bins from being lost.
                        occ[val.Key].Votes.AddOrUpdate(neighborCharge, score, (k, v) => v + score);
                    }
                } 
                Interlocked.Increment(ref count);
                // The counter is read after the increment without synchronization, so progress
                // reports and cancellation checks are approximate; Break stops scheduling further
                // bins.
                if (count % 1000 == 0)
                {
                    if (token.IsCancellationRequested) state.Break();
                    progress?.Report(progressShift + progressMultiplier * count / total);
                }
                ArrayPool<Neighbor>.Shared.Return(neighborsValues);
            });

            //trim votes and re-add them to ps
            Parallel.ForEach(occ, _po, (cell) =>
            {
                var (key, info) = cell;
                // Trims each bin to its top charges and normalizes them to sum to 1, replacing
                // PreviousResults and clearing Votes.
                info.ProcessVotes(trimN);
            });
        }

        /// <summary>
        /// An experiment to make ions without the alternating outlier pattern more likely to be assigned charge, designed to thwart isotope finders.
        /// </summary>
        void RunAlternatingOutliersVote(float[,] vote2DMatrix, ZneighborFinder zneighborFinder, LmzIndexer lMzIndexer, ConcurrentDictionary<(int Lmz, int Z), BinInfo> occ,
            int nZNeighbors, int nIsoNeighbors, (int Lmz, int Z) keySmear, double progressShift, double progressMultiplier, 
            IProgress<double>? progress = null, CancellationToken token = default)
        {
            int total = occ.Count;
            int count = 0;

            // Bins whose poll value lies more than this many standard deviations from the mean are
            // removed.
            const float nSigma = 2.326f; //99th percentile is 2.326
            // Holds one poll value per bin, the even share of that bin's neighbour support.
            ConcurrentDictionary<(int, int), float> _evenPoll = new();

            //Add votes for ions in bin
            Parallel.ForEach(occ, _po, (cell, state) =>
            {
                (int, int) key = cell.Key;
                var info = cell.Value;
                Neighbor[] neighborsValues = ArrayPool<Neighbor>.Shared.Rent(500);

                var votingResult = info.PreviousResults;

                for (int chargeIndex = 0; chargeIndex < votingResult.Scores.Length; chargeIndex++) //for each charge
                {
                    var charge = votingResult.StartCharge + chargeIndex;
                    // Only even charges are polled: for each, neighbour support at an odd isotope
                    // or charge offset goes in one sum, support where both offsets are even in the
                    // other.
                    if (charge % 2 != 0) continue; //only even charges are polled

                    float oddScore = 0;
                    // The even sum starts at minus this bin's own weight for the charge, which
                    // offsets the bin's own score if it is listed among its neighbours at offsets
                    // 0 and 0.
                    float evenScore = -(info.IonCount * votingResult.Scores[chargeIndex]);
                    var neighborCount = GetNeighbors_Legacy(neighborsValues, key,
                        charge, nZNeighbors, nIsoNeighbors, keySmear, occ, _lookupCache!, lMzIndexer, zneighborFinder, _lookupCache!.GetLength(0), _lookupCache!.GetLength(1));
                    for (int i = 0; i < neighborCount; i++)
                    {
                        var val = neighborsValues[i];
                        var relIsotope = val.RelativeIsotope;
                        var relZ = val.RelativeCharge;

                        int neighborCharge = charge + relZ;
                        var bi = occ[val.Key];
                        // Unlike RunVote, this reads the neighbour's own current score for the
                        // implied charge, weighted by its ion count, so support measures how well
                        // neighbours already agree.
                        float score = bi.PreviousResults.GetValue(neighborCharge) * bi.IonCount * vote2DMatrix[Math.Abs(relZ), Math.Abs(relIsotope)];
                        if (relIsotope % 2 != 0 || relZ % 2 != 0)
                        {
                            oddScore += score;
                        }
                        else
                        {
                            evenScore += score;
                        }
                    }

                    var totalVote = evenScore + oddScore;
                    if (totalVote != 0)
                    {
                        // Each write replaces the bin's previous entry, so the stored value comes
                        // from the last polled even charge with a non-zero total.
                        _evenPoll[key] = evenScore / totalVote;
                    }
                }
                Interlocked.Increment(ref count);
                if (count % 1000 == 0)
                {
                    if (token.IsCancellationRequested) state.Break();
                    progress?.Report(progressShift + progressMultiplier * count / total);
                }
                ArrayPool<Neighbor>.Shared.Return(neighborsValues);
            });

            //calculate counts and dismiss results more than nSigma SD from the mean
            List<double> values = new(_evenPoll.Count);
            foreach (var cell in _evenPoll)
            {
                var (key, val) = cell;
                values.Add(val);
            }

            // If too few values exist for a mean and standard deviation, the results are NaN,
            // every comparison below is false and no bin is removed.
            var (mean, standardDeviation) = Statistics.MeanStandardDeviation(values);

            // For example a mean of 0.5 and deviation of 0.1 give bounds of about 0.267 and 0.733,
            // so a bin polling 0.8 is removed.
            var lowerBound = (standardDeviation * -nSigma) + mean;
            var upperBound = (standardDeviation * nSigma) + mean;

            foreach (var val in _evenPoll)
            {
                var (key, value) = val;
                if (value > upperBound || value < lowerBound)
                {
                    if (occ.TryRemove(key, out var info))
                    {
                        _lookupCache![key.Item1, key.Item2] = false;
                        // Removed bins are hidden from the cache and their ions counted under the
                        // possible double ion event.
                        _aggregator?.Increment(ThresholdEvent.RemovedAsPossibleDoubleIon, info.IonCount);
                    }
                }
            }
        }

        /// <summary>
        /// Collect the filled bins around the isotope and charge neighbors of a bin, and return how many were written to result.
        /// </summary>
        int GetNeighbors_Legacy(Neighbor[] result, (int Lmz, int Z) startKey, int startCharge, int nZNeighbors, int nIsoNeighbors, (int Lmz, int Z) keySmear,
            ConcurrentDictionary<(int Lmz, int Z), BinInfo> occ, bool[,] lookupCache, LmzIndexer lMzIndexer, ZneighborFinder zneighborFinder, int maxMzIndex, int maxZIndex)
        {
            // Isotope neighbours come from the bin's log m/z at the voted charge; charge
            // neighbours are then derived from those isotope positions at nearby charges.
            var (startMzIndex, startZIndex) = startKey;
            var (mzSmear, zSmear) = keySmear;

            var isoNeighbors = IsotopicNegiborhood.GetIsoNeghbors(lMzIndexer.GetLmzFromIndex(startMzIndex), startCharge, nIsoNeighbors, 0);
            var chargeNeighbors = zneighborFinder.GetChargeRelatedlmz(isoNeighbors, startCharge, nZNeighbors);

            int neighborCount = 0;

            //isotope neighbors share the charge index of the start bin
            for (int i = 0; i < isoNeighbors.Item1.Length; i++)
            {
                // Item1 holds the neighbours' log m/z values and Item2 their isotope offsets; the
                // charge offset is 0, so the charge index stays the start bin's.
                AddNeighbor(lMzIndexer.GetIndex(isoNeighbors.Item1[i]), startZIndex, (short)isoNeighbors.Item2[i], 0,
                    mzSmear, zSmear, occ, lookupCache, result, maxMzIndex, maxZIndex, ref neighborCount);
            }

            //charge neighbors are shifted on the charge axis relative to the start charge
            foreach (var zlmzArray in chargeNeighbors)
            {
                foreach (var zlmz in zlmzArray.Zlmzs)
                {
                    // The voted charge can differ from the bin's own charge index, so the offset
                    // is applied to the index; a bin at index 20 voting for charge 22 finds charge
                    // 23 neighbours at index 21.
                    int zIndex = startZIndex + (zlmz.Charge - startCharge);
                    int mzIndex = lMzIndexer.GetIndex(zlmz.LMZ);
                    if (mzIndex >= 0)
                    {
                        AddNeighbor(mzIndex, zIndex, (short)zlmz.relIso, (short)zlmz.relZ,
                            mzSmear, zSmear, occ, lookupCache, result, maxMzIndex, maxZIndex, ref neighborCount);
                    }
                }
            }

            return neighborCount;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void AddNeighbor(int keyMz, int keyZ, short relIso, short relZ, ConcurrentDictionary<(int Lmz, int Z), BinInfo> occ,
            bool[,] lookupCache, Span<Neighbor> outList, int maxMzIndex, int maxZIndex, ref int neighborCount)
        {
            // Keys outside the cache grid cannot be stored bins, so they are rejected before the
            // flag is read.
            if (keyMz >= 0 && keyMz < maxMzIndex && keyZ >= 0 && keyZ < maxZIndex && lookupCache[keyMz, keyZ])
            {
                outList[neighborCount++] = new Neighbor((keyMz, keyZ), relIso, relZ);
            }
        }

        /// <summary>
        /// Add the bin and the bins within the smear around it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void AddNeighbor(int keyMz, int keyZ, short relIso, short relZ, int lMzSmear, int zSlopeSmear, ConcurrentDictionary<(int Lmz, int Z), BinInfo> occ,
            bool[,] lookupCache, Span<Neighbor> outList, int maxMzIndex, int maxZIndex, ref int neighborCount)
        {
            // Visits the centre cell, then each row within the charge smear above and below, and
            // within each such row the cells within the m/z smear on both sides; with both widths
            // 1 that is 9 cells. Offsets along m/z are only tried inside the charge loop, so a
            // charge smear of 0 checks the centre alone.
            AddNeighbor(keyMz, keyZ, relIso, relZ, occ, lookupCache, outList, maxMzIndex, maxZIndex, ref neighborCount);
            for (int zOffset = 1; zOffset <= zSlopeSmear; zOffset++)
            {
                AddNeighbor(keyMz, keyZ + zOffset, relIso, relZ, occ, lookupCache, outList, maxMzIndex, maxZIndex, ref neighborCount);
                AddNeighbor(keyMz, keyZ - zOffset, relIso, relZ, occ, lookupCache, outList, maxMzIndex, maxZIndex, ref neighborCount);
                for (int mzOffset = 1; mzOffset <= lMzSmear; mzOffset++)
                {
                    AddNeighbor(keyMz + mzOffset, keyZ + zOffset, relIso, relZ, occ, lookupCache, outList, maxMzIndex, maxZIndex, ref neighborCount);
                    AddNeighbor(keyMz + mzOffset, keyZ, relIso, relZ, occ, lookupCache, outList, maxMzIndex, maxZIndex, ref neighborCount);
                    AddNeighbor(keyMz + mzOffset, keyZ - zOffset, relIso, relZ, occ, lookupCache, outList, maxMzIndex, maxZIndex, ref neighborCount);
                    // Guards against negative m/z indexes before the bounds check in the callee
                    // also would.
                    if (keyMz >= mzOffset)
                    {
                        AddNeighbor(keyMz - mzOffset, keyZ + zOffset, relIso, relZ, occ, lookupCache, outList, maxMzIndex, maxZIndex, ref neighborCount);
                        AddNeighbor(keyMz - mzOffset, keyZ, relIso, relZ, occ, lookupCache, outList, maxMzIndex, maxZIndex, ref neighborCount);
                        AddNeighbor(keyMz - mzOffset, keyZ - zOffset, relIso, relZ, occ, lookupCache, outList, maxMzIndex, maxZIndex, ref neighborCount);
                    }
                }
            }
        }
    }

    [DebuggerDisplay("{IonCount} ions")]
    internal class BinInfo
    {
        /// <summary>
        /// The votes for different charge states. Key is the charge, value is the votes. 
        /// NOT IN SORTED ORDER.
        /// </summary>
        public ConcurrentDictionary<int, float> Votes { get; private set; } = new();

        /// <summary>
        /// The number of ions added to this bin.
        /// </summary>
        public int IonCount { get; set; }

        /// <summary>
        /// The previous results, the initial guess. Made in the STORI profile, then voted on in the first round with "Probabilies".
        /// If multiple ions are added to the bin, the probabilties will be added together as "IonCount * Probabilites".
        /// </summary>
        public required VotingResults PreviousResults { get; set; }

        /// <summary>
        /// Set by CalculateWinnerStats; Assign throws when it is still null.
        /// </summary>
        public WinnerStats? WinnerStats { get; set; }

        /// <summary>
        /// Set this.WinnerStats if this bin has been filled by ions.
        /// </summary>
        public void CalculateWinnerStats()
        {
            // Picks the charge with the largest score and its share of the total; scores [0.2,
            // 0.7, 0.1] from charge 18 give charge 19 with probability 0.7.
            var indexOfBestCharge = PreviousResults.Scores.IndexOfMax(x => x);
            var probability = PreviousResults.Scores[indexOfBestCharge] / PreviousResults.Scores.Sum();
            WinnerStats = new WinnerStats(PreviousResults.StartCharge + indexOfBestCharge, probability);
        }

        /// <summary>
        /// Builds a dense vote array over the lowest to highest voted charge, keeps charges whose
        /// vote reaches the trimN-th largest, and normalizes what remains. Votes {10:1, 11:4, 12:2,
        /// 13:3} with trimN 3 sort to [1, 2, 3, 4], cutoff 2, leaving charges 11 to 13 as [4, 2, 3]
        /// over 9, that is [0.444, 0.222, 0.333].
        /// </summary>
        internal void ProcessVotes(int trimN)
        {
            //step1: Find min, max charge
            int min = int.MaxValue;
            int max = 0;
            foreach (var (key, _) in Votes)
            {
                min = Math.Min(key, min);
                max = Math.Max(key, max);
            }
            
            //step2: fill voting array, get total
            float[] voteArray = new float[max - min + 1];
            float totalVote = 0;
            foreach(var vote in Votes)
            {
                var (key, v) = vote;
                // Charges in the range with no vote stay 0 and still take part in sorting and
                // trimming.
                voteArray[key - min] += v;
                totalVote += v;
            }

            //step3: Trim bad votes
            float trimCutoff = 0;
            if (voteArray.Length > trimN)
            {
                var arrayIndices = new int[voteArray.Length];
                for (int i = 0; i < voteArray.Length; i++)
                {
                    arrayIndices[i] = i + min; //fill indices
                }

                // Sorting the votes ascending with their charges alongside keeps each value paired
                // with its charge.
                Array.Sort(voteArray, arrayIndices);

                // Votes tied with the cutoff are also kept, so more than trimN charges can
                // survive.
                trimCutoff = voteArray[voteArray.Length - trimN]; //minimum score is after trim n 

                //get min and max scores after trim cutoff
                var minScore = int.MaxValue;
                var maxScore = 0;
                for (int i = 0; i < voteArray.Length; i++)
                {
                    if (voteArray[i] >= trimCutoff)
                    {
                        minScore = Math.Min(arrayIndices[i], minScore);
                        maxScore = Math.Max(arrayIndices[i], maxScore);
                    }
                }

                // The new array spans the lowest to highest surviving charge, and charges between
                // them that were trimmed stay 0.
                float[] newArray = new float[(maxScore - minScore) + 1];

                totalVote = 0;
                for (int i = 0; i < voteArray.Length; i++)
                {
                    if (voteArray[i] >= trimCutoff)
                    {
                        var index = arrayIndices[i] - minScore;
                        newArray[index] = voteArray[i];
                        totalVote += voteArray[i];
                    }
                }
                min = minScore;
                voteArray = newArray; //fill the new and trim array to be used in step 3
            }

            
            //Change votes to percent of total vote.
            for (int i = 0; i < voteArray.Length; i++)
            {
                voteArray[i] /= totalVote;
            }


            //step4: convert to VotingResult
            PreviousResults = new VotingResults(min, voteArray);

            //step5: clear out the votes
            Votes.Clear();
        }

        /// <summary>
        /// Merge a new Bin into the CCC. Will use the PreviousResults to perform the merge.
        /// </summary>
        /// <param name="binInfo"></param>
        internal void MergeBinInfo(BinInfo binInfo)
        {
            // The ratio uses this bin's count before adding, so existing normalized scores plus
            // this ratio times the new ones keep a count-weighted mix; 4 existing ions and 2 new
            // give a ratio of 0.5 before renormalizing.
            var percentIons = (float)binInfo.IonCount / IonCount; //% of total ions this represents.
            PreviousResults.MergeIon(binInfo.PreviousResults, percentIons);
            IonCount += binInfo.IonCount;
            PreviousResults.NormalizeScores();
        }
    }

    /// <summary>
    /// Scores for a contiguous run of charges, where Scores[i] belongs to charge StartCharge + i.
    /// </summary>
    [DebuggerDisplay("+{StartCharge}")]
    internal class VotingResults
    {
        public VotingResults(IonDetails ion)
        {
            StartCharge = ion.StartCharge;
            Scores = ion.Scores;
        }

        public VotingResults(int startCharge, float score)
        {
            StartCharge = startCharge;
            Scores = [score];
        }

        public VotingResults(int startCharge, float[] scores)
        {
            StartCharge = startCharge;
            Scores = scores;
        }

        public int StartCharge { get; set; }
        private float[] _scores = Array.Empty<float>();
        public float[] Scores { get => _scores; set => _scores = value; }

        /// <summary>
        /// Charges outside the stored run score 0.
        /// </summary>
        public float GetValue(int charge)
        {
            if (charge >= StartCharge && charge <= (StartCharge + Scores.Length - 1))
            {
                return Scores[charge - StartCharge];
            }
            return 0;
        }

        /// <summary>
        /// Grows the run to include the charge when needed, then adds to its slot.
        /// </summary>
        public void AddScore(int charge, float score)
        {
            int index = charge - StartCharge;

            if (index < 0 || index >= _scores.Length) //Expand the charge
            {
                ResizeToFitCharge(charge, 1);
                index = charge - StartCharge;
            }

            _scores[index] += score;
        }

        public void MergeIon(IonDetails ion) => MergeIon(ion.StartCharge, ion.Scores);
        public void MergeIon(VotingResults ion, float scalar) => MergeIon(ion.StartCharge, ion.Scores, scalar);

        /// <summary>
        /// Merges a new ion into this ion. (can be in another voting cell or others, doesn't matter)
        /// </summary>
        public void MergeIon(int ionStartCharge, float[] ionScores, float scalar = 1)
        {
            // Computed before any resize: a higher incoming start gives a positive offset into the
            // existing slots, while a lower one gives 0, matching the new start after resizing.
            int offset = Math.Max(ionStartCharge - StartCharge, 0);

            if (ionStartCharge != StartCharge)
            {
                // For example a run at charge 10 of length 3 merged with one at 12 of length 3
                // grows to length 5 and the incoming scores land at slots 2 to 4.
                ResizeToFitCharge(ionStartCharge, ionScores.Length);
            }
            else if (ionScores.Length > _scores.Length)
            {
                Array.Resize(ref _scores, ionScores.Length);
            }

            for (int i = 0; i < ionScores.Length; i++)
            {
                _scores[i + offset] += ionScores[i] * scalar;
            }
        }

        /// <summary>
        /// Copies the old scores into a wider array covering both runs; a run at charge 10 of
        /// length 2 fitted to charge 8 with length 2 becomes length 4 starting at 8, with the old
        /// scores moved to slots 2 and 3.
        /// </summary>
        private void ResizeToFitCharge(int charge, int length)
        {
            var startCharge = Math.Min(charge, StartCharge);
            var scores = new float[Math.Max(charge + (length - 1), StartCharge + (_scores.Length - 1)) - startCharge + 1];
            var offset = StartCharge - startCharge;
            for (int i = 0; i < _scores.Length; i++)
            {
                scores[i + offset] = _scores[i];
            }
            Scores = scores;
            StartCharge = startCharge;
        }

        /// <summary>
        /// Scales scores to sum to 1; a zero sum makes the scale infinite and every entry NaN.
        /// </summary>
        public void NormalizeScores()
        {
            var sumDiv = 1.0f / _scores.Sum();

            for (int i = 0; i < _scores.Length; i++)
            {
                _scores[i] = _scores[i] * sumDiv;
            }
        }
    }

    /// <summary>
    /// LMzIndex and ZIndex form the bin key, and StartCharge is the charge of Scores[0].
    /// </summary>
    internal record IonDetails(int LMzIndex, int ZIndex, int StartCharge, float[] Scores);

    internal record WinnerStats(int Charge, float Probability);

    /// <summary>
    /// One filled bin near a voting bin, with its isotope and charge offsets from it used to index
    /// the vote weights.
    /// </summary>
    internal struct Neighbor
    {
        public (int Lmz, int Z) Key;
        public short RelativeIsotope;

        public short RelativeCharge;

        public Neighbor((int Lmz, int Z) key, short relativeIsotope, short relativeCharge)
        {
            Key = key;
            RelativeIsotope = relativeIsotope;
            RelativeCharge = relativeCharge;
        }
    }

    


    /// <summary>
    /// Builds the vote weight matrix from two truncated normal curves, one over charge offset and
    /// one over isotope offset.
    /// </summary>
    internal class VoteWeightsF
    {
        /// <summary>
        /// Create a 1d normal distribution of values
        /// </summary>
        /// <param name="std"></param>
        /// <param name="truncate"></param>
        /// <param name="reflect"></param>
        /// <returns></returns>
        public static float[] get1dWeights(int std, int truncate = 4, bool reflect = true)
        {
            var normal = new Normal(0, std);
            float[] coeffs = new float[100];
            if (reflect)
            {
                var densityA = normal.Density(0);
                var densityB = normal.Density(1);
                var sum = densityA + densityB;
                for (int i = 0; i < std * truncate + 1; i++)
                {
                    if (i == std * truncate)
                    {
                        coeffs[i] = (float)(normal.Density(i) / sum);
                    }
                    else
                    {
                        coeffs[i] = (float)((normal.Density(i) + normal.Density(i + 1)) / sum);
                    }
                }
                return coeffs;
            }
            else
            {
                var densityA = normal.Density(0);
                double sum = densityA;
                for (int i = 0; i < std * truncate + 1; i++)
                {
                    coeffs[i] = (float)(normal.Density(i) / sum);
                }
                return coeffs;
            }
        }

        /// <summary>
        /// Multiplies the two curves so that entry [z, i] is the charge weight at z times the
        /// isotope weight at i; with the default deviations, charge offsets above 8 or isotope
        /// offsets above 40 get weight 0.
        /// </summary>
        public static float[,] Create2dWeights(int wtStdZ = 2, int wtStdIso = 10)
        {
            float[] coeffsZ = get1dWeights(wtStdZ);
            float[] coeffsIso = get1dWeights(wtStdIso);

            float[,] matrix = new float[100, 100];

            // Both loops use the length of coeffsZ, which is 100, matching the 100 by 100 matrix.
            // The first index is the charge weight and the second is the isotope weight, and
            // RunVote indexes them in that order, so the offsets used must stay below 100.
            for (int i = 0; i < coeffsZ.Length; i++)
            {
                for (int j = 0; j < coeffsZ.Length; j++)
                {
                    matrix[i, j] = coeffsZ[i] * coeffsIso[j];
                }
            }
            return matrix;
        }
    }

    /// <summary>
    /// Parameters for the quick vote charge assigner.
    /// </summary>
    public class Parameters : ParametersBase
    {
        /// <summary>
        /// Defaults applied for any setting the caller leaves unset.
        /// </summary>
        public override void EnsureDefaultValues()
        {
            SetParameter(MinCharge, 4);
            SetParameter(MinimumInitialCharge, 4);
            SetParameter(MaxCharge, 250);
            SetParameter(PPM, 1.5);
            SetParameter(MinIonsInBin, 2);
            SetParameter(NumChargeNeighbors, 2);
            SetParameter(NumIsotopeNeighbors, 5);
            SetParameter(ZWidth, 1);
            SetParameter(IWidth, 1);
            SetParameter(NTopChargeStates, 3);
            SetParameter(NVoteRounds, 5);
            SetParameter(ProbabilityCutoff, 0.5);
            SetParameter(MinimumMass, 2000.0);
        }

        /// <summary>
        /// Goes to the charge neighbour finder along with the maximum charge and the charge
        /// neighbour count; the initial charge filter uses MinimumInitialCharge instead.
        /// </summary>
        [CadmiumParameter(Name = "Minimum Charge",
            Description = "The minimum charge possible. This is usually set to 4-6, as STORI plot determination becomes more difficult at lower charges due to signal to noise. Used by the Z neighbor finder.",
            Type = typeof(int))]
        public static string MinCharge = "MinCharge";
        [CadmiumParameter(Name = "Maximum Charge",
            Description = "The max charge possible. Used by the Z neighbor finder.",
            Type = typeof(int))]
        public static string MaxCharge = "MaxCharge";
        /// <summary>
        /// Passed to the log m/z indexer, so it sets the width of each bin on the log m/z axis.
        /// </summary>
        [CadmiumParameter(Name = "Bin Size (ppm)",
            Description = "The size of bins in which ions are counted and vote together. Larger bins can lead to more cells being thrown away as they can become more ambiguous if they contain ions from different species. This can be beneficial if trying to observe the most abundant peaks and if one is not concerned with relative quantification.",
            Type = typeof(double), DecimalPlaces = 2)]
        public static string PPM = "PPM";
        [CadmiumParameter(Name = "Minimum Ions In Bin",
            Description = "A cut off for bins. Bins with fewer than this number of ions are removed from the voting process.",
            Type = typeof(int))]
        public static string MinIonsInBin = "MinIonsInBin";
        [CadmiumParameter(Name = "Number of Charge Neighbors",
            Description = "How many Charge neighbors to use in voting on a charge (the same isotope in an envelope, but +/- n charge states.",
            Type = typeof(int))]
        public static string NumChargeNeighbors = "NumChargeNeighbors";
        [CadmiumParameter(Name = "Number of Isotope Neighbors",
            Description = "How many isotope neighbors to use when voting on a charge.",
            Type = typeof(int))]
        public static string NumIsotopeNeighbors = "NumIsotopeNeighbors";
        /// <summary>
        /// Read as the charge-axis width of the neighbour smear: each found neighbour cell is
        /// widened by this many charge indexes either way.
        /// </summary>
        [CadmiumParameter(Name = "Charge Smear",
            Description = "Determines the 'smear' in the charge axis when finding bins to vote on. (i.e. look at +/- n charges from each bin determined by NumIsotopeNeighbors).",
            Type = typeof(int))]
        public static string ZWidth = "ZWidth";
        /// <summary>
        /// Read as the log m/z axis width of the neighbour smear, though it is described in isotope
        /// terms.
        /// </summary>
        [CadmiumParameter(Name = "Isotope Smear",
            Description = "Determines the 'smear' in the isotope envelope when finding bins to vote on. (i.e. look at +/- n isotope neighbors from each bin determined by NumChargeNeighbors).",
            Type = typeof(int))]
        public static string IWidth = "IWidth";
        /// <summary>
        /// Used as the trim size in each round, ties at the cutoff included.
        /// </summary>
        [CadmiumParameter(Name = "Number of Top Charge States",
            Description = "Number of charge states kept after the votes are tallied for a bin (higher scores are kept).",
            Type = typeof(int))]
        public static string NTopChargeStates = "NTopChargeStates";
        [CadmiumParameter(Name = "Number of Vote Rounds",
            Description = "The number of rounds of votes that the algorithm goes through. There are diminishing returns on more rounds, so there is a balance between rounds and processing time.",
            Type = typeof(int))]
        public static string NVoteRounds = "NVoteRounds";
        [CadmiumParameter(Name = "Probability Cutoff",
            Description = "The minimum probability that the best charge state is the right answer.",
            Type = typeof(double), DecimalPlaces = 2)]
        public static string ProbabilityCutoff = "ProbabilityCutoff";
        /// <summary>
        /// Ions whose rounded initial charge falls below this are dropped both when added and when
        /// assigned.
        /// </summary>
        [CadmiumParameter(Name = "Minimum Initial Charge",
            Description = "The minimum initial charge an ion must have in order to be considered for voting.",
            Type = typeof(int))]
        public static string MinimumInitialCharge = "MinimumInitialCharge";
        [CadmiumParameter(Name = "Minimum Mass",
            Description = "The minimum mass an ion must have in order to be returned.",
            Type = typeof(double))]
        public static string MinimumMass = "MinimumMass";
    }
}
