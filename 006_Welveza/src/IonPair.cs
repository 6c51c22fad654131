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
        W = 3
    }
}
