/*
 * Holds one matched charge state of a fragment. It links back to its parent fragment result and
 * its isotopic validation result, and derives mass and ppm error from the stored monoisotopic m/z,
 * charge and charge carrier.
 */
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing.IsotopicValidation;
using Welveza.Tools;
using System;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing.ProteoformValidation
{
    public class ProteoformValidatorChargeStateResult : IIsotopicallyResolvedChargeStatePosition
    {
        public ProteoformValidatorChargeStateResult(ProteoformValidatorResult result, IIsotopicValidationResult isotopicValidationResult, int charge, double chargeCarrier, double monoisotopicMz)
        {
            ProteoformValidatorResult = result;
            IsotopicValidationResult = isotopicValidationResult;
            Charge = charge;
            ChargeCarrier = chargeCarrier;
            MonoisotopicMz = monoisotopicMz;
        }

        public ProteoformValidatorResult ProteoformValidatorResult { get; }

        public IIsotopicValidationResult IsotopicValidationResult { get; }

        public int Charge { get; }

        public double ChargeCarrier { get; }

        public double MonoisotopicMz { get; }

        /// <summary>
        /// Gives the average m/z error relative to the monoisotopic m/z, so an error of 0.005 at
        /// 500 is 10 ppm.
        /// </summary>
        public double ErrorPartsPerMillion => 1000000 * IsotopicValidationResult.AverageMzError / MonoisotopicMz;

        public double MonoisotopicMass => ProteomicsUtility.ConvertMzToMass(MonoisotopicMz, Charge, ChargeCarrier);

        public IMzIntensityData GetTheoreticalIsotopeFit()
        {
            // Throws instead of returning null when no validation result is attached.
            if (IsotopicValidationResult == null)
            {
                throw new ArgumentNullException(nameof(IsotopicValidationResult));
            }
            return IsotopicValidationResult.WindowTheoreticalPeaks1;
        }
    }
}
