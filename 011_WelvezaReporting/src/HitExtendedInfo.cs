/*
 * Holds one hit's hash, qualitative confidences and scores together with optional precursor mass,
 * matched fragment ions and scan numbers.
 */
using System.Collections.Generic;
using TopDownProteomics;
using TopDownProteomics.Chemistry;

namespace Welveza.Reporting
{
    public class HitExtendedInfo : IHitExtendedInfo
    {
        /// <summary>
        /// Stores the given collection and array by reference. All properties stay settable
        /// afterwards, and the precursor, ion and scan members stay unset until assigned.
        /// </summary>
        public HitExtendedInfo(IHitHash hitHash, ICollection<IQualitativeConfidence> qualitativeConfidences, double[] scores)
        {
            HitHash = hitHash;
            QualitativeConfidences = qualitativeConfidences;
            Scores = scores;
        }

        public IHitHash HitHash { get; set; }

        public ICollection<IQualitativeConfidence> QualitativeConfidences { get; set; }

        public double? ObservedPrecursorMass { get; set; }

        public MassType ObservedPrecursorMassType { get; set; }

        public ICollection<IMatchingIon> MatchingFragmentIons { get; set; }

        public double[] Scores { get; set; }

        public ICollection<int> PrecursorScanNumbers { get; set; }

        public ICollection<int> FragmentScanNumbers { get; set; }
    }
}
