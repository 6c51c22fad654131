/*
 * Round-trips a small in-memory reader through MzmlWriter and MzmlFileReader. ThreeScanReader
 * serves two MS1 profile scans and one MS2 centroid scan, and Convert writes them to mzML with the
 * chosen compression before opening the file again. The tests then check scan metadata, peak data,
 * the written TIC chromatogram, averaging and the index offsets, the precision of Numpress
 * encodings, rebuilding indices for a file without them, the failure on spectra stripped of level
 * terms, and converting a single spectrum. Each test works on its own temporary file and deletes
 * it.
 */
using Welveza.IO.Mzml;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Xunit;

namespace Welveza.IO.Tests;

public class MzmlTests
{
    /// <summary>
    /// Nine m/z values, 400.00 to 400.08; the shape sums to 40, which is the TIC of scan 1, and
    /// scan 3 doubles it to 80.
    /// </summary>
    static readonly double[] Grid = Enumerable.Range(0, 9).Select(i => 400 + i * 0.01).ToArray();
    static readonly double[] Shape = [0, 1, 4, 9, 12, 9, 4, 1, 0];

    // Scans 1 and 3: MS1 profile (the second twice the first); scan 2: HCD MS2 centroid of 450.7.
    sealed class ThreeScanReader : IInstrumentDataFileReader
    {
        public int FirstScanNumber => 1;
        public int LastScanNumber => 3;
        public string FilePath => "run.raw";

        public Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default)
        {
            // Retention time is half the scan number: 0.5, 1.0 and 1.5.
            var info = new ScanInfo(scanNumber, scanNumber * 0.5)
            {
                Level = scanNumber == 2 ? 2 : 1,
                PeakDataType = scanNumber == 2 ? PeakDataType.Centroid : PeakDataType.Profile,
                StartMz = 150,
                EndMz = 2000,
            };
            if (scanNumber == 2)
                info.Precursors = [new ScanPrecursor("HCD") { TargetMz = 450.7, IsolationWindowLowerOffset = 1, IsolationWindowUpperOffset = 1.5 }];
            return Task.FromResult<IScanInfo>(info);
        }

        /// <summary>
        /// Each scan offers one kind of data: profile for scans 1 and 3, centroid for scan 2;
        /// asking for the other kind throws, as asking scan 2 for a profile still does after the
        /// round trip.
        /// </summary>
        public Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default)
            => scanNumber == 2 ? throw new NoProfileSpectrumException(scanNumber)
            : Task.FromResult<IProfileSpectrum>(new ProfileSpectrum(Grid, Shape.Select(x => x * (scanNumber == 3 ? 2 : 1)).ToArray()));

        public Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default)
            => scanNumber == 2 ? Task.FromResult<ICentroidSpectrum>(new CentroidSpectrum([200.1, 300.2], [50, 70], null))
            : throw new NoCentroidSpectrumException(scanNumber);

        public Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default)
            => InstrumentDataFileReaderUtility.GetProfileScanInfo(this, scanNumber, cancellationToken);
        public Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default)
            => InstrumentDataFileReaderUtility.GetCentroidScanInfo(this, scanNumber, cancellationToken);
        /// <summary>
        /// Conversion must not call this, or it would fail; the width checked later is read from
        /// the written offsets.
        /// </summary>
        public Task<double> GetIsolationWindowWidth(int scanNumber) => throw new NotSupportedException();
        public void Dispose() { }
    }

    /// <summary>
    /// Writes the three scans with a TIC chromatogram, then opens the result with a new centroider
    /// and averager; the caller disposes the reader.
    /// </summary>
    static async Task<MzmlFileReader> Convert(string path, mzMLCompressionModes mode)
    {
        await MzmlWriter.ConvertToMzml(new ThreeScanReader(), "run.raw", path, new Centroider(), false, mode, createChromatogram: true);
        return await MzmlFileReader.Create(path, new Centroider(), new Averager());
    }

    [Theory]
    [InlineData("")]
    [InlineData("de-DE")]
    public async Task Reader_written_to_zlib_mzml_reads_back_scans_tic_and_average(string culture)
    {
        // mzML numbers are dot decimals whatever the culture, a comma-decimal one included.
        var previous = System.Globalization.CultureInfo.CurrentCulture;
        // The empty name gives the invariant culture; de-DE formats decimals with a comma, which
        // must not reach the mzML numbers.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(culture);
        // GetTempFileName creates an empty file that the writer overwrites; finally deletes it and
        // restores the culture.
        var path = Path.GetTempFileName();
        try
        {
            using var reader = await Convert(path, mzMLCompressionModes.Zlib);
            Assert.Equal((1, 3), (reader.FirstScanNumber, reader.LastScanNumber));

            var info = await reader.GetScanInfo(2);
            Assert.Equal((2, PeakDataType.Centroid, 1.0), (info.Level, info.PeakDataType, info.RetentionTime));
            var precursor = Assert.Single(info.Precursors);
            Assert.Equal(("HCD", 450.7), (precursor.FragmentationMethodId, precursor.TargetMz));
            Assert.Equal(2.5, await reader.GetIsolationWindowWidth(2));

            Assert.Equal(Grid, (await reader.GetProfileScanData(1)).GetMz());
            Assert.Equal(Shape, (await reader.GetProfileScanData(1)).GetIntensity());
            var centroid = await reader.GetCentroidScanData(2);
            Assert.Equal([50.0, 70.0], centroid.GetIntensity());
            await Assert.ThrowsAsync<NoProfileSpectrumException>(() => reader.GetProfileScanData(2));
            // Scan 4 lies past the last scan.
            await Assert.ThrowsAsync<TopDownException>(() => reader.GetScanInfo(4));

            // The written TIC chromatogram: sums 40, 120 and 80 at 0.5, 1 and 1.5 minutes.
            var tic = await reader.GetTotalIonChromatogram();
            // 40 and 80 are the shape sums of scans 1 and 3; 120 is 50 + 70 from the centroids of
            // scan 2.
            Assert.Equal([40.0, 120.0, 80.0], tic.GetIntensities());
            Assert.Equal([0.5, 1.0, 1.5], tic.GetTimes());

            // Averaging the two MS1 scans gives 1.5 times the shape: the apex 12 becomes 18.
            var average = await reader.AverageProfile(new Range<int>(1, 3), new ScanFilterRules(1));
            Assert.Equal(18, average.GetIntensity().Max(), 1);

            // Each index offset is the byte position of its element in the file, byte-order mark included.
            var text = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(path));
            // The pattern captures the number in each offset element and in indexListOffset;
            // Latin1 maps one byte to one character, so each number indexes text exactly as it
            // indexes the file.
            var offsets = System.Text.RegularExpressions.Regex.Matches(text, @"<(offset idRef=""[^""]*""|indexListOffset)>(\d+)<").Select(m => int.Parse(m.Groups[2].Value));
            // Five offsets: the three spectra, the one chromatogram and the index list itself.
            Assert.Equal(["<spectrum", "<spectrum", "<spectrum", "<chromatogram", "<indexList"], offsets.Select(o => text[o..].Split(' ')[0]));
            // The cv list is declared, and the data processing count is that of the elements written.
            Assert.Contains("<cvList count=\"2\">", text);
            // The count attribute must equal the number of dataProcessing elements present.
            Assert.Equal(System.Text.RegularExpressions.Regex.Matches(text, "<dataProcessing ").Count.ToString(), System.Text.RegularExpressions.Regex.Match(text, "<dataProcessingList count=\"([0-9]+)\"").Groups[1].Value);
        }
        finally { File.Delete(path); System.Globalization.CultureInfo.CurrentCulture = previous; }
    }

    [Theory]
    [InlineData(mzMLCompressionModes.Numpress)]
    [InlineData(mzMLCompressionModes.Zlib_Numpress)]
    public async Task Numpress_mzml_keeps_values_within_its_precision(mzMLCompressionModes mode)
    {
        var path = Path.GetTempFileName();
        try
        {
            using var reader = await Convert(path, mode);
            // Scan 3 carries the doubled shape, so its intensities are compared with 2 × Shape.
            var spectrum = await reader.GetProfileScanData(3);
            // Linear prediction keeps m/z to well under 1e-6; short logged float intensities to
            // about 1e-4 relative.
            Assert.All(spectrum.GetMz().Zip(Grid), p => Assert.Equal(p.Second, p.First, 6));
            // Two decimal places on values up to 24.
            Assert.All(spectrum.GetIntensity().Zip(Shape), p => Assert.Equal(2 * p.Second, p.First, 2));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public async Task Unindexed_mzml_is_indexed_on_request_and_a_spectrum_without_level_fails()
    {
        var path = Path.GetTempFileName();
        try
        {
            (await Convert(path, mzMLCompressionModes.Uncompressed)).Dispose();
            // Past the first megabyte: the spectra sit behind a megabyte of whitespace.
            var text = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(path), "<indexListOffset>[0-9]+</indexListOffset>", "")
                .Replace("<run ", new string(' ', 1 << 20) + "<run ");
            // Without indexListOffset there is no index to find, and the padding moves every
            // spectrum away from the offsets still listed.
            File.WriteAllText(path, text);

            // With index calculation off, such a file cannot be opened.
            await Assert.ThrowsAsync<NoMzmlIndicesException>(() => MzmlFileReader.Create(path, new Centroider(), new Averager(), calculateIndices: false));
            // By default the reader builds the indices itself and finds scan 3 behind the padding.
            using (var reader = await MzmlFileReader.Create(path, new Centroider(), new Averager()))
            {
                var spectrum = await reader.GetProfileScanData(3);
                Assert.Equal(Shape.Select(x => 2 * x), spectrum.GetIntensity());
            }

            // All three accessions are overwritten with MS:0 throughout; opening still works, and
            // only reading a scan's info fails.
            File.WriteAllText(path, text.Replace("MS:1000511", "MS:0").Replace("MS:1000579", "MS:0").Replace("MS:1000580", "MS:0"));
            using var broken = await MzmlFileReader.Create(path, new Centroider(), new Averager());
            await Assert.ThrowsAsync<MissingMzmlElementException>(() => broken.GetScanInfo(1));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public async Task Single_spectrum_converts_to_a_one_scan_mzml()
    {
        var path = Path.GetTempFileName();
        try
        {
            // The one spectrum becomes the only scan, numbered 1.
            await MzmlWriter.ConvertSingleSpectrumToMzml(new CentroidSpectrum([200.1, 300.2], [50, 70], null), null, path, false, mzMLCompressionModes.Uncompressed, null);
            using var reader = await MzmlFileReader.Create(path, new Centroider(), new Averager());
            Assert.Equal((1, 1), (reader.FirstScanNumber, reader.LastScanNumber));
            var centroid = await reader.GetCentroidScanData(1);
            Assert.Equal([200.1, 300.2], centroid.GetMz());

            // xUnit's ThrowsAsync matches the exact type, so a null spectrum must raise Exception
            // itself, not a subclass.
            await Assert.ThrowsAsync<Exception>(() => MzmlWriter.ConvertSingleSpectrumToMzml(null, null, path, false, mzMLCompressionModes.Zlib, null));
        }
        finally { File.Delete(path); }
    }
}
