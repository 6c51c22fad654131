/*
 * Wraps another protein entry provider and lets through only entries whose accession is in a given
 * set, passing events, disposal and counting straight to the wrapped provider. The set is held as
 * the same object the caller passed, so changes to it alter later filtering.
 */
using System;
using System.Collections.Generic;

namespace Welveza.Proteomics
{
    /// <summary>
    /// This class filters an original protein entry provider to entries whose accession has been included. 
    /// </summary>
    public class ProteinEntryIncludedAccessionsFilter : IProteinEntryProvider
    {
        private IProteinEntryProvider _original;
        private HashSet<string> _accessions;

        public ProteinEntryIncludedAccessionsFilter(IProteinEntryProvider original, HashSet<string> accessions)
        {
            _original = original;
            _accessions = accessions;
        }

        #region IProteinEntryProvider implementation

        /// <summary>
        /// Handlers attach to the wrapped provider, so invalid-entry events raised while a filtered
        /// enumeration runs reach them.
        /// </summary>
        public event EventHandler<InvalidProteinEntryArgs> InvalidEntry
        {
            add { _original.InvalidEntry += value; }
            remove { _original.InvalidEntry -= value; }
        }

        /// <summary>
        /// Disposing the filter disposes the wrapped provider too.
        /// </summary>
        public void Dispose()
        {
            _original.Dispose();
        }

        public int GetEntryCount(System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
        {
            return _original.GetEntryCount(token);
        }

        /// <summary>
        /// Lazy: entries are pulled one at a time and tested with the set's own comparer; the token
        /// and progress go to the wrapped provider unchanged.
        /// </summary>
        public IEnumerable<IProteinEntry> GetProteinEntries(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken),
            IProgress<double> progress = null)
        {
            foreach (IProteinEntry entry in _original.GetProteinEntries(cancellationToken, progress))
            {
                if (_accessions.Contains(entry.AccessionNumber))
                {
                    yield return entry;
                }
            }
        }

        /// <summary>
        /// Checks the set before asking the wrapped provider; an accession outside the set throws
        /// instead of returning null.
        /// </summary>
        public IProteinEntry GetProteinEntry(string accessionNumber)
        {
            if (_accessions.Contains(accessionNumber))
            {
                return _original.GetProteinEntry(accessionNumber);
            }

            throw new NullReferenceException("Accession not contained in included accessions.");
        }

        #endregion
    }
}
