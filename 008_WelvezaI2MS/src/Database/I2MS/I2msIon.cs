/*
 * Holds one ion row: scan, m/z, slope, fit quality, lifetime bounds, charge and charge score,
 * exposed through IChargeAssignedIon. The empty constructor lets sqlite-net build instances from
 * query rows, as SpectralCorrelation does. The full constructor fills every stored field at once,
 * while MzIntensity and MassIntensity are fixed at 1 and not stored.
 */
using Welveza.I2MS.ChargeAssignment;
using SQLite;

namespace Welveza.I2MS.Database.I2MS
{
    public class I2msIon : IChargeAssignedIon
    {
        public I2msIon()
        {

        }

        /// <summary>
        /// frequencyCorrectionMzDistance is the only optional argument, and leaving it out stores
        /// null.
        /// </summary>
        public I2msIon(int storiGroupId, int scanNumber, int ionNumber, double mz, double slope, double? rSquared, double? timeOfBirth, double? timeOfDeath, int charge, double chargeScore, bool isMultiIonProduct, double inverseInjectionTimeSeconds, double? frequencyCorrectionMzDistance = null)
        {
            this.StoriGroupId = storiGroupId;
            this.ScanNumber = scanNumber;
            this.IonNumber = ionNumber;
            this.Mz = mz;
            this.Slope = slope;
            this.RSquared = rSquared;
            this.TimeOfBirth = timeOfBirth;
            this.TimeOfDeath = timeOfDeath;
            this.Charge = charge;
            this.ChargeScore = chargeScore;
            this.IsMultiIonProduct = isMultiIonProduct;
            this.InverseInjectionTimeSeconds = inverseInjectionTimeSeconds;
            this.FrequencyCorrectionMzDistance = frequencyCorrectionMzDistance;

        }

        public int StoriGroupId { get; set; }

        public int ScanNumber { get; set; }

        public int IonNumber { get; set; }

        public double Mz { get; set; }
        public double Slope { get; set; }

        public double MzIntensity => 1; // The slope is in the right units, so we can just use 1 

        public double MassIntensity => 1; //The slope is in the right units, so we can just use 1

        public double InverseInjectionTimeSeconds { get; set; }

        public double? FrequencyCorrectionMzDistance { get; set; }

        /// <summary>
        /// These three values may be null. PlotIonInfo.CreateFromChargeAssignedIon reads a missing
        /// one as 0, and uses an MzIntensity of 1 when either time is missing.
        /// </summary>
        public double? RSquared { get; set; }

        public double? TimeOfBirth { get; set; }

        public double? TimeOfDeath { get; set; }

        public int Charge { get; set; }

        public double ChargeScore { get; set; }

        public bool IsMultiIonProduct { get; set; }
    }
}
