/*
 * A theoretical fragment given by ion type, ion number and cleavage site, with its mass and the
 * observed fragments matched to it.
 */
using Welveza.MassSpectrometry;

namespace Welveza.Results
{
    public interface IMatchedTheoreticalFragment
    {
        IReadOnlyCollection<IMatchedObservedFragment> Matches { get; }
        int CleavageSiteIndex { get; }
        int IonNumber { get; }
        IIonType IonType { get; }
        string Name { get; }
        double TheoreticalMass { get; }
    }
}
