namespace Welveza
{
    /// <summary>
    /// Da is the absolute unit and ppm the relative one, and Da is the default at 0.
    /// </summary>
    public enum MassUnit
    {
        Da = 0,
        ppm = 1,

        // Names the callers use: a dalton (or thomson on the m/z axis) and parts per million.
        Dalton = Da,
        Daltons = Da,
        DaltonOrThomson = Da,
        Thompsons = Da,
        Mass = Da,
        Mz = Da,
        PartsPerMillion = ppm,
        PPM = ppm,
        Ppm = ppm
    }
}
