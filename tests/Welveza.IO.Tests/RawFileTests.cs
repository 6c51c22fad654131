/*
 * Builds a small binary raw file in memory, field by field, and reads it back through
 * BinaryRawReader over a StreamSubStreamFactory. BuildRawFile writes the sections in the order the
 * reader expects and leaves the run header and scan index addresses as placeholders, patched once
 * their positions are known. Scan packets are recorded as offsets from the data address, which the
 * scan index entries then point at. The tests check scan info, profile and centroid data,
 * averaging, the TIC, the error, instrument, tune and scan header logs, the embedded method file,
 * and the errors for missing data and an unsupported version.
 */
using System.Text;
using OpenMcdf;
using Welveza.IO.Raw;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Xunit;

namespace Welveza.IO.Tests;

public class RawFileTests
{
    /// <summary>
    /// Writes a version-57 raw file in the layout BinaryRawReader reads: file header, sequence
    /// row, file info with the run header address, method header and embedded compound file, scan
    /// packets at the data address, then the run header, instrument header and log, error log,
    /// two scan event templates, scan header and tune log headers, tune data, scan indexes and
    /// scan header data. Scans 1 and 3 are MS1 profile scans (one peak over bins 10-12 with the
    /// m/z axis 400 + 0.01 x bin), scan 2 an HCD MS2 centroid scan.
    /// </summary>
    static (byte[] File, byte[] Method) BuildRawFile(int version = 57)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // Length-prefixed UTF-16: an int32 character count, then two bytes per character.
        void Str(string s) { w.Write(s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
        // Zero-fills up to an absolute file offset; the stream must not already be past it.
        void Pad(long to) => w.Write(new byte[to - ms.Position]);

        w.Write((ushort)0xA101);
        Pad(36);
        // The version sits at byte 36; 50 is refused with "Unsupported version." in
        // Raw_reader_errors.
        w.Write(version);
        Pad(1356);
        w.Write(new byte[64]);
        for (int i = 0; i < 11; i++) Str("");
        Str("Orbitrap");
        for (int i = 0; i < 4; i++) Str("");
        w.Write(0UL);
        w.Write(new byte[20]);
        Str("");
        w.Write(1); // has method
        // Eight ushort time fields; the DateAcquired assertion shows the third of them is skipped.
        foreach (ushort v in new ushort[] { 2024, 5, 5, 17, 10, 30, 15, 0 }) w.Write(v);
        w.Write(0u); w.Write(0u); w.Write(0UL);
        // 64 entries of flag, index and address; entry 0, flagged 0, is the MS data, and its
        // address field is kept to receive the run header position later.
        long runHeaderAddressField = 0;
        for (int i = 0; i < 64; i++)
        {
            w.Write(i == 0 ? 0 : 1); // section 0 is the MS data
            w.Write(i);
            if (i == 0) runHeaderAddressField = ms.Position;
            w.Write(0u);
        }

        var methodStream = new MemoryStream();
        // LeaveOpen keeps methodStream usable after the compound file is disposed, which writes it
        // out before ToArray reads the bytes.
        using (var root = RootStorage.Create(methodStream, OpenMcdf.Version.V3, StorageModeFlags.LeaveOpen))
        using (var text = root.CreateStorage("LTQ").CreateStream("Text"))
            text.Write(Encoding.Unicode.GetBytes("Spray 3.5 kV"));
        var method = methodStream.ToArray();
        w.Write(new byte[1356]);
        // Method header: embedded file length, method path, one instrument entry with two names,
        // then the compound file; the method text is later keyed by the second name.
        w.Write(method.Length);
        Str("C:\\methods\\top.meth");
        w.Write(1);
        Str("LTQ"); Str("Orbitrap MS");
        w.Write(method);

        // Scan offsets in the index are relative to this address.
        long dataAddress = ms.Position;
        var offsets = new List<long>();
        // Profile packet: the second header word is the profile size in 4-byte words, 24 bytes of
        // axis parameters, 8 of chunk header and 4 per value, so 11 for three values; the chunk
        // starts at bin 10 on the axis 400 + 0.01 × bin, putting its values at 400.10 to 400.12.
        void Profile(float[] values)
        {
            offsets.Add(ms.Position - dataAddress);
            foreach (uint v in new uint[] { 1, (24 + 8 + 4 * 3) / 4, 0, 0, 1, 0, 0, 0 }) w.Write(v);
            w.Write(400f); w.Write(400.2f);
            w.Write(400.0); w.Write(0.01); w.Write(1u); w.Write(20u);
            w.Write(10); w.Write(3);
            foreach (var v in values) w.Write(v);
            w.Write(0); // peak descriptor: included
        }
        Profile([5, 8, 3]);
        // Scan 2: a centroid packet with 5 in its third header word, a mass range, then two (m/z,
        // intensity) pairs.
        offsets.Add(ms.Position - dataAddress);
        foreach (uint v in new uint[] { 1, 0, 5, 0, 0, 0, 0, 0 }) w.Write(v);
        w.Write(100f); w.Write(1000f);
        w.Write(2);
        w.Write(200.25f); w.Write(50f); w.Write(300.5f); w.Write(70f);
        // Scan 3 doubles scan 1, so their average is 1.5 times scan 1.
        Profile([10, 16, 6]);

        long runHeader = ms.Position;
        w.Write(0UL);
        foreach (uint v in new uint[] { 1, 3, 1, 1 }) w.Write(v);
        w.Write(0);
        // Kept to receive the scan index address at the end; the data address follows it.
        long scanIndexAddressField = ms.Position;
        foreach (uint v in new uint[] { 0, (uint)dataAddress, 0, 0 }) w.Write(v);
        w.Write(0);
        foreach (var v in new[] { 0.0, 100, 2000, 0.5, 1.5 }) w.Write(v);
        w.Write(new byte[20 + 24 + 456 + 4 + 3120]);
        w.Write(60000.0); w.Write(100.0);
        w.Write(new byte[3640]);
        w.Write(0u); w.Write(0u); // scan trailer = scan params address: events come from the templates
        w.Write(new byte[12 + 20]);

        w.Write(new byte[12]);
        foreach (var s in new[] { "Orbitrap Test", "OT", "SN1", "1.0", "2", "", "m/z", "Relative Abundance" }) Str(s);
        // Instrument log header: two fields of type code, size and label, then one record at time
        // 0.5 whose second value is 8 bytes of NUL-padded ASCII, read back as "Ready".
        w.Write(2u);
        w.Write(10u); w.Write(4u); Str("Spray Voltage:");
        w.Write(12u); w.Write(8u); Str("Status:");
        w.Write(0.5f); w.Write(3.5f); w.Write(Encoding.ASCII.GetBytes("Ready\0\0\0"));

        w.Write(0);
        // The single error log entry: time 0.75 and its message.
        w.Write(0.75f); Str("Vacuum low");
        w.Write(1); w.Write(2);
        // Scan event template: byte 5 of the preamble holds the peak type and byte 6 the level; an
        // MS2 template adds its precursor with target 500.5 and width 2, which the reader gives as
        // a lower offset of 1, then one mass range and the filter text.
        void Template(int peakType, int level, bool precursor, double low, double high)
        {
            var preamble = new byte[80];
            (preamble[5], preamble[6]) = ((byte)peakType, (byte)level);
            w.Write(preamble);
            w.Write(precursor ? 1u : 0u);
            if (precursor) { w.Write(500.5); w.Write(2.0); w.Write(30.0); w.Write(11u); w.Write(1u); }
            w.Write(1u); w.Write(low); w.Write(high);
            w.Write(0u); w.Write(0u);
            Str(level == 1 ? "FTMS + p Full ms" : "FTMS + c Full ms2 500.50@hcd30.00");
        }
        // The first template serves the MS1 scans with range 150 to 2000, the second the MS2 scan.
        Template(1, 1, false, 150, 2000);
        Template(0, 2, true, 100, 1000);
        // Scan header and tune log headers of one field each, then a tune record of 275.0, read
        // back through GetTuneLog().Data[1].
        w.Write(1u); w.Write(8u); w.Write(4u); Str("Scan Index:");
        w.Write(1u); w.Write(11u); w.Write(8u); Str("Capillary Temp:");
        w.Write(275.0);

        long scanIndexAddress = ms.Position;
        for (int i = 0; i < 3; i++)
        {
            // Index entry: packet offset, template index (1 for scan 2), scan number, then time,
            // TIC, base peak intensity, base peak m/z and mass range; the TICs are 5 + 8 + 3, 50 +
            // 70 and 10 + 16 + 6.
            w.Write((uint)offsets[i]); w.Write(0u); w.Write(i == 1 ? 1 : 0); w.Write((uint)(i + 1)); w.Write(0u); w.Write(0u);
            foreach (var v in new[] { 0.5 * (i + 1), new[] { 16.0, 120, 32 }[i], new[] { 8.0, 70, 16 }[i], 400.11, 100, 2000 }) w.Write(v);
        }
        // One scan header value per scan, equal to its number, so GetScanHeader().Data[2] holds 2.
        for (int i = 1; i <= 3; i++) w.Write(i);

        // Both placeholders are patched last, once the run header and scan index positions are
        // known.
        ms.Position = runHeaderAddressField; w.Write((uint)runHeader);
        ms.Position = scanIndexAddressField; w.Write((uint)scanIndexAddress);
        return (ms.ToArray(), method);
    }

    /// <summary>
    /// The reader gets the bytes through a StreamSubStreamFactory over a MemoryStream, with no file
    /// on disk.
    /// </summary>
    static Task<BinaryRawReader> Open(byte[] file) => BinaryRawReader.Create(new StreamSubStreamFactory(new MemoryStream(file)));

    [Fact]
    public async Task Raw_file_gives_scans_chromatogram_logs_and_method()
    {
        var (file, method) = BuildRawFile();
        using var reader = await Open(file);

        Assert.Equal((1, 3), (reader.FirstScanNumber, reader.LastScanNumber));
        Assert.Equal(new DateTime(2024, 5, 17, 10, 30, 15), reader.DateAcquired);

        var ms1 = await reader.GetScanInfo(1);
        Assert.Equal((1, PeakDataType.Profile, 0.5, 150.0, 2000.0), (ms1.Level, ms1.PeakDataType, ms1.RetentionTime, ms1.StartMz, ms1.EndMz));
        var ms2 = await reader.GetScanInfo(2);
        var precursor = Assert.Single(ms2.Precursors);
        Assert.Equal((2, "HCD", 500.5, 1.0), (ms2.Level, precursor.FragmentationMethodId, precursor.TargetMz, precursor.IsolationWindowLowerOffset));
        // Width 2 comes from the template; the lower offset of 1 is half of it.
        Assert.Equal(2.0, await reader.GetIsolationWindowWidth(2));

        // Bins 10-12 with a zero point before them: m/z 400.09 to 400.12.
        var profile = await reader.GetProfileScanData(1);
        Assert.Equal([0.0, 5, 8, 3], profile.GetIntensity());
        Assert.All(profile.GetMz().Zip([400.09, 400.10, 400.11, 400.12]), p => Assert.Equal(p.Second, p.First, 9));

        var centroid = await reader.GetCentroidScanData(2);
        Assert.Equal([200.25, 300.5], centroid.GetMz());
        Assert.Equal([50.0, 70.0], centroid.GetIntensity());

        // The MS1 scans 1 and 3 averaged bin by bin: (5 + 10) / 2, (8 + 16) / 2, (3 + 6) / 2.
        var average = await reader.AverageProfile(new Range<int>(1, 3), new ScanFilterRules(1));
        // One zero point on each side of the three averaged bins.
        Assert.Equal([0.0, 7.5, 12, 4.5, 0], average.GetIntensity());

        var tic = await reader.GetTotalIonChromatogram();
        Assert.Equal([16.0, 120, 32], tic.GetIntensities());
        Assert.Equal([0.5, 1.0, 1.5], tic.GetTimes());

        Assert.Equal(new BinaryRawReader.ErrorLogEntry(0.75f, "Vacuum low"), Assert.Single(reader.GetErrorLog()));
        // The record at time 0.5 holds the float and the NUL-trimmed text.
        Assert.Equal([3.5f, "Ready"], reader.GetInstrumentLog().Data[0.5f].Select(x => x.Value));
        Assert.Equal(275.0, reader.GetTuneLog().Data[1].Single().Value);
        Assert.Equal(2, reader.GetScanHeader().Data[2].Single().Value);

        Assert.True(reader.HasMethodFile);
        // The text is keyed by the instrument's second name from the method header.
        Assert.Equal("Spray 3.5 kV", (await reader.GetTextFromMethodFile())["Orbitrap MS"]);
        var exported = Path.GetTempFileName();
        try
        {
            // Over a longer file, which the export replaces whole.
            File.WriteAllBytes(exported, new byte[method.Length + 10]);
            await reader.ExportMethodFile(exported);
            Assert.Equal(method, File.ReadAllBytes(exported));
        }
        finally { File.Delete(exported); }
    }

    [Fact]
    public async Task Raw_reader_errors()
    {
        using var reader = await Open(BuildRawFile().File);
        await Assert.ThrowsAsync<NoProfileSpectrumException>(() => reader.GetProfileScanData(2));
        // An MS1 scan has no precursor, so asking for its isolation width throws.
        await Assert.ThrowsAsync<TopDownException>(() => reader.GetIsolationWindowWidth(1));

        var e = await Assert.ThrowsAsync<TopDownException>(() => Open(BuildRawFile(version: 50).File));
        Assert.Equal("Unsupported version.", e.Message);
    }
}
