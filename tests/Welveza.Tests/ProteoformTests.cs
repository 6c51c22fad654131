using TopDownProteomics.Chemistry;
using Welveza.Biochemistry;
using Welveza.Proteomics;
using Welveza.Tools;
using Xunit;
using static Welveza.Tests.CoreInformationTests;

namespace Welveza.Tests;

public class ProteoformTests
{
    // PEPTIDE: residues 2 P + 2 E + T + I + D plus one water.
    private const double PeptideMass = 799.35996;
    /// <summary>
    /// HPO3, the same delta as Unimod 21 in CoreInformationTests.
    /// </summary>
    private const double Phospho = 79.96633;

    [Fact]
    public void ModifiedProteoformMassAndProForma()
    {
        Assert.Equal(PeptideMass, ProteomicsUtilityExtended.GetUnmodifiedSequenceMass("PEPTIDE", Info).GetMass(MassType.Monoisotopic), 4);

        var proteoform = new ChemicalProteoform("PEPTIDE");
        // Index 3 is zero-based: the T of PEPTIDE.
        proteoform.AddModification(3, new ModificationIdentifier("Unimod", 21));
        Assert.Equal(PeptideMass + Phospho, proteoform.GetProteoformMass(Info).GetMass(MassType.Monoisotopic), 4);

        // ProForma puts the tag after the residue it modifies, so T gives index 3.
        var parsed = "PEPT[UNIMOD:21]IDE".CreateProForma().GetChemicalProteoform(Info);
        Assert.Equal("PEPTIDE", parsed.Sequence);
        Assert.Equal(3, parsed.Modifications.Single().Index);
        Assert.Equal(PeptideMass + Phospho, parsed.GetProteoformMass(Info).GetMass(MassType.Monoisotopic), 4);
        // A proteoform built in code writes the same text that was parsed above.
        Assert.Equal("PEPT[UNIMOD:21]IDE", proteoform.GetProFormaString());
    }

    [Fact]
    public void MzAndMassConvertWithTheProtonMass()
    {
        // (1000 + 2 * 1.007276466) / 2
        Assert.Equal(501.007276466, ProteomicsUtility.ConvertMassToMz(1000, 2), 9);
        Assert.Equal(1000, ProteomicsUtility.ConvertMzToMass(501.007276466, 2), 9);
        // Charge = 1000 / (501.007276466 - 1.007276466) = 2.
        Assert.Equal(2, ProteomicsUtility.FindCharge(1000, 501.007276466), 9);
    }
}
