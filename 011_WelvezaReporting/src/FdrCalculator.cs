/*
 * Estimates false discovery rates for protein search hits, first separately within each result set
 * and then across all of them. For each set, forward and decoy hits are grouped into four
 * aggregation levels, one representative wrapper is kept per group, and each forward wrapper gets
 * a local p-value and q-value from the injected calculator. Global q-values are then produced per
 * level by merging the sorted local lists of every set. Last, each wrapper's confidences are
 * collapsed to one local and one global per level, and wrappers are filtered on their global
 * proteoform or protein q-value. These steps share the wrappers' confidence lists and must run in
 * that order.
 */
using System.Diagnostics.CodeAnalysis;
using Welveza.Collections;
using Welveza.Reporting.Statistics;
using Welveza.Tools;
using TopDownProteomics;

namespace Welveza.Reporting
{
    /// <summary>
    /// The hit aggregate type chosen here decides how every group's score is formed, for decoys and
    /// forwards alike.
    /// </summary>
    [SuppressMessage("Style", "IDE0019:Use pattern matching")]
    public class FdrCalculator
    {
        /// <summary>
        /// Supplies local p-values, q-values and a dependency factor from forward score pairs and
        /// decoy scores.
        /// </summary>
        private readonly IQValueCalculator _qValueCalculator;
        private readonly HitAggregateType _hitAggregateType;

        public FdrCalculator(IQValueCalculator qValueCalculator, HitAggregateType hitAggregateType)
        {
            _qValueCalculator = qValueCalculator;
            _hitAggregateType = hitAggregateType;
        }

        /// <summary>
        /// Returns one result per result set, in name order, each holding only the forward wrappers
        /// that pass the cutoff. Progress reaches 0.5 once the local step is done and 1 at the end.
        /// </summary>
        public IEnumerable<IFdrResult> CalculateFdr(IResultSetGeneratorOutput output, bool applyDependencyCorrection,
            double fdrCutoff, CancellationToken cancellationToken, IProgress<double> progress)
        {
            progress?.Report(0);
            var results = new List<FdrResult>();
            foreach (var resultSet in output.ResultSets.OrderBy(x => x.Name))
            {
                Console.WriteLine("Local FDR for search: {0}.", resultSet.Name);
                var localResults = CalculateFalseDiscoveryRate(resultSet, applyDependencyCorrection);
                results.Add(localResults);
            }

            progress?.Report(.5);

            // Needs the local results of every set at once, because global q-values are merged
            // across sets.
            CalculateAndPopulateGlobalFdr(results);

            progress?.Report(.55);

            // Must run after the global step, since it rebuilds each wrapper's confidence list
            // from both kinds.
            MergeQualitativeConfidences(results);

            FilterBasedOnFdrCutoff(results, fdrCutoff);

            progress?.Report(1);
            return results;
        }

        /// <summary>
        /// Builds the local result for one set, with its decoy wrappers, recorded decoy scores and
        /// one wrapper per distinct HitHash carrying local confidences for all four levels.
        /// </summary>
        private FdrResult CalculateFalseDiscoveryRate(IResultSet resultSet, bool applyDependencyCorrection)
        {
            var result = new FdrResult(resultSet);
            var forwardHitsWrappers = new List<IMinimalHitWrapper>(resultSet.ForwardHits.Select(x => new MinimalHitWrapper(x)));
            var decoyHitsWrappers = new List<IMinimalHitWrapper>(resultSet.DecoyHits.Select(x => new MinimalHitWrapper(x)));

            result.DecoyWrappers = decoyHitsWrappers;

            Dictionary<AggregationLevel, IList<double>>? decoyScoresByLevel = null;
            // With no decoys, the decoy dictionary stays null and every level later receives -1
            // values.
            if (decoyHitsWrappers.Count > 0) 
                decoyScoresByLevel = GroupByAggregationLevels(decoyHitsWrappers,
                    (level, x) => GenerateDecoyCalculator(x, level, result));

            var grouped = GroupByAggregationLevels(forwardHitsWrappers, (level, x) => new List<IMinimalHitWrapper>(x));

            var wrapperOfRecord = new Dictionary<IHitHash, IMinimalHitWrapper>();
            // Protein is processed first, so when the same HitHash is chosen at several levels,
            // the wrapper from the earliest level becomes the record and collects the later
            // levels' confidences too.
            foreach (var aggregationLevel in new[] { AggregationLevel.Protein, AggregationLevel.Entry, AggregationLevel.Isoform, AggregationLevel.Proteoform })
            {
                var forwardResults = grouped[aggregationLevel];
                CalculateQValuesForForwards(applyDependencyCorrection, decoyScoresByLevel, wrapperOfRecord, aggregationLevel, forwardResults);
            }
            result.Wrappers.AddRange(wrapperOfRecord.Values);

            return result;
        }

        /// <summary>
        /// Adds one local confidence per returned hit at the given level, first registering the hit
        /// as the record for its HitHash if none exists yet.
        /// </summary>
        private void CalculateQValuesForForwards(bool applyDependencyCorrection, Dictionary<AggregationLevel, IList<double>>? decoyScoresByLevel,
            Dictionary<IHitHash, IMinimalHitWrapper> wrapperOfRecord, AggregationLevel aggregationLevel,
            List<IMinimalHitWrapper> forwardResults)
        {
            if (decoyScoresByLevel != null)
            {
                var decoyScores = decoyScoresByLevel[aggregationLevel];
                // Scores come from the wrapper's aggregated ScoreForDecoy, not from its HitHash,
                // so Sum or Average settings change the ranking.
                var forwardPairs = forwardResults.Select(h => new HitScorePair<IMinimalHitWrapper>(h, h.ScoreForDecoy));

                var resultSetsInstance = _qValueCalculator.CalculateQValues(forwardPairs, decoyScores, applyDependencyCorrection);
                double dependency = resultSetsInstance.DependencyCorrection;
                Console.WriteLine($"Local FDR for {aggregationLevel}, dependency factor: {dependency}.");

                foreach (var resultSetInstance in resultSetsInstance.Results)
                {
                    var hit = resultSetInstance.Hit;
                    double qValue = resultSetInstance.QValue;
                    double pValue = resultSetInstance.PValue;

                    if (!wrapperOfRecord.ContainsKey(hit.HitHash))
                        wrapperOfRecord.Add(hit.HitHash, hit);

                    wrapperOfRecord[hit.HitHash].CreateAndAddLocalQualitativeConfidence(pValue, qValue, aggregationLevel);
                }
            }
            else
                foreach (var hit in forwardResults)
                {
                    if (!wrapperOfRecord.ContainsKey(hit.HitHash))
                        wrapperOfRecord.Add(hit.HitHash, hit);
                    wrapperOfRecord[hit.HitHash].CreateAndAddLocalQualitativeConfidence(-1, -1, aggregationLevel);
                }
        }

        /// <summary>
        /// Groups hits four ways and hands each level's representative wrappers to createOutput.
        /// The Proteoform level keys by a running counter, so every hit is its own group. Protein
        /// groups by ProteoformHash, Isoform by IsoformAccession and Entry by EntryAccession. For
        /// example, hits with ProteoformHash 7, 7 and 9 yield three Proteoform wrappers but two
        /// Protein wrappers. When onlyCharacterized is true, uncharacterized hits are skipped at
        /// every level.
        /// </summary>
        private Dictionary<AggregationLevel, TOutput> GroupByAggregationLevels<TOutput>(List<IMinimalHitWrapper> hits,
            Func<AggregationLevel, IEnumerable<IMinimalHitWrapper>, TOutput> createOutput,
            bool onlyCharacterized = false)
        {
            var grouped = new Dictionary<AggregationLevel, TOutput>();

            var count = 0;

            var dictionaryHits = new Dictionary<string, HitAggregate>();
            var proteoformHits = new Dictionary<int, HitAggregate>();
            var isoformHits = new Dictionary<int, HitAggregate>();
            var entryHits = new Dictionary<int, HitAggregate>();

            foreach (var proteoformHit in hits)
            {
                if (onlyCharacterized && !proteoformHit.HitHash.IsCharacterized) continue;

                var hashEntry = HitAggregate.Create(_hitAggregateType);
                hashEntry.AddHit(proteoformHit);
                dictionaryHits.Add(count.ToString(), hashEntry);
                count++;

                CheckDictionary(proteoformHits, proteoformHit.ProteoformHash, proteoformHit);
                CheckDictionary(isoformHits, proteoformHit.IsoformAccession, proteoformHit);
                CheckDictionary(entryHits, proteoformHit.EntryAccession, proteoformHit);
            }

            // Each group becomes a new wrapper for its best hit, with a fresh empty confidence
            // list.
            grouped[AggregationLevel.Proteoform] = createOutput(AggregationLevel.Proteoform, dictionaryHits.Values.Select(x => x.GenerateMinimalHitWrapper()));
            grouped[AggregationLevel.Protein] = createOutput(AggregationLevel.Protein, proteoformHits.Values.Select(x => x.GenerateMinimalHitWrapper()));
            grouped[AggregationLevel.Isoform] = createOutput(AggregationLevel.Isoform, isoformHits.Values.Select(x => x.GenerateMinimalHitWrapper()));
            grouped[AggregationLevel.Entry] = createOutput(AggregationLevel.Entry, entryHits.Values.Select(x => x.GenerateMinimalHitWrapper()));

            return grouped;
        }

        /// <summary>
        /// Gets or creates the aggregate for the key, then adds the hit to it.
        /// </summary>
        private void CheckDictionary(Dictionary<int, HitAggregate> dictionary, int key, IMinimalHitWrapper wrapper)
        {
            if (!dictionary.ContainsKey(key)) dictionary.Add(key, HitAggregate.Create(_hitAggregateType));
            dictionary[key].AddHit(wrapper);
        }

        /// <summary>
        /// Collects one decoy score per group at a level and also records each score with its level
        /// on the result.
        /// </summary>
        private IList<double> GenerateDecoyCalculator(IEnumerable<IMinimalHitWrapper> values, 
            AggregationLevel level, FdrResult result)
        {
            IList<double> decoyScores = new List<double>();
            foreach (var value in values)
            {
                var best = value.ScoreForDecoy;
                // Zero or negative scores are raised to double.Epsilon, so every collected decoy
                // score is strictly positive.
                if (best <= 0) best = double.Epsilon;
                
                result.DecoyScores.Add(new DecoyScore(level, best));
                decoyScores.Add(best);
            }
            return decoyScores;
        }

        /// <summary>
        /// Gathers every local confidence of every wrapper into lists keyed by level and result set
        /// name. Sets that share a name share one list. A null local q-value counts as 0.
        /// </summary>
        private void CalculateAndPopulateGlobalFdr(IEnumerable<FdrResult> fdrResults)
        {
            var localForwardHits = new MultiKeyDictionary<AggregationLevel, string, IList<WrapperConfidencePair>>();
            foreach (var result in fdrResults)
            {
                string resultSetName = result.ResultSet.Name;

                foreach (var wrapper in result.Wrappers)
                {
                    foreach (var confidence in wrapper.QualitativeConfidences)
                    {
                        var aggregationLevel = confidence.AggregationLevel;
                        if (!localForwardHits.ContainsKey(aggregationLevel, resultSetName))
                            localForwardHits.Add(aggregationLevel, resultSetName, new List<WrapperConfidencePair>());
                        localForwardHits[aggregationLevel, resultSetName].Add(new WrapperConfidencePair(wrapper, confidence));
                    }
                }
            }

            CombineUsingKolker(localForwardHits, c => c.Qvalue ?? 0);
        }

        /// <summary>
        /// For each level, sorts each set's pairs by ascending q-value and passes the lists to
        /// QValueUtility.MergeAndCorrectQValues. Each returned pair adds a global confidence with
        /// its score to its wrapper.
        /// </summary>
        private void CombineUsingKolker(MultiKeyDictionary<AggregationLevel, string, IList<WrapperConfidencePair>> localForwardHits, Func<IQualitativeConfidence, double> getQValue)
        {
            foreach (var level in localForwardHits.Keys)
            {
                var simpleSets = new List<IList<IHitScorePair<WrapperConfidencePair>>>();
                var sets = localForwardHits[level];
                foreach (var key in sets.Keys) 
                    simpleSets.Add(
                        new List<IHitScorePair<WrapperConfidencePair>>(
                            sets[key].OrderBy(x => getQValue.Invoke(x.Confidence))
                            .Select(x => new HitScorePair<WrapperConfidencePair>(x, getQValue.Invoke(x.Confidence)))
                    ));

                // The comparer tells the merge which pairs from different sets are the same
                // entity. Entry, Isoform and Protein compare the accession or hash that defined
                // their groups, and Proteoform passes null.
                IEqualityComparer<WrapperConfidencePair>? comparer = null;
                if (level == AggregationLevel.Entry)
                    comparer = new FuncEqualityComparer<WrapperConfidencePair>(x => x.Wrapper.EntryAccession.GetHashCode(), 
                        (x, y) => x?.Wrapper.EntryAccession == y?.Wrapper.EntryAccession);
                else if (level == AggregationLevel.Isoform)
                    comparer = new FuncEqualityComparer<WrapperConfidencePair>(x => x.Wrapper.IsoformAccession.GetHashCode(),
                        (x, y) => x?.Wrapper.IsoformAccession == y?.Wrapper.IsoformAccession);
                else if (level == AggregationLevel.Protein)
                    comparer = new FuncEqualityComparer<WrapperConfidencePair>(x => x.Wrapper.ProteoformHash.GetHashCode(),
                        (x, y) => x?.Wrapper.ProteoformHash == y?.Wrapper.ProteoformHash);

                foreach (var pair in QValueUtility.MergeAndCorrectQValues(simpleSets, comparer).ToList()) 
                    pair.Hit.Wrapper.CreateAndAddGlobalQualitativeConfidence(pair.Score, level);
            }
        }

        /// <summary>
        /// A wrapper can hold several confidences at one level, for example two locals at
        /// Proteoform when two forward hits share a HitHash. Per level, the first local and first
        /// global found are kept, and later non-null values overwrite their fields.
        /// </summary>
        private void MergeQualitativeConfidences(List<FdrResult> results)
        {
            foreach (var result in results)
            {
                Console.WriteLine("Merging qualitative confidences " + result.ResultSet.Name + ".");

                foreach (var hit in result.Wrappers)
                {
                    var local = new Dictionary<AggregationLevel, IQualitativeConfidence>();
                    var global = new Dictionary<AggregationLevel, IQualitativeConfidence>();
                    foreach (var confidence in hit.QualitativeConfidences)
                    {
                        if (ReportDatabaseCreatorUtility.IsGlobal(confidence))
                        {
                            if (!global.ContainsKey(confidence.AggregationLevel))
                                global.Add(confidence.AggregationLevel, confidence);
                            else
                            {
                                var existingConfidence = global[confidence.AggregationLevel];

                                if (confidence.GlobalQvalue != null)
                                    existingConfidence.GlobalQvalue = confidence.GlobalQvalue;
                            }
                        }
                        else
                        {
                            if (!local.ContainsKey(confidence.AggregationLevel))
                                local.Add(confidence.AggregationLevel, confidence);
                            else
                            {
                                var existingConfidence = local[confidence.AggregationLevel];

                                if (confidence.Pvalue != null)
                                    existingConfidence.Pvalue = confidence.Pvalue;
                                if (confidence.Qvalue != null)
                                    existingConfidence.Qvalue = confidence.Qvalue;
                            }
                        }
                    }
                    hit.QualitativeConfidences.Clear();
                    // Locals come before globals in the rebuilt list.
                    hit.QualitativeConfidences.AddRange(local.Values.Union(global.Values));
                }
            }
        }

        /// <summary>
        /// Keeps a wrapper only if it has a global confidence at Proteoform or Protein level with
        /// GlobalQvalue at or below the cutoff. A null GlobalQvalue fails the comparison. With a
        /// cutoff of 0.01, a global Protein value of 0.008 keeps the wrapper, while a global Entry
        /// value of 0.001 alone drops it.
        /// </summary>
        private void FilterBasedOnFdrCutoff(List<FdrResult> results, double fdrCutoff)
        {
            foreach (var result in results)
            {
                Console.Write($"Filtering {result.ResultSet.Name}: {result.Wrappers.Count} -> ");
                var wrappers = new List<IMinimalHitWrapper>();
                foreach (var wrapper in result.Wrappers)
                {
                    if (wrapper.QualitativeConfidences.Any(x => (x.AggregationLevel == AggregationLevel.Proteoform || x.AggregationLevel == AggregationLevel.Protein) &&
                        ReportDatabaseCreatorUtility.IsGlobal(x) && x.GlobalQvalue <= fdrCutoff))
                    {
                        wrappers.Add(wrapper);
                    }
                }
                Console.WriteLine($"{wrappers.Count}.");
                result.Wrappers = wrappers;
            }
        }

        /// <summary>
        /// Collects the hits of one group and turns them into a single wrapper scored by the
        /// configured rule.
        /// </summary>
        private class HitAggregate
        {
            private readonly List<IMinimalHitWrapper> _wrappers;
            private readonly Func<List<IMinimalHitWrapper>, IMinimalHitWrapper, double> _getScoreForDecoy;

            private HitAggregate(Func<List<IMinimalHitWrapper>, IMinimalHitWrapper, double> getScoreForDecoy)
            {
                _wrappers = new List<IMinimalHitWrapper>();
                _getScoreForDecoy = getScoreForDecoy;
            }

            /// <summary>
            /// Max uses the best hit's own score, while Sum and Average use all hits' HitHash
            /// scores. Any other enum value throws.
            /// </summary>
            public static HitAggregate Create(HitAggregateType hitAggregateType) => hitAggregateType switch
            {
                HitAggregateType.Max => new HitAggregate((wrappers, bestHit) => bestHit.HitHash.ScoreForDecoy),
                HitAggregateType.Sum => new HitAggregate((wrappers, bestHit) => wrappers.Sum(x => x.HitHash.ScoreForDecoy)),
                HitAggregateType.Average => new HitAggregate((wrappers, bestHit) => wrappers.Average(x => x.HitHash.ScoreForDecoy)),
                _ => throw new TopDownException("Unknown hit aggregate type."),
            };

            public void AddHit(IMinimalHitWrapper wrapper)
            {
                _wrappers.Add(wrapper);
            }

            /// <summary>
            /// An empty group throws. Ties keep the earliest hit, since IsBetterThan needs a
            /// strictly higher score. With scores 3, 5 and 5, the second hit is best, and
            /// ScoreForDecoy is 5 for Max, 13 for Sum and about 4.33 for Average.
            /// </summary>
            public IMinimalHitWrapper GenerateMinimalHitWrapper()
            {
                if (_wrappers.Count == 0) throw new TopDownException("Must have one hit.");

                var bestHit = _wrappers.First();
                foreach (var current in _wrappers) if (current.IsBetterThan(bestHit)) bestHit = current;
                return new MinimalHitWrapper(bestHit.HitHash)
                {
                    ScoreForDecoy = _getScoreForDecoy(_wrappers, bestHit)
                };
            }
        }

        /// <summary>
        /// Holds one decoy's level and adjusted score for the result's DecoyScores list.
        /// </summary>
        private class DecoyScore : IDecoyScore
        {
            public DecoyScore(AggregationLevel aggregationLevel, double score)
            {
                AggregationLevel = aggregationLevel;
                Score = score;
            }

            public AggregationLevel AggregationLevel { get; private set; }

            public double Score { get; private set; }
        }

        /// <summary>
        /// Links a confidence back to the wrapper it belongs to, so merged global values can be
        /// attached to that wrapper.
        /// </summary>
        private class WrapperConfidencePair
        {
            public WrapperConfidencePair(IMinimalHitWrapper wrapper, IQualitativeConfidence confidence)
            {
                Wrapper = wrapper;
                Confidence = confidence;
            }

            public IMinimalHitWrapper Wrapper { get; }
            public IQualitativeConfidence Confidence { get; }
        }

        /// <summary>
        /// Wrappers starts with the record wrappers and is replaced with the filtered list.
        /// DecoyWrappers holds the ungrouped decoy wrappers.
        /// </summary>
        private class FdrResult : IFdrResult
        {
            public FdrResult(IResultSet resultSet)
            {
                ResultSet = resultSet;
                Wrappers = new List<IMinimalHitWrapper>();
                DecoyWrappers = new List<IMinimalHitWrapper>();
                DecoyScores = new List<IDecoyScore>();
            }

            public IResultSet ResultSet { get; }
            public ICollection<IMinimalHitWrapper> Wrappers { get; set; }
            public ICollection<IMinimalHitWrapper> DecoyWrappers { get; set; }
            public ICollection<IDecoyScore> DecoyScores { get; private set; }
        }

        /// <summary>
        /// ScoreForDecoy is separate from HitHash.ScoreForDecoy. It stays 0 unless set, as it is
        /// for group representatives.
        /// </summary>
        private class MinimalHitWrapper : IMinimalHitWrapper
        {
            public MinimalHitWrapper(IHitHash hitHash)
            {
                this.HitHash = hitHash;
                QualitativeConfidences = new List<IQualitativeConfidence>();
            }

            public IHitHash HitHash { get; private set; }
            public ICollection<IQualitativeConfidence> QualitativeConfidences { get; set; }

            public int ProteoformHash => HitHash.BiologicalProteoformId;
            public int IsoformAccession => HitHash.IsoformId;
            public int EntryAccession => HitHash.EntryId;
            public double ScoreForDecoy { get; set; }

            /// <summary>
            /// A null current best always loses. Otherwise the raw HitHash scores are compared,
            /// never the aggregated ScoreForDecoy.
            /// </summary>
            public bool IsBetterThan(IMinimalHitWrapper? currentBest)
            {
                if (currentBest is null) return true;
                return HitHash.ScoreForDecoy > currentBest.HitHash.ScoreForDecoy;
            }

            public IQualitativeConfidence CreateAndAddLocalQualitativeConfidence(double pValue, double qValue, AggregationLevel aggregationLevel)
            {
                var result = new QualitativeConfidence()
                {
                    AggregationLevel = aggregationLevel,
                    Pvalue = pValue,
                    Qvalue = qValue
                };

                QualitativeConfidences.Add(result);
                return result;
            }

            public IQualitativeConfidence CreateAndAddGlobalQualitativeConfidence(double globalQValue, AggregationLevel aggregationLevel)
            {
                var result = new QualitativeConfidence()
                {
                    AggregationLevel = aggregationLevel,
                    GlobalQvalue = globalQValue
                };
                QualitativeConfidences.Add(result);
                return result;
            }
        }

        /// <summary>
        /// Local entries set Pvalue and Qvalue, and global entries set only GlobalQvalue.
        /// ExternalId is never set in this class.
        /// </summary>
        private class QualitativeConfidence : IQualitativeConfidence
        {
            public AggregationLevel AggregationLevel { get; set; }
            public int ExternalId { get; set; }
            public double? Pvalue { get; set; }
            public double? Qvalue { get; set; }
            public double? GlobalQvalue { get; set; }
        }
    }
}
