namespace Welveza.SpectralProcessing.IsotopicValidation;

using System.Collections.Generic;
using TopDownProteomics.MassSpectrometry;

/// <summary>
/// Combined validation outcome of one neutral mass over its charge states.
/// </summary>
public interface INeutralMassValidationResult
{
    IEnumerable<IIsotopicValidationResult?> ChargeStateResults { get; }
    double Score { get; }
    double TotalIntensity { get; }
    IIsotopicDistribution TheoreticalIsotopicDistribution { get; }
}
