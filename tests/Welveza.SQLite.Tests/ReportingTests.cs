/*
 * Takes the PufDb from PufDbTests through the result-set generator, the empirical FDR calculator
 * and the reporting loader, then checks the report database with SQL queries. The nested Reader
 * serves the same two-scan file from fixed arrays whatever path it is given, so the spectra stored
 * in the report can be compared with those arrays. A second test shows that a per-search minimum
 * of matched fragments removes forward hits while the decoys remain.
 */
using SQLite;
using Welveza.MassSpectrometry;
using Welveza.Reporting;
using Welveza.Reporting.Statistics;
using Welveza.SpectralProcessing;
using Xunit;

namespace Welveza.SQLite.Tests;

public class ReportingTests
{
    /// <summary>An instrument file of two centroid scans: MS1 scan 1 and HCD scan 2.</summary>
    private sealed class Reader(string path) : IInstrumentDataFileReader
    {
        /// <summary>
        /// Index 0 holds scan 1 and index 1 holds scan 2, because GetCentroidScanData subtracts one
        /// from the scan number.
        /// </summary>
        internal static readonly double[][] Mz = { new[] { 400.5, 600.25, 800.125 }, new[] { 227.1, 324.2 } };
        internal static readonly double[][] Intensity = { new[] { 100.0, 300.0, 200.0 }, new[] { 50.0, 70.0 } };

        public int FirstScanNumber => 1;
        public int LastScanNumber => 2;
        public string FilePath => path;

        /// <summary>
        /// The MS level equals the scan number and the retention time is half of it. Scan 2 is
        /// therefore the MS2 scan, with an HCD precursor at 400.5, the first peak of scan 1.
        /// </summary>
        public Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default) =>
            Task.FromResult<IScanInfo>(new ScanInfo(scanNumber, scanNumber * 0.5)
            {
                Level = scanNumber,
                DetectionType = DetectionType.FourierTransform,
                PeakDataType = PeakDataType.Centroid,
                Precursors = scanNumber == 2 ? new List<IScanPrecursor> { new ScanPrecursor("HCD") { TargetMz = 400.5 } } : new List<IScanPrecursor>()
            });

        /// <summary>
        /// No scan has profile data; every request throws NoProfileSpectrumException.
        /// </summary>
        public Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default) =>
            throw new NoProfileSpectrumException(scanNumber);

        /// <summary>
        /// The third array gives each peak the value 60000, one entry per m/z.
        /// </summary>
        public Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default) =>
            Task.FromResult<ICentroidSpectrum>(new CentroidSpectrum(Mz[scanNumber - 1], Intensity[scanNumber - 1], Mz[scanNumber - 1].Select(_ => 60000.0).ToArray()));

        public Task<double> GetIsolationWindowWidth(int scanNumber) => throw new NotSupportedException();
        public Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public void Dispose() { }
    }

    [Fact]
    public async Task PufDbResultSetsGoThroughFdrIntoTheReportWithTheirSpectra()
    {
        using var temp = new TempFiles();
        var (pufdb, raw, _) = PufDbTests.CreatePufDb(temp);
        var report = temp.File("report.tdReport");
        new SQLiteReportingDatabaseAdmin(report).CreateDatabase();

        var generator = new PufDbResultSetGenerator(new DirectoryInfo(Path.GetDirectoryName(pufdb)!), new DirectoryInfo(temp.Folder),
            new ParallelOptions { MaxDegreeOfParallelism = 1 }, minimumFragmentsPerTarget: 1);
        // The accessions come from the FASTP database, with the decoys included.
        Assert.Equal(new[] { "D1", "D2", "D3", "P1", "P2", "P3" }, (await generator.GetAllEntryAccessions()).OrderBy(a => a));
        Assert.True(generator.CanHandleResultFile(pufdb));

        var output = await generator.Generate(null!, null!, report, CancellationToken.None, null!);
        // The data file path returned is the raw file recorded in the PufDb.
        Assert.Equal(new[] { raw }, output.DataFilePaths);
        var resultSet = Assert.Single(output.ResultSets);
        Assert.Equal("search", resultSet.Name);
        // The score for the decoy comparison is -log10 of the P-score.
        Assert.Equal(new[] { 3.0, 8, 10 }, resultSet.ForwardHits.Select(h => Math.Round(h.ScoreForDecoy, 9)).OrderBy(s => s));
        // The decoy P-scores 1e-4, 1e-2 and 1e-1 give 4, 2 and 1.
        Assert.Equal(new[] { 1.0, 2, 4 }, resultSet.DecoyHits.Select(h => Math.Round(h.ScoreForDecoy, 9)).OrderBy(s => s));
        Assert.All(resultSet.ForwardHits, h => Assert.True(h.IsCharacterized)); // C-score 50 >= 40

        // Forwards 10, 8, 3 against decoys 4, 2, 1: q = 0.375, 0.375, 0.5 at every level (see FDR tests), so a 0.4 cutoff keeps two.
        var fdr = new FdrCalculator(new EmpiricalQValueCalculator(), HitAggregateType.Max)
            .CalculateFdr(output, false, 0.4, CancellationToken.None, null!).ToList();
        using (var loader = new SQLiteReportingLoader(report))
        {
            // The reader factory wraps each data file path in a Reader, so every stored spectrum
            // comes from the fixed arrays.
            await loader.LoadFdrResults(fdr, output.DataFilePaths, path => Task.FromResult<IInstrumentDataFileReader>(new Reader(path)),
                null!, new Averager(), new Centroider(), generator);
            loader.Commit();
        }

        using var conn = new SQLiteConnection(report);
        // Worked example at every level: 10 gets (0+1)/(3+1)*3/1 = 0.75, and 8 gets 0.25*3/2 =
        // 0.375. The running minimum lowers 10 to 0.375, while 3 gets 2/4*3/3 = 0.5 and is
        // dropped.
        Assert.Equal(new[] { 8.0, 10 }, conn.QueryScalars<double>("select ScoreForDecoy from Hit order by ScoreForDecoy").Select(s => Math.Round(s, 9)));
        // The cutoff does not filter decoy hits, so all three are stored.
        Assert.Equal(3, conn.ExecuteScalar<int>("select count(*) from DecoyHit"));
        // Only the two kept forward hits have Proteoform global q-values, both 0.375.
        Assert.Equal(new[] { 0.375, 0.375 }, conn.QueryScalars<double>("select GlobalQvalue from GlobalQualitativeConfidence where AggregationLevel = ?", (int)AggregationLevel.Proteoform));
        // Scores are stored in the order of the score types: P-score first, then -log10 P-score.
        Assert.Equal(1e-10, conn.ExecuteScalar<double>(
            "select hs.Value from HitScore hs inner join ScoreType st on st.Id = hs.ScoreTypeId inner join Hit h on h.Id = hs.HitId where st.Keyword = 'cyralix_pScore' and h.ScoreForDecoy > 9"), 15);
        // Every stored matched ion is a b ion.
        Assert.Equal("B", conn.ExecuteScalar<string>("select distinct IonTypeId from MatchingIon"));
        // One global q-value per hit and level: the unique index refuses a second.
        Assert.Throws<SQLiteException>(() => conn.Execute("insert into GlobalQualitativeConfidence (HitId, AggregationLevel, ExternalId, GlobalQvalue) " +
            "select HitId, AggregationLevel, ExternalId, 0 from GlobalQualitativeConfidence limit 1"));

        // Every hit shares precursor scan 1 and fragment scan 2, so two spectra are stored and linked to both hits.
        Assert.Equal(4, conn.ExecuteScalar<int>("select count(*) from HitToSpectrum"));
        // Ordering by level puts the MS1 spectrum from scan 1 first, matching index 0 of the
        // Reader arrays.
        var spectra = conn.QueryScalars<int>("select Id from Spectrum order by Level");
        Assert.Equal(2, spectra.Count);
        var spectrumReader = new SQLiteBinarySpectrumReader(conn);
        for (var i = 0; i < 2; i++)
        {
            var spectrum = spectrumReader.GetBinarySpectrum(spectra[i]).GetSpectrum();
            // m/z values are rounded to 3 decimals and intensities to whole numbers before
            // comparing with the arrays; 800.125 keeps its value at 3 decimals.
            Assert.Equal(Reader.Mz[i], spectrum.GetMz().Select(m => Math.Round(m, 3)));
            Assert.Equal(Reader.Intensity[i], spectrum.GetIntensity().Select(x => Math.Round(x)));
        }
    }

    [Fact]
    public async Task TheMatchedFragmentFilterDropsForwardHitsOnly()
    {
        using var temp = new TempFiles();
        var (pufdb, _, _) = PufDbTests.CreatePufDb(temp);
        var report = temp.File("report.tdReport");
        new SQLiteReportingDatabaseAdmin(report).CreateDatabase();
        var generator = new PufDbResultSetGenerator(new DirectoryInfo(Path.GetDirectoryName(pufdb)!), new DirectoryInfo(temp.Folder),
            new ParallelOptions { MaxDegreeOfParallelism = 1 }, minimumFragmentsPerTarget: 1);

        // Each hit matches one fragment; the search asks for two.
        var resultSet = Assert.Single((await generator.Generate(null!, search => search == "search" ? 2 : 0, report, CancellationToken.None, null!)).ResultSets);
        // Every forward hit matches only b2, fewer than the 2 required, so none is kept; all three
        // decoys remain.
        Assert.Empty(resultSet.ForwardHits);
        Assert.Equal(3, resultSet.DecoyHits.Count);
    }
}
