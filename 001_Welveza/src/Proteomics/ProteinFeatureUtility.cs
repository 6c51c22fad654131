/*
 * Extension helpers for protein features that shift a feature's index range by building a copy
 * through CloneWithDifferentIndexes, test whether two features overlap, and test whether a feature
 * lies inside a range. For overlap, a disulfide counts as two single positions, its start and end
 * residues, not as a span. So a bond collides only with something that touches one of its bonded
 * residues.
 */
using Welveza.Proteomics;

namespace Welveza.Proteomics
{
    public static class ProteinFeatureUtility
    {
        /// <summary>
        /// Moves both ends down by amount, e.g. 10..15 shifted left by 3 gives 7..12; a negative
        /// amount moves the feature right.
        /// </summary>
        public static IProteinFeature ShiftLeft(this IProteinFeature feature, int amount)
        {
            return feature.CloneWithDifferentIndexes(feature.StartIndex - amount, feature.EndIndex - amount);
        }

        public static IProteinFeature ShiftRight(this IProteinFeature feature, int amount)
        {
            return feature.ShiftLeft(-amount);
        }

        public static IProteinFeature ShiftEndLeft(this IProteinFeature feature, int amount)
        {
            return feature.CloneWithDifferentIndexes(feature.StartIndex, feature.EndIndex - amount);
        }

        public static bool CollidesWith(this IProteinFeature feature, IProteinFeature otherFeature)
        {
            int startIndex = otherFeature.StartIndex;
            int endIndex = otherFeature.EndIndex;

            if (feature.Type == ProteinFeatureType.Disulfide && otherFeature.Type == ProteinFeatureType.Disulfide)
            {
                // Two disulfides collide only when they share a bonded residue: bonds 3..20 and
                // 20..40 collide, but 3..20 and 5..18 do not.
                return feature.StartIndex == startIndex || feature.StartIndex == endIndex || feature.EndIndex == startIndex || feature.EndIndex == endIndex;
            }
            else if (feature.Type == ProteinFeatureType.Disulfide)
            {
                return otherFeature.CollidesWith(feature.StartIndex, feature.StartIndex) || otherFeature.CollidesWith(feature.EndIndex, feature.EndIndex);
            }
            else if (otherFeature.Type == ProteinFeatureType.Disulfide)
            {
                return feature.CollidesWith(startIndex, startIndex) || feature.CollidesWith(endIndex, endIndex);
            }


            return feature.CollidesWith(startIndex, endIndex);
        }

        /// <summary>
        /// True when the feature overlaps the inclusive range startIndex..endIndex, that is, some
        /// end is at or after startIndex and some end is at or before endIndex; feature 5..10 meets
        /// 8..12 but not 11..12.
        /// </summary>
        private static bool CollidesWith(this IProteinFeature feature, int startIndex, int endIndex)
        {

            return (feature.StartIndex >= startIndex || feature.EndIndex >= startIndex) &&
                   (feature.StartIndex <= endIndex || feature.EndIndex <= endIndex);
        }

        public static bool InsideOf(this IProteinFeature feature, int startIndex, int endIndex)
        {
            // Containment is inclusive at both ends.
            return feature.StartIndex >= startIndex && feature.EndIndex <= endIndex;
        }
    }
}
