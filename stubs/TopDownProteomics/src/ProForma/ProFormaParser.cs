// Stands in for the TopDownProteomics package (ProForma 2.0 text to term).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TopDownProteomics.ProForma
{
    /// <summary>
    /// Reads ProForma 2.0 text: global modifications ("&lt;[Oxidation]@M&gt;", "&lt;13C&gt;"), labile
    /// modifications ("{Glycan:Hex}"), unlocalized tags ("[Phospho]^2?"), N-terminal ("[Acetyl]-") and
    /// C-terminal ("-[Amidated]") descriptors, residue tags ("S[Phospho|INFO:x]"), range tags
    /// ("(ST)[+79.97]") and tag groups ("S[Phospho#g1(0.9)]", "T[#g1]").
    /// </summary>
    public class ProFormaParser
    {
        public ProFormaTerm ParseString(ReadOnlySpan<char> proFormaString)
        {
            string text = proFormaString.ToString();
            int pos = 0;

            var globals = new List<ProFormaGlobalModification>();
            var labile = new List<ProFormaDescriptor>();
            var unlocalized = new List<ProFormaUnlocalizedTag>();
            var nTerm = new List<ProFormaDescriptor>();
            var cTerm = new List<ProFormaDescriptor>();
            var tags = new List<ProFormaTag>();
            var groups = new Dictionary<string, GroupBuilder>();

            // Global modifications.
            while (pos < text.Length && text[pos] == '<')
            {
                string content = ReadEnclosed(text, ref pos, '<', '>');
                if (content.StartsWith('['))
                {
                    int inner = 0;
                    string descriptorText = ReadEnclosed(content, ref inner, '[', ']');
                    if (inner >= content.Length || content[inner] != '@')
                        throw Error(text, pos, "expected '@' after a global modification");
                    var targets = content.Substring(inner + 1).Split(',').Select(x => x.Trim())
                        .Where(x => x.Length > 0).Select(x => x[0]).ToList();
                    globals.Add(new ProFormaGlobalModification(ParseDescriptors(descriptorText, text, pos), targets));
                }
                else
                {
                    globals.Add(new ProFormaGlobalModification(new List<ProFormaDescriptor> { new ProFormaDescriptor(content.Trim()) }, null));
                }
            }

            // Labile modifications.
            while (pos < text.Length && text[pos] == '{')
                labile.AddRange(ParseDescriptors(ReadEnclosed(text, ref pos, '{', '}'), text, pos));

            // Unlocalized tags and N-terminal descriptors.
            while (pos < text.Length && text[pos] == '[')
            {
                var blocks = new List<(string Content, int Count)>();
                while (pos < text.Length && text[pos] == '[')
                {
                    string content = ReadEnclosed(text, ref pos, '[', ']');
                    int count = 1;
                    if (pos < text.Length && text[pos] == '^')
                    {
                        pos++;
                        int start = pos;
                        while (pos < text.Length && char.IsDigit(text[pos])) pos++;
                        if (start == pos) throw Error(text, pos, "expected a count after '^'");
                        count = int.Parse(text.AsSpan(start, pos - start), CultureInfo.InvariantCulture);
                    }
                    blocks.Add((content, count));
                }

                if (pos < text.Length && text[pos] == '?')
                {
                    pos++;
                    foreach (var block in blocks)
                        unlocalized.Add(new ProFormaUnlocalizedTag(block.Count, ParseDescriptors(block.Content, text, pos)));
                }
                else if (pos < text.Length && text[pos] == '-')
                {
                    pos++;
                    foreach (var block in blocks)
                        nTerm.AddRange(ParseDescriptors(block.Content, text, pos));
                }
                else
                {
                    throw Error(text, pos, "expected '?' or '-' after a leading tag");
                }
            }

            // Sequence with residue and range tags.
            var sequence = new StringBuilder();
            var rangeStarts = new Stack<int>();
            while (pos < text.Length)
            {
                char c = text[pos];
                if (char.IsLetter(c) && char.IsUpper(c))
                {
                    sequence.Append(c);
                    pos++;
                    ReadTags(text, ref pos, sequence.Length - 1, sequence.Length - 1, tags, groups);
                }
                else if (c == '(')
                {
                    rangeStarts.Push(sequence.Length);
                    pos++;
                }
                else if (c == ')')
                {
                    if (rangeStarts.Count == 0) throw Error(text, pos, "unmatched ')'");
                    int start = rangeStarts.Pop();
                    pos++;
                    ReadTags(text, ref pos, start, sequence.Length - 1, tags, groups);
                }
                else if (c == '-' && pos + 1 < text.Length && text[pos + 1] == '[')
                {
                    pos++;
                    while (pos < text.Length && text[pos] == '[')
                        cTerm.AddRange(ParseDescriptors(ReadEnclosed(text, ref pos, '[', ']'), text, pos));
                    if (pos != text.Length) throw Error(text, pos, "unexpected text after the C-terminal modification");
                }
                else
                {
                    throw Error(text, pos, $"unexpected character '{c}'");
                }
            }

            if (rangeStarts.Count > 0) throw Error(text, pos, "unclosed '('");

            return new ProFormaTerm(sequence.ToString(),
                tags.Count > 0 ? tags : null,
                nTerm.Count > 0 ? nTerm : null,
                cTerm.Count > 0 ? cTerm : null,
                labile.Count > 0 ? labile : null,
                unlocalized.Count > 0 ? unlocalized : null,
                groups.Count > 0 ? groups.Values.Select(x => x.Build()).ToList() : null,
                globals.Count > 0 ? globals : null);
        }

        /// <summary>
        /// Reads the bracket blocks after a residue or range: each block of plain descriptors is one tag (one modification,
        /// its alternative descriptors separated by '|'); group references join their group.
        /// </summary>
        private static void ReadTags(string text, ref int pos, int start, int end, List<ProFormaTag> tags, Dictionary<string, GroupBuilder> groups)
        {
            while (pos < text.Length && text[pos] == '[')
            {
                string content = ReadEnclosed(text, ref pos, '[', ']');
                int hash = content.IndexOf('#');
                if (hash < 0)
                {
                    tags.Add(new ProFormaTag(start, end, ParseDescriptors(content, text, pos)));
                    continue;
                }

                string groupPart = content.Substring(hash + 1);
                double weight = 0.0;
                int open = groupPart.IndexOf('(');
                if (open >= 0)
                {
                    int close = groupPart.IndexOf(')', open);
                    if (close < 0) throw Error(text, pos, "unclosed group weight");
                    weight = double.Parse(groupPart.AsSpan(open + 1, close - open - 1), NumberStyles.Float, CultureInfo.InvariantCulture);
                    groupPart = groupPart.Substring(0, open);
                }

                if (!groups.TryGetValue(groupPart, out var group))
                    groups[groupPart] = group = new GroupBuilder(groupPart);
                group.Members.Add(new ProFormaMembershipDescriptor(start, end, weight));

                string descriptorText = content.Substring(0, hash);
                if (descriptorText.Length > 0)
                {
                    if (group.Descriptor != null) throw Error(text, pos, $"group '{groupPart}' has more than one modification");
                    group.Descriptor = ParseDescriptor(descriptorText);
                }
            }
        }

        private static List<ProFormaDescriptor> ParseDescriptors(string content, string text, int pos)
        {
            if (content.Length == 0) throw Error(text, pos, "empty modification");
            return content.Split('|').Select(ParseDescriptor).ToList();
        }

        /// <summary>One descriptor; see <see cref="ProFormaKey"/> for the forms.</summary>
        internal static ProFormaDescriptor ParseDescriptor(string text)
        {
            text = text.Trim();
            if (IsSignedNumber(text))
                return new ProFormaDescriptor(ProFormaKey.Mass, ProFormaEvidenceType.None, text);

            int colon = text.IndexOf(':');
            if (colon <= 0)
                return new ProFormaDescriptor(ProFormaKey.Name, ProFormaEvidenceType.None, text);

            string rest = text.Substring(colon + 1);
            switch (text.Substring(0, colon).ToUpperInvariant())
            {
                case "FORMULA":
                    return new ProFormaDescriptor(ProFormaKey.Formula, ProFormaEvidenceType.None, rest);
                case "INFO":
                    return new ProFormaDescriptor(ProFormaKey.Info, ProFormaEvidenceType.None, rest);
                case "OBS":
                    return new ProFormaDescriptor(ProFormaKey.Mass, ProFormaEvidenceType.None, rest);
                case "UNIMOD":
                    return new ProFormaDescriptor(ProFormaKey.Accession, ProFormaEvidenceType.Unimod, text);
                case "MOD":
                    return new ProFormaDescriptor(ProFormaKey.Accession, ProFormaEvidenceType.PsiMod, text);
                case "RESID":
                    return new ProFormaDescriptor(ProFormaKey.Accession, ProFormaEvidenceType.Resid, text);
                case "U":
                    return ShortOrMass(ProFormaEvidenceType.Unimod, text, rest);
                case "M":
                    return ShortOrMass(ProFormaEvidenceType.PsiMod, text, rest);
                case "R":
                    return ShortOrMass(ProFormaEvidenceType.Resid, text, rest);
                default:
                    return new ProFormaDescriptor(ProFormaKey.Accession, ProFormaEvidenceType.None, text);
            }
        }

        private static ProFormaDescriptor ShortOrMass(ProFormaEvidenceType evidenceType, string text, string rest)
            => IsSignedNumber(rest)
                ? new ProFormaDescriptor(ProFormaKey.Mass, evidenceType, rest)
                : new ProFormaDescriptor(ProFormaKey.Short, evidenceType, text);

        private static bool IsSignedNumber(string text)
            => text.Length > 1 && (text[0] == '+' || text[0] == '-')
               && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

        /// <summary>Reads from an opening character at <paramref name="pos"/> to its matching closing one (nesting counted) and returns the text between.</summary>
        private static string ReadEnclosed(string text, ref int pos, char open, char close)
        {
            int depth = 0;
            int start = pos + 1;
            for (int i = pos; i < text.Length; i++)
            {
                if (text[i] == open) depth++;
                else if (text[i] == close && --depth == 0)
                {
                    pos = i + 1;
                    return text.Substring(start, i - start);
                }
            }
            throw Error(text, pos, $"'{open}' is not closed");
        }

        private static FormatException Error(string text, int pos, string message)
            => new FormatException($"Invalid ProForma '{text}' at position {pos}: {message}.");

        private sealed class GroupBuilder
        {
            public GroupBuilder(string name) => Name = name;
            public string Name { get; }
            public ProFormaDescriptor Descriptor { get; set; }
            public List<ProFormaMembershipDescriptor> Members { get; } = new List<ProFormaMembershipDescriptor>();

            public ProFormaTagGroup Build()
            {
                if (Descriptor == null)
                    throw new FormatException($"Invalid ProForma: group '{Name}' has no modification.");
                return new ProFormaTagGroup(Name, Descriptor.Key, Descriptor.EvidenceType, Descriptor.Value, Members);
            }
        }
    }
}
