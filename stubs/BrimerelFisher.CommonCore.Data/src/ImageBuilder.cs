// Stands in for the vendor data library: PNG image builder.
using System;
using System.IO;
using System.IO.Compression;

namespace BrimerelFisher.CommonCore.ImageBuilder
{
    /// <summary>An RGB colour.</summary>
    public struct Pixel
    {
        public Pixel(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
    }

    /// <summary>Options of <see cref="PngBuilder.Save"/>.</summary>
    public class SaveOptions
    {
        /// <summary>Deflate the image data (otherwise it is stored uncompressed).</summary>
        public bool AttemptCompression { get; set; }
    }

    /// <summary>
    /// Builds a PNG image in memory: true colour (RGB, or RGBA with an alpha channel) or indexed
    /// (palette of 0xRRGGBB colours, up to 256 entries).
    /// </summary>
    public class PngBuilder
    {
        private readonly int _width;
        private readonly int _height;
        private readonly bool _hasAlpha;
        private readonly int[] _palette;
        private readonly byte[] _data;
        private readonly int _bytesPerPixel;

        public PngBuilder(int width, int height, bool hasAlphaChannel, Pixel background)
        {
            if (width <= 0 || height <= 0) throw new ArgumentOutOfRangeException(nameof(width), "Image size must be positive.");
            _width = width;
            _height = height;
            _hasAlpha = hasAlphaChannel;
            _bytesPerPixel = hasAlphaChannel ? 4 : 3;
            _data = new byte[width * height * _bytesPerPixel];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    SetPixel(background, x, y);
                }
            }
        }

        public PngBuilder(int width, int height, int[] palette)
        {
            if (width <= 0 || height <= 0) throw new ArgumentOutOfRangeException(nameof(width), "Image size must be positive.");
            if (palette == null || palette.Length == 0 || palette.Length > 256) throw new ArgumentException("A palette needs 1 to 256 colours.", nameof(palette));
            _width = width;
            _height = height;
            _palette = (int[])palette.Clone();
            _bytesPerPixel = 1;
            _data = new byte[width * height];
        }

        /// <summary>Sets an opaque pixel; points outside the image are ignored.</summary>
        public void SetPixel(byte red, byte green, byte blue, int x, int y)
        {
            if (_palette != null) throw new InvalidOperationException("An indexed image takes palette pixels.");
            if (x < 0 || y < 0 || x >= _width || y >= _height) return;
            int i = (y * _width + x) * _bytesPerPixel;
            _data[i] = red;
            _data[i + 1] = green;
            _data[i + 2] = blue;
            if (_hasAlpha) _data[i + 3] = 255;
        }

        public void SetPixel(Pixel pixel, int x, int y)
        {
            SetPixel(pixel.Red, pixel.Green, pixel.Blue, x, y);
        }

        /// <summary>Sets a palette index; points outside the image are ignored.</summary>
        public void SetPalettePixel(byte colorIndex, int x, int y)
        {
            if (_palette == null) throw new InvalidOperationException("Only an indexed image takes palette pixels.");
            if (colorIndex >= _palette.Length) throw new ArgumentOutOfRangeException(nameof(colorIndex));
            if (x < 0 || y < 0 || x >= _width || y >= _height) return;
            _data[y * _width + x] = colorIndex;
        }

        /// <summary>The complete PNG file.</summary>
        public byte[] Save(SaveOptions options)
        {
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);

                var header = new byte[13];
                WriteBigEndian(header, 0, (uint)_width);
                WriteBigEndian(header, 4, (uint)_height);
                header[8] = 8; // bit depth
                header[9] = (byte)(_palette != null ? 3 : _hasAlpha ? 6 : 2); // colour type
                WriteChunk(png, "IHDR", header);

                if (_palette != null)
                {
                    var plte = new byte[_palette.Length * 3];
                    for (int i = 0; i < _palette.Length; i++)
                    {
                        plte[i * 3] = (byte)(_palette[i] >> 16);
                        plte[i * 3 + 1] = (byte)(_palette[i] >> 8);
                        plte[i * 3 + 2] = (byte)_palette[i];
                    }
                    WriteChunk(png, "PLTE", plte);
                }

                WriteChunk(png, "IDAT", ZlibCompress(RawScanlines(), options?.AttemptCompression ?? true));
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private byte[] RawScanlines()
        {
            int stride = _width * _bytesPerPixel;
            var raw = new byte[(stride + 1) * _height];
            for (int y = 0; y < _height; y++)
            {
                raw[y * (stride + 1)] = 0; // filter type None
                Buffer.BlockCopy(_data, y * stride, raw, y * (stride + 1) + 1, stride);
            }
            return raw;
        }

        private static byte[] ZlibCompress(byte[] data, bool compress)
        {
            using (var output = new MemoryStream())
            {
                output.WriteByte(0x78);
                output.WriteByte(compress ? (byte)0x9C : (byte)0x01);
                using (var deflate = new DeflateStream(output, compress ? CompressionLevel.Optimal : CompressionLevel.NoCompression, true))
                {
                    deflate.Write(data, 0, data.Length);
                }
                var adler = new byte[4];
                WriteBigEndian(adler, 0, Adler32(data));
                output.Write(adler, 0, 4);
                return output.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            stream.Write(length, 0, 4);
            var typeAndData = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) typeAndData[i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, typeAndData, 4, data.Length);
            stream.Write(typeAndData, 0, typeAndData.Length);
            var crc = new byte[4];
            WriteBigEndian(crc, 0, Crc32(typeAndData));
            stream.Write(crc, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint[] _crcTable;

        /// <summary>CRC-32 (polynomial 0xEDB88320) as PNG chunks use it.</summary>
        private static uint Crc32(byte[] data)
        {
            if (_crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                _crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }

        private static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (var d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }
    }
}
