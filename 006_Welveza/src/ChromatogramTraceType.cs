namespace Welveza
{
    /// <summary>
    /// The comments group values by the kind of trace they describe.
    /// </summary>
    public enum ChromatogramTraceType
    {
        Unknown = 0,

        // Mass traces
        MzRange = 1,

        // Spectrum traces
        TIC = 2,
        BasePeak = 3,
        Algorithmic = 4,

        // Optical traces
        UvVis = 5,

        // Names the callers use for the members above.
        TotalIon = TIC,
        TotalIonChromatogram = TIC,
        BasePeakChromatogram = BasePeak,
        SelectedMzRange = MzRange,
        SelectedIonChromatogram = MzRange,
        Targeted = MzRange,
        UltraViolet = UvVis
    }
}
