namespace Welveza.SpectralProcessing.IsotopicValidation;

using MassSpectrometry;
using TopDownProteomics.MassSpectrometry;

/// <summary>
/// Scores how well a charged theoretical isotopic distribution matches a centroid spectrum.
/// </summary>
public interface IIsotopicDistributionQualityValidator
{
    IIsotopicValidationResult? Validate(ICentroidSpectrumFullData spectrum, IChargedIsotopicDistribution theoreticalDistribution, int spectrumStartIndex = 0);
}
