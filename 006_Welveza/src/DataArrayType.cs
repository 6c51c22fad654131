namespace Welveza
{
    /// <summary>
    /// Mz is 0 and every later value is implicit, so inserting a member renumbers all that follow.
    /// </summary>
    public enum DataArrayType
    {
        Mz = 0,
        Intensity,
        Noise,
        Baseline,
        Resolution,
        Score,
        SampledNoiseMz,
        SampledNoiseIntensity,
        SampledNoiseBaseline,
        Time,
        ScanNumber,
    }
}
