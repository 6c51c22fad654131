/*
 * Turns base candidates into candidate-target search contexts by sliding each candidate over the
 * precursor masses of every target context and attaching freshly generated decoys to each matching
 * sub-range. A background task does the work, serially or in parallel according to the given
 * options, and adds results to a blocking collection. The caller reads them through a lazy
 * enumeration that ends when the task signals completion and then surfaces any failure from that
 * task. Result order is not fixed, because the collection is backed by an unordered bag and filled
 * from concurrent workers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welveza.Messaging;
using Welveza.SpectralProcessing;
using Welveza.Tools;

namespace Welveza.Search;

public class SlidingCandidateProteoformProducer : ITargetSearchContextProvider
{
    public class Parameters : ParametersBase
    {
        public Parameters(ITolerance precursorTolerance)
        {
            PrecursorTolerance = precursorTolerance;
        }

        public ITolerance PrecursorTolerance
        {
            get { return GetTolerance(PrecursorWindowToleranceKey);}
            set { SetParameter(PrecursorWindowToleranceKey, value);}
        }
        
        public const string PrecursorWindowToleranceKey = "precursor_window_tolerance";

        /// <summary>
        /// Tolerance.Create(1000) becomes the precursor window when none has been set.
        /// </summary>
        public override void EnsureDefaultValues()
        {
            SetParameter(PrecursorWindowToleranceKey, Tolerance.Create(1000), false);
        }
    }
    
    private ICandidateProteoformProvider _baseProvider;
    private Tolerance _precursorTolerance;
    private IDecoyCandidateProteoformFactory _decoyCandidateProteoformFactory;
    private ICoreInformationProvider _coreInformationProvider;
    private ParallelOptions _parallelOptions;

    public SlidingCandidateProteoformProducer(ICandidateProteoformProvider baseCandidateProteoformProvider, 
        Parameters parameters, IDecoyCandidateProteoformFactory decoyCandidateProteoformFactory,
        ICoreInformationProvider coreInformationProvider, ParallelOptions parallelOptions)
    {
        _baseProvider = baseCandidateProteoformProvider;
        // Only the tolerance is read from the parameters, and only once, at construction; later
        // changes to the parameters object are not seen.
        _precursorTolerance = parameters.GetTolerance(Parameters.PrecursorWindowToleranceKey);
        _decoyCandidateProteoformFactory = decoyCandidateProteoformFactory;
        _coreInformationProvider = coreInformationProvider;
        _parallelOptions = parallelOptions;
    }
    
    public IEnumerable<ICandidateTargetSearchContext> GetCandidateTargetSearchContexts(
        IEnumerable<ITargetSearchContextNew> contexts, int numDecoys,
        IMessenger messenger = null, CancellationToken cancellationToken = default,
        IProgress<double> progress = null)
    {
        var sliderUtility = new ProteoformSlider();
        var result =
            new BlockingCollection<ICandidateTargetSearchContext>(new ConcurrentBag<ICandidateTargetSearchContext>());

        // The task starts as soon as this method is called, not when the result is enumerated, and
        // the unbounded collection never makes it wait for the consumer.
        var producer = Task.Run(() =>
        {
            try
            {
            TaskUtility.RunParallelOrSerialForEach(
                _baseProvider.GetCandidates(null, messenger, cancellationToken, progress),
                _parallelOptions, candidate =>
                {
                    // contexts is enumerated again for every candidate, possibly on several
                    // threads at once, so it must support repeated concurrent enumeration.
                    foreach (var context in contexts)
                    {
                        var precursors = context.Target.Precursors.ToArray();
                        if (precursors.IsNotNullAndAny())
                        {
                            // The first precursor's mass type is used for every precursor of the
                            // context. A negative tolerance comparison between the candidate's
                            // mass and the lightest precursor skips the context before any
                            // sliding.
                            var mode = precursors.First().MassType;
                            if (_precursorTolerance.IsWithinTolerance(
                                    candidate.GetMass(mode),
                                    precursors.Min(p=>p.Mass)) < 0) 
                            {
                                continue;
                            }

                            var ranges = sliderUtility.Slide(candidate, precursors,
                                _precursorTolerance, mode, _coreInformationProvider
                            );
                            
                            foreach(var given in ranges)
                            {
            
                                // Create decoys
                                ICandidateProteoform[] decoys = new ICandidateProteoform[numDecoys];
                                // Each sub-range gets its own numDecoys decoys generated from that
                                // sub-range, so the number of decoys grows with the number of
                                // matching ranges.
                                for (var i = 0; i < numDecoys; i++)
                                {
                                    decoys[i] = _decoyCandidateProteoformFactory.GenerateDecoy(given.Theoretical, _coreInformationProvider, null);
                                                                 
                                }
                                
                                // Create search context
                                var candidateSearchCtx = new CandidateTargetSearchContext(given.Theoretical, decoys, context);
                                result.Add(candidateSearchCtx);
                            }
                           
                        }
                    }
                });
          
            }
            finally
            {
                // Marks the end so consumers stop waiting once every candidate has been processed
                // or the run has failed.
                result.CompleteAdding();
            }
        });
        return Consume(result, producer, cancellationToken);
    }

    private static IEnumerable<ICandidateTargetSearchContext> Consume(
        BlockingCollection<ICandidateTargetSearchContext> result, Task producer, CancellationToken cancellationToken)
    {
        // Items arrive as the producer adds them; cancelling the token ends the wait with an
        // OperationCanceledException.
        foreach (var context in result.GetConsumingEnumerable(cancellationToken))
            yield return context;

        // A failed run ends the enumeration with its exception rather than as if it were complete.
        producer.GetAwaiter().GetResult();
    }
}
