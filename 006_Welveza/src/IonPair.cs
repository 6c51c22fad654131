namespace Welveza
{
    /// <summary>
    /// Groups ion types into complementary pairs, and W stands alone.
    /// </summary>
    public enum IonPair
    {
        AX = 0,
        BY = 1,
        CZ = 2,
        W = 3,

        // Names the callers use for the same pairs.
        a_x = AX,
        b_y = BY,
        c_zdot = CZ,
        a = AX,
        b = BY,
        c = CZ,
        WCleavage = W
    }
}
