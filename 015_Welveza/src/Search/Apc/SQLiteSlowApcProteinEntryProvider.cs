/*
 * Reads protein entries back from a SQLite database on demand and rebuilds each entry's
 * cross-references, isoforms and isoform features from their tables. Every public call opens its
 * own read-only connection and closes it when done, so no connection is held between calls.
 * GetProteinEntry fetches one entry by accession. GetProteinEntries streams all entries lazily
 * through one connection that stays open while the caller enumerates.
 */
using Welveza.Dto;
using Welveza.Proteomics;
using Welveza.Tools;
using SQLite;

namespace Welveza.Search.Apc
{
    // This class retrieves a protein entry from a given database with populated proteoforms on demand.
    // Top-down PSM data can be too large to fit in memory, leading to large lags once we free up system memory.
    public class SQLiteSlowApcProteinEntryProvider : IProteinEntryProvider, IDisposable
    {
        private string _databasePath;

        #region Private Methods

        public SQLiteSlowApcProteinEntryProvider(string databasePath)
        {
            _databasePath = databasePath;
        }

        private SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(_databasePath, SQLiteOpenFlags.ReadOnly, true);
        }

        /// <summary>
        /// Fills the given DTO in place and returns it. Its lists are replaced with fresh ones, and
        /// each child row found by the entry's Id is added and pointed back at the entry. Each
        /// isoform's Features are loaded by the isoform's Id.
        /// </summary>
        private IProteinEntry PopulateProteinEntry(SQLiteConnection conn, ProteinEntryCandidateDto entry)
        {
            entry.Isoforms = new List<IProteinIsoform>();
            entry.CrossReferences = new List<IProteinDatabaseCrossReference>();

            foreach (var xref in conn.Table<ProteinDatabaseCrossReferenceDto>().Where(x => x.EntryId == entry.Id))
            {
                entry.CrossReferences.Add(xref);
                xref.ProteinEntry = entry;
            }

            foreach (var isoform in conn.Table<ProteinIsoformCandidateDto>().Where(x => x.EntryId == entry.Id))
            {
                entry.Isoforms.Add(isoform);
                isoform.ProteinEntry = entry;
                isoform.Features = new List<IProteinFeature>(conn.Table<ProteinIsoformFeatureDto>().Where(x => x.IsoformId == isoform.Id));                
            }

            return entry;
        }

        #endregion

        #region Public Methods

        public event EventHandler<InvalidProteinEntryArgs> InvalidEntry;

        public IProteinEntry GetProteinEntry(string accessionNumber)
        {
            using (SQLiteConnection conn = GetConnection())
            {
                ProteinEntryCandidateDto entry = conn.Table<ProteinEntryCandidateDto>().FirstOrDefault(x => x.AccessionNumber == accessionNumber);

                if (entry != null)
                {
                    return PopulateProteinEntry(conn, entry);
                }

                // Subscribers are notified before the exception is thrown. The event args carry
                // null, not the accession.
                InvalidEntry?.Invoke(this, new InvalidProteinEntryArgs(null));

                throw new TopDownException($"Could not find protein entry with accession {accessionNumber}.");
            }
        }

        public IEnumerable<IProteinEntry> GetProteinEntries(CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            // Because this is an iterator, nothing here runs until enumeration starts. The count
            // uses a separate short-lived connection.
            int count = GetEntryCount();
            int proteinCount = 0;

            using (SQLiteConnection conn = GetConnection())
            {
                // Deferred streams rows one at a time, so this connection stays open until the
                // caller finishes or disposes the enumeration.
                foreach (ProteinEntryCandidateDto dto in conn.Table<ProteinEntryCandidateDto>().Deferred())
                {
                    yield return PopulateProteinEntry(conn, dto);

                    // Progress advances only after the caller resumes from the yield, so it counts
                    // entries already consumed.
                    Utility.IncrementAndReportProgress(progress, count, ref proteinCount);
                }
            }
        }

        public int GetEntryCount(CancellationToken token = default)
        {
            using (SQLiteConnection conn = GetConnection())
            {
                return conn.Table<ProteinEntryCandidateDto>().Count();
            }
        }

        #endregion

        #region Disposal

        /// <summary>
        /// No connection is kept as state, so disposal only records this flag.
        /// </summary>
        private bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        #endregion
    }
}
