/*
 * Holds one parsed FASTA record: its accession, description text and residue sequence, each
 * settable after construction.
 */
namespace Welveza.IO;
public class FastaSequenceEntry
{
    public FastaSequenceEntry(string accessionNumber, string description, string sequence)
    {
        AccessionNumber = accessionNumber;
        Description = description;
        Sequence = sequence;
    }

    public string AccessionNumber { get; set; }
    public string Description { get; set; }
    public string Sequence { get; set; }
}
