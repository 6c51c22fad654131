namespace Welveza
{
    /// <summary>
    /// Zero is reserved for Unknown.
    /// </summary>
    public enum InjectionModeType
    {
        Unknown = 0,
        Normal = 1,
        High = 2,

        // Names the callers use: the normal m/z range is the Orbitrap's full scan, the high one FTICR.
        OrbitrapDetector = Normal,
        FtFull = Normal,
        FTICR = High
    }
}
