/*
 * One charge state located by its monoisotopic m/z, able to produce its theoretical isotope fit.
 */
using TopDownProteomics.MassSpectrometry;

namespace Welveza.MassSpectrometry
{
    public interface IIsotopicallyResolvedChargeStatePosition
    {
        int Charge { get; }
        double MonoisotopicMz { get; }
        IMzIntensityData GetTheoreticalIsotopeFit();
    }
}
