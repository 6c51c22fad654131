/*
 * Wraps another entry provider and cleans each protein entry as it is read. Modification features
 * whose modification the core information provider cannot resolve are removed, and disulfide
 * features are also removed when the constructor flag asks for it. Other members forward to the
 * wrapped provider, and entries are changed in place and returned as the same objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Welveza.Proteomics;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Search
{
    public class ProteinEntryModificationFilter : IProteinEntryProvider
    {
        private readonly bool _removeDisulfideBonds;
        private IProteinEntryProvider _original;
        private ICoreInformationProvider _coreInformationProvider;
        public ProteinEntryModificationFilter(IProteinEntryProvider original, ICoreInformationProvider coreInformationProvider, bool removeDisulfideBonds)
        {
            _original = original;
            _coreInformationProvider = coreInformationProvider;
            _removeDisulfideBonds = removeDisulfideBonds;
        }

        public event EventHandler<InvalidProteinEntryArgs> InvalidEntry
        {
            add => _original.InvalidEntry += value;
            remove => _original.InvalidEntry -= value;
        }

        public void Dispose()
        {
            _original.Dispose();
        }

        public int GetEntryCount(CancellationToken token = default)
        {
            return _original.GetEntryCount(token);
        }

        /// <summary>
        /// Lazy like its source: each entry is filtered only when the caller pulls it from the
        /// sequence.
        /// </summary>
        public IEnumerable<IProteinEntry> GetProteinEntries(CancellationToken cancellationToken = new CancellationToken(), IProgress<double> progress = null)
        {
            var count = 0;

            foreach (var proteinEntry in _original.GetProteinEntries(cancellationToken, progress))
            {
                ++count;

                yield return FilterNulls(proteinEntry);
            }
        }

        public IProteinEntry GetProteinEntry(string accessionNumber)
        {
            return FilterNulls(_original.GetProteinEntry(accessionNumber));
        }

        private IProteinEntry FilterNulls(IProteinEntry proteinEntry)
        {
            foreach (var isoform in proteinEntry.Isoforms)
            {
                if (isoform.Features != null)
                {
                    // Every isoform that has features gets a new read-only list, even when nothing
                    // is removed.
                    var finalList = new List<IProteinFeature>(isoform.Features);
                    // Only features typed as modifications are tested; other feature types pass
                    // through.
                    finalList.RemoveAll(m => m.Type == ProteinFeatureType.Modification && !IsModificationFound(m));
                    if (this._removeDisulfideBonds)
                        finalList.RemoveAll(m => m.Type == ProteinFeatureType.Disulfide);
                    isoform.Features = new ReadOnlyCollection<IProteinFeature>(finalList);
                }
            }

            return proteinEntry;
        }

        /// <summary>
        /// Tests whether a modification resolves by calling GetModification and discarding the
        /// result. A ModificationNotFoundException means not found, while any other exception
        /// escapes to the caller.
        /// </summary>
        private bool IsModificationFound(IProteinFeature m)
        {
            try
            {
                _coreInformationProvider.GetModification(m);
                return true;
            }
            catch (ModificationNotFoundException)
            {
                return false;
            }
        }
    }
}
