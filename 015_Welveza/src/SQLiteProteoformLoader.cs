/*
 * Stores one search-result chemical proteoform together with its protein entry, its isoform and
 * the biological proteoform link, reusing rows that already exist, and returns the four ids. Each
 * level checks an in-memory dictionary keyed by a composite string, then queries the table when
 * checkDatabase is true, and inserts only after both miss. Order matters: the isoform needs the
 * entry id, and the link needs both the proteoform id and the isoform id. With checkDatabase
 * false, only the caches prevent a new insert.
 */
using Welveza.Dto;
using Welveza.Tools;
using SQLite;

namespace Welveza;

public class SQLiteProteoformLoader
{
    /// <summary>
    /// Composite-key to row-id caches. They are filled on each database find or insert and never
    /// cleared.
    /// </summary>
    private readonly Dictionary<string, int> _proteoforms = new();
    private readonly Dictionary<string, int> _entries = new();
    private readonly Dictionary<string, int> _isoforms = new();
    private readonly Dictionary<string, int> _pairs = new();
    private SQLiteConnection _conn;

    public SQLiteProteoformLoader(SQLiteConnection conn)
    {
        _conn = conn;
    }


    public ProteoformLoadState LoadChemicalProteoform(Search.IResultChemicalProteoform proteoform, bool checkDatabase = true)
    {
        int proteoformId = UpsertProteoform(proteoform, checkDatabase);

        var biologicalProteoform = proteoform.BiologicalProteoform;
        var isoform = biologicalProteoform.Isoform;
        var entry = isoform.ProteinEntry;

        int entryId = UpsertEntry(entry, checkDatabase);
        int isoformId = UpsertIsoform(isoform, entryId, checkDatabase);

        int pairId = UpsertProteoformIsoformPair(biologicalProteoform, proteoformId, isoformId, checkDatabase);

        return new ProteoformLoadState(proteoformId, pairId, isoformId, entryId);
    }

    private int UpsertProteoform(Search.IResultChemicalProteoform proteoform, bool checkDatabase)
    {
        // hashCode encodes only the modifications and is stored as ModificationsText. fullHashCode
        // adds the sequence and the string forms of both terminal modifications to form the cache
        // key.
        string hashCode = ProteomicsUtility.CreateHashFromModifications(proteoform.Modifications);
        string fullHashCode = GetProteoformHashCode(proteoform, hashCode);

        // A cache hit skips the database even when checkDatabase is true.
        if (_proteoforms.ContainsKey(fullHashCode)) return _proteoforms[fullHashCode];

        if (checkDatabase)
        {
            var query = _conn.Table<ChemicalProteoformDto>()
                .Where(p => p.Sequence == proteoform.Sequence && p.ModificationsText == hashCode);

            // A present terminal modification must match both its set id and modification id; an
            // absent one is matched by a null set id only.
            if (proteoform.NTerminalModification is not null)
            {
                query = query.Where(p => p.NTerminalModificationSetId == proteoform.NTerminalModification.ModificationSetId)
                             .Where(p => p.NTerminalModificationId == proteoform.NTerminalModification.ModificationId);
            }
            else
            {
                query = query.Where(p => p.NTerminalModificationSetId == null);
            }

            if (proteoform.CTerminalModification is not null)
            {
                query = query.Where(p => p.CTerminalModificationSetId == proteoform.CTerminalModification.ModificationSetId)
                             .Where(p => p.CTerminalModificationId == proteoform.CTerminalModification.ModificationId);
            }
            else
            {
                query = query.Where(p => p.CTerminalModificationSetId == null);
            }

            // SingleOrDefault throws if more than one row matches.
            var existingProteoform = query.SingleOrDefault();

            if (existingProteoform is not null)
            {
                _proteoforms.Add(fullHashCode, existingProteoform.Id);

                return existingProteoform.Id;
            }
        }

        // Reached when neither the cache nor the database had a match; the new id is cached under
        // fullHashCode.
        var proteoformEntity = ChemicalProteoformDto.Wrap(proteoform, hashCode);

        _conn.Insert(proteoformEntity);
        _proteoforms.Add(fullHashCode, proteoformEntity.Id);

        return proteoformEntity.Id;
    }

    private int UpsertEntry(Proteomics.IProteinEntrySummary entry, bool checkDatabase)
    {
        // Keyed by accession number alone, both in the cache and in the database lookup.
        if (_entries.ContainsKey(entry.AccessionNumber)) return _entries[entry.AccessionNumber];

        if (checkDatabase)
        {
            var accessionNumber = entry.AccessionNumber;

            var existingEntry = _conn.Table<ProteinEntrySearchResultDto>()
                .Where(e => e.AccessionNumber == accessionNumber)
                .SingleOrDefault();

            if (existingEntry is not null)
            {
                _entries.Add(entry.AccessionNumber, existingEntry.Id);

                return existingEntry.Id;
            }
        }

        var entryRecord = ProteinEntrySearchResultDto.Wrap(entry);

        _conn.Insert(entryRecord);
        _entries.Add(entry.AccessionNumber, entryRecord.Id);

        return entryRecord.Id;
    }

    private int UpsertIsoform(Proteomics.IProteinIsoformSummary isoform, int entryId, bool checkDatabase)
    {
        // The key joins entry id, accession and sequence with dashes: entry 7, accession P1 and
        // sequence MK give 7-P1-MK.
        string isoformHashCode = GetIsoformHashCode(isoform, entryId);
        if (_isoforms.ContainsKey(isoformHashCode)) return _isoforms[isoformHashCode];

        if (checkDatabase)
        {
            string isoformUnmodifiedSequence = isoform.Sequence;

            var existingIsoform = _conn.Table<ProteinIsoformSearchResultDto>()
                .Where(p => p.EntryId == entryId)
                .Where(p => p.AccessionNumber == isoform.AccessionNumber)
                .Where(p => p.Sequence == isoformUnmodifiedSequence)
                .SingleOrDefault();

            if (existingIsoform is not null)
            {
                _isoforms.Add(isoformHashCode, existingIsoform.Id);

                return existingIsoform.Id;
            }
        }

        var isoformRecord = ProteinIsoformSearchResultDto.Wrap(isoform, entryId);

        _conn.Insert(isoformRecord);
        _isoforms.Add(isoformHashCode, isoformRecord.Id);

        return isoformRecord.Id;
    }

    private int UpsertProteoformIsoformPair(Proteomics.IBiologicalProteoform biologicalProteoform, int chemicalProteoformId, int isoformId, bool checkDatabase)
    {
        // The key joins the two ids: proteoform 12 and isoform 7 give 12-7.
        string pairHashCode = GetProteoformIsoformPairHashCode(chemicalProteoformId, isoformId);
        if (_pairs.ContainsKey(pairHashCode)) return _pairs[pairHashCode];

        BiologicalProteoformDto? entry = null;

        if (checkDatabase)
        {
            entry = _conn.Table<BiologicalProteoformDto>()
            .Where(p => p.IsoformId == isoformId)
            .Where(p => p.ChemicalProteoformId == chemicalProteoformId)
            .SingleOrDefault();
        }

        // A link found in the database is returned without being cached, so a later call for it
        // queries again. Only a newly inserted link gets its applied sequence features stored.
        if (entry is null)
        {
            var pair = BiologicalProteoformDto.Wrap(biologicalProteoform, chemicalProteoformId, isoformId);

            _conn.Insert(pair);

            if (biologicalProteoform.AppliedSequenceFeatures is not null)
            {
                foreach (var feature in biologicalProteoform.AppliedSequenceFeatures)
                {
                    // Each feature references the link row through pair.Id, which is read after
                    // the insert.
                    var feat = AppliedSequenceFeatureDto.Wrap(feature, pair.Id);
                    _conn.Insert(feat);
                }
            }

            _pairs.Add(pairHashCode, pair.Id);

            return pair.Id;
        }

        return entry.Id;
    }

    private string GetProteoformIsoformPairHashCode(int chemicalProteoformId, int isoformId)
    {
        return $"{chemicalProteoformId}-{isoformId}";
    }

    private string GetIsoformHashCode(Proteomics.IProteinIsoformSummary isoform, int proteinEntryId)
    {
        return $"{proteinEntryId}-{isoform.AccessionNumber}-{isoform.Sequence}";
    }

    private string GetProteoformHashCode(Search.IResultChemicalProteoform proteoform, string hashCode)
    {
        return $"{proteoform.Sequence}-{hashCode}-{proteoform.NTerminalModification}-{proteoform.CTerminalModification}";
    }
}

/// <summary>
/// Ids returned by LoadChemicalProteoform; BiologicalProteoformId holds the link row id.
/// </summary>
public class ProteoformLoadState
{
    public ProteoformLoadState(int chemicalProteoformId, int biologicalProteoformId, int isoformId, int entryId)
    {
        ChemicalProteoformId = chemicalProteoformId;
        BiologicalProteoformId = biologicalProteoformId;
        IsoformId = isoformId;
        EntryId = entryId;
    }

    public int ChemicalProteoformId { get; }
    public int BiologicalProteoformId { get; }
    public int IsoformId { get; }
    public int EntryId { get; }
}
