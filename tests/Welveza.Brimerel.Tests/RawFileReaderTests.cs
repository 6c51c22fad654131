/*
 * Tests RawFileReader against small raw files written through the RawFiles helper. The tests cover
 * scan headers, precursors, filters, spectra, trailer lookups, chromatograms, averaging, extended
 * data sections, the tune and status logs, instrument-data classification and reader factories.
 * xUnit creates the class once per test and disposes it afterwards, so each test's files are
 * deleted when that test ends. Most expected numbers come from RawFiles.Sample: MS1 scans 1 and 3
 * at intensity scales 1 and 3, with an MS2 scan 2 between them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.RawFileReader;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Xunit;

namespace Welveza.Brimerel.Tests
{
    public class RawFileReaderTests : IDisposable
    {
        /// <summary>
        /// The helper owns every file written here and deletes them all in Dispose.
        /// </summary>
        private readonly RawFiles _files = new RawFiles();

        public void Dispose() => _files.Dispose();

        [Fact]
        public async Task ReadsScanInfosFiltersPrecursorsSpectraAndTrailers()
        {
            using var reader = new RawFileReader(_files.Write(RawFiles.Sample()), averager: null);

            // GetScanInfos yields its items asynchronously, so ToListAsync collects them before
            // the indexing below.
            var infos = await reader.GetScanInfos().ToListAsync();
            Assert.Equal(new[] { 1, 2, 3 }, infos.Select(i => i.ScanNumber));
            var ms1 = infos[0];
            Assert.Equal((1, DetectionType.FTMS, PeakDataType.Profile), (ms1.Level, ms1.DetectionType, ms1.PeakDataType));
            // These values come from the scan's 400–600 range and from its FT Resolution and FAIMS
            // CV trailer entries.
            Assert.Equal((400.0, 600.0, 120000.0, -40.0, "NSI"), (ms1.StartMz, ms1.EndMz, ms1.Resolution, ms1.CompensationVoltage, ms1.IonizationMode));
            Assert.Null(ms1.Precursors);

            // ETD and HCD on one target fold into one EThcD precursor; charge and mono m/z come from the trailer.
            var precursor = Assert.Single(infos[1].Precursors);
            Assert.Equal(("EThcD", 500.0, 2, 499.75), (precursor.FragmentationMethodId, precursor.TargetMz, precursor.Charge, precursor.MonoisotopicMz));
            // The energy 25 and time 10 come from the hcd25.00 and etd10.00 parts of the MS2
            // filter text.
            Assert.Equal((25.0, 10.0), (precursor.CollisionEnergy, precursor.ReactionTime));
            // The trailer's isolation width of 3.0 is split evenly, giving 1.5 below and 1.5 above
            // the target.
            Assert.Equal((1.5, 1.5), (precursor.IsolationWindowLowerOffset, precursor.IsolationWindowUpperOffset));

            // Scans 1 and 3 share one filter, the MS2 has its own.
            var filters = await reader.GetScanFilters();
            // There are two distinct filters, at levels 1 and 2, because scans 1 and 3 share
            // filter text.
            Assert.Equal(new[] { 1, 2 }, filters.Select(f => f.Level).OrderBy(l => l));

            var profile = await reader.GetProfileScanData(3);
            // Scan 3 is the sample profile at scale 3: 50, 100, 50, 10, 20, 10 become 150, 300,
            // 150, 30, 60, 30.
            Assert.Equal(new[] { 150.0, 300, 150, 30, 60, 30 }, profile.GetIntensity());
            var centroid = await reader.GetCentroidScanData(1);
            Assert.Equal(new[] { 500.0, 510.0 }, centroid.GetMz());
            // The noise comes from the first centroid's Noises entry of 2.0.
            Assert.Equal(2.0, centroid.GetFullCentroidData().Noise[0]);
            // Scan 2 has centroids but no profile segments.
            await Assert.ThrowsAsync<NoProfileSpectrumException>(() => reader.GetProfileScanData(2));

            // The key lacks the colon that the trailer label has, yet the lookup still finds the
            // value.
            Assert.Equal(120000.0, await reader.FindInLog<double>(1, "FT Resolution"));
            // Scan 1 has no charge entry, and the lookup returns 0 for it.
            Assert.Equal(0, await reader.FindInLog<int>(1, "Charge State:"));
            // The width comes from scan 2's "MS2 Isolation Width:" trailer entry.
            Assert.Equal(3.0, await reader.GetIsolationWindowWidth(2));
            // An MS2 scan makes the acquisition neither top-down nor bottom-up.
            Assert.Equal(InstrumentDataType.Unknown, reader.DetectInstrumentDataMethod());
        }

        [Fact]
        public async Task ChromatogramsSumTakeTheLargestOrTheMassRange()
        {
            using var reader = new RawFileReader(_files.Write(RawFiles.Sample()));

            var tic = await reader.GetTotalIonChromatogram();
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, tic.GetTimes());
            // The TIC sums centroid intensities, not profile points: scan 1 gives 100 + 20 = 120,
            // scan 2 gives 5 + 7 = 12, scan 3 gives 300 + 60 = 360.
            Assert.Equal(new[] { 120.0, 12.0, 360.0 }, tic.GetIntensities());
            // The base peak is the largest centroid in each scan: 100, 7 and 300.
            Assert.Equal(new[] { 100.0, 7.0, 300.0 }, (await reader.GetBasePeakChromatogram()).GetIntensities());
            var xic = await reader.GetSelectedIonChromatogram(new Range<double>(499, 501));
            // Only the centroids near 500 fall in 499–501. Scan 2's peaks at 300 and 700 miss the
            // range, so its point is 0.
            Assert.Equal(new[] { 100.0, 0.0, 300.0 }, xic.GetIntensities());

            // A filter reaches the file as filter text and keeps only the MS1 scans.
            var ms1Tic = await reader.GetTotalIonChromatogram(new ScanFilterRules(1));
            // The level-1 filter keeps scans 1 and 3 and drops the MS2.
            Assert.Equal(new[] { 1, 3 }, ms1Tic.GetScanNumbers());
        }

        [Fact]
        public async Task AveragesScanRangesAndFilteredScans()
        {
            using var reader = new RawFileReader(_files.Write(RawFiles.Sample()));

            var profile = await reader.AverageProfile(new[] { 1, 3 });
            // Each point is the mean of scans 1 and 3, for example (50 + 150) / 2 = 100 and (100 +
            // 300) / 2 = 200.
            Assert.Equal(new[] { 100.0, 200, 100, 20, 40, 20 }, profile.GetIntensity());

            // 500.000 (100) and 500.001 (300) are 2 ppm apart: one centroid at the weighted mass.
            var centroid = await reader.AverageCentroid(new ScanFilterRules(1));
            // Intensities are means: (100 + 300) / 2 = 200 and (20 + 60) / 2 = 40.
            Assert.Equal(new[] { 200.0, 40.0 }, centroid.GetIntensity());
            // Weighted mass: (500.000 × 100 + 500.001 × 300) / 400 = 500.00075.
            Assert.Equal(500.00075, centroid.GetMz()[0], 6);

            // Retention times 0.9 and 1.2 both map to scan 1 alone.
            Assert.Equal(new[] { 50.0, 100, 50, 10, 20, 10 }, (await reader.AverageProfile(0.9, 1.2)).GetIntensity());
        }

        [Fact]
        public async Task ReadsTransientCdmsAndCalibrationSections()
        {
            var content = RawFiles.Sample();
            var transient = new byte[36];
            BitConverter.GetBytes(123.5f).CopyTo(transient, 20);
            new byte[] { 1, 2, 3, 4 }.CopyTo(transient, 32);
            // Scans[0] is scan 1. With this section, the reader returns only the bytes after the
            // first four, so 9, 8, 7 come back.
            content.Scans[0].ExtendedData.Add(new DataSegment(524288, new byte[] { 2, 0, 0, 0, 9, 8, 7 }));
            // The buffer carries 123.5f at byte 20 and four data bytes at byte 32, and the reader
            // returns them as TransientTimeMs and Data.
            content.Scans[0].ExtendedData.Add(new DataSegment(1024, transient));
            content.Scans[0].MassCalibrators.AddRange(new[] { 0.0, 1, 2, 3, 4, 5, 6 });
            // List index 2 is scan 3 and index 1 is scan 2, so the coefficient counts are seven,
            // four and six for scans 1, 3 and 2.
            content.Scans[2].MassCalibrators.AddRange(new[] { 0.0, 1, 2, 3 });
            content.Scans[1].MassCalibrators.AddRange(new[] { 0.0, 1, 2, 3, 4, 5 });
            using var reader = new RawFileReader(_files.Write(content));

            var data = reader.GetTransientSubsection(1);
            Assert.Equal(123.5f, data.TransientTimeMs);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, data.Data);
            Assert.Equal(new byte[] { 9, 8, 7 }, reader.GetCdmsSubsection(1));
            // Scan 3 has no extended data, so no transient is found and the result is null.
            Assert.Null(reader.GetTransientSubsection(3));

            // Seven coefficients (Orbitrap) give the 4th and 5th, four give the 3rd and 4th, six are unknown.
            Assert.Equal((3.0, 4.0), await reader.GetCalibrationCoeffients(1));
            Assert.Equal((2.0, 3.0), await reader.GetCalibrationCoeffients(3));
            await Assert.ThrowsAsync<TopDownException>(() => reader.GetCalibrationCoeffients(2));
        }

        /// <summary>
        /// With the optimization entry, "High m/z" gives FTICR and "Normal m/z" gives Orbitrap,
        /// whatever the voltages are. Without it, a status voltage of 12.0 against a tune value of
        /// 10.5 gives FTICR, 11.0 gives Orbitrap, and a status value of 0 gives Unknown.
        /// </summary>
        [Theory]
        [InlineData("High m/z", null, null, InjectionModeType.FTICR)]
        [InlineData("Normal m/z", "12.0", "10.5", InjectionModeType.OrbitrapDetector)]
        [InlineData(null, "12.0", "10.5", InjectionModeType.FTICR)]
        [InlineData(null, "11.0", "10.5", InjectionModeType.OrbitrapDetector)]
        [InlineData(null, null, "10.5", InjectionModeType.Unknown)]
        public async Task TuneAndStatusLogDecideTheInjectionMode(string optimization, string statusVoltage, string tuneVoltage, InjectionModeType expected)
        {
            var content = RawFiles.Sample();
            if (optimization != null) content.TuneData.Add(new LogValue("Detector m/z Optimization", optimization));
            // The tune voltage entry is always added, even when its value is null.
            content.TuneData.Add(new LogValue("FT_CE_INJ_S[0][pos]", tuneVoltage));
            // The status record sits at 0.5 min, before scan 3's retention time, which is the scan
            // the mode is asked for.
            var status = new StatusLogRecord { RetentionTime = 0.5 };
            status.Values.Add(new LogValue("CE Inject (Cation) {V}", statusVoltage ?? "0"));
            content.StatusLog.Add(status);
            using var reader = new RawFileReader(_files.Write(content));

            Assert.Equal(expected, await reader.GetTuneInjectionMode(3));
        }

        [Fact]
        public void HighSourceFragmentationMarksTopDownAndNoScansAreRejected()
        {
            // Two MS1 scans. Only scan 2's filter is changed, to carry a source-fragmentation
            // value.
            var content = new RawFileContent();
            content.Scans.Add(RawFiles.Ms1(1, 1.0, 1));
            content.Scans.Add(RawFiles.Ms1(2, 2.0, 1));
            content.Scans[1].Filter = "FTMS + p NSI sid=60.00 Full ms [400.0000-600.0000]";
            using (var reader = new RawFileReader(_files.Write(content)))
            {
                // With sid=60, the file is classed as top-down; with sid=50 below, it is classed
                // as bottom-up.
                Assert.Equal(InstrumentDataType.TopDown, reader.DetectInstrumentDataMethod());
            }

            content.Scans[1].Filter = "FTMS + p NSI sid=50.00 Full ms [400.0000-600.0000]";
            using (var reader = new RawFileReader(_files.Write(content)))
            {
                Assert.Equal(InstrumentDataType.BottomUp, reader.DetectInstrumentDataMethod());
            }

            // A file with no scans fails in the constructor.
            Assert.Throws<TopDownException>(() => new RawFileReader(_files.Write(new RawFileContent())));
        }

        [Fact]
        public async Task FactoriesHandOutReadersOnTheFile()
        {
            var path = _files.Write(RawFiles.Sample());
            // The factory and its reader are disposed before the mock acquisition opens the same
            // file.
            using (var factory = new RawFileReaderFactory(path))
            {
                var reader = (RawFileReader)await factory.GetFileReader();
                Assert.Equal(3, (await reader.GetScanInfos().ToListAsync()).Count);
            }

            // The mock acquisition shows scan 1 first, then scans 2 and 3 appear one by one.
            using var mock = MockRealTimeRawFileReaderFactory.CreateAndStartAcquisition(path, scanFrequencyHz: 5);
            var live = (RawFileReader)await mock.GetFileReader();
            // When acquisition starts, only scan 1 is visible.
            Assert.Equal((1, 1, true), (live.FirstScanNumber, live.LastScanNumber, live.InAcquisition));
            for (int i = 0; i < 500 && live.InAcquisition; i++)
            {
                await Task.Delay(10);
                live.RefreshViewOfFile();
            }
            Assert.Equal(3, live.LastScanNumber);
            Assert.Equal(3, (await live.GetScanInfos().ToListAsync()).Count);
        }
    }
}
