/*
 * Wraps another entry provider and rewrites each protein entry as it is read. Every disulfide
 * feature on each isoform is replaced by two single-residue modification features, one at each
 * bonded residue. Entry count, disposal and the invalid-entry event are passed through to the
 * wrapped provider unchanged. Entries are rewritten in place, so the returned entry is the same
 * object the wrapped provider produced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Welveza.Proteomics;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace Welveza.Search
{
    public class DisulfideSplitterEntryProvider : IProteinEntryProvider
    {
        private IProteinEntryProvider _original;
        public DisulfideSplitterEntryProvider(IProteinEntryProvider original)
        {
            _original = original;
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
        /// Enumeration is lazy: an entry is rewritten only when the caller pulls it, and
        /// cancellation and progress are handled by the wrapped provider.
        /// </summary>
        public IEnumerable<IProteinEntry> GetProteinEntries(CancellationToken cancellationToken = new CancellationToken(), IProgress<double> progress = null)
        {
            var count = 0;

            foreach (var proteinEntry in _original.GetProteinEntries(cancellationToken, progress))
            {
                ++count;

                yield return SplitDisulfides(proteinEntry);
            }
        }

        public IProteinEntry GetProteinEntry(string accessionNumber)
        {
            return SplitDisulfides(_original.GetProteinEntry(accessionNumber));
        }

        private IProteinEntry SplitDisulfides(IProteinEntry proteinEntry)
        {
            foreach (var isoform in proteinEntry.Isoforms)
            {
                if (isoform.Features != null)
                {
                    var disulfidefeatures = isoform.Features.Where(x =>
                        x.Type == ProteinFeatureType.Disulfide).ToList();

                    // An isoform without disulfides keeps its existing Features object untouched.
                    if (disulfidefeatures?.Count > 0)
                    {
                        var finalList = new List<IProteinFeature>(isoform.Features);

                        foreach (var disulfide in disulfidefeatures)
                        {

                            // Each bond end becomes a modification with prior weight 1 that keeps
                            // the bond's isoform accession filter. Both ends use the same
                            // identifier, so a bond 3..20 yields one modification at 3 and one at
                            // 20.
                            finalList.Add(
                                ProteinFeature.CreatePtm(disulfide.StartIndex, "PSI-MOD", 798,
                                    1, disulfide.IsoformAccessionFilter));
                            finalList.Add(
                                ProteinFeature.CreatePtm(disulfide.EndIndex, "PSI-MOD", 798,
                                    1, disulfide.IsoformAccessionFilter));
                            // The bond itself is dropped, and the new list then replaces Features.
                            finalList.Remove(disulfide);
                        }

                        isoform.Features = new ReadOnlyCollection<IProteinFeature>(finalList);
                    }
                }
            }

            return proteinEntry;
        }
    }
}
