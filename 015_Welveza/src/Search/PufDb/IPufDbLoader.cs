/*
 * Contract for a disposable loader that asynchronously stores targets and search results for an
 * instrument data file, optionally with decoys, and then commits.
 */
using Welveza.MassSpectrometry;

namespace Welveza.Search.PufDb;

public interface IPufDbLoader : IDisposable
{
    Task LoadTargets(IEnumerable<ITarget> targets, IInstrumentDataFile file);
    Task LoadSearchResults(IEnumerable<ITargetHitsPair> targetHitsPairs, IInstrumentDataFile file, ISearch search, bool loadDecoys = true);

    void Commit();
}
