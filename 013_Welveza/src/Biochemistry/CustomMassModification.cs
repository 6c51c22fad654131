/*
 * Represents a modification known only by a fixed delta mass, which is returned whatever the mass
 * type. The constructor derives the ID and a default name from that mass, and CreateFromFeature
 * reads the mass from a feature's replacement sequence and takes its description as the name.
 */
using System.Globalization;
using Welveza.Proteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Biochemistry;

public class CustomMassModification : CustomModificationBase
{
    public const double MassIdPrecision = .0001;
    
    private static readonly IModificationType CustomModificationType = new ModificationType(0, "Custom Mass", "ffa500");

    public CustomMassModification(double deltaMass, string? name = null, ICollection<char>? allowedResidueSymbols = null, 
        ModificationTerminalSpecificity allowedTermini = ModificationTerminalSpecificity.Any) 
        : base(allowedTermini)
    {
        DeltaMass = deltaMass;
        // Example: -18.0106 / 0.0001 = -180106, so mass losses give negative IDs.
        ModificationId = (int)Math.Round(deltaMass / MassIdPrecision);
        // The format's three sections put a plus sign on positive values and a minus on negative
        // ones with three decimals, and print exact zero as 0: 15.9949 becomes "CustomMass
        // (+15.995)". Unlike parsing, this formatting uses the current culture's separators.
        Name = name ?? $"{ModificationSetId} ({DeltaMass:+#,#.000;-#,#.000;0})";
        AllowedResidueSymbols = allowedResidueSymbols;
    }

    protected override IModificationType GetModificationType()
    {
        return CustomModificationType;
    }

    public override string ModificationSetId => "CustomMass";

    public override int ModificationId { get; }

    public static CustomMassModification CreateFromFeature(IProteinFeature feature)
    {
        // Parsing uses the invariant culture, so the decimal separator is always a dot.
        if (double.TryParse(feature.ReplacementSequence, NumberStyles.Float, CultureInfo.InvariantCulture, out var addedMass))
            return new CustomMassModification(addedMass, feature.Description);

        // NumberStyles.Float accepts a sign, a decimal point and an exponent but no thousands
        // separators, so text such as "1,000" ends up here.
        throw new TopDownException("Could not parse '" + feature.ReplacementSequence + "' to a custom mass.");
    }

    public IModification Clone()
    {
        return new CustomMassModification(DeltaMass, Name, AllowedResidueSymbols, AllowedTermini);
    }

    public override double GetDeltaMass(MassType massType)
    {
        return DeltaMass;
    }

    public override ChemicalFormula GetChemicalFormula()
    {
        throw new NotImplementedException();
    }

    public override string Name { get; }

    public double DeltaMass { get; }
}
