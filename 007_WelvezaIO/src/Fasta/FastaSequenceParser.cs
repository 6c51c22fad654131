/*
 * Reads FASTA text into entries lazily, one header and its sequence at a time. ParseNew and
 * ParseTextNew wrap a file or a string in a reader and pass it to ParseAuxNew. ParseAuxNew gathers
 * sequence lines under the latest '>' header and emits an entry when a blank line, a new header or
 * the end of input closes it. Each entry is built by CreateFastaSequenceEntry, which splits
 * UniProt-style headers and strips spaces, tabs and one trailing '*' from the sequence.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Welveza.IO.Fasta;

public static class FastaSequenceParser
{
    /// <summary>
    /// Needs two word characters, a '|', an id up to the next '|', then the rest; for example,
    /// "sp|Q1|ABC desc" gives isoform id "Q1" and description "ABC desc". The match is not
    /// anchored, so it may start anywhere in the header.
    /// </summary>
    private static Regex _uniProtRegex = new Regex(@"\w{2}\|([^|]*)\|(.*)");
    
    internal static IEnumerable<FastaSequenceEntry> ParseNew(string path)
    {
        using var file = File.OpenRead(path);
        using var reader = new StreamReader(file);
        foreach (var eachEntry in ParseAuxNew(reader))
        {
            yield return eachEntry;
        }
    }

    internal static IEnumerable<FastaSequenceEntry> ParseTextNew(string text)
    {
        using var reader = new StringReader(text);
        foreach (var eachEntry in ParseAuxNew(reader))
        {
            yield return eachEntry;
        }
    }

    private static IEnumerable<FastaSequenceEntry> ParseAuxNew(TextReader reader)
    {
        // currentSequence stays null until a sequence line arrives, so a header with no sequence
        // lines is dropped rather than emitted empty.
        string currentHeader = null;
        StringBuilder? currentSequence = null;
        string? line;

        while ((line = reader.ReadLine()) != null)
        {
            // A blank line closes the current entry and resets the header. Any sequence lines
            // after it are then ignored until the next '>'.
            if (string.IsNullOrWhiteSpace(line))
            {
                if (currentHeader != null && currentSequence != null)
                {
                    yield return CreateFastaSequenceEntry(currentHeader, currentSequence.ToString());
                    currentHeader = null;
                    currentSequence = null;
                }

                continue;
            }

            // A new header replaces the pending one. Text before the first header is skipped,
            // because the else-if below needs a header.
            if (line.StartsWith(">"))
            {
                if (currentHeader != null && currentSequence != null)
                {
                    yield return CreateFastaSequenceEntry(currentHeader, currentSequence.ToString());
                }

                currentHeader = line.Substring(1);
                currentSequence = null;
            }
            else if (currentHeader != null)
            {
                currentSequence ??= new StringBuilder();
                // Each line is trimmed at both ends, so line breaks inside a sequence leave no
                // whitespace. Inner spaces and tabs are removed later by CleanSequence.
                currentSequence.Append(line.Trim());
            }
        }

        // Emits the final entry when the input ends without a trailing blank line.
        if (currentHeader != null && currentSequence != null)
        {
            yield return CreateFastaSequenceEntry(currentHeader, currentSequence.ToString());
        }
    }

    private static FastaSequenceEntry CreateFastaSequenceEntry(string header, string sequence)
    {
        var match = _uniProtRegex.Match(header);
        string description;
        string? isoformId = null;
        
        if (match.Success)
        {
            description = match.Groups[2].Value;
            isoformId = match.Groups[1].Value;
        }
        else
        {
            description = header;
        }
            
        sequence = CleanSequence(sequence);
        return new FastaSequenceEntry(isoformId, description, sequence);
    }
    
    private static string CleanSequence(string sequence)
    {
        sequence = RemoveHorizontalWhitespace(sequence);

        // Only one trailing '*' is removed; for example, "MKV**" becomes "MKV*".
        if (!string.IsNullOrEmpty(sequence) && sequence.EndsWith("*"))
        {
            sequence = sequence.Substring(0, sequence.Length - 1);
        }

        return sequence;
    }
    
    private static string RemoveHorizontalWhitespace(string sequence)
    {
        // When there is no space or tab, the input is returned unchanged without building a copy.
        if (sequence.IndexOfAny(new[] { ' ', '\t' }) < 0)
        {
            return sequence;
        }

        var builder = new StringBuilder(sequence.Length);
        foreach (var ch in sequence)
        {
            if (ch != '\t' && ch != ' ')
            {
                builder.Append(ch);
            }
        }

        return builder.ToString();
    }
}
