/*
 * An m/z-intensity distribution over charge states that can expand a given isotopic distribution
 * into m/z-intensity data.
 */
using TopDownProteomics.MassSpectrometry;

namespace Welveza.MassSpectrometry
{
    public interface IChargeStateDistribution : IMzIntensityData
    {
        IMzIntensityData ExpandIsotopicDistribution(IIsotopicDistribution isotopicDistribution);
    }
}
