using Welveza.MassSpectrometry;
using TopDownProteomics.Chemistry;

namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// One charge state found for a neutral mass.
    /// </summary>
    public interface IInferredChargeState
    {
        int Charge { get; }
        double Intensity { get; }
        /// <summary>
        /// The m/z values are nullable when they cannot be determined.
        /// </summary>
        double? MonoisotopicMz { get; }
        double? MostAbundantMz { get; }
        double? AverageMz { get; }
        double Score { get; }
        double ScalingFactor { get; }
        /// <summary>
        /// Null when no ppm shift was applied.
        /// </summary>
        double? AppliedPpmShift { get; }
        /// <summary>
        /// For one charge state on its own, the average intensity is its intensity and the
        /// feature's charge range is just its charge; implementers that track a feature override these.
        /// </summary>
        double AverageIntensity => Intensity;
        int HighestChargeStateInFeature => Charge;
        int LowestChargeStateInFeature => Charge;
    }
}
