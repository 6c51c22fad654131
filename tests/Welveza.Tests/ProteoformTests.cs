/*
 * Checks proteoform masses and ProForma reading and writing, for PEPTIDE plain and with a
 * phosphorylation on its threonine, against the shared Info from CoreInformationTests. It also
 * checks mass and m/z conversion through the proton mass and the round trip of a modification key
 * for a formula-defined modification.
 */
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
    /// Monoisotopic mass added by UNIMOD:21, phosphorylation.
    /// </summary>
    private const double Phospho = 79.96633;

    [Fact]
    public void ModifiedProteoformMassAndProForma()
    {
        Assert.Equal(PeptideMass, ProteomicsUtilityExtended.GetUnmodifiedSequenceMass("PEPTIDE", Info).GetMass(MassType.Monoisotopic), 4);

        var proteoform = new ChemicalProteoform("PEPTIDE");
        // Index 3 is zero-based: P0 E1 P2 T3, so the threonine carries the modification.
        proteoform.AddModification(3, new ModificationIdentifier("Unimod", 21));
        Assert.Equal(PeptideMass + Phospho, proteoform.GetProteoformMass(Info).GetMass(MassType.Monoisotopic), 4);

        var parsed = "PEPT[UNIMOD:21]IDE".CreateProForma().GetChemicalProteoform(Info);
        Assert.Equal("PEPTIDE", parsed.Sequence);
        Assert.Equal(3, parsed.Modifications.Single().Index);
        Assert.Equal(PeptideMass + Phospho, parsed.GetProteoformMass(Info).GetMass(MassType.Monoisotopic), 4);
        // Built and parsed forms write the same string, so parsing and writing agree.
        Assert.Equal("PEPT[UNIMOD:21]IDE", proteoform.GetProFormaString());
    }

    [Fact]
    public void MzAndMassConvertWithTheProtonMass()
    {
        // (1000 + 2 * 1.007276466) / 2
        Assert.Equal(501.007276466, ProteomicsUtility.ConvertMassToMz(1000, 2), 9);
        Assert.Equal(1000, ProteomicsUtility.ConvertMzToMass(501.007276466, 2), 9);
        // FindCharge recovers charge 2 from the mass and m/z pair.
        Assert.Equal(2, ProteomicsUtility.FindCharge(1000, 501.007276466), 9);
    }

    [Fact]
    public void ModificationKeyReadsBackACustomFormulaModification()
    {
        // The key holds the formula text in place of an id: "CustomFormula:C2H2O@3".
        var acetyl = new CustomFormulaModification(ChemicalFormula.ParseString("C2H2O", Info));
        string key = ProteomicsUtility.CreateHashFromModifications([new IndexedModification(acetyl, 3)]);

        var read = Assert.Single(ProteomicsUtility.CreateModificationsFromHash(key));
        Assert.True(read.TryGetModification(out var modification));
        // C2H2O has a monoisotopic mass of 42.01056, compared after rounding to 5 decimals.
        Assert.Equal((3, 42.01056), (read.Index, Math.Round(modification.GetDeltaMass(MassType.Monoisotopic), 5)));
        // Writing the read-back modification gives the same key, so the key survives a round trip
        // unchanged.
        Assert.Equal(key, ProteomicsUtility.CreateHashFromModifications([read]));
    }
}
