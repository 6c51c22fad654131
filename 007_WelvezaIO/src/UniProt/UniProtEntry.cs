/*
 * Plain data classes that hold one parsed UniProt entry and its nested parts: names, organism,
 * genes, citations, comments, features, keywords, cross references, isoforms, cofactors and
 * interactions. Collections declared get-only start as empty lists, so callers add to them and
 * cannot replace them. Settable collections and objects stay null until a caller assigns them. The
 * only logic is the derived Accession and the interaction constructor.
 */
using System.Collections.ObjectModel;

namespace Welveza.IO.UniProt;

/// <summary>
/// One UniProt XML entry as UniProtXmlParser fills it. The name pairs and the organism start out
/// empty, so an entry with only a submitted name (or no organism) still reads as null fields.
/// </summary>
public class UniProtEntry
{
    /// <summary>
    /// Insertion order matters because Accession reads the first item; with nothing added,
    /// Accession returns null.
    /// </summary>
    public ICollection<string> AccessionNumbers { get; } = new List<string>();

    /// <summary>
    /// The primary accession is the first one listed.
    /// </summary>
    public string Accession => AccessionNumbers.FirstOrDefault();

    public string Id { get; set; }
    public bool Reviewed { get; set; }
    public DateTime EntryCreatedDate { get; set; }
    public DateTime EntryModifiedDate { get; set; }
    public int EntryVersion { get; set; }

    /// <summary>
    /// Nothing here ties the length, mass or checksum to Sequence, so each is set on its own and
    /// may disagree with the string.
    /// </summary>
    public string Sequence { get; set; }
    public int SequenceLength { get; set; }
    public int SequenceMass { get; set; }
    public string Checksum { get; set; }
    public DateTime SequenceModifiedDate { get; set; }
    public int SequenceVersion { get; set; }
    public string SequenceRef { get; set; }
    public string SequenceType { get; set; }

    public UniProtNamePair RecommendedName { get; set; } = new();
    /// <summary>
    /// Unlike RecommendedName and SubmittedName, this list and the two group lists below start
    /// null, so readers must check before iterating.
    /// </summary>
    public IList<UniProtNamePair> AlternativeNames { get; set; }
    public UniProtNamePair SubmittedName { get; set; } = new();
    public IList<UniProtProteinNameGroup> NameComponents { get; set; }
    public IList<UniProtProteinNameGroup> NameDomains { get; set; }

    /// <summary>
    /// Organism starts as an instance, but its own collections and TaxonId stay null until filled.
    /// </summary>
    public UniProtOrganism Organism { get; set; } = new();
    public UniprotProteinEvidence Evidence { get; set; }
    public ICollection<UniProtGene> Genes { get; } = new List<UniProtGene>();
    public ICollection<UniProtReference> References { get; } = new List<UniProtReference>();
    public ICollection<UniProtComment> Comments { get; } = new List<UniProtComment>();
    public ICollection<UniProtFeature> Features { get; } = new List<UniProtFeature>();
    public ICollection<UniProtKeyword> Keywords { get; } = new List<UniProtKeyword>();
    public ICollection<UniProtDatabaseReference> DatabaseReferences { get; } = new List<UniProtDatabaseReference>();
    public ICollection<UniProtIsoform> Isoforms { get; } = new List<UniProtIsoform>();
    /// <summary>
    /// These four members have no initial value and read as null when the entry carries none.
    /// </summary>
    public IList<UniProtCofactor> Cofactors { get; set; }
    public IList<UniProtInteraction> Interactions { get; set; }
    public UniProtSubcellularLocation SubcellularLocation { get; set; }
    public UniProtOnlineInformation OnlineInformation { get; set; }
}

public class UniProtNamePair
{
    public string Full { get; set; }
    public string Short { get; set; }
    public string EcNumber { get; set; }
}

public class UniProtProteinNameGroup
{
    public UniProtNamePair RecommendedName { get; set; }
    public IList<UniProtNamePair> AlternativeNames { get; set; }
}

public class UniProtName
{
    public string Type { get; set; }
    public string Name { get; set; }
}

public class UniProtOrganism
{
    public Collection<UniProtName> Name { get; set; }
    /// <summary>
    /// Nullable, so a missing taxon reads as null rather than zero.
    /// </summary>
    public int? TaxonId { get; set; }
    public Collection<UniProtDatabaseReference> DatabaseReferences { get; set; }
    public IList<UniProtTaxon> Lineage { get; set; }
}

public class UniProtTaxon
{
    public string Name { get; set; }
}

public class UniProtGene
{
    public string PrimaryName { get; set; }
    /// <summary>
    /// Null until assigned; a gene with no synonyms may read as null rather than as an empty list.
    /// </summary>
    public IList<string> Synomyms { get; set; }
}

public class UniProtReference
{
    public int Key { get; set; }
    public UniProtReferenceCitation Citation { get; set; }
    public Collection<string> Scopes { get; set; }
}

public class UniProtReferenceCitation
{
    public string Type { get; set; }
    /// <summary>
    /// Kept as text and not parsed, so any date format passes through unchanged.
    /// </summary>
    public string Date { get; set; }
    public string Name { get; set; }
    public string Volume { get; set; }
    public string First { get; set; }
    public string Last { get; set; }
    public Collection<UniProtReferenceTitle> Titles { get; set; }
    public Collection<UniProtName> Authors { get; set; }
    public Collection<UniProtDatabaseReference> DatabaseReferences { get; set; }
}

public class UniProtReferenceTitle
{
    public string Title { get; set; }
}

public class UniProtComment
{
    public string Type { get; set; }
    public string Name { get; set; }
    public string LocationType { get; set; }
    public string Error { get; set; }
    public string Method { get; set; }
    /// <summary>
    /// Null when no mass was set. Evidence here is a list of integers, while UniProtFeature keeps
    /// Evidence as one string.
    /// </summary>
    public double? Mass { get; set; }
    public IList<int> Evidence { get; set; }
    public string Text { get; set; }
}

public class UniProtFeature
{
    public UniprotFeatureType Type { get; set; }
    public string Id { get; set; }
    public string Description { get; set; }
    public string Status { get; set; }
    public string Evidence { get; set; }
    public string Accession { get; set; }
    /// <summary>
    /// A plain bool, so it defaults to false whenever it is never set.
    /// </summary>
    public bool IsAlwaysPresent { get; set; }
    public string Original { get; set; }
    public string Variation { get; set; }
    /// <summary>
    /// Both ends are nullable; either may be null on its own, and nothing here checks that start is
    /// at most end.
    /// </summary>
    public int? StartPosition { get; set; }
    public int? EndPosition { get; set; }
    public string IsoformAccessionFilter { get; set; }
}

public class UniProtKeyword
{
    public string Id { get; set; }
    public string Keyword { get; set; }
}

public class UniProtDatabaseReference
{
    public string Type { get; set; }
    public string Id { get; set; }
    public string Molecule { get; set; }
    public Collection<UniProtProperty> Properties { get; set; }
}

public class UniProtProperty
{
    public string Type { get; set; }
    public string Value { get; set; }
}

public class UniProtSubcellularLocation
{
    public Collection<UniProtCommentLocation> Locations { get; set; }
}

public class UniProtCommentLocation
{
    public string Status { get; set; }
    public string Text { get; set; }
}

public class UniProtIsoform
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool IsDisplaySequence { get; set; }
    /// <summary>
    /// Get-only and starts empty; feature ids are added to it rather than assigned.
    /// </summary>
    public ICollection<string> FeatureIds { get; } = new List<string>();
    public string Note { get; set; }
}

public class UniProtOnlineInformation
{
    public string Type { get; set; }
    public string Name { get; set; }
    public string Link { get; set; }
}

public class UniProtCofactor
{
    public string Name { get; set; }
    public UniProtDatabaseReference DatabaseReference { get; set; }
}

public class UniProtInteraction
{
    /// <summary>
    /// Stores the caller's list reference, so later changes to that list show through Interactants;
    /// a null argument is kept as null.
    /// </summary>
    public UniProtInteraction(IList<UniProtInteractant> interactants)
    {
        Interactants = interactants;
    }

    /// <summary>
    /// Has no setter, so the list reference is fixed once the constructor runs.
    /// </summary>
    public IList<UniProtInteractant> Interactants { get; }
    /// <summary>
    /// Both are nullable, so an unset flag or count reads as null rather than false or zero.
    /// </summary>
    public bool? OrganismsDiffer { get; set; }
    public int? Experiments { get; set; }
}

public class UniProtInteractant
{
    public string IntactId { get; set; }
    public string Id { get; set; }
    public string Label { get; set; }
}
