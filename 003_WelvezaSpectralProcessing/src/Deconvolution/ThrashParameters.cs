/*
 * Names sixteen settings as string keys and stores their values through the base class's
 * SetParameter. The parameterized constructor writes every key from its arguments with true as the
 * third argument. EnsureDefaultValues writes a fixed value for each of the same keys with false
 * instead. The parameterless constructor writes nothing, so values then come only from the base
 * class or from later calls such as EnsureDefaultValues.
 */
using MathNet.Numerics;

namespace Welveza.SpectralProcessing.Deconvolution
{
    public class ThrashParameters : Welveza.ParametersBase
    {
        // parameter names (constant strings)
        public static string SignalToNoiseCutoff = "SignalToNoiseCutoff";
        /// <summary>
        /// Each key is a static field rather than a const, and both the constructor and
        /// EnsureDefaultValues read these same fields, so the strings they pass to SetParameter
        /// always agree.
        /// </summary>
        public static string SignalToNoiseCutoffForLowMass = "SignalToNoiseCutoffForLowMass";
        public static string MinimumRL = "MinimumRL";

        public static string MinimumCharge = "MinimumCharge";
        public static string MaximumCharge = "MaximumCharge";

        public static string MinimumMass = "MinimumMass";
        public static string MaximumMass = "MaximumMass";

        public static string AveragineToleranceInPpm = "AveragineToleranceInPpm";
        public static string ChargeStateBinningMassTolerance = "ChargeStateBinningMassTolerance";
        public static string MinimumMassVotingScore = "MinimumMassVotingScore";
        public static string MaximumHarmonic = "MaximumHarmonic";
        public static string UseWindowExtension = "UseWindowExtension";
        public static string AlwaysUseRL = "AlwaysUseRL";
        public static string PlusOneChargeFilter = "PlusOneChargeFilter";
        public static string WindowSize = "WindowSize";
        public static string Polarity = "Polarity";


        public ThrashParameters()
        {

        }
        /// <summary>
        /// The six optional arguments default to the values EnsureDefaultValues uses: for example,
        /// windowSize 1.0, polarity -1 and signalToNoiseCutoffForLowMass 1.5. Omitting them stores
        /// those values, but with the constructor's flag of true.
        /// </summary>
        public ThrashParameters(double signalToNoiseCutoff, double minimumRL,
            int minimumCharge, int maximumCharge,
            int minimumMass, int maximumMass,
            double averagineToleranceInPpm, double chargeStateBinningMassTolerance,
            double minimumMassVotingScore, int maximumHarmonicToSearch,
            bool useWindowExtention = false,
            bool alwaysUseRL = false, bool plusOneChargeFilter = false,
            double windowSize = 1.0,
            int polarity = -1, double signalToNoiseCutoffForLowMass = 1.5)
        {
            // Every key here is written with true as the third argument, whereas
            // EnsureDefaultValues passes false for the same keys.
            SetParameter(ThrashParameters.SignalToNoiseCutoff, signalToNoiseCutoff, true);
            SetParameter(ThrashParameters.SignalToNoiseCutoffForLowMass, signalToNoiseCutoffForLowMass, true);
            SetParameter(ThrashParameters.MinimumMass, minimumMass, true);
            SetParameter(ThrashParameters.MaximumMass, maximumMass, true);
            SetParameter(ThrashParameters.MinimumRL, minimumRL, true);
            SetParameter(ThrashParameters.MinimumCharge, minimumCharge, true);
            SetParameter(ThrashParameters.MaximumCharge, maximumCharge, true);
            SetParameter(ThrashParameters.AveragineToleranceInPpm, averagineToleranceInPpm, true);
            SetParameter(ThrashParameters.ChargeStateBinningMassTolerance, chargeStateBinningMassTolerance, true);
            SetParameter(ThrashParameters.MinimumMassVotingScore, minimumMassVotingScore, true);
            // The argument maximumHarmonicToSearch is stored under the key MaximumHarmonic, and
            // useWindowExtention under UseWindowExtension.
            SetParameter(ThrashParameters.MaximumHarmonic, maximumHarmonicToSearch, true);
            SetParameter(ThrashParameters.UseWindowExtension, useWindowExtention, true);
            SetParameter(ThrashParameters.AlwaysUseRL, alwaysUseRL, true);
            SetParameter(ThrashParameters.PlusOneChargeFilter, plusOneChargeFilter, true);
            SetParameter(ThrashParameters.WindowSize, windowSize, true);
            SetParameter(ThrashParameters.Polarity, polarity, true);
        }

        /// <summary>
        /// Writes one fixed value for each of the sixteen keys, in a different order from the
        /// constructor, always with false as the third argument.
        /// </summary>
        public override void EnsureDefaultValues()
        {
            SetParameter(SignalToNoiseCutoff, 3, false);
            SetParameter(SignalToNoiseCutoffForLowMass, 1.5, false);
            SetParameter(MinimumMass, 150, false);
            SetParameter(MaximumMass, 60000, false);
            SetParameter(MinimumRL, 0.9, false);
            SetParameter(MinimumCharge, 1, false);
            SetParameter(MaximumCharge, 25, false);
            // The cast makes this default a double, the type the constructor stores, while integer
            // literals such as 3 for SignalToNoiseCutoff or 150 for MinimumMass go in as int.
            SetParameter(AveragineToleranceInPpm, (double)3, false);
            // This default is the string "10ppm", whereas the constructor stores a double under
            // the same key, so code reading this key can receive either type.
            SetParameter(ChargeStateBinningMassTolerance, "10ppm", false);
            SetParameter(MinimumMassVotingScore, 0, false);
            SetParameter(MaximumHarmonic, 5, false);
            SetParameter(UseWindowExtension, false, false);
            SetParameter(AlwaysUseRL, false, false);
            SetParameter(PlusOneChargeFilter, false, false);
            SetParameter(WindowSize, 1.0, false);
            SetParameter(Polarity, -1, false);
        }
    }
}
