/*
 * A fragment ion type with a mass, terminus and ion pair. It carries base formulas to add and
 * subtract, plus optional custom ones.
 */
using TopDownProteomics.Proteomics;

namespace Welveza.MassSpectrometry
{
    public interface IIonType : IDualMass, IEquatable<IIonType>
    {
        string Id { get; }
        string ShortName { get; }
        Terminus Terminus { get; }
        IonPair IonPair { get; }

        string BaseAdditionFormula { get; }
        string BaseSubtractFormula { get; }
        string? CustomAdditionFormula { get; }
        string? CustomSubtractFormula { get; }
    }
}
