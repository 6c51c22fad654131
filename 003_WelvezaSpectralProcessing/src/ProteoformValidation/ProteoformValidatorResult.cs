/*
 * Collects the charge states accepted for one theoretical fragment. The one-argument constructor
 * starts an empty Collection that ProteoformValidator.Validate appends to. The other constructor
 * stores the caller's collection itself.
 */
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing.IsotopicValidation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing.ProteoformValidation
{
    public class ProteoformValidatorResult
    {
        public ProteoformValidatorResult(TheoreticalChemicalFragment theoreticalIon)
        {
            IsotopicValidationResults = new Collection<ProteoformValidatorChargeStateResult>();
            TheoreticalIon = theoreticalIon;
        }

        public ProteoformValidatorResult(TheoreticalChemicalFragment theoreticalIon, ICollection<ProteoformValidatorChargeStateResult> isotopicValidationResults)
        {
            IsotopicValidationResults = isotopicValidationResults;
            TheoreticalIon = theoreticalIon;
        }

        public TheoreticalChemicalFragment TheoreticalIon { get; }

        public ICollection<ProteoformValidatorChargeStateResult> IsotopicValidationResults { get; }
    }
}
