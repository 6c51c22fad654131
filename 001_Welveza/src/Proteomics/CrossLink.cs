/*
 * Mutable record linking one modification, named by set id and numeric id, to two positions, each
 * an isoform id plus an index in that isoform; the constructor fills all six settable properties.
 */
namespace Welveza.Proteomics
{
    public class CrossLink : ICrossLink
    {
        public int FirstIsoformId { get; set; }
        public int SecondIsoformId { get; set; }
        public int FirstIsoformIndex { get; set; }
        public int SecondIsoformIndex { get; set; }
        public string ModificationSetId { get; set; }
        public int ModificationId { get; set; }

        public CrossLink(string modificationSetId, int modificationId, int firstIsoformId, 
            int firstIsoformIndex, int secondIsoformId, int secondIsoformIndex)
        {
            ModificationSetId = modificationSetId;
            ModificationId = modificationId;
            FirstIsoformId = firstIsoformId;
            FirstIsoformIndex = firstIsoformIndex;
            SecondIsoformId = secondIsoformId;
            SecondIsoformIndex = secondIsoformIndex;
        }
    }
}
