/*
 * Exposes FASTA parsing and entry counting for a file path or in-memory text. Parsing hands off to
 * FastaSequenceParser's lazy readers. Counting scans lines and tallies those that begin with '>',
 * without building entries. A header with no sequence lines is counted here even though the parser
 * drops it.
 */
using Welveza.Proteomics;

namespace Welveza.IO.Fasta;

public class FastaParser : IProteinEntryFileParser<FastaSequenceEntry>
{
    /// <summary>
    /// Returns a lazy sequence: the file is opened only when enumeration starts, and it is closed
    /// when enumeration ends or is disposed.
    /// </summary>
    public IEnumerable<FastaSequenceEntry> Parse(string path)
    {
        return FastaSequenceParser.ParseNew(path);
    }

    public IEnumerable<FastaSequenceEntry> ParseText(string text)
    {
        return FastaSequenceParser.ParseTextNew(text);
    }
    
    /// <summary>
    /// Only the entry count is real; modifications, SNP and disulfide counts are left empty or zero.
    /// </summary>
    public IProteinDatabaseSummary GetSummary(string path, CancellationToken token = default) 
    {
        // The stream and the reader stay open until GetSummaryAux has finished counting, and both
        // are disposed when this method returns.
        using var stream = File.OpenRead(path);
        using var reader = new StreamReader(stream);
        return GetSummaryAux(reader, token);
    }

    public IProteinDatabaseSummary GetSummaryText(string text, CancellationToken token = default) 
    {
        using var reader = new StringReader(text);
        return GetSummaryAux(reader, token);
    }

    private static ProteinDatabaseSummary GetSummaryAux(TextReader reader, CancellationToken token = default)
    {
        // A line counts only if its very first character is '>', so a header with leading
        // whitespace is missed.
        int count = 0;
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            // Cancellation is checked once per line and ends the loop early. The partial count is
            // then returned instead of an exception being thrown.
            if (token.IsCancellationRequested)
            {
                break;
            }

            if (line.StartsWith('>'))
            {
                count++;
            }
        }

        return new ProteinDatabaseSummary(
            totalEntries: count,
            modifications: new List<string>(),
            snpCount: 0,
            disulfideBondCount: 0);
    }
    
    /// <summary>
    /// Only the summary's entry count is kept.
    /// </summary>
    public int GetEntryCount(string path, CancellationToken token = default)
    {
        return GetSummary(path, token).TotalEntries;
    }

    public int GetEntryCountText(string text, CancellationToken token = default)
    {
        return GetSummaryText(text, token).TotalEntries;
    }
}
