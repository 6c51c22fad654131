/*
 * Base for candidate providers that expand each candidate into the contiguous residue ranges whose
 * mass fits a target's precursor. Subclasses supply the public GetCandidates and can call the
 * protected helpers. The per-candidate helper slides a mass window over the residues for every
 * precursor of every target, and the per-collection helper runs it on each candidate and streams
 * each result once under the given comparer. IsCandidateValidForTarget separately checks a whole
 * candidate against the precursors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welveza.Messaging;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using TopDownProteomics.Chemistry;

namespace Welveza.Search;

public abstract class SlidingCandidateProteoformProvider : ICandidateProteoformProvider
{
    private SlidingParameters _parameters;
    private ITolerance _precursorTolerance;

    /// <summary>
    /// Settings are stored by key in the parameter base; the defaults are a Tolerance.Create(1000)
    /// window and subsequence-only set to off.
    /// </summary>
    public class SlidingParameters : ParametersBase
    {
        public SlidingParameters(ITolerance precursorTolerance,
            bool onlyConsiderSubsequences = false)
        {
            PrecursorTolerance = precursorTolerance;
            OnlyConsiderSubsequences = onlyConsiderSubsequences;
        }

        public ITolerance PrecursorTolerance
        {
            get { return GetTolerance(PrecursorWindowToleranceKey); }
            set { SetParameter(PrecursorWindowToleranceKey, value); }
        }

        public bool OnlyConsiderSubsequences
        {
            get { return GetParameter<bool>(OnlyConsiderSubsequencesKey); }
            set { SetParameter(OnlyConsiderSubsequencesKey, value); }
        }
        
        public const string PrecursorWindowToleranceKey = "precursor_window_tolerance";
        public const string OnlyConsiderSubsequencesKey = "only_consider_subsequence";

        public override void EnsureDefaultValues()
        {
            SetParameter(PrecursorWindowToleranceKey, Tolerance.Create(1000), false);
            SetParameter(OnlyConsiderSubsequencesKey, false, false);
        }
    }
    
    
    public abstract IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets, IMessenger messenger,
        CancellationToken cancellationToken = default,
        IProgress<double> progress = null);
        

    protected SlidingCandidateProteoformProvider(SlidingParameters parameters)
    {
        _parameters = parameters;
        // The tolerance is copied out at construction, so later changes to the parameters object
        // do not reach the checks below.
        _precursorTolerance = parameters.PrecursorTolerance;
    }

    /// <summary>
    /// Returns true when the candidate's mass, taken in each precursor's own mass type, compares
    /// exactly within tolerance (result 0) for at least one precursor, and also when the target has
    /// no precursors at all.
    /// </summary>
    public virtual bool IsCandidateValidForTarget(ICandidateProteoform candidateProteoform, ITarget target)
    {
        IList<IInferredNeutralMass> precursors = target.Precursors;
        
        for (var i = 0; i < precursors.Count; i++)
        {
            var mass = precursors[i];
            if (_precursorTolerance.IsWithinTolerance(
                    candidateProteoform.GetMass(mass.MassType), mass.Mass) == 0)
            {
                return true;
            }
        }

        return target.Precursors.Count == 0;
    }

    protected IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ICandidateProteoform> candidates,
        IEnumerable<ITarget> targets, ICoreInformationProvider coreInformationProvider,
        IEqualityComparer<ICandidateProteoform> comparer)
    {
        // The set spans all input candidates, so a sub-candidate equal under comparer to one
        // already yielded from any earlier candidate is skipped; results stream lazily as the
        // caller enumerates.
        HashSet<ICandidateProteoform> hashSet = new HashSet<ICandidateProteoform>(comparer);
        foreach (var candidate in candidates)
        {
            foreach (var subCandidate in this.GetCandidates(candidate, targets, coreInformationProvider))
            {
                if (!hashSet.Contains(subCandidate))
                {
                    yield return subCandidate;
                    hashSet.Add(subCandidate);
                }
            }
        }
    }

    /// <summary>
    /// Returns a filled list rather than streaming; null targets give an empty list.
    /// </summary>
    protected IEnumerable<ICandidateProteoform> GetCandidates(
        ICandidateProteoform candidate, IEnumerable<ITarget> targets,
        ICoreInformationProvider coreInformationProvider)
    {
        var doms = new List<ICandidateProteoform>();
        
        if (targets==null)
            return doms;
        
        // Because && binds tighter than ||, the candidate is skipped when its N-terminus has no
        // modification and does not start at isoform index 0, or when its C-terminus has no
        // modification and does not end at the isoform's last residue.
        if ((candidate.Proteoform.NTerminalModification == null) && (candidate.Proteoform.BiologicalProteoform.StartIndex > 0)
            || (candidate.Proteoform.CTerminalModification == null) && (candidate.Proteoform.BiologicalProteoform.EndIndex <
                    candidate.Proteoform.BiologicalProteoform.Isoform.Sequence.Length - 1))
            return doms;

        var residues = candidate.Residues;
        var residueSpan = residues.Span;
        var proteoformMass = ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(residues,coreInformationProvider);
        
        foreach (var target in targets)
        {
           
            foreach (var expPrecursor in target.Precursors)
            {
                var observedMass = expPrecursor.Mass;
                var massType = expPrecursor.MassType;
                
                // Each precursor uses its own mass type and a tolerance width computed from its
                // observed mass; a candidate lighter than the lower bound is skipped for that
                // precursor.
                var precursorTolVal = _precursorTolerance.GetTolerance(observedMass);
                if (proteoformMass.GetMass(massType) < observedMass - precursorTolVal)
                {
                    continue;
                }

                // Both sums start at one water with an empty window. The window holds residues
                // from leftIndex up to startIndex exclusive, and lastRight is the last residue
                // added.
                var monoWater = coreInformationProvider.GetWaterMass(MassType.Monoisotopic);
                var avWater = coreInformationProvider.GetWaterMass(MassType.Average);

                var leftIndex = 0;
                var startIndex = leftIndex;
                var lastRight = startIndex;
                var rightExclusive = residues.Length;
            
                for (;leftIndex <= rightExclusive && startIndex <= rightExclusive;)
                {
                    var waterMass =  massType == MassType.Monoisotopic? monoWater : avWater;
                    var diff = observedMass - waterMass;
                    // When the left edge has passed the right edge, the right edge is moved up
                    // without adding mass before any comparison.
                    if (leftIndex > startIndex)
                    {
                        lastRight = startIndex;
                        startIndex++;
                    }
                    else if (diff  > precursorTolVal)
                    {
                        // Extend from right
                        if (startIndex >= rightExclusive)
                        {
                            break;
                        }

                        // Residue masses are read afresh at every step here, with no cache as in
                        // ProteoformSlider.
                        monoWater += residueSpan[startIndex].GetMass(MassType.Monoisotopic);
                        avWater += residueSpan[startIndex].GetMass(MassType.Average);

                        lastRight = startIndex;
                        startIndex++;
                    }
                    else if (diff < -precursorTolVal)
                    {
                        // extend from left
                        if (leftIndex >= rightExclusive)
                        {
                            break;
                        }

                        monoWater -= residueSpan[leftIndex].GetMass(MassType.Monoisotopic);
                        avWater -= residueSpan[leftIndex].GetMass(MassType.Average);

                        leftIndex++;
                    }
                    else
                    {
                            // Unlike ProteoformSlider, every in-tolerance window is kept,
                            // including the full-length one. The same range can also be added
                            // again for another precursor or target; the collection helper removes
                            // such repeats.
                            var sub = new SubCandidateProteoform(candidate, leftIndex, lastRight,
                                new MassPair(monoWater, avWater));
                            doms.Add(sub);
                       
                        
                        if (leftIndex == rightExclusive)
                        {
                             break;
                        }

                        if (startIndex <= rightExclusive)
                        {
                            // ok, we try to go from lastRight onwards, adding whilst adding the peptide is NOT TOO BIG OR SMALL
                            var tempMono = monoWater;
                            var tempAv = avWater;
                            
                            // Longer windows with the same left edge are tried on copies of the
                            // sums, and each is added until one passes the upper bound.
                            for (var extendIndex = startIndex + 1; extendIndex <= rightExclusive; extendIndex++)
                            {
                                tempMono += residueSpan[extendIndex - 1].GetMass(MassType.Monoisotopic);
                                tempAv += residueSpan[extendIndex - 1].GetMass(MassType.Average);
                                
                                var curr = massType == MassType.Monoisotopic ? tempMono : tempAv;
                                if (observedMass - curr < -precursorTolVal)
                                {
                                    break;
                                }

                                    var withinDex = new SubCandidateProteoform(candidate, leftIndex, extendIndex - 1,
                                        new MassPair(tempMono, tempAv));
                                    doms.Add(withinDex);
                            }
                        }

                        // The left residue is then dropped so the search continues from the next
                        // start position.
                        monoWater -= residueSpan[leftIndex].GetMass(MassType.Monoisotopic);
                        avWater -= residueSpan[leftIndex].GetMass(MassType.Average);

                        leftIndex++;
                    }
                }
            }
        }

        return doms;
    }

   
}
