/*
 * Finds contiguous residue ranges of a candidate whose summed residue mass plus one water matches
 * a precursor mass within tolerance, using a two-pointer window over the residue span. The right
 * edge grows while the window is too light and the left edge drops residues while it is too heavy.
 * At each match the window is also extended rightward until it passes the upper bound. The first
 * overload returns inclusive index ranges for one precursor; the second carries monoisotopic and
 * average sums together over many precursors and returns sub-candidates paired with the precursor
 * they fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Search;

public class ProteoformSlider
{
    /// <summary>
    /// Example with residue masses 100, 200 and 300, water 18, precursor 318 and tolerance 1:
    /// adding 100 and 200 reaches 318 and records (0,1); adding 300 would overshoot, so residue 0
    /// is dropped and 300 added (518), residue 1 is dropped (318) and (2,2) is recorded; the loop
    /// then stops at the right edge.
    /// </summary>
    public IEnumerable<IntRange> Slide(ICandidateProteoform proteoform, double precursorMass,
        Tolerance precursorTolerance,
        MassType precursorMassType, ICoreInformationProvider coreInformationProvider)
    {
        IList<IntRange> availableRanges = new List<IntRange>();

        var proteoformMass = ProteomicsUtilityExtended.GetProteoformMass(proteoform.Proteoform, coreInformationProvider)
            .GetMass(precursorMassType);
        var precursorTolVal = precursorTolerance.GetTolerance(precursorMass);
        // If even the whole candidate is lighter than the lower bound, no sub-range can match, so
        // nothing is searched.
        if (proteoformMass < precursorMass - precursorTolVal)
        {
            return availableRanges;
        }

        // waterMass is the running window mass, meaning water plus the residues from leftIndex up
        // to startIndex exclusive; lastRight is the last residue added, which is the window's
        // inclusive right end.
        var waterMass = coreInformationProvider.GetWaterMass(precursorMassType);

        var residues = proteoform.Residues;
        var residueSpan = residues.Span;

        var leftIndex = 0;
        var startIndex = leftIndex;
        var lastRight = startIndex;
        var rightExclusiveMax = residues.Length;

        for (; leftIndex <= rightExclusiveMax && startIndex <= rightExclusiveMax;)
        {
            var difference = precursorMass - waterMass;


            if (difference  > precursorTolVal)
            {
                // Extend from right
                if (startIndex >= rightExclusiveMax)
                {
                    break;
                }

                waterMass += residueSpan[startIndex].GetMass(precursorMassType);

                lastRight = startIndex;
                startIndex++;
            }
            else if (difference < -precursorTolVal)
            {
                // extend from left
                if (leftIndex >= rightExclusiveMax)
                {
                    break;
                }

                waterMass -= residueSpan[leftIndex].GetMass(precursorMassType);

                leftIndex++;
            }
            else
            {
                // The window covering every residue is not reported, so only proper sub-ranges
                // come back.
                if (leftIndex > 0 || startIndex < rightExclusiveMax)
                {
                    availableRanges.Add(new IntRange(leftIndex, lastRight));
                }

                if (leftIndex == rightExclusiveMax)
                {
                    break;
                }

                // ok, we try to go from lastRight onwards, adding whilst adding the peptide is NOT TOO BIG OR SMALL
                var tempWater = waterMass;
                // Tries longer windows with the same left edge on a copy of the sum and records
                // each one until a window passes the upper bound; the main window stays untouched.
                for (var extendIndex = startIndex + 1; extendIndex <= rightExclusiveMax; extendIndex++)
                {
                    tempWater += residueSpan[extendIndex - 1].GetMass(precursorMassType);
                    var diff = precursorMass - tempWater;

                    if (diff < -precursorTolVal)
                    {
                        break;
                    }

                    if (!(leftIndex == 0 && extendIndex == residues.Length))
                    {
                        availableRanges.Add(new IntRange(leftIndex, extendIndex - 1));
                    }
                }

                // After a match the left residue is always dropped, so the next pass looks for
                // matches starting one residue later.
                waterMass -= residueSpan[leftIndex].GetMass(precursorMassType);
                leftIndex++;
            }
        }

        return availableRanges;
    }

    /// <summary>
    /// Pairs a theoretical item with the observation it matched and the inclusive residue bounds of
    /// that match.
    /// </summary>
    public struct SlidingReferencePair<TTheo, TObs>
    {
        public SlidingReferencePair(TTheo theoretical, TObs observation, int leftIndex, int rightIndex)
        {
            Theoretical = theoretical;
            Observation = observation;
            LeftIndex = leftIndex;
            RightIndex = rightIndex;
        } 
        public TTheo Theoretical { get; }
        public TObs Observation { get; }
        public int LeftIndex { get; }
        public int RightIndex { get; }
    }

    /// <summary>
    /// Throws on null or empty precursors. Residue masses of both types are cached once and reused
    /// for every precursor. The tolerance width comes from each precursor's own observed mass, so a
    /// window fitting several precursors appears once per precursor.
    /// </summary>
    public IEnumerable<SlidingReferencePair<ICandidateProteoform, IInferredNeutralMass>> Slide(ICandidateProteoform candidate, IInferredNeutralMass[] precursors, ITolerance tolerance,
        MassType precursorMassType, ICoreInformationProvider infoProvider)
    {
        if (precursors == null)
        {
            throw new ArgumentNullException(nameof(precursors));
        }
        if (precursors.Length == 0)
        {
            throw new InvalidOperationException("Must have at least 1 precursor to slide.");
        }

        var results = new List<SlidingReferencePair<ICandidateProteoform, IInferredNeutralMass>>();

        var residues = candidate.Residues;
        
        var residueSpan = residues.Span;

        var proteoformMass =
            ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(residues, infoProvider)
                .GetMass(precursorMassType);

        var monoMassCache = new double[residues.Length];
        var avMassCache = new double[residues.Length];
        for (var i = 0; i < residues.Length; i++)
        {
            monoMassCache[i] = residueSpan[i].GetMass(MassType.Monoisotopic);
            avMassCache[i] = residueSpan[i].GetMass(MassType.Average);
        }

        for (var z = 0; z < precursors.Length; z++)
        {
            var observedMass = precursors[z].Mass;

            var precursorTolVal = tolerance.GetTolerance(observedMass);
            if (proteoformMass < observedMass - precursorTolVal)
            {
                continue;
            }

            var monoWater = infoProvider.GetWaterMass(MassType.Monoisotopic);
            var avWater = infoProvider.GetWaterMass(MassType.Average);

            var leftIndex = 0;
            var startIndex = leftIndex;
            var rightExclusive = residues.Length;


            // The window starts holding residue 0, so the candidate must have at least one
            // residue. The extra startIndex <= leftIndex test below forces the right edge forward
            // whenever the window becomes empty.
            monoWater += monoMassCache[leftIndex];
            avWater += avMassCache[leftIndex];

            ++startIndex;
            
            for (; leftIndex <= rightExclusive&& startIndex <= rightExclusive;)
            {
                // Only the sum for precursorMassType is compared, but both sums are carried so
                // that each sub-candidate gets a complete MassPair.
                var waterMass = precursorMassType == MassType.Monoisotopic ? monoWater : avWater;
                var diff = observedMass - waterMass;

                if (diff > precursorTolVal || startIndex <= leftIndex)
                {
                    // Extend from right
                    if (startIndex >= rightExclusive)
                    {
                        break;
                    }

                    monoWater += monoMassCache[startIndex];
                    avWater += avMassCache[startIndex];

                    startIndex++;
                }
                else if (diff < -precursorTolVal)
                {
                    // extend from left
                    if (leftIndex >= rightExclusive)
                    {
                        break;
                    }

                    monoWater -= monoMassCache[leftIndex];
                    avWater -= avMassCache[leftIndex];

                    leftIndex++;
                }
                else
                {
                    // Recorded ranges are inclusive, with startIndex - 1 being the last residue in
                    // the window; the full-length window is skipped here and in the extension
                    // loop.
                    if (leftIndex > 0 || startIndex < rightExclusive)
                    {
                        var sub = new SubCandidateProteoform(candidate, leftIndex, startIndex - 1,
                            new MassPair(monoWater, avWater));

                        results.Add(new SlidingReferencePair<ICandidateProteoform, IInferredNeutralMass>(sub, precursors[z], leftIndex, startIndex - 1));
                    }

                    if (leftIndex == rightExclusive)
                    {
                        break;
                    }

                    if (startIndex <= rightExclusive)
                    {
                        // ok, we try to go from lastRight onwards, adding whilst adding the peptide is NOT TOO BIG OR SMALL
                        var tempMono = monoWater;
                        var tempAv = avWater;
                        for (var extendIndex = startIndex + 1; extendIndex <= rightExclusive; extendIndex++)
                        {
                            tempMono += monoMassCache[extendIndex - 1];
                            tempAv += avMassCache[extendIndex - 1];

                            var tempMass = precursorMassType == MassType.Monoisotopic ? tempMono : tempAv;

                            if (observedMass - tempMass < -precursorTolVal)
                            {
                                break;
                            }

                            if (leftIndex > 0 || extendIndex < rightExclusive)
                            {
                                var withindex = new SubCandidateProteoform(candidate, leftIndex, extendIndex - 1,
                                    new MassPair(tempMono, tempAv));

                                results.Add(new SlidingReferencePair<ICandidateProteoform, IInferredNeutralMass>(withindex, precursors[z], leftIndex, extendIndex - 1));
                            }
                        }
                    }

                    monoWater -= monoMassCache[leftIndex];
                    avWater -= avMassCache[leftIndex];

                    leftIndex++;
                }
            }
        }

        return results;
    }
}
