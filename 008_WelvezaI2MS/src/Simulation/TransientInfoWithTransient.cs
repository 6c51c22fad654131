/*
 * Bundles a simulated transient with its FT summary, sample interval and intensity slope.
 */
using Welveza.I2MS.Transients;

namespace Welveza.I2MS.Simulation
{
    public class TransientInfoWithTransient
    {
        public TransientInfoWithTransient(TransientInfo transientInfo, double[] transient, double sampleRate, double intensitySlope)
        {
            TransientInfo = transientInfo;
            Transient = transient;
            SampleRate = sampleRate;
            IntensitySlope = intensitySlope;
        }

        public TransientInfo TransientInfo { get; set; }
        public double[] Transient { get; set; }
        public double SampleRate { get; set; }
        /// <summary>
        /// Both simulators set this to 0.5 over the sample interval; TransientSimulator also
        /// multiplies it by its base amplitude.
        /// </summary>
        public double IntensitySlope { get; set; }
    }
}
