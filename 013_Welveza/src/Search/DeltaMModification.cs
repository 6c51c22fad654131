/*
 * Represents a bare mass shift as a custom mass modification that may sit anywhere, reporting the
 * set id "DeltaM". Every instance shares one static modification type.
 */
using Welveza.Biochemistry;
using TopDownProteomics.Biochemistry;

namespace Welveza.Search;

public class DeltaMModification : CustomMassModification
{
    protected static IModificationType DeltaMModificatonType = new Welveza.Biochemistry.ModificationType(0, "DeltaM", "89a203");

    public DeltaMModification(double deltaMass) : base(deltaMass, null, null, ModificationTerminalSpecificity.Anywhere)
    {
    }

    public override IModificationType ModificationType => DeltaMModificatonType;

    public override string ModificationSetId => "DeltaM";
}
