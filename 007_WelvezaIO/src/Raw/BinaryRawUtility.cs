using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Welveza.IO.Raw;

/// <summary>
/// Extension helpers for reading binary instrument files through a BinaryReader. The seek helpers
/// need a seekable base stream.
/// </summary>
internal static class BinaryRawUtility {
    /// <summary>
    /// Reads an Int32 character count followed by that many UTF-16 code units, so 5 reads 10 bytes.
    /// A zero or negative count returns an empty string and reads nothing more.
    /// </summary>
    public static string ReadUnicodeString(this BinaryReader reader) {
        int len = reader.ReadInt32();
        if (len < 1) {
            return string.Empty;
        }

        byte[] bytes = reader.ReadBytes(len * 2);
        return Encoding.Unicode.GetString(bytes);
    }

    public static void SeekFromBegin(this BinaryReader reader, long offset) {
        reader.BaseStream.Seek(offset, SeekOrigin.Begin);
    }

    public static void SeekFromCurrent(this BinaryReader reader, long offset) {
        reader.BaseStream.Seek(offset, SeekOrigin.Current);
    }

    public static void SkipBytes(this BinaryReader reader, long count) {
        reader.BaseStream.Seek(count, SeekOrigin.Current);
    }

    /// <summary>
    /// Skips count values of T, so Skip&lt;double&gt;(3) moves forward 24 bytes.
    /// </summary>
    public static void Skip<T>(this BinaryReader reader, int count = 1) where T : unmanaged {
        reader.BaseStream.Seek((count * Unsafe.SizeOf<T>()), SeekOrigin.Current);
    }

    /// <summary>
    /// Skips length-prefixed UTF-16 strings in the same layout ReadUnicodeString reads, without
    /// decoding them.
    /// </summary>
    public static void SkipStrings(this BinaryReader reader, int count) {
        for (var i = 0; i < count; i++) {
            int len = reader.ReadInt32();
            if (len > 0) {
                reader.BaseStream.Seek(len * 2, SeekOrigin.Current);
            }
        }
    }

    /// <summary>
    /// Fills count fixed-size records by copying raw bytes. A short read at end of stream leaves
    /// the rest of that record and later records zeroed.
    /// </summary>
    public static T[] Read<T>(this BinaryReader reader, int count) where T : struct {
        var data = new T[count];
        var len = Marshal.SizeOf(typeof(T));
        for (var i = 0; i < count; i++) {
            var b = reader.ReadBytes(len);
            Buffer.BlockCopy(b, 0, data, i*len, b.Length);
        }

        return data;
    }
}
