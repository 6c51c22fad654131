namespace Welveza.Proteomics
{
    /// <summary>
    /// Note these names must be the same as those in UniProt.
    /// This is so we can parse the options.
    /// </summary>
    public enum ProteinFeatureType
    {
        // Some of these are borrowed from TopPIC

        // site may be skipped during digestion with some protease
        EndogenousCleavage = 1,

        /// <summary>
        /// A generic sequence variation.
        /// </summary>
        SequenceVariation = 2, // generic from Uniprot

        MonomerSubstitution = 3,
        ModifiedResidue = 4, //TopPic, UniProt
        InsertionOrDeletion = 5,
        DisulfideBond = 6,
        Signal = 7,
        Propep = 8,
        Transit = 9,
        Chain = 10,
        Peptide = 11,

        /// <summary>
        /// Custom mass and custom formula residues are kept separate from ModifiedResidue.
        /// </summary>
        ModifiedResidueCustomMass = 12,
        ModifiedResidueCustomFormula = 13,

        MatureChain = 14,
        InitiatorMethionine = 15,
        UniprotIsoformSequenceDifference = 16,

        // Names the callers use for the members above.
        Variant = UniprotIsoformSequenceDifference,
        Snp = MonomerSubstitution,
        Ptm = ModifiedResidue,
        Modification = ModifiedResidue,
        InDel = InsertionOrDeletion,
        Disulfide = DisulfideBond,
        SignalPeptide = Signal,
        TransitPeptide = Transit,
        CustomModificationMass = ModifiedResidueCustomMass,
        CustomMassModification = ModifiedResidueCustomMass,
        SubstitutionWithMonoisotopicMass = ModifiedResidueCustomMass,
        CustomModificationChemicalFormula = ModifiedResidueCustomFormula,
        CustomFormulaModification = ModifiedResidueCustomFormula,
        SubstitutionWithElementalFormula = ModifiedResidueCustomFormula
    }
}
