// Stands in for the MS-Numpress codec (the open mzML compression scheme; no package of it is served
// here): linear prediction (MS:1002312), positive integer (MS:1002313) and short logged float
// (MS:1002314), written from the callers and the published description of the format.
using System.Buffers.Binary;

namespace Welveza.MassSpectrometry;

public static class MSNumpress
{
    private const string LinearAccession = "MS:1002312";
    private const string PicAccession = "MS:1002313";
    private const string SlofAccession = "MS:1002314";

    public static byte[] encode(string accession, double[] data, int dataSize)
    {
        return accession switch
        {
            LinearAccession => EncodeLinear(data, dataSize),
            PicAccession => EncodePic(data, dataSize),
            SlofAccession => EncodeSlof(data, dataSize),
            _ => throw new ArgumentException($"Unknown Numpress accession: {accession}.", nameof(accession))
        };
    }

    public static double[] decode(string accession, byte[] data, int dataSize)
    {
        return accession switch
        {
            LinearAccession => DecodeLinear(data, dataSize),
            PicAccession => DecodePic(data, dataSize),
            SlofAccession => DecodeSlof(data, dataSize),
            _ => throw new ArgumentException($"Unknown Numpress accession: {accession}.", nameof(accession))
        };
    }

    /// <summary>
    /// Values scaled to integers by a fixed point; the first two are stored whole (4 bytes each),
    /// every later one as its difference from the straight line through the two before it.
    /// </summary>
    private static byte[] EncodeLinear(double[] data, int dataSize)
    {
        double max = 0;
        for (int i = 0; i < dataSize; i++)
        {
            max = Math.Max(max, Math.Abs(data[i]));
        }

        // The difference of a value from its prediction can reach three times the largest value.
        double fixedPoint = max == 0 ? 1 : Math.Floor(int.MaxValue / (3 * max));
        var result = new List<byte>(8 + dataSize * 5);
        var header = new byte[8];
        BinaryPrimitives.WriteDoubleBigEndian(header, fixedPoint);
        result.AddRange(header);

        var nibbles = new List<byte>();
        long previous2 = 0, previous1 = 0;
        for (int i = 0; i < dataSize; i++)
        {
            long current = (long)Math.Round(data[i] * fixedPoint);
            if (i < 2)
            {
                var bytes = new byte[4];
                BinaryPrimitives.WriteInt32LittleEndian(bytes, (int)current);
                result.AddRange(bytes);
            }
            else
            {
                AddNibbles(nibbles, (int)(current - (2 * previous1 - previous2)));
            }

            previous2 = previous1;
            previous1 = current;
        }

        result.AddRange(PackNibbles(nibbles));
        return result.ToArray();
    }

    private static double[] DecodeLinear(byte[] data, int dataSize)
    {
        if (dataSize < 8)
        {
            return Array.Empty<double>();
        }

        double fixedPoint = BinaryPrimitives.ReadDoubleBigEndian(data.AsSpan(0, 8));
        var values = new List<long>();
        int offset = 8;
        for (int i = 0; i < 2 && offset + 4 <= dataSize; i++, offset += 4)
        {
            values.Add(BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(offset, 4)));
        }

        foreach (int difference in ReadNibbleInts(data, offset, dataSize))
        {
            int n = values.Count;
            values.Add(2 * values[n - 1] - values[n - 2] + difference);
        }

        return values.Select(v => v / fixedPoint).ToArray();
    }

    /// <summary>
    /// Each value rounded to a whole number, stored in as few half bytes as it needs.
    /// </summary>
    private static byte[] EncodePic(double[] data, int dataSize)
    {
        var nibbles = new List<byte>(dataSize * 3);
        for (int i = 0; i < dataSize; i++)
        {
            AddNibbles(nibbles, (int)Math.Round(data[i]));
        }

        return PackNibbles(nibbles);
    }

    private static double[] DecodePic(byte[] data, int dataSize)
    {
        return ReadNibbleInts(data, 0, dataSize).Select(v => (double)v).ToArray();
    }

    /// <summary>
    /// log(value + 1) times a fixed point, stored as two bytes per value.
    /// </summary>
    private static byte[] EncodeSlof(double[] data, int dataSize)
    {
        double max = 0;
        for (int i = 0; i < dataSize; i++)
        {
            max = Math.Max(max, data[i]);
        }

        double fixedPoint = max <= 0 ? 1 : Math.Floor(ushort.MaxValue / Math.Log(max + 1));
        var result = new byte[8 + dataSize * 2];
        BinaryPrimitives.WriteDoubleBigEndian(result, fixedPoint);
        for (int i = 0; i < dataSize; i++)
        {
            var scaled = (ushort)Math.Min(ushort.MaxValue, Math.Log(Math.Max(data[i], 0) + 1) * fixedPoint + 0.5);
            BinaryPrimitives.WriteUInt16LittleEndian(result.AsSpan(8 + 2 * i), scaled);
        }

        return result;
    }

    private static double[] DecodeSlof(byte[] data, int dataSize)
    {
        if (dataSize < 8)
        {
            return Array.Empty<double>();
        }

        double fixedPoint = BinaryPrimitives.ReadDoubleBigEndian(data.AsSpan(0, 8));
        var result = new double[(dataSize - 8) / 2];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = Math.Exp(BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(8 + 2 * i)) / fixedPoint) - 1;
        }

        return result;
    }

    /// <summary>
    /// The first half byte tells how many of the 8 half bytes of the value are left out: 0..8 for
    /// leading zero half bytes, 9..15 for 1..7 leading 0xf half bytes. The rest follow, least
    /// significant first.
    /// </summary>
    private static void AddNibbles(List<byte> nibbles, int value)
    {
        uint x = (uint)value;
        bool negative = value < 0;
        uint fill = negative ? 0xfu : 0u;
        int leading = 0;
        while (leading < (negative ? 7 : 8) && ((x >> (28 - 4 * leading)) & 0xf) == fill)
        {
            leading++;
        }

        nibbles.Add((byte)(negative && leading > 0 ? leading + 8 : leading));
        for (int i = 0; i < 8 - leading; i++)
        {
            nibbles.Add((byte)((x >> (4 * i)) & 0xf));
        }
    }

    private static byte[] PackNibbles(List<byte> nibbles)
    {
        var bytes = new byte[(nibbles.Count + 1) / 2];
        for (int i = 0; i < nibbles.Count; i++)
        {
            bytes[i / 2] |= (byte)(i % 2 == 0 ? nibbles[i] << 4 : nibbles[i]);
        }

        return bytes;
    }

    private static IEnumerable<int> ReadNibbleInts(byte[] data, int offset, int dataSize)
    {
        int total = (dataSize - offset) * 2;
        int position = 0;
        int Next() => (data[offset + position / 2] >> (position++ % 2 == 0 ? 4 : 0)) & 0xf;

        // A single half byte left over is the padding of the last byte.
        while (total - position > 1 || (total - position == 1 && ((data[dataSize - 1]) & 0xf) != 0))
        {
            int head = Next();
            int leading = head <= 8 ? head : head - 8;
            uint value = 0;
            for (int i = 0; i < 8 - leading; i++)
            {
                value |= (uint)Next() << (4 * i);
            }

            if (head > 8)
            {
                value |= 0xffffffffu << (4 * (8 - leading));
            }

            yield return (int)value;
        }
    }
}
