// Stand-in for the ComponentAce zlib ZOutputStream (package not served here): a small replacement
// that hands the work on to System.IO.Compression.ZLibStream. Only the members the Welveza code calls.
using System;
using System.IO;
using System.IO.Compression;

namespace ComponentAce.Compression.Libs.zlib;

/// <summary>zlib constants used by the callers.</summary>
public static class zlibConst
{
    public const int Z_NO_COMPRESSION = 0;
    public const int Z_BEST_COMPRESSION = 9;
    public const int Z_DEFAULT_COMPRESSION = -1;
}

/// <summary>
/// A write-only stream. Made with a level it deflates what is written to it into the target stream;
/// made without one it inflates the zlib data written to it into the target stream.
/// <see cref="finish"/> completes the output.
/// </summary>
public class ZOutputStream : Stream
{
    private readonly Stream _target;
    private readonly ZLibStream _deflater;
    private readonly MemoryStream _compressed;
    private bool _finished;

    /// <summary>Inflates what is written into <paramref name="target"/>.</summary>
    public ZOutputStream(Stream target)
    {
        _target = target;
        _compressed = new MemoryStream();
    }

    /// <summary>Deflates what is written into <paramref name="target"/> at the given zlib level.</summary>
    public ZOutputStream(Stream target, int level)
    {
        _target = target;
        CompressionLevel compressionLevel = level switch
        {
            zlibConst.Z_NO_COMPRESSION => CompressionLevel.NoCompression,
            >= 1 and <= 3 => CompressionLevel.Fastest,
            zlibConst.Z_BEST_COMPRESSION => CompressionLevel.SmallestSize,
            _ => CompressionLevel.Optimal,
        };
        _deflater = new ZLibStream(target, compressionLevel, leaveOpen: true);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (_finished)
        {
            throw new ObjectDisposedException(nameof(ZOutputStream));
        }

        if (_deflater != null)
        {
            _deflater.Write(buffer, offset, count);
        }
        else
        {
            _compressed.Write(buffer, offset, count);
        }
    }

    /// <summary>Writes the rest of the output to the target stream.</summary>
    public virtual void finish()
    {
        if (_finished)
        {
            return;
        }

        _finished = true;
        if (_deflater != null)
        {
            _deflater.Dispose();
        }
        else
        {
            _compressed.Position = 0;
            using var inflater = new ZLibStream(_compressed, CompressionMode.Decompress, leaveOpen: true);
            inflater.CopyTo(_target);
        }

        _target.Flush();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            finish();
        }

        base.Dispose(disposing);
    }

    public override void Flush() => _deflater?.Flush();
    public override bool CanRead => false;
    public override bool CanSeek => false;
    public override bool CanWrite => !_finished;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
}
