/*
 * Indexes a FASTA reference file by accession and answers isoform queries from that index.
 * Initialize parses the file into the shared _map, and GetUpdatedProteinInformation throws if it
 * runs before Initialize. Each query locates a subsequence inside the stored protein and returns
 * the full sequence plus the match position.
 */
using System;
using System.Collections.Generic;
using Welveza.IO.Fasta;
using Welveza.Proteomics;
using Welveza.Reporting;
using System.Threading;

namespace Welveza.IO;
public class FastaAccessionMapper : IAccessionMapper
{
    private readonly string _referenceFilePath;
    /// <summary>
    /// Stays null until Initialize runs, and each call to Initialize replaces it with a new
    /// dictionary.
    /// </summary>
    private Dictionary<string, FastaSequenceEntry> _map;
    public FastaAccessionMapper(string referenceFilePath)
    {
        _referenceFilePath = referenceFilePath;
    }
    public IAccessionMapperIsoformInfo GetUpdatedProteinInformation(string accession, string sequence)
    {
        if (_map == null)
        {
            throw new TopDownException("Mapping not Initialized.");
        }
        // An accession absent from the map makes this indexer throw KeyNotFoundException rather
        // than the TopDownException below.
        var entry = _map[accession];
        // An ordinal search returns only the first match: "PEP" in "MPEPK" gives i = 1.
        var i = entry.Sequence.IndexOf(sequence, StringComparison.Ordinal);
        if (i >= 0)
        {
            // A description with no space, or one that begins with a space, leaves UniprotId null.
            var spaceIndex = entry.Description.IndexOf(' ');
            string uniprotId = null;
            if (spaceIndex > 0)
            {
                uniprotId = entry.Description.Substring(0, spaceIndex);
            }
            // EndIndex is inclusive, so a 3-residue match at i = 1 ends at 1 + 3 - 1 = 3.
            return new MinimalIsoformInfo(entry.AccessionNumber, entry.Sequence)
            {
                UniprotId = uniprotId,
                TaxonId = 9606,
                StartIndex = i,
                EndIndex = i + sequence.Length - 1
            };
        }
        throw new TopDownException("Couldn't find correct sequence for " + accession + ".");
    }
    public void Initialize(IEnumerable<string> accessionsToInclude, CancellationToken cancellationToken, IProgress<double> progress)
    {
        _map = new Dictionary<string, FastaSequenceEntry>();
        var parser = new FastaParser();
        var sequences = parser.Parse(_referenceFilePath);
        foreach (var seq in sequences)
        {
            if (seq.AccessionNumber != null)
            {
                // Add throws ArgumentException when two records share an accession; records with a
                // null accession are skipped.
                _map.Add(seq.AccessionNumber, seq);
            }
        }
    }
    private class MinimalIsoformInfo : IAccessionMapperIsoformInfo
    {
        public MinimalIsoformInfo(string accession, string isoformSequence)
        {
            Accession = accession;
            IsoformSequence = isoformSequence;
        }
        public string Accession { get; set; }
        public string UniprotId { get; set; }
        public int TaxonId { get; set; }
        public string IsoformSequence { get; set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public ICollection<IProteinFeature> AppliedSequenceFeatures { get; set; }
    }
}
