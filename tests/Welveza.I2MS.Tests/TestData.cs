using System.Globalization;
using System.IO.Compression;
using System.Text;
using Google.FlatBuffers;
using thermofisher.schema.stori;

namespace Welveza.I2MS.Tests;

/// <summary>
/// Makes the input files the tests read: transients of constant-amplitude ions (each a sine at the frequency its
/// m/z gives through m/z = B / f², f in kHz), written as .dat files, .stori files, a .storx archive and a raw file
/// in the vendor stand-in's text format.
/// </summary>
internal static class TestData
{
    public const double SampleRate = 200_000;   // samples per second
    public const int Length = 32768;            // samples kept after the 1024 skipped ones
    public const int Skipped = 1024;
    public const double CalB = 6.4e6;           // m/z 1000 at 80 kHz
    public const double StartMz = 1000, EndMz = 3000;

    public static double Khz(double mz) => Math.Sqrt(CalB / mz);

    /// <summary>An ion: its m/z, amplitude (ADC counts) and the fractions of the transient where it is born and dies.</summary>
    public record Ion(double Mz, double Amplitude, double Death = 1.0, double Birth = 0.0);

    public static short[] Samples(Ion[] ions, int seed, double calB = CalB, int length = Length)
    {
        var random = new Random(seed);
        var samples = new short[Skipped + length];
        for (int i = 0; i < samples.Length; i++)
        {
            double t = i / SampleRate;
            // Gaussian noise of sigma 20 counts (Box-Muller).
            double value = 20 * Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
            foreach (var ion in ions)
            {
                if (i - Skipped < ion.Death * length && i - Skipped >= ion.Birth * length)
                    value += ion.Amplitude * Math.Sin(2 * Math.PI * Math.Sqrt(calB / ion.Mz) * 1000 * t);
            }
            samples[i] = (short)Math.Round(value);
        }
        return samples;
    }

    public static byte[] Dat(int scanNumber, short[] samples)
    {
        var header = string.Join("\n",
            $"Filename: scan_{scanNumber}",
            $"User SN: {scanNumber}",
            FormattableString.Invariant($"Range: {StartMz},{EndMz}"),
            FormattableString.Invariant($"Conversion Parameter B: {CalB}"),
            "Conversion Parameter C: 0",
            FormattableString.Invariant($"Bandwidth: {SampleRate / 2}"),
            "Data:\n");
        var bytes = new List<byte>(Encoding.ASCII.GetBytes(header));
        foreach (var s in samples)
            bytes.AddRange(BitConverter.GetBytes(s));
        return bytes.ToArray();
    }

    public static string WriteDat(string directory, int scanNumber, Ion[] ions)
    {
        var path = Path.Combine(directory, $"transient_{scanNumber}.dat");
        File.WriteAllBytes(path, Dat(scanNumber, Samples(ions, scanNumber)));
        return path;
    }

    /// <summary>
    /// A .stori buffer written with the schema builder: each ion gets a section of <paramref name="chunk"/> bins
    /// holding a peak of height <c>height</c> at its frequency bin over a flat floor of 1.
    /// </summary>
    public static byte[] Stori(long scanNumber, double[] mzs, double height = 1000, int chunk = 16, float deltaKhz = 0.01f, int points = 8192)
    {
        var builder = new FlatBufferBuilder(1024);
        var khz = mzs.Select(m => (float)Khz(m)).ToArray();
        var offsets = khz.Select(f => (int)Math.Round(f / deltaKhz) - chunk / 2).ToArray();
        var spectrum = new float[mzs.Length * chunk * 2];
        for (int i = 0; i < mzs.Length; i++)
            for (int j = 0; j < chunk; j++)
                spectrum[(i * chunk + j) * 2] = j == chunk / 2 ? (float)height : 1f;
        var name = builder.CreateString($"scan_{scanNumber}");
        var offset = thermofisher.schema.stori.Stori.CreateStori(builder, name, scanNumber, deltaKhz, chunk,
            thermofisher.schema.stori.Stori.CreateFrequenciesKHzVector(builder, khz),
            thermofisher.schema.stori.Stori.CreateSpectrumVector(builder, spectrum),
            thermofisher.schema.stori.Stori.CreateOffsetVector(builder, offsets),
            points,
            thermofisher.schema.stori.Stori.CreateSignalToNoiseRatioVector(builder, khz.Select(_ => 50f).ToArray()),
            CalB, 0,
            thermofisher.schema.stori.Stori.CreateMassToChargesVector(builder, mzs));
        thermofisher.schema.stori.Stori.FinishStoriBuffer(builder, offset);
        return builder.SizedByteArray();
    }

    public static string Storx(string path, IEnumerable<(string name, byte[] bytes)> entries)
    {
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (name, bytes) in entries)
        {
            using var stream = zip.CreateEntry(name).Open();
            stream.Write(bytes);
        }
        return path;
    }

    /// <summary>
    /// A raw file in the stand-in's text format whose scans carry the transients as extended data (header 1024:
    /// a 32-byte prefix with the transient time in ms at byte 20, then int16 samples) and 7 mass calibrators
    /// (B and C at index 3 and 4). Each scan has its own B, 0.1 % above the one before.
    /// </summary>
    public static string Raw(string path, params Ion[][] scans) => Raw(path, Length, scans);

    /// <summary>As above, with <paramref name="length"/> samples kept after the skipped ones.</summary>
    public static string Raw(string path, int length, params Ion[][] scans)
    {
        var sb = new StringBuilder("WRAW\t1\ncreated\t2024-01-02T03:04:05Z\n");
        for (int s = 0; s < scans.Length; s++)
        {
            double calB = CalB * (1 + 0.001 * s);
            var samples = Samples(scans[s], s + 1, calB, length);
            var bytes = new byte[32 + samples.Length * 2];
            BitConverter.GetBytes((float)((samples.Length - Skipped) / SampleRate * 1000)).CopyTo(bytes, 20);
            Buffer.BlockCopy(samples, 0, bytes, 32, samples.Length * 2);
            sb.Append(CultureInfo.InvariantCulture, $"scan\t{s + 1}\t{0.1 * (s + 1)}\tFTMS + p NSI Full ms [{StartMz:F4}-{EndMz:F4}]\n");
            sb.Append(CultureInfo.InvariantCulture, $"calibrator\t0\t0\t0\t{calB}\t0\t0\t0\n");
            sb.Append("trailer\tIon Injection Time (ms):\t50\n");
            sb.Append($"ext\t1024\t{Convert.ToBase64String(bytes)}\n");
        }
        File.WriteAllText(path, sb.ToString());
        return path;
    }

    private static readonly string Root = Path.Combine(Path.GetTempPath(), "i2ms-tests-" + Guid.NewGuid().ToString("N"));

    static TestData() => AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(Root, true); } catch (IOException) { } };

    public static string TempDirectory() => Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
}
