/*
 * Immutable neutral-mass summary that pairs the per-charge matches with one combined score and
 * total intensity.
 */
namespace Welveza.SpectralProcessing.IsotopicValidation;

using System.Collections.Generic;
using TopDownProteomics.MassSpectrometry;

public class NeutralMassValidationResult : INeutralMassValidationResult
{
    public NeutralMassValidationResult(IEnumerable<IIsotopicValidationResult?> chargeStateResults, double score, double totalIntensity, IIsotopicDistribution theoreticalIsotopicDistribution)
    {
        ChargeStateResults = chargeStateResults;
        Score = score;
        TotalIntensity = totalIntensity;
        TheoreticalIsotopicDistribution = theoreticalIsotopicDistribution;
    }

    /// <summary>
    /// May hold null entries for charge states that found no match; the sequence passed to the
    /// constructor is stored as given.
    /// </summary>
    public IEnumerable<IIsotopicValidationResult?> ChargeStateResults { get; }
    public double Score { get;  }
    public double TotalIntensity { get;  }
    public IIsotopicDistribution TheoreticalIsotopicDistribution { get; }
}
