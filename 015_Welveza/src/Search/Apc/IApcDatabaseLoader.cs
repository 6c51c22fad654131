/*
 * Contract for a disposable loader that stores protein entries and then commits them.
 */
using Welveza.Proteomics;

namespace Welveza.Search.Apc;

public interface IApcDatabaseLoader : IDisposable
{
    void LoadProteinEntries(IEnumerable<IProteinEntry> proteinEntries);

    void Commit();
}
