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

        NonStandardDataArray,

        // Names the callers use for the members above; the sampled-noise arrays are also called
        // noise arrays, and a centroid's per-peak noise array is MzContainsNoiseArray.
        MzArray = Mz,
        IntensityArray = Intensity,
        NoiseArray = Noise,
        MzContainsNoiseArray = Noise,
        BaselineArray = Baseline,
        ResolutionArray = Resolution,
        SampledNoiseMzArray = SampledNoiseMz,
        NoiseMzArray = SampledNoiseMz,
        NoiseMz = SampledNoiseMz,
        SampledNoiseIntensityArray = SampledNoiseIntensity,
        NoiseIntensityArray = SampledNoiseIntensity,
        NoiseIntensity = SampledNoiseIntensity,
        SampledNoiseBaselineArray = SampledNoiseBaseline,
        NoiseBaselineArray = SampledNoiseBaseline,
        NoiseBaseline = SampledNoiseBaseline,
        TimeArray = Time
    }
}
