namespace Welveza.I2MS.Transients.Segmentation
{
    using Welveza.I2MS.Transients;

    /// <summary>
    /// An interface to represent a segment creator. This will receive a transient and generate a
    /// segment from it via ffts with associated metadata.
    /// </summary>
    public interface ISegmentCreator
    {
        /// <summary>
        /// Creates a STORI segment.
        /// </summary>
        /// <param name="peak">The peak object.</param>
        /// <param name="storiPlot">The stori plot.</param>
        /// <param name="noise_attenuation">The noise attenuation (0.5 = 50% attenuation).</param>
        /// <returns>A stori segment with all its metadata initialized.</returns>
        StoriPeak CreateStoriSegments(FTPeak peak, StoriPlot storiPlot, double noise_attenuation = 0.50);

        /// <summary>
        /// Creates a single ion object, sthat is, a segment with a charge of 1.
        /// </summary>
        /// <param name="storiPeak">The stori peak.</param>
        /// <param name="acq_duration">The acquisition duration.</param>
        /// <param name="peak_snr">The peak signal to noise ratio.</param>
        /// <param name="stori_max">The stori maximum.</param>
        /// <param name="acq_time">The acquisition time.</param>
        /// <param name="ptTime">The packet/transient time.</param>
        /// <returns>A single ion object.</returns>
        LinearSegment get_single_ion_segment(int storiGroupId, TransientInfo transientInfo, StoriPeak storiPeak, float acq_duration, float peak_snr, float stori_max, float acq_time, double ptTime);
    }
}
