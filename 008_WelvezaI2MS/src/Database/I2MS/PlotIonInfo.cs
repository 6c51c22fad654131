using Welveza.I2MS.ChargeAssignment;

namespace Welveza.I2MS.Database.I2MS
{
    /// <summary>
    /// Flattened ion record for plotting, filled either from a query or from a charge-assigned ion.
    /// </summary>
    public class PlotIonInfo : ISpectralIon
    {
        public static PlotIonInfo CreateFromChargeAssignedIon(IChargeAssignedIon ion)
        {
            // Remember that slope is a derivative, if we want mass or intensity, we need to integrate (ie multiply by the width).
            // If there isn't a time of birth or death, use 1
            // if the FrequencyCorrectionMzDistance is null, we can just use 0

            return new PlotIonInfo
            {
                Charge = ion.Charge,
                ChargeScore = ion.ChargeScore,
                Lifetime = GetValue(ion.TimeOfDeath) - GetValue(ion.TimeOfBirth),
                MassIntensity = ion.InverseInjectionTimeSeconds,
                Mz = ion.Mz,
                MzIntensity = ion.TimeOfDeath.HasValue && ion.TimeOfBirth.HasValue ? ion.InverseInjectionTimeSeconds * ion.Slope * (ion.TimeOfDeath.Value - ion.TimeOfBirth.Value) : 1,
                RSquared = GetValueF(ion.RSquared),
                ScanNumber = ion.ScanNumber,
                Slope = ion.Slope,
                StoriGroup = ion.StoriGroupId,
                FrequencyCorrectionMzDistance = (float)(ion.FrequencyCorrectionMzDistance ?? 0)
            };
        }

        /// <summary>
        /// Missing times count as 0, so one missing end gives a lifetime equal to the other value
        /// or its negation.
        /// </summary>
        private static double GetValue(double? value)
        {
            return !value.HasValue ? 0.0 : (double) value.Value;
        }

        private static float GetValueF(double? value)
        {
            return !value.HasValue ? 0.0f : (float)value.Value;
        }

        public double Slope { get; set; }

        public double Mz { get; set; }
        public int Charge { get; set; }

        public double ChargeScore { get; set; }

        public double MzIntensity { get; set; }

        public double MassIntensity { get; set; }

        public double Lifetime { get; set; }

        public int StoriGroup { get; set; }

        public int ScanNumber { get; set; }

        public float RSquared { get; set; }

        public float FrequencyCorrectionMzDistance { get; set; }
    }
}
