/*
 * Pairs a theoretical fragment with one charged isotopic distribution, both set only in the
 * constructor. Charge and MonoisotopicMz are read from that distribution on each access, so they
 * always match it.
 */
using TopDownProteomics.MassSpectrometry;

namespace Welveza.MassSpectrometry;

public class TheoreticalChargedIon
{
    #region Public Constructors

    public TheoreticalChargedIon(TheoreticalChemicalFragment fragment, IChargedIsotopicDistribution chargedIsotopicDistribution)
    {
        Fragment = fragment;
        ChargedIsotopicDistribution = chargedIsotopicDistribution;
    }

    #endregion Public Constructors

    #region Public Properties

    public TheoreticalChemicalFragment Fragment { get; }

    public int Charge => ChargedIsotopicDistribution.Charge;

    public double MonoisotopicMz => ChargedIsotopicDistribution.MonoisotopicMz;

    public IChargedIsotopicDistribution ChargedIsotopicDistribution { get; }

    #endregion Public Properties
}
