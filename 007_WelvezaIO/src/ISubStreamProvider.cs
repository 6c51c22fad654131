/*
 * Extension methods on ISubStreamFactory that first ask for the total length and then request a
 * sub stream placed from it. Both throw TopDownException when the length comes back null. Chunk
 * pairs a start position with a length.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Welveza.IO;

/// <summary>Provides mechanisms for getting sub streams from a stream.</summary>
public static class SubStreamFactoryUtility
{
    #region Public Methods

    /// <summary>
    /// Returns the last length bytes. For a total of 1000 and a length of 200, the stream starts at
    /// 800 and runs 200 bytes.
    /// </summary>
    public static async Task<Stream> GetStreamFromEnd(this ISubStreamFactory factory, int length, CancellationToken cancellationToken = default)
    {
        long? totalLength = await factory.GetTotalLength(cancellationToken);
        if(totalLength == null)
            throw new TopDownException("Could not get total length");

        return await factory.GetStream(totalLength.Value - length, length, cancellationToken);
    }

    /// <summary>
    /// Requests the whole content as one sub stream, from offset 0 up to the reported total length.
    /// </summary>
    public static async Task<Stream> GetTotalStream(this ISubStreamFactory factory, CancellationToken cancellationToken = default)
    {
        long? totalLength = await factory.GetTotalLength(cancellationToken);
        if (totalLength == null)
            throw new TopDownException("Could not get total length");

        return await factory.GetStream(0, totalLength.Value, cancellationToken);
    }

    #endregion Public Methods
}

/// <summary>Defines a chunk start at a position with an end.</summary>
public record Chunk(long Start, int Length);
