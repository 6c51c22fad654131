/*
 * Bundles a pair-of-ints tuple key with two integer values; the constructor sets all three, and
 * public setters leave them changeable afterward.
 */
namespace Welveza.I2MS.ChargeAssignment
{
    internal class NeighborKey
    {
        public NeighborKey(System.Tuple<int, int> key, int relIso, int relZ)
        {
            this.Key = key;
            this.RelIso = relIso;
            this.RelZ = relZ;
        }

        public System.Tuple<int, int> Key { get; set; }
        public int RelIso { get; set; }
        public int RelZ { get; set; }
        
    }
}
