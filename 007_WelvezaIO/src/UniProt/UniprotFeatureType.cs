/*
 * Lists the UniProt feature kinds, with Unknown first so it is the default zero value.
 */
namespace Welveza.IO.UniProt
{
    /// <summary>
    /// Values are implicit positions from 0, so inserting or reordering members renumbers every
    /// later member.
    /// </summary>
    public enum UniprotFeatureType
    {
        Unknown,
        InitialMethionine,
        ModifiedResidue,
        SequenceVariant,
        SequenceConflict,
        SpliceVariant,
        Lipid,
        Carbohydrate,
        CrossLink,
        Binding,
        Signal,
        Propep,
        Transit,
        Chain,
        Peptide,
        TransmembraneRegion,
        IntraMembrane,
        Domain,
        Repeat,
        CalciumBinding,
        ZincFinger,
        DNABinding,
        PhosphateBinding,
        Region,
        Coiled,
        ShortMotif,
        CompositionallyBiased,
        Activity,
        MetalIon,
        Site,
        Nonstandard,
        TopologicalDomain,
        DisulfideBond,
        NonConsecutiveResidues,
        NonTerminalResidues,
        Helix,
        Turn,
        Strand,
        Unsure,
        Mutagenesis,
        /// <summary>
        /// These last three are kept apart from ModifiedResidue, split by custom mass, custom
        /// formula or accession.
        /// </summary>
        ModifiedResidueCustomMass,
        ModifiedResidueCustomFormula,
        ModifiedResidueAccession
    }
}
