/*
 * Links two isoforms by id and index with a modification; only FirstIsoformIndex is settable.
 */
namespace Welveza.Proteomics
{
    public interface ICrossLink
    {
        int FirstIsoformId { get; }
        int SecondIsoformId { get; }
        int FirstIsoformIndex { get; set; }
        int SecondIsoformIndex { get; }
        string ModificationSetId { get; }
        int ModificationId { get; }
    }
}
