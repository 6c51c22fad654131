namespace Welveza.I2MS.SpectralProcessing
{
    using TopDownProteomics.MassSpectrometry;

    /// <summary>
    /// An interface to check the quality of isotopic distributions.
    /// </summary>
    public interface II2MSIsotopicDistributionQualityValidator
    {
        /// <summary>
        /// Determine the mass of ions in an isotopic distribution.
        /// </summary>
        /// <param name="spectrum">The spectrum object assigned to this isotopic distribution.</param>
        /// <param name="isotopicDistribution">An isotopic distribution object that requires a mass calculation to be performed.</param>
        /// <returns>Checks the monoisotopic and nominal mass of the ion and returns the results.</returns>
        IsotopicMassValidationResult ValidateMass(
            Welveza.MassSpectrometry.ICentroidSpectrumFullData spectrum,
            IIsotopicDistribution isotopicDistribution);
    }
}
