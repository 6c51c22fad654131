/*
 * Turns FASTA entries, read from a file path or from raw text, into records that pair the
 * accession and description with a ProForma term built from the sequence. Both public methods are
 * lazy iterators, so no FASTA parsing starts until enumeration, and each entry is converted only
 * as it is yielded.
 */
using TopDownProteomics.ProForma;

namespace Welveza.IO.Fasta
{
    public record ProFormaSequenceEntry
    {
        public ProFormaSequenceEntry(string AccessionNumber, string Description, ProFormaTerm ProFormaTerm)
        {
            this.AccessionNumber = AccessionNumber;
            this.Description = Description;
            this.ProFormaTerm = ProFormaTerm;
        }
        public string AccessionNumber { get; init; }
        public string Description { get; init; }
        public ProFormaTerm ProFormaTerm { get; init; }
    }
    public class ProFormaFastaParser
    {
        /// <summary>
        /// Because this is an iterator, errors from reading the path appear on first enumeration,
        /// not when this is called.
        /// </summary>
        public IEnumerable<ProFormaSequenceEntry> ParseNew(string path)
        {
            foreach (var fastaEntry in FastaSequenceParser.ParseNew(path))
            {
                yield return GetProForma(fastaEntry);
            }
        }
        public IEnumerable<ProFormaSequenceEntry> ParseTextNew(string text)
        {
            foreach (var fastaEntry in FastaSequenceParser.ParseTextNew(text))
            {
                yield return GetProForma(fastaEntry);
            }
        }
        /// <summary>
        /// Accession and description are copied as they are; only the sequence is transformed.
        /// </summary>
        private ProFormaSequenceEntry GetProForma(FastaSequenceEntry fastaEntry)
        {
            var proFormaCached = Welveza.Tools.ProteomicsUtilityExtended.CreateProForma(fastaEntry.Sequence);

            return new ProFormaSequenceEntry(fastaEntry.AccessionNumber, fastaEntry.Description, proFormaCached);
        }

    }
}
