using TopDownProteomics.Tools;
using Welveza;
using Welveza.MassSpectrometry;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing.Deconvolution
{
    /// <summary>
    /// Class that mimics the interface of PrecomputedAveragineCache, but just
    /// runs Mercury7 to compute isotopic distribution each time.
    /// </summary>
    public class AlwaysRunMercury7Cache : IThrashAveragineCache
    {
        /// <summary>
        /// Nothing is cached: every lookup builds a new Mercury7 and runs it for the exact mass
        /// requested.
        /// </summary>
        private readonly ICoreInformationProvider _infoProvider;

        /// <summary>
        /// Constructor which sets the core information provider
        /// to be used when the Mercury7 generator is called.
        /// </summary>
        /// <param name="infoProvider"></param>
        public AlwaysRunMercury7Cache(ICoreInformationProvider infoProvider)
        {
            _infoProvider = infoProvider;
        }

        /// <summary>
        /// Get the Thrash Averagine information for a given mass.
        /// </summary>
        /// <param name="mass">Mass of molecule to determine isotopic distribution.</param>
        /// <returns>Relevant information for the isotopic distribution quality computations.</returns>
        public ThrashAveragineInfo GetAveragineInformation(double mass)
        {
            // Uses the same peak width as the precomputed cache's default generator, so both
            // produce comparable info when the default is used.
            return PrecomputedAveragineCache.CreateInfo(
                AveragineUtility.GetAveragineDistribution(
                    new Mercury7(peakWidthBelowOneThousand: 0.000001), mass, 
                    _infoProvider));
        }
    }
}
