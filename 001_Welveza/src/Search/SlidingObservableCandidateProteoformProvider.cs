/*
 * Expands base candidate proteoforms into search contexts by sliding each candidate against every
 * observed precursor mass within a precursor tolerance. The observable method first flattens all
 * contexts into one precursor array, plus a map from each precursor back to its owning context. On
 * subscription it runs a parallel loop over the base candidates. For each slid candidate/precursor
 * pair it emits a context holding the theoretical proteoform, its decoys and the matching target
 * context. GetCandidateTargetSearchContexts exposes the same stream as a blocking enumerable.
 */
using Welveza.Search;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using TopDownProteomics.Search;

namespace Welveza.Search;

public  class SlidingObservableCandidateProteoformProvider : IObservableTargetSearchContextProvider
{
    public SlidingObservableCandidateProteoformProvider(ICandidateProteoformProvider baseCandidateProteoformProvider,
                                                        Parameters parameters,
                                                        IDecoyCandidateProteoformFactory decoyCandidateProteoformFactory,
                                                        ICoreInformationProvider coreInformationProvider,
                                                        ParallelOptions parallelOptions)
    {
        this._baseProvider = baseCandidateProteoformProvider;

        // The tolerance is read once here, so later changes to the Parameters object do not reach
        // this provider.
        this. _precursorTolerance = parameters.GetTolerance( Parameters.PrecursorWindowToleranceKey );

        this._decoyCandidateProteoformFactory = decoyCandidateProteoformFactory;
        this._coreInformationProvider = coreInformationProvider;

        this._parallelOptions = parallelOptions;
    }

    private ICandidateProteoformProvider _baseProvider;

    private Tolerance _precursorTolerance;

    private IDecoyCandidateProteoformFactory _decoyCandidateProteoformFactory;

    private ICoreInformationProvider _coreInformationProvider;

    private ParallelOptions _parallelOptions;

    public IEnumerable<ICandidateTargetSearchContext> GetCandidateTargetSearchContexts(IEnumerable<ITargetSearchContextNew> contexts,
                                                                                       int numDecoys,
                                                                                       Messaging.IMessenger messenger = null,
                                                                                       CancellationToken cancellationToken = default(CancellationToken),
                                                                                       IProgress<double> progress = null)
    {

        // ToEnumerable subscribes when enumeration starts and yields items as the parallel loop
        // emits them.
        return GetCandidateTargetSearchContextsObservable(contexts: contexts,
                                                          numDecoys: numDecoys,
                                                          messenger: messenger,
                                                          cancellationToken: cancellationToken,
                                                          progress: progress).ToEnumerable();
    }

    public IObservable< ICandidateTargetSearchContext > GetCandidateTargetSearchContextsObservable( IEnumerable<ITargetSearchContextNew> contexts,
                                                                    int numDecoys,
                                                                    Messaging.IMessenger messenger = null,
                                                                    CancellationToken cancellationToken = default(CancellationToken),
                                                                    IProgress< double> progress = null )
    {
        ProteoformSlider proteoformSlider = new ProteoformSlider();

        Dictionary<Welveza.SpectralProcessing.IInferredNeutralMass, ITargetSearchContextNew > precursorContextDictionary 
                                            = new Dictionary< Welveza.SpectralProcessing.IInferredNeutralMass, ITargetSearchContextNew >();

        List< Welveza.SpectralProcessing.IInferredNeutralMass > precursorList = new List<IInferredNeutralMass>();

        double minPrecursor = double.MaxValue;

        foreach( var context in contexts )
        {
            var precursors = context.TargetMatchInfo.Precursors;

            foreach ( var precursor in precursors )
            {
                // Each precursor object may belong to only one context; Dictionary.Add throws if
                // the same precursor appears twice.
                precursorContextDictionary.Add( precursor, context );
                precursorList.Add( precursor );

                minPrecursor = Math.Min( minPrecursor, precursor.Mass );
            }
        }

        // Requires at least one precursor across all contexts; the first sets the mass type that
        // every other precursor must share, since the slider is given a single mass type.
        var precursorMassType = precursorList[0].MassType;

        if ( precursorList.Any( p => p.MassType !=  precursorMassType ))
        {
            throw new ArgumentException("Precursors do not all have the same mass type.", "precursors");
        }

        var precursorsArray = precursorList.ToArray();

        

        // Nothing runs until subscription, and each subscription repeats the whole candidate loop
        // over the precursor data captured above.
        return Observable.Create<ICandidateTargetSearchContext >( obs =>
        {
            // The cancellation token and progress go to the base provider's GetCandidates; the
            // loop itself is configured only by _parallelOptions.
            Parallel.ForEach( _baseProvider.GetCandidates(null, messenger, cancellationToken, progress),
                              _parallelOptions,
                              candidate =>
                              {
                                    foreach ( var slidingPair in proteoformSlider.Slide( candidate,
                                                                         precursorsArray,
                                                                         _precursorTolerance,
                                                                         precursorMassType,
                                                                         _coreInformationProvider ) )
                                    {
                                        var inferredMass = slidingPair.Observation;
                                        var theoretical = slidingPair.Theoretical;

                                        // The lookup requires each observation to be one of the
                                        // precursors passed to Slide; any other object would throw
                                        // KeyNotFoundException.
                                        var targetContext = precursorContextDictionary[inferredMass];

                                        // A numDecoys of zero gives an empty decoy array; each
                                        // decoy is generated from the slid theoretical proteoform,
                                        // not the original candidate.
                                        var decoys = new ICandidateProteoform[numDecoys];

                                        for ( int decoyNum = 0; decoyNum < numDecoys; decoyNum++ )
                                        {
                                            decoys[decoyNum] = _decoyCandidateProteoformFactory.GenerateDecoy( theoretical,
                                                                                                       _coreInformationProvider );

                                        }

                                        var candidateTargetSearchContext = new CandidateTargetSearchContext( theoretical,
                                                                                                           decoys,
                                                                                                           targetContext );

                                        // OnNext is called from the parallel worker threads, so
                                        // observers can receive concurrent calls.
                                        obs.OnNext( candidateTargetSearchContext );
                                    }
                              } );

            // Completion is signalled only after Parallel.ForEach has processed every candidate,
            // so subscribing blocks the caller until the search ends; the empty disposable means
            // unsubscribing does not stop it.
            obs.OnCompleted();

            return Disposable.Empty;

            } );
    }

    /// <summary>
    /// Stores the precursor tolerance in the shared parameter store under
    /// PrecursorWindowToleranceKey, the key the provider's constructor reads.
    /// </summary>
    public class Parameters : ParametersBase
    {
        public const string PrecursorWindowToleranceKey = "precursor_window_tolerance";

        public Parameters(ITolerance precursorTolerance)
        {
            PrecursorTolerance = precursorTolerance;
        }

        public ITolerance PrecursorTolerance
        {
            get => GetTolerance(PrecursorWindowToleranceKey);
            set => SetParameter(PrecursorWindowToleranceKey, value);
        }

        public override void EnsureDefaultValues()
        {
            // Default is 1000 ppm; overwriteValue false keeps a value that was already set.
            SetParameter(PrecursorWindowToleranceKey, Tolerance.Create(1000, MassUnit.PPM), overwriteValue: false);
        }
    }
}
