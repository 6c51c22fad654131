namespace Welveza.IO.UniProt;

public static class UniprotUtility
{
    /// <summary>
    /// Keys use the default ordinal, case-sensitive comparer, so "DNA-binding region" must keep its
    /// capitals; any other spelling maps to Unknown.
    /// </summary>
    static readonly Dictionary<string, UniprotFeatureType> _featureKeyNames = new()
    {
        ["initiator methionine"] = UniprotFeatureType.InitialMethionine,
        ["modified residue"] = UniprotFeatureType.ModifiedResidue,
        ["sequence variant"] = UniprotFeatureType.SequenceVariant,
        ["sequence conflict"] = UniprotFeatureType.SequenceConflict,
        ["splice variant"] = UniprotFeatureType.SpliceVariant,
        ["lipid moiety-binding region"] = UniprotFeatureType.Lipid,
        ["glycosylation site"] = UniprotFeatureType.Carbohydrate,
        ["cross-link"] = UniprotFeatureType.CrossLink,
        ["binding site"] = UniprotFeatureType.Binding,
        ["signal peptide"] = UniprotFeatureType.Signal,
        ["propeptide"] = UniprotFeatureType.Propep,
        ["transit peptide"] = UniprotFeatureType.Transit,
        ["chain"] = UniprotFeatureType.Chain,
        ["peptide"] = UniprotFeatureType.Peptide,
        ["transmembrane region"] = UniprotFeatureType.TransmembraneRegion,
        ["intramembrane region"] = UniprotFeatureType.IntraMembrane,
        ["domain"] = UniprotFeatureType.Domain,
        ["repeat"] = UniprotFeatureType.Repeat,
        ["calcium-binding region"] = UniprotFeatureType.CalciumBinding,
        ["zinc finger region"] = UniprotFeatureType.ZincFinger,
        ["DNA-binding region"] = UniprotFeatureType.DNABinding,
        ["nucleotide phosphate-binding region"] = UniprotFeatureType.PhosphateBinding,
        ["region of interest"] = UniprotFeatureType.Region,
        ["coiled-coil region"] = UniprotFeatureType.Coiled,
        ["short sequence motif"] = UniprotFeatureType.ShortMotif,
        ["compositionally biased region"] = UniprotFeatureType.CompositionallyBiased,
        ["active site"] = UniprotFeatureType.Activity,
        ["metal ion-binding site"] = UniprotFeatureType.MetalIon,
        ["site"] = UniprotFeatureType.Site,
        ["non-standard amino acid"] = UniprotFeatureType.Nonstandard,
        ["topological domain"] = UniprotFeatureType.TopologicalDomain,
        ["disulfide bond"] = UniprotFeatureType.DisulfideBond,
        ["non-consecutive residues"] = UniprotFeatureType.NonConsecutiveResidues,
        ["non-terminal residue"] = UniprotFeatureType.NonTerminalResidues,
        ["helix"] = UniprotFeatureType.Helix,
        ["turn"] = UniprotFeatureType.Turn,
        ["strand"] = UniprotFeatureType.Strand,
        ["unsure residue"] = UniprotFeatureType.Unsure,
        ["mutagenesis site"] = UniprotFeatureType.Mutagenesis,
        ["modified residue custom mass"] = UniprotFeatureType.ModifiedResidueCustomMass,
        ["modified residue custom formula"] = UniprotFeatureType.ModifiedResidueCustomFormula,
        ["modified residue accession"] = UniprotFeatureType.ModifiedResidueAccession,
    };

    /// <summary>
    /// Maps a UniProt feature type key name (the type attribute of a feature element) to its
    /// enum member; a missing or unknown name gives Unknown.
    /// </summary>
    public static UniprotFeatureType GetFeatureFromKeyName(string? keyName)
        => keyName is not null && _featureKeyNames.TryGetValue(keyName, out var type) ? type : UniprotFeatureType.Unknown;
}

public static class UniProtIdentifierUtility
{
    /// <summary>
    /// A modified residue description names the modification first and qualifiers after a
    /// semicolon ("Phosphoserine; by PKA"): the name alone is the identifier.
    /// </summary>
    public static string CleanUniprotIdentifier(string description)
    {
        // Cuts at the first semicolon only: "Phosphoserine; by PKA; alternate" gives
        // "Phosphoserine". A null description throws here.
        int i = description.IndexOf(';');
        // Trimming after the cut also drops a space before the semicolon. A description that
        // starts with ';' yields an empty string, and one with no semicolon is returned whole,
        // trimmed.
        return (i >= 0 ? description.Substring(0, i) : description).Trim();
    }
}
