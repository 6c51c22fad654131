/*
 * Supplies an optional total length and streams over given start/length ranges.
 */
namespace Welveza.IO;

public interface ISubStreamFactory : IDisposable
{
    Task<long?> GetTotalLength(CancellationToken cancellationToken = default);
    Task<Stream> GetStream(long start, long length, CancellationToken cancellationToken = default);
}
