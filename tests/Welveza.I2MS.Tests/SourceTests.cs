/*
 * Builds STORI input through TestData helpers and checks that FlatBufferProvider and
 * StoriBytesReader read the same scans from each source: loose .stori files, a .storx archive and
 * a raw file. Other tests check the reader's apex and noise statistics, its m/z filter and peaks
 * that share a section. They also check that empty or missing sources are refused. CdmsInfo
 * supplies a hand-built CDMS block whose ions the reader keeps only where a centroid matches. The
 * last test reads a raw file that gains a scan while the reader has it open.
 */
using Welveza.Brimerel;
using Welveza.I2MS.Transients;
using Xunit;

namespace Welveza.I2MS.Tests;

/// <summary>Opening STORI sources (directory, .storx archive, raw file) and reading scans from them.</summary>
public class SourceTests
{
    // m/z = B / f² with f in kHz; the buffers store f as float, so m/z comes back within a few 1e-4.
    private static double[] MzsOf(TransientInfo info) => info.Peaks.Select(p => (double)p.Mz).OrderBy(x => x).ToArray();

    [Fact]
    public void Directory_archive_and_raw_file_open_as_stori_sources()
    {
        var dir = TestData.TempDirectory();
        var storiDir = Directory.CreateDirectory(Path.Combine(dir, "stori")).FullName;
        // Scan 1 holds two ions and scan 2 holds one; notes.txt is skipped, so the file count
        // below is 2.
        File.WriteAllBytes(Path.Combine(storiDir, "flatbuffer_1.stori"), TestData.Stori(1, [1200, 1800]));
        File.WriteAllBytes(Path.Combine(storiDir, "flatbuffer_2.stori"), TestData.Stori(2, [1500]));
        File.WriteAllText(Path.Combine(storiDir, "notes.txt"), "not a scan");
        // The "_HCD" in the archive's name is what the scan-filter check further down finds as
        // "@HCD".
        var storx = TestData.Storx(Path.Combine(dir, "run_HCD.storx"),
            Directory.GetFiles(storiDir, "*.stori").Select(f => (Path.GetFileName(f), File.ReadAllBytes(f))));
        var raw = TestData.Raw(Path.Combine(dir, "run.raw"), [new TestData.Ion(1500, 60)]);
        var reader = new StoriBytesReader();

        // Each provider is disposed by the inner using before the next one is checked.
        foreach (var provider in new[] { FlatBufferProvider.CreateFromDirectory(new DirectoryInfo(storiDir)), FlatBufferProvider.CreateFromArchive(new FileInfo(storx)) })
        {
            using (provider)
            {
                provider.ConfirmValidData();
                Assert.Equal(2, provider.GetFileCount());
                // The scans are sorted by number, so the order in which the provider returns them
                // does not matter.
                var infos = provider.GetStoriBytes().Select(x => reader.Read(x)).OrderBy(x => x.ScanNumber).ToList();
                Assert.Equal([1, 2], infos.Select(x => x.ScanNumber));
                Assert.Equal([1200, 1800], MzsOf(infos[0]), (a, b) => Math.Abs(a - b) < 0.01);
                Assert.Equal([1500], MzsOf(infos[1]), (a, b) => Math.Abs(a - b) < 0.01);
            }
        }

        // The archive's name tells the fragmentation: one range over all its scans.
        using (var zip = FlatBufferProvider.CreateFromArchive(new FileInfo(storx)))
        {
            var range = Assert.Single(zip.GetScanInfoRanges()!);
            Assert.Equal((1, 2), (range.Start, range.End));
            Assert.Contains("@HCD", range.ScanFilter);
        }

        // As the wizard does: one provider is confirmed when the input is added, a new one is read.
        using (var probe = FlatBufferProvider.CreateFromRawFile(new FileInfo(raw)))
            probe.ConfirmValidData();
        // The probe above is already disposed, so this provider opens the same raw file afresh.
        using (var rawProvider = FlatBufferProvider.CreateFromRawFile(new FileInfo(raw)))
        {
            Assert.Equal(1, rawProvider.GetFileCount());
            // The acquisition time is converted to UTC before its date is compared.
            Assert.Equal(new DateTime(2024, 1, 2), rawProvider.DateAcquired!.Value.ToUniversalTime().Date);
            var scans = Assert.Single(rawProvider.GetScanInfoRanges()!);
            Assert.Equal((1, 1), (scans.Start, scans.End));
            var info = reader.Read(rawProvider.GetStoriBytes().Single());
            Assert.Equal(1, info.ScanNumber);
            Assert.Equal(TestData.SampleRate, info.DigitizationRate, 1e-6);
            // The strongest section is the ion's: its m/z within one FT bin (about 0.2 at m/z 1500).
            var peak = info.Peaks.MaxBy(p => p.SNR)!;
            Assert.Equal(1500, peak.Mz, 0.3);
        }
    }

    [Fact]
    public void Reader_finds_apex_noise_and_applies_the_mz_filter()
    {
        var dir = TestData.TempDirectory();
        var path = Path.Combine(dir, "a.stori");
        // With chunk 16, each ion gets a 16-point section, and height 1000 sets its apex
        // amplitude.
        File.WriteAllBytes(path, TestData.Stori(7, [1200, 1800], height: 1000, chunk: 16));
        var agg = new ThresholdAggregator();

        // This reader has no m/z filter, so both ions are kept and counted as IonCreated.
        var info = new StoriBytesReader(null, agg).ReadFlatBuffer(path);

        Assert.Equal(7, info.ScanNumber);
        Assert.Equal(8192, info.PaddedTransientSize);
        // 8192 points at 0.01 kHz a bin: 81.92 kHz digitisation.
        Assert.Equal(81920, info.DigitizationRate, 0.01);
        var peak = info.Peaks[0];
        Assert.Equal(8, peak.FTSection.ApexIndex);         // the peak sits mid-section
        Assert.Equal(1000, peak.ApexY, 1e-9);
        Assert.Equal(1, peak.NoiseMed, 1e-9);               // median of fifteen 1s and one 1000
        // The absolute deviations from the median 1 are fifteen 0s and one 999, so their median is
        // 0.
        Assert.Equal(0, peak.NoiseMad, 1e-9);
        Assert.Equal(2, agg.GetCount(ThresholdEvent.IonCreated));
        // Ions three bins apart: the first one's apex lies 11 bins into the second one's 16-bin section.
        var closePath = Path.Combine(dir, "b.stori");
        File.WriteAllBytes(closePath, TestData.Stori(8, [1200, 1201], height: 1000, chunk: 16));
        // The second ion's apex sits at index 8 of its own section. The first ion, at lower m/z
        // and so higher frequency, is 3 bins further up, at index 8 + 3 = 11.
        Assert.Equal(11, Assert.Single(new StoriBytesReader().ReadFlatBuffer(closePath).Peaks[1].OtherPeaksInSection).Item1);

        var include = new MzFilter { IsIncludeFilter = true, Ranges = [new Range(1000, 1500)] };
        // This reuses the same aggregator. The MzFilter count of 1 comes from 1800 being rejected,
        // since the unfiltered read above counted nothing under MzFilter.
        var filtered = new StoriBytesReader(include, agg).ReadFlatBuffer(path);
        Assert.Equal(1200, Assert.Single(filtered.Peaks).Mz, 0.01);
        Assert.Equal(1, agg.GetCount(ThresholdEvent.MzFilter));
    }

    [Fact]
    public void Empty_or_missing_sources_are_refused()
    {
        var dir = TestData.TempDirectory();
        using var empty = FlatBufferProvider.CreateFromDirectory(new DirectoryInfo(dir));
        // A source with no scans is accepted when created and only refused by ConfirmValidData; a
        // missing archive instead fails at creation.
        Assert.Throws<StoriBytesProviderException>(empty.ConfirmValidData);
        Assert.Throws<FileNotFoundException>(() => FlatBufferProvider.CreateFromArchive(new FileInfo(Path.Combine(dir, "none.storx"))));
        var emptyZip = TestData.Storx(Path.Combine(dir, "empty.storx"), []);
        using var zip = FlatBufferProvider.CreateFromArchive(new FileInfo(emptyZip));
        Assert.Throws<StoriBytesProviderException>(zip.ConfirmValidData);
        // Assert.Throws requires exactly the base Exception type here.
        Assert.Throws<Exception>(() => new TransientDirectoryProcessor().ValidateTransients(empty, new StoriBytesReader()));
    }

    /// <summary>An embedded CDMS block: 20-byte header, then frequencies, sections and offsets.</summary>
    private sealed class CdmsInfo(byte[] bytes, IList<(double Mz, float Intensity)> centroids) : IStoriBytesInfo, IStoriRawAdditionalData
    {
        public string FileName => "cdms";
        public StoriBytesFormat Format => StoriBytesFormat.StoriRaw;
        public byte[] GetBytes() => bytes;
        public IStoriRawAdditionalData GetRawAdditionalData() => this;
        public int ScanNumber => 3;
        public double? RetentionTime => 1.5;
        public double InjectionTimeSeconds => 0.05;
        public double B => TestData.CalB;
        public double C => 0;
        public IList<(double Mz, float Intensity)> CentroidPeaks => centroids;

        /// <summary>
        /// The header is four values, int chunk, double bin width in kHz, int 4096 and int ion
        /// count, which is 4 + 8 + 4 + 4 = 20 bytes. After it come one float frequency per ion,
        /// then each ion's section and then each ion's start offset.
        /// </summary>
        public static byte[] Block(double[] mzs, int chunk = 8, double deltaKhz = 0.01, bool truncate = false)
        {
            var body = new List<byte>();
            body.AddRange(BitConverter.GetBytes(chunk));
            body.AddRange(BitConverter.GetBytes(deltaKhz));
            body.AddRange(BitConverter.GetBytes(4096));
            body.AddRange(BitConverter.GetBytes(mzs.Length));
            var khz = mzs.Select(m => (float)TestData.Khz(m)).ToArray();
            foreach (var f in khz) body.AddRange(BitConverter.GetBytes(f));
            // Each section holds chunk pairs of floats: the first value is 500 at index chunk / 2
            // and 1 elsewhere, and the second is 0.
            foreach (var _ in mzs)
                for (int j = 0; j < chunk; j++) { body.AddRange(BitConverter.GetBytes(j == chunk / 2 ? 500f : 1f)); body.AddRange(BitConverter.GetBytes(0f)); }
            // Each offset is the ion's bin minus chunk / 2, so the apex falls mid-section. For
            // example, with the default chunk 8, the offset is round(f / 0.01) − 4.
            foreach (var f in khz) body.AddRange(BitConverter.GetBytes((int)Math.Round(f / deltaKhz) - chunk / 2));
            // With truncate, the last byte is dropped, which leaves the final offset incomplete.
            return truncate ? body.Take(body.Count - 1).ToArray() : body.ToArray();
        }
    }

    [Fact]
    public void Embedded_cdms_ions_are_kept_only_where_a_centroid_matches()
    {
        var agg = new ThresholdAggregator();
        var reader = new StoriBytesReader(null, agg);
        // Ions and centroids both run up in m/z: 1200 and 1800 match within 10 ppm and take the centroid's
        // m/z and charge; 1500 has no centroid.
        double[] mzs = [1200, 1500, 1800];
        // The 10 ppm window is about 0.012 at m/z 1200 and 0.018 at 1800, so 1200.003 and 1800.005
        // match, while 1000 and 2000 match no ion.
        var centroids = new List<(double, float)> { (1000, 1f), (1200.003, 9f), (1800.005, 12f), (2000, 1f) };
        var info = reader.Read(new CdmsInfo(CdmsInfo.Block(mzs), centroids));

        Assert.Equal(3, info.ScanNumber);
        Assert.Equal(0.05, info.InjectionTimeInSeconds);
        Assert.Equal([1200.003, 1800.005], info.Peaks.Select(p => (double)p.Mz), (a, b) => Math.Abs(a - b) < 1e-3);
        // Each kept peak's SNR is the intensity of its matched centroid.
        Assert.Equal([9f, 12f], info.Peaks.Select(p => p.SNR));
        // All three ions count as created; only 1500, which has no centroid, counts under
        // RawPeakFilter.
        Assert.Equal(1, agg.GetCount(ThresholdEvent.RawPeakFilter));
        Assert.Equal(3, agg.GetCount(ThresholdEvent.IonCreated));

        var bad = new CdmsInfo(CdmsInfo.Block(mzs, truncate: true), centroids);
        // The truncated block fails the read with exactly the base Exception type.
        Assert.Throws<Exception>(() => reader.Read(bad));
    }

    [Fact]
    public async Task A_raw_file_being_acquired_gives_its_cdms_scans_as_they_are_appended()
    {
        // As the real-time monitor reads it: a raw file marked "acquiring", each scan's CDMS block read in turn,
        // the view refreshed after the last scan, until the instrument has appended scan 2 and ended acquisition.
        var path = Path.Combine(TestData.TempDirectory(), "live.raw");
        // Each scan is written as text lines; its CDMS block, prefixed by an int 2, is
        // Base64-encoded onto the ext line.
        string Scan(int n, double mz) => FormattableString.Invariant($"scan\t{n}\t{n}\tFTMS + p NSI Full ms [1000.0000-3000.0000]\ncalibrator\t0\t0\t0\t{TestData.CalB}\t0\t0\t0\n") +
            FormattableString.Invariant($"c\t{mz}\t9\t1\t0\next\t524288\t{Convert.ToBase64String([.. BitConverter.GetBytes(2), .. CdmsInfo.Block([mz])])}\n");
        // The file starts with the "acquiring" line and only scan 1.
        File.WriteAllText(path, "WRAW\t1\nacquiring\n" + Scan(1, 1200));
        using var reader = new RawFileReader(path);
        var mzs = new List<double>();
        // LastScanNumber is read again on every pass, so scan 2 joins the loop once the refreshed
        // view includes it.
        for (int scan = reader.FirstScanNumber; scan <= reader.LastScanNumber; scan++)
        {
            mzs.Add(Assert.Single(new StoriBytesReader().Read((await reader.Create(scan))!).Peaks).Mz);
            // While acquisition is still marked, the file is rewritten with both scans and no
            // "acquiring" line. The refresh below then ends acquisition, so the loop runs exactly
            // twice.
            if (reader.InAcquisition)
                File.WriteAllText(path, "WRAW\t1\n" + Scan(1, 1200) + Scan(2, 1800));
            reader.RefreshViewOfFile();
        }

        Assert.False(reader.InAcquisition);
        Assert.Equal([1200, 1800], mzs, (a, b) => Math.Abs(a - b) < 0.01);
    }
}
