// Stands in for the TopDownProteomics package (ProForma 2.0 terms as data).
using System.Collections.Generic;

namespace TopDownProteomics.ProForma
{
    /// <summary>What a descriptor's value is.</summary>
    public enum ProFormaKey
    {
        /// <summary>A modification name without ontology prefix, e.g. "Phospho".</summary>
        Name,
        /// <summary>An ontology accession, value with its prefix, e.g. "UNIMOD:35", "MOD:00046", "RESID:AA0037".</summary>
        Accession,
        /// <summary>A name with a short ontology prefix, value with its prefix, e.g. "U:Phospho".</summary>
        Short,
        /// <summary>A signed mass delta, e.g. "+15.9949".</summary>
        Mass,
        /// <summary>A chemical formula, written "Formula:HPO3".</summary>
        Formula,
        /// <summary>Free text, written "INFO:text".</summary>
        Info
    }

    /// <summary>The ontology a descriptor refers to.</summary>
    public enum ProFormaEvidenceType
    {
        None,
        Unimod,
        PsiMod,
        Resid
    }

    /// <summary>A descriptor: key, ontology and value.</summary>
    public interface IProFormaDescriptor
    {
        ProFormaKey Key { get; }
        ProFormaEvidenceType EvidenceType { get; }
        string Value { get; }
    }

    /// <summary>One descriptor of a modification.</summary>
    public class ProFormaDescriptor : IProFormaDescriptor
    {
        public ProFormaDescriptor(ProFormaKey key, ProFormaEvidenceType evidenceType, string value)
        {
            Key = key;
            EvidenceType = evidenceType;
            Value = value;
        }

        public ProFormaDescriptor(ProFormaKey key, string value) : this(key, ProFormaEvidenceType.None, value) { }

        /// <summary>A plain name.</summary>
        public ProFormaDescriptor(string value) : this(ProFormaKey.Name, ProFormaEvidenceType.None, value) { }

        public ProFormaKey Key { get; }
        public ProFormaEvidenceType EvidenceType { get; }
        public string Value { get; }

        public override string ToString() => ProFormaWriter.WriteDescriptor(this);
    }

    /// <summary>A modification on one residue or on a range of residues (zero-based, inclusive).</summary>
    public class ProFormaTag
    {
        public ProFormaTag(int index, IList<ProFormaDescriptor> descriptors) : this(index, index, descriptors) { }

        public ProFormaTag(int zeroBasedStartIndex, int zeroBasedEndIndex, IList<ProFormaDescriptor> descriptors)
        {
            ZeroBasedStartIndex = zeroBasedStartIndex;
            ZeroBasedEndIndex = zeroBasedEndIndex;
            Descriptors = descriptors;
        }

        public int ZeroBasedStartIndex { get; }
        public int ZeroBasedEndIndex { get; }
        public IList<ProFormaDescriptor> Descriptors { get; }
    }

    /// <summary>A modification of unknown position, present <see cref="Count"/> times.</summary>
    public class ProFormaUnlocalizedTag
    {
        public ProFormaUnlocalizedTag(int count, IList<ProFormaDescriptor> descriptors)
        {
            Count = count;
            Descriptors = descriptors;
        }

        public int Count { get; }
        public IList<ProFormaDescriptor> Descriptors { get; }
    }

    /// <summary>A position (or range) that belongs to a tag group, with an optional weight.</summary>
    public class ProFormaMembershipDescriptor
    {
        public ProFormaMembershipDescriptor(int zeroBasedStartIndex, int zeroBasedEndIndex, double weight = 0.0)
        {
            ZeroBasedStartIndex = zeroBasedStartIndex;
            ZeroBasedEndIndex = zeroBasedEndIndex;
            Weight = weight;
        }

        public int ZeroBasedStartIndex { get; }
        public int ZeroBasedEndIndex { get; }
        public double Weight { get; }
    }

    /// <summary>A modification shared by several positions ("[Phospho#g1]" ... "[#g1]").</summary>
    public class ProFormaTagGroup : IProFormaDescriptor
    {
        public ProFormaTagGroup(string name, ProFormaKey key, ProFormaEvidenceType evidenceType, string value,
            IList<ProFormaMembershipDescriptor> members)
        {
            Name = name;
            Key = key;
            EvidenceType = evidenceType;
            Value = value;
            Members = members;
        }

        public string Name { get; }
        public ProFormaKey Key { get; }
        public ProFormaEvidenceType EvidenceType { get; }
        public string Value { get; }
        public IList<ProFormaMembershipDescriptor> Members { get; }
    }

    /// <summary>A modification applied to every residue of the target amino acids ("&lt;[Oxidation]@M&gt;"),
    /// or with no targets a global isotope label ("&lt;13C&gt;").</summary>
    public class ProFormaGlobalModification
    {
        public ProFormaGlobalModification(IList<ProFormaDescriptor> descriptors, ICollection<char> targetAminoAcids)
        {
            Descriptors = descriptors;
            TargetAminoAcids = targetAminoAcids;
        }

        public IList<ProFormaDescriptor> Descriptors { get; }
        public ICollection<char> TargetAminoAcids { get; }
    }

    /// <summary>A parsed ProForma term: the bare sequence and its modifications.</summary>
    public class ProFormaTerm
    {
        public ProFormaTerm(string sequence, IList<ProFormaTag> tags = null, IList<ProFormaDescriptor> nTerminalDescriptors = null,
            IList<ProFormaDescriptor> cTerminalDescriptors = null, IList<ProFormaDescriptor> labileDescriptors = null,
            IList<ProFormaUnlocalizedTag> unlocalizedTags = null, ICollection<ProFormaTagGroup> tagGroups = null,
            IList<ProFormaGlobalModification> globalModifications = null)
        {
            Sequence = sequence;
            Tags = tags;
            NTerminalDescriptors = nTerminalDescriptors;
            CTerminalDescriptors = cTerminalDescriptors;
            LabileDescriptors = labileDescriptors;
            UnlocalizedTags = unlocalizedTags;
            TagGroups = tagGroups;
            GlobalModifications = globalModifications;
        }

        public string Sequence { get; }
        public IList<ProFormaTag> Tags { get; }
        public IList<ProFormaDescriptor> NTerminalDescriptors { get; }
        public IList<ProFormaDescriptor> CTerminalDescriptors { get; }
        public IList<ProFormaDescriptor> LabileDescriptors { get; }
        public IList<ProFormaUnlocalizedTag> UnlocalizedTags { get; }
        public ICollection<ProFormaTagGroup> TagGroups { get; }
        public IList<ProFormaGlobalModification> GlobalModifications { get; }
    }
}
