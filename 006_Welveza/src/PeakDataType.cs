/*
 * Profile or centroid peak data, plus Any, Overlapping and the extra name Centroided.
 */
namespace Welveza
{
    public enum PeakDataType
    {
        Profile = 0,
        Centroid = 1,
        Any = 2,

        Overlapping = 3,
        Centroided = Centroid
    }
}
