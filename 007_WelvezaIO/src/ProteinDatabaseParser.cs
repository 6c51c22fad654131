/*
 * Detects whether protein database input is FASTA or UniProt XML by looking at its start (a
 * leading '>' or '<?xml'), then hands the work to a FastaParser or a UniProtXmlParser. Path-based
 * methods open the file only to read its first line and pass the path on, so the chosen parser
 * opens the file again; text-based methods test the start of the whole string. Parse and ParseText
 * turn each raw entry into protein entry info through ProteinEntryFactory. Entries the factory
 * rejects with a known validation exception are reported through InvalidParse and left out of the
 * results, and enumeration continues.
 */
using Welveza.IO.Fasta;
using Welveza.IO.UniProt;
using Welveza.Proteomics;
using Welveza.Search;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Welveza.IO
{
    /// <summary>
    /// Provides the ability to parse protein databases from various types of file.
    /// </summary>
    public class ProteinDatabaseParser
    {
        /// <summary>
        /// Raised when an entry parsed was invalid and did not generate a protein entry.
        /// </summary>
        public event EventHandler<InvalidParseEventArgs> InvalidParse;

        /// <summary>
        /// Counts entries without building proteins from them. An empty file throws
        /// InvalidDataException, and a first line that matches neither format throws
        /// TopDownException.
        /// </summary>
        public int GetEntryCount(string path, CancellationToken token = default)
        {
            string line;
            using (var fileStream = File.OpenRead(path))
            using (var streamReader = new StreamReader(fileStream))
                line = streamReader.ReadLine() ?? throw new InvalidDataException("Couldn't read first line.");

            var parser = GetParserText(line);
            return parser.GetEntryCount(path, token);
        }

        /// <summary>
        /// Only the very start of text decides the format, so whitespace before '&gt;' or
        /// '&lt;?xml' makes this throw TopDownException.
        /// </summary>
        public int GetEntryCountText(string text, CancellationToken token = default)
        {
            var parser = GetParserText(text);
            return parser.GetEntryCountText(text, token);
        }

        /// <summary>
        /// Uses the same first-line detection as GetEntryCount; the chosen parser builds the
        /// summary itself.
        /// </summary>
        public IProteinDatabaseSummary GetSummary(string path, CancellationToken token = default)
        {
            string line;
            using (var fileStream = File.OpenRead(path))
            using (var streamReader = new StreamReader(fileStream))
                line = streamReader.ReadLine() ?? throw new InvalidDataException("Couldn't read first line.");

            var parser = GetParserText(line);
            return parser.GetSummary(path, token);
        }

        public IProteinDatabaseSummary GetSummaryText(string text, CancellationToken token = default)
        {
            var parser = GetParserText(text);
            return parser.GetSummaryText(text, token);
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the caller first enumerates the result, not
        /// even the format check or its exception. informationProvider and mapper are used only for
        /// UniProt XML; FASTA entries ignore them.
        /// </summary>
        public IEnumerable<IProteinEntryInfo> ParseText(
            string text,
            ICoreInformationProvider informationProvider,
            IUniprotModificationMapper mapper,
            bool ensureInitialMethionine)
        {
            if (IsFastaText(text))
            {
                var parser = new FastaParser();
                foreach (var entry in parser.ParseText(text))
                {
                    // The factory call is wrapped in a lambda so CreateEntryInfo can catch its
                    // validation exceptions. A null result means the entry was reported and
                    // skipped.
                    var info = CreateEntryInfo(() => ProteinEntryFactory.Create(entry, ensureInitialMethionine));

                    if (info != null)
                        yield return info;
                }
            }
            else if (IsUniProtXmlText(text))
            {
                var parser = new UniProtXmlParser();
                foreach (var entry in parser.ParseText(text))
                {
                    var info = CreateEntryInfo(() => ProteinEntryFactory.Create(entry, informationProvider, mapper, ensureInitialMethionine));

                    if (info != null)
                        yield return info;
                }
            }
            else
                throw new TopDownException("Not a valid UniProt XML file.");
        }

        /// <summary>
        /// Parses a file.
        /// </summary>
        /// <param name="path">The path of the protein database file.</param>
        /// <param name="informationProvider">Provides the modifications and elements.</param>
        /// <param name="mapper">Provides a mapping of modifications to UniProt identifiers.</param>
        /// <param name="ensureInitialMethionine">Whether each sequence must begin with a methionine.</param>
        /// <returns>A collection of entries.</returns>
        public IEnumerable<IProteinEntryInfo> Parse(
            string path,
            ICoreInformationProvider informationProvider,
            IUniprotModificationMapper mapper,
            bool ensureInitialMethionine)
        {
            // IsFasta and IsUniProtXml each open the file to read its first line, so a non-FASTA
            // path is opened twice before parsing starts.
            if (IsFasta(path))
            {
                var parser = new FastaParser();
                foreach (var entry in parser.Parse(path))
                {
                    var info = CreateEntryInfo(() => ProteinEntryFactory.Create(entry, ensureInitialMethionine));

                    if (info != null)
                        yield return info;
                }
            }
            else if (IsUniProtXml(path))
            {
                var parser = new UniProtXmlParser();
                foreach (var entry in parser.Parse(path))
                {
                    var info = CreateEntryInfo(() => ProteinEntryFactory.Create(entry, informationProvider, mapper, ensureInitialMethionine));

                    if (info != null)
                        yield return info;
                }
            }
            else
                throw new TopDownException("Not a valid UniProt XML file.");
        }

        /// <summary>
        /// Returns null when create throws UnknownResidException, InvalidSequenceException or
        /// InvalidIsoformException, after raising InvalidParse with the message (plus the isoform
        /// for isoform errors). Any other exception escapes to the caller. With no subscribers, a
        /// rejected entry is dropped silently.
        /// </summary>
        private IProteinEntryInfo CreateEntryInfo(Func<IProteinEntryInfo> create)
        {
            IProteinEntryInfo entryInfo = null;

            try
            {
                entryInfo = create();
            }
            catch (UnknownResidException e)
            {
                InvalidParse?.Invoke(this, new InvalidParseEventArgs(e.Message));
            }
            catch (InvalidSequenceException e)
            {
                InvalidParse?.Invoke(this, new InvalidParseEventArgs(e.Message));
            }
            catch (InvalidIsoformException e)
            {
                InvalidParse?.Invoke(this, new InvalidParseEventArgs(e.Message, e.Isoform));
            }

            return entryInfo;
        }

        /// <summary>
        /// Accepts either a whole text or just a file's first line, because only the prefix is
        /// examined.
        /// </summary>
        private IProteinEntryFileParser GetParserText(string firstLine)
        {
            if (IsFastaText(firstLine))
                return new FastaParser();
            else if (IsUniProtXmlText(firstLine))
                return new UniProtXmlParser();
            else
                throw new TopDownException("Not a valid protein entry file.");
        }

        /// <summary>
        /// For an empty file, ReadLine returns null, and this throws InvalidDataException instead
        /// of returning false.
        /// </summary>
        private bool IsFasta(string path)
        {
            string line;
            using (var fileStream = File.OpenRead(path))
            using (var streamReader = new StreamReader(fileStream))
                line = streamReader.ReadLine() ?? throw new InvalidDataException("Couldn't read first line.");

            return IsFastaText(line);
        }

        private bool IsFastaText(string text)
        {
            return text.StartsWith(">");
        }

        private bool IsUniProtXml(string path)
        {
            string line;
            using (var fileStream = File.OpenRead(path))
            using (var streamReader = new StreamReader(fileStream))
                line = streamReader.ReadLine() ?? throw new InvalidDataException("Couldn't read first line.");

            return IsUniProtXmlText(line);
        }

        private bool IsUniProtXmlText(string text)
        {
            // Requires the XML declaration at the very start, so an XML document without one is
            // not recognized.
            return text.StartsWith("<?xml");
        }
    }
}
