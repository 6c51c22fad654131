/*
 * Checks that simulated transients become single ions through the STORI fit. The tests write a
 * .dat file, convert it to .stori and read it back with ReadDat, then run StoriTransientProcessor
 * with a matrix built from the same Parameters object. A ThresholdAggregator, when one is passed,
 * collects rejected ions and their events, so the tests can check what was dropped as well as what
 * was kept. The later tests check the vectorized and scalar fits against each other, the
 * sliding-regression segment creator, the splitting of multi-ion events, and whole sources
 * (directory, scan filter, preview, raw file) run scan by scan.
 */
using Welveza.I2MS.IO;
using Welveza.I2MS.Simulation;
using Welveza.I2MS.Transients;
using Xunit;

namespace Welveza.I2MS.Tests;

/// <summary>Transients into single ions: the STORI fit, its cutoffs, whole sources and the preview.</summary>
public class TransientProcessingTests
{
    /// <summary>
    /// A constant ion of amplitude A adds A/2 to its FT bin per sample; the slope is reported per second and
    /// scaled to a 2.048 MHz digitiser, so it is A/2 · 2.048e6 = A · 1.024e6 whatever the sample rate.
    /// </summary>
    private static double SlopeOf(double amplitude) => amplitude * 1.024e6;

    /// <summary>
    /// Sets the time-of-death cutoff below the transient length, so ions that live the whole
    /// transient are kept. Callers change further settings on the returned object before they call
    /// BuildMatrix with it, so the matrix sees the final values.
    /// </summary>
    private static StoriTransientProcessor.Parameters Parameters(bool vectorize = true)
    {
        var p = new StoriTransientProcessor.Parameters();
        p.SetParameter(StoriTransientProcessor.Parameters.MinimumTimeOfDeath, 0.1);   // the transients last 0.164 s
        p.SetParameter(StoriTransientProcessor.Parameters.Vectorize, vectorize);
        return p;
    }

    /// <summary>
    /// Names the .stori file flatbuffer_{scan}.stori in the same directory. The source test relies
    /// on this when it builds a provider from that directory and reads scan 2 back by that exact
    /// path.
    /// </summary>
    internal static async Task<TransientInfo> ReadDat(string dir, int scan, params TestData.Ion[] ions)
    {
        var dat = TestData.WriteDat(dir, scan, ions);
        var stori = Path.Combine(dir, $"flatbuffer_{scan}.stori");
        await new RawTransientConverter().ConvertDatToStori(dat, stori);
        return new StoriBytesReader().ReadFlatBuffer(stori);
    }

    [Fact]
    public async Task A_transient_becomes_single_ions_with_slope_birth_and_death()
    {
        // Both ions last the whole transient, so the only difference between them is their
        // amplitude, 40 and 80.
        var info = await ReadDat(TestData.TempDirectory(), 1, new(1200, 40), new(1800, 80));
        var parameters = Parameters();
        var processor = new StoriTransientProcessor(parameters, StoriTransientProcessor.BuildMatrix(parameters));

        // The ions are sorted by m/z before the simulated ion is added, so indexes 0 and 1 are the
        // .dat ions at 1200 and 1800, and index 2 is the simulated one.
        var ions = processor.ProcessTransient(1, info).OrderBy(x => x.Mz).ToList();
        // The simulator's noiseless constant ion (its peak's noise is 0) lives the whole transient too.
        double dt = 1 / TestData.SampleRate;
        var simulated = new TransientSimulator(40).SimulateTransient([new SimulatedIonParameters(new SimulatedIon(1200, TestData.Khz(1200) * 1000, 0, 1, _ => 1, dt))],
            dt, TestData.Length * dt, 64, TestData.CalB, 0, null, new ParallelOptions()).TransientInfo;
        // The simulated ion gets scan 1 so that the ScanNumber check in the loop holds for all
        // three ions.
        simulated.ScanNumber = 1;
        ions.Add(Assert.Single(processor.ProcessTransient(1, simulated)));

        Assert.Equal(3, ions.Count);
        Assert.Equal(1200, ions[0].Mz, 0.05);
        Assert.Equal(1800, ions[1].Mz, 0.05);
        Assert.Equal(SlopeOf(40), ions[0].Slope, SlopeOf(40) * 0.01);
        Assert.Equal(SlopeOf(80), ions[1].Slope, SlopeOf(80) * 0.01);
        Assert.Equal(SlopeOf(40), ions[2].Slope, SlopeOf(40) * 0.01);
        // The tolerance is one step of the transient length divided by 511, so birth and death
        // must fall within one fitted point of 0 and of the full length.
        double length = TestData.Length / TestData.SampleRate, point = length / 511;
        foreach (var ion in ions)
        {
            Assert.True(ion.RSquared > 0.999);
            Assert.Equal(0, ion.TimeOfBirth!.Value, point);
            Assert.Equal(length, ion.TimeOfDeath!.Value, point);
            Assert.Equal(1, ion.ScanNumber);
        }
    }

    [Fact]
    public async Task Late_birth_early_death_and_low_slope_are_rejected_with_their_events()
    {
        // Birth and Death are fractions of the transient, so ion 1500 is born, and ion 2500 dies,
        // at half the length, which is the value half checks below.
        var info = await ReadDat(TestData.TempDirectory(), 1,
            new(1200, 40), new(1500, 80, Birth: 0.5), new(1800, 80), new(2500, 80, Death: 0.5));
        var parameters = Parameters();
        // A birth at half the transient (0.082 s) is far past 0.02 s, so ion 1500 fails this
        // cutoff.
        parameters.SetParameter(StoriTransientProcessor.Parameters.MaximumTimeOfBirth, 0.02);
        // The cutoff sits between the slopes of amplitude 40 and 80: ion 1200 fails it, and the
        // amplitude-80 ions pass it.
        parameters.SetParameter(StoriTransientProcessor.Parameters.SlopeThreshold, SlopeOf(60));
        var agg = new ThresholdAggregator();
        // The aggregator is passed to the processor so that each rejected ion is recorded with its
        // event and fitted times.
        var processor = new StoriTransientProcessor(parameters, StoriTransientProcessor.BuildMatrix(parameters), agg);

        // Ion 2500 dies at 0.082 s, below the 0.1 s minimum set in Parameters, so ion 1800 is the
        // only one left.
        var kept = Assert.Single(processor.ProcessTransient(1, info));

        Assert.Equal(1800, kept.Mz, 0.05);
        RejectedIon RejectedAt(double mz) => agg.RejectedIons.Single(x => Math.Abs(x.Mz - mz) < 0.05);
        double half = TestData.Length / TestData.SampleRate / 2, point = 2 * half / 511;
        Assert.Equal(ThresholdEvent.FailedMinimumTimeOfDeath, RejectedAt(2500).RejectionEvent);
        // The tolerance is two points, because a death found from the fit can land one point on
        // either side of the true half.
        Assert.Equal(half, RejectedAt(2500).TimeOfDeath!.Value, 2 * point);
        Assert.Equal(ThresholdEvent.FailedMaximumTimeOfBirth, RejectedAt(1500).RejectionEvent);
        Assert.Equal(half, RejectedAt(1500).TimeOfBirth!.Value, 2 * point);
        Assert.Equal(ThresholdEvent.FailedMinimumSlope, RejectedAt(1200).RejectionEvent);
    }

    [Fact]
    public async Task Vectorized_and_scalar_fits_agree()
    {
        // Where the processor lacks SSE4.1 both runs take the scalar path.
        var info = await ReadDat(TestData.TempDirectory(), 1, new(1200, 40), new(1800, 80));
        // Builds a new processor and matrix for each mode from the same transient and returns the
        // slopes ordered by m/z, so the two arrays pair up ion by ion.
        double[] Slopes(bool vectorize)
        {
            var p = Parameters(vectorize);
            return new StoriTransientProcessor(p, StoriTransientProcessor.BuildMatrix(p)).ProcessTransient(1, info)
                .OrderBy(x => x.Mz).Select(x => x.Slope).ToArray();
        }

        // The slopes must agree to within a relative 1e-4.
        Assert.Equal(Slopes(false), Slopes(true), (a, b) => Math.Abs(a - b) <= 1e-4 * Math.Abs(a));
    }

    [Fact]
    public async Task Sliding_regression_segments_give_the_same_ions()
    {
        // Ion 2500 dies at half the transient, which gives the segment creator a break to find.
        var info = await ReadDat(TestData.TempDirectory(), 1, new(1200, 40), new(2500, 80, Death: 0.5));
        var parameters = Parameters();
        parameters.SetParameter(StoriTransientProcessor.Parameters.UseSlrSegmentCreator, true);
        // An amplitude-80 ion adds 80/2 × 64 samples = 2560 a STORI point; at its death the rise over the
        // 25-point half window changes by 64000, so the break threshold sits below that.
        parameters.SetParameter(StoriTransientProcessor.Parameters.MaxDeviationSlr, 20000.0);
        var agg = new ThresholdAggregator();

        // The same aggregator records the ion that the death cutoff removes.
        var ion = Assert.Single(new StoriTransientProcessor(parameters, StoriTransientProcessor.BuildMatrix(parameters), agg).ProcessTransient(1, info));

        Assert.Equal(SlopeOf(40), ion.Slope, SlopeOf(40) * 0.01);
        var died = agg.RejectedIons.Single(x => Math.Abs(x.Mz - 2500) < 0.05);
        Assert.Equal(ThresholdEvent.FailedMinimumTimeOfDeath, died.RejectionEvent);
        // The death time here is checked to within 2 ms, not to a fixed number of fitted points.
        Assert.Equal(TestData.Length / TestData.SampleRate / 2, died.TimeOfDeath!.Value, 0.002);
    }

    [Fact]
    public void A_double_ion_event_is_split_into_two_ions_in_place_of_the_original()
    {
        // Eight ions at slope 600000 and one double-ion event at 1200000 share m/z 1000; the ions at m/z 1010
        // close the m/z 1000 peak.
        var slopes = new double[] { 598000, 599000, 600000, 600000, 601000, 602000, 600500, 599500, 1200000 };
        // The nine m/z 1000 ions get ion numbers 1 to 9, so the double-ion event is ion 9. The
        // four m/z 1010 ions get numbers 10 to 13.
        var ions = slopes.Select((s, n) => (ISingleIon)new SingleIon(1, 1, n + 1, 1000, s, 0.999, 0, 1))
            .Concat(Enumerable.Range(10, 4).Select(n => new SingleIon(1, 1, n, 1010, 800000, 0.999, 0, 1))).ToArray();

        // The filter takes the ions as an array of ISingleIon; nothing else is passed in.
        var result = new MultiIonEventFilter(new MultiIonEventFilter.Parameters()).FindAndFixMultiIonEvents(ions, new ParallelOptions());

        // There are 13 ions in and 14 out: the one event is replaced by two ions, not added to.
        Assert.Equal(14, result.Length);
        var split = result.Where(x => x.IsMultiIonProduct).ToList();
        // The two products are the event's own number 9 and the next number after the highest, 13,
        // which gives 14.
        Assert.Equal([9, 14], split.Select(x => x.IonNumber));
        Assert.All(split, x => Assert.Equal(600000, x.Slope, 600000 * 0.01));
        // No ion at m/z 1000 keeps the doubled slope of 1200000, so the original event is gone
        // from the result.
        Assert.All(result.Where(x => x.Mz == 1000), x => Assert.True(x.Slope < 900000));
    }

    [Fact]
    public async Task A_source_is_processed_scan_by_scan_with_the_scan_filter_and_preview()
    {
        var dir = TestData.TempDirectory();
        // Scan 1 holds ions 1200 and 1800, and scan 2 holds ion 1500, so the summary's m/z range
        // comes from scan 1's ions.
        await ReadDat(dir, 1, new(1200, 40), new(1800, 80));
        await ReadDat(dir, 2, new TestData.Ion(1500, 60));
        using var provider = FlatBufferProvider.CreateFromDirectory(new DirectoryInfo(dir));
        var agg = new ThresholdAggregator();
        // The reader and the processor share one aggregator, so the events from reading and from
        // fitting both add to the same counts.
        var reader = new StoriBytesReader(null, agg);
        var parameters = Parameters();
        var processor = new StoriTransientProcessor(parameters, StoriTransientProcessor.BuildMatrix(parameters), agg);
        var directoryProcessor = new TransientDirectoryProcessor(agg);

        var summary = directoryProcessor.ValidateTransients(provider, reader);
        Assert.Equal(2, summary.ScanCount);
        Assert.InRange(summary.MinimumMz, 1195, 1205);
        Assert.InRange(summary.MaximumMz, 1795, 1810);

        // ProcessDirectory is lazy here; ToList runs every scan of the provider through the reader
        // and processor.
        var all = directoryProcessor.ProcessDirectory(provider, reader, processor).ToList();
        Assert.Equal([1200, 1500, 1800], all.Select(x => x.Mz).Order(), (a, b) => Math.Abs(a - b) < 0.05);

        var scanTwoPeaks = reader.ReadFlatBuffer(Path.Combine(dir, "flatbuffer_2.stori")).Peaks.Count;
        // This excludes scans 1.5 to 2.5, which drops scan 2 only.
        var filter = new ScanFilter { IsIncludeFilter = false, Ranges = [new Range(1.5, 2.5)] };
        var filtered = directoryProcessor.ProcessDirectory(provider, reader, processor, scanFilter: filter).ToList();
        Assert.All(filtered, x => Assert.Equal(1, x.ScanNumber));
        // Each peak of the filtered scan counts as one ScanFilter event, so the count equals the
        // number of peaks that scan 2 holds.
        Assert.Equal(scanTwoPeaks, agg.GetCount(ThresholdEvent.ScanFilter));

        var preview = new RollingTransientPreview();
        var events = new List<TransientPreviewEventArgs>();
        preview.TransientReadCompleted += (_, e) => events.Add(e);
        preview.PreviewTransients(provider, reader, 1000, 3000);
        // One event is raised per scan read, so there are two events for the two scans.
        Assert.Equal(2, events.Count);
        // The last event carries the ensemble after both scans have been read.
        var spectrum = events[^1].EnsembleSpectrum;
        var mz = spectrum.GetMz();
        var intensity = spectrum.GetIntensity();
        // The strongest ion (amplitude 80, m/z 1800) tops the ensemble.
        Assert.Equal(1800, mz[Array.IndexOf(intensity, intensity.Max())], 0.5);

        // A raw file's scans are each read with their own calibration.
        using var raw = FlatBufferProvider.CreateFromRawFile(new FileInfo(TestData.Raw(Path.Combine(dir, "run.raw"), [new(1200, 40)], [new(1800, 80)])));
        // The raw provider is checked with ConfirmValidData before its scans are processed.
        raw.ConfirmValidData();
        Assert.Equal([1200, 1800], directoryProcessor.ProcessDirectory(raw, reader, processor).Select(x => x.Mz).Order(), (a, b) => Math.Abs(a - b) < 0.05);
    }
}
