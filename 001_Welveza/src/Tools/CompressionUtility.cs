/*
 * Converts arrays of primitive values to and from zlib-compressed bytes. It copies the raw
 * in-memory bytes of the array, so byte order is that of the running machine.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ComponentAce.Compression.Libs.zlib;

namespace Welveza.Tools;

public static class CompressionUtility
{

      
    public static T[] DecompressZlib<T>(byte[] data) where T : struct
    {
        byte[] buffer;
        using (var outData = new MemoryStream())
        {
            // Created without a compression level, this stream inflates whatever is written to it
            // into outData.
            using (var outStream = new ZOutputStream(outData))
            {
                using (Stream input = new MemoryStream(data))
                {
                    input.CopyTo(outStream);
                    // finish writes out the remaining data before the buffer is read; without it
                    // the tail would be missing.
                    outStream.finish();
                    buffer = outData.ToArray();
                }
            }
        }
            
        // The decompressed length must be a multiple of the element size, and T must be primitive,
        // or BlockCopy throws. Example: 20 bytes read as doubles gives a two-element array, and
        // copying 20 bytes into its 16 fails.
        var output = new T[buffer.Length / Marshal.SizeOf(default(T))];
        Buffer.BlockCopy(buffer, 0, output, 0, buffer.Length);

        return output;
    }

    public static byte[] CompressZlib<T>(T[] data) where T : struct
    {
        // Byte size is length times element size, so three doubles give 24 bytes.
        var rawData = new byte[data.Length * Marshal.SizeOf(default(T))];
        Buffer.BlockCopy(data, 0, rawData, 0, rawData.Length);

        using (var zlibData = new MemoryStream())
        {
            using (var outStream = new ZOutputStream(zlibData, zlibConst.Z_DEFAULT_COMPRESSION))
            {
                using (Stream input = new MemoryStream(rawData))
                {
                    input.CopyTo(outStream);
                    // Completes the compressed stream so ToArray returns every byte.
                    outStream.finish();
                    return zlibData.ToArray();
                }
            }
        }
    }
}
