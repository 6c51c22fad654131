/*
 * Runs InstrumentDataFileReaderUtility over SingleSpectrumFileReader, a reader around one profile
 * and/or centroid spectrum, to check averaging, the total ion and base peak chromatograms, the
 * error for missing centroids and the zero TIC of an empty scan. It also checks how
 * ScanFilterRules writes its text, how ScanFilterEqualityComparer treats compensation voltage, and
 * how scans are filtered by MS level. MeanAverager records how many spectra it received so the
 * averaging call can be checked.
 */
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Xunit;

namespace Welveza.Tests;

public class InstrumentFileTests
{
    /// <summary>Point-by-point mean of spectra on one m/z grid.</summary>
    private class MeanAverager : IProfileAverager
    {
        /// <summary>
        /// Set on every call, so it holds the number of spectra in the last average.
        /// </summary>
        public int Count;

        public IProfileSpectrum Average(IEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default)
        {
            // spectra[0] requires at least one spectrum, and each spectrum must have at least as
            // many points as the first.
            var spectra = scanData.ToList();
            Count = spectra.Count;
            var mz = spectra[0].GetMz();
            // Mean at each index, e.g. the same spectrum twice gives back its own intensities.
            return new ProfileSpectrum(mz, mz.Select((_, i) => spectra.Average(s => s.GetIntensity()[i])).ToArray());
        }

        public async Task<IProfileSpectrum> Average(IAsyncEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default)
        {
            var spectra = new List<IProfileSpectrum>();
            await foreach (var spectrum in scanData)
            {
                spectra.Add(spectrum);
            }

            // The asynchronous stream is collected fully before the synchronous overload averages
            // it.
            return Average(spectra, cancellationToken);
        }
    }

    private static readonly ProfileSpectrum Profile = new(new[] { 600.0, 600.1, 600.2 }, new[] { 1.0, 4.0, 2.0 });
    private static readonly CentroidSpectrum Centroid = new(new[] { 600.1, 700.0 }, new[] { 4.0, 6.0 }, null);

    [Fact]
    public async Task AveragingAndChromatogramsOverASingleSpectrumFile()
    {
        var reader = new SingleSpectrumFileReader(Profile, Centroid, "single.raw");
        var averager = new MeanAverager();

        // Scan 1 listed twice reaches the averager as two spectra, and their mean equals the
        // single profile.
        var average = await InstrumentDataFileReaderUtility.AverageProfile(reader, averager, new[] { 1, 1 });
        Assert.Equal(2, averager.Count);
        Assert.Equal(Profile.GetIntensity(), average.GetIntensity());

        var tic = await InstrumentDataFileReaderUtility.GetTotalIonChromatogram(reader);
        // TIC is the sum of centroid intensities, 4 + 6 = 10; the base peak below is the larger,
        // 6.
        Assert.Equal(new[] { 10.0 }, tic.GetIntensities());
        Assert.Equal(new[] { 1 }, tic.GetScanNumbers());
        var bpc = await InstrumentDataFileReaderUtility.GetBasePeakChromatogram(reader);
        Assert.Equal(new[] { 6.0 }, bpc.GetIntensities());
    }

    [Fact]
    public async Task ChromatogramsNeedCentroidDataAndAnEmptyScanCountsZero()
    {
        // A reader holding only a profile spectrum cannot give chromatograms.
        await Assert.ThrowsAsync<NoCentroidSpectrumException>(() =>
            InstrumentDataFileReaderUtility.GetTotalIonChromatogram(new SingleSpectrumFileReader(Profile, "profile.raw")));

        var empty = new CentroidSpectrum(Array.Empty<double>(), Array.Empty<double>(), null);
        var tic = await InstrumentDataFileReaderUtility.GetTotalIonChromatogram(new SingleSpectrumFileReader(empty, "empty.raw"));
        // An empty scan still yields one chromatogram point, with intensity 0.
        Assert.Equal(new[] { 0.0 }, tic.GetIntensities());
    }

    [Fact]
    public void ScanFilterTextKeepsThePrecursorOrderAndChainsEThcD()
    {
        var filter = new ScanFilterRules(3, precursors: new List<IScanFilterPrecursor>
            { new ScanFilterPrecursor(FragmentationMethod.HCD, 800, 30), new ScanFilterPrecursor(FragmentationMethod.EThcD, 400, 25, 50) });
        // Precursors are written in the order given, m/z with 4 decimals and energies with 2; the
        // EThcD precursor is written as etd at its second energy (50) followed by hcd at its first
        // (25).
        Assert.Equal("ms3 800.0000@hcd30.00 400.0000@etd50.00@hcd25.00", filter.WriteString());
    }

    [Fact]
    public void AScanFilterKeepsTheScansThatPassItAndFailsAMissingCompensationVoltage()
    {
        var comparer = new ScanFilterEqualityComparer();
        var faims = new ScanFilterRules(1, compensationVoltage: -45);
        // Voltages 0.05 apart compare equal, 15 apart do not, and a filter with no voltage never
        // matches one that has it.
        Assert.True(comparer.Equals(faims, new ScanFilterRules(1, compensationVoltage: -45.05)));
        Assert.False(comparer.Equals(faims, new ScanFilterRules(1, compensationVoltage: -60)));
        Assert.False(comparer.Equals(faims, new ScanFilterRules(1)));

        var scans = new List<IScanInfo> { new ScanInfo(1, 0.1) { Level = 1 }, new ScanInfo(2, 0.2) { Level = 2 } };
        // Only the level-1 scan passes an MS1 filter.
        Assert.Equal(new[] { 1 }, new ScanFilterRules(1).FilterScans(scans).Select(s => s.ScanNumber));
    }
}
