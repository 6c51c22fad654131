namespace Welveza
{
    /// <summary>
    /// Da is the absolute unit and ppm the relative one, and Da is the default at 0.
    /// </summary>
    public enum MassUnit
    {
        Da = 0,
        ppm = 1
    }
}
