using Welveza.Biochemistry;
using Welveza.Proteomics;

namespace Welveza.IO;

/// <summary>
/// A protein database file format: counts and summary without building entries.
/// </summary>
public interface IProteinEntryFileParser
{
    IProteinDatabaseSummary GetSummary(string path, CancellationToken token = default);
    IProteinDatabaseSummary GetSummaryText(string text, CancellationToken token = default);
    int GetEntryCount(string path, CancellationToken token = default);
    int GetEntryCountText(string text, CancellationToken token = default);
}

/// <summary>
/// A protein database file format whose records parse to <typeparamref name="T"/>.
/// </summary>
public interface IProteinEntryFileParser<T> : IProteinEntryFileParser
{
}

/// <summary>
/// Maps a UniProt modified-residue description to a modification identifier; null when it has none.
/// </summary>
public interface IUniprotModificationMapper
{
    IModificationIdentifier GetModificationByIdentifier(string identifier);
}
