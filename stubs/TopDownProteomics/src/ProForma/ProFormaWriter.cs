// Stands in for the TopDownProteomics package (ProForma 2.0 term to text).
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TopDownProteomics.ProForma
{
    /// <summary>Writes a <see cref="ProFormaTerm"/> as ProForma 2.0 text that <see cref="ProFormaParser"/> reads back.</summary>
    public class ProFormaWriter
    {
        public string WriteString(ProFormaTerm term)
        {
            var builder = new StringBuilder();

            if (term.GlobalModifications != null)
            {
                foreach (var global in term.GlobalModifications)
                {
                    if (global.TargetAminoAcids?.Count > 0)
                        builder.Append("<[").Append(WriteDescriptors(global.Descriptors)).Append("]@")
                            .Append(string.Join(",", global.TargetAminoAcids)).Append('>');
                    else
                        builder.Append('<').Append(string.Join("", global.Descriptors.Select(x => x.Value))).Append('>');
                }
            }

            if (term.LabileDescriptors != null)
                foreach (var descriptor in term.LabileDescriptors)
                    builder.Append('{').Append(WriteDescriptor(descriptor)).Append('}');

            if (term.UnlocalizedTags?.Count > 0)
            {
                foreach (var tag in term.UnlocalizedTags)
                {
                    builder.Append('[').Append(WriteDescriptors(tag.Descriptors)).Append(']');
                    if (tag.Count != 1) builder.Append('^').Append(tag.Count);
                }
                builder.Append('?');
            }

            if (term.NTerminalDescriptors?.Count > 0)
                builder.Append('[').Append(WriteDescriptors(term.NTerminalDescriptors)).Append("]-");

            // Every position's tags: (start, end, text), from plain tags and from group members.
            var marks = new List<(int Start, int End, string Text)>();
            if (term.Tags != null)
                foreach (var tag in term.Tags)
                    marks.Add((tag.ZeroBasedStartIndex, tag.ZeroBasedEndIndex, "[" + WriteDescriptors(tag.Descriptors) + "]"));
            if (term.TagGroups != null)
            {
                foreach (var group in term.TagGroups)
                {
                    bool first = true;
                    foreach (var member in group.Members)
                    {
                        string descriptor = first ? WriteDescriptor(group.Key, group.Value) : "";
                        string weight = member.Weight != 0.0 ? "(" + member.Weight.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")" : "";
                        marks.Add((member.ZeroBasedStartIndex, member.ZeroBasedEndIndex, "[" + descriptor + "#" + group.Name + weight + "]"));
                        first = false;
                    }
                }
            }

            string sequence = term.Sequence ?? "";
            for (int i = 0; i < sequence.Length; i++)
            {
                foreach (var range in marks.Where(x => x.Start == i && x.End > x.Start).OrderByDescending(x => x.End))
                    builder.Append('(');
                builder.Append(sequence[i]);
                foreach (var mark in marks.Where(x => x.Start == i && x.End == i))
                    builder.Append(mark.Text);
                foreach (var range in marks.Where(x => x.End == i && x.Start < i).OrderByDescending(x => x.Start))
                    builder.Append(')').Append(range.Text);
            }

            if (term.CTerminalDescriptors?.Count > 0)
                builder.Append("-[").Append(WriteDescriptors(term.CTerminalDescriptors)).Append(']');

            return builder.ToString();
        }

        private static string WriteDescriptors(IEnumerable<ProFormaDescriptor> descriptors)
            => string.Join("|", descriptors.Select(WriteDescriptor));

        internal static string WriteDescriptor(ProFormaDescriptor descriptor) => WriteDescriptor(descriptor.Key, descriptor.Value);

        private static string WriteDescriptor(ProFormaKey key, string value)
        {
            switch (key)
            {
                case ProFormaKey.Formula:
                    return "Formula:" + value;
                case ProFormaKey.Info:
                    return "INFO:" + value;
                case ProFormaKey.Mass:
                    return value.Length > 0 && value[0] != '+' && value[0] != '-' ? "+" + value : value;
                default:
                    return value;
            }
        }
    }
}
