using System.Globalization;
using Welveza.I2MS.IO;
using Xunit;

namespace Welveza.I2MS.Tests;

/// <summary>The legacy single-ion text outputs.</summary>
public class ParserTests
{
    [Fact]
    public void Ping_racehorse_and_true_positive_outputs_are_read_with_their_cutoffs()
    {
        var dir = TestData.TempDirectory();
        // Ping layout (9 columns, tabs): scan, ion, seg, mz, freq, slope, r2, tob, tod.
        File.WriteAllLines(Path.Combine(dir, "Extracted_Stori1.csv"),
        [
            "scan\tion\tseg\tmz\tfreq\tslope\tr2\ttob\ttod",
            "1\t1\t2\t1200.5\t73000\t500000\t0.999\t0.1\t1.5",
            "1\t2\t1\t1300.5\t70000\t500000\t0.90\t0.1\t1.5",     // r² too low
            "1\t3\t1\t1400.5\t69000\t500000\t0.999\t1.2\t1.5",    // lives 0.3 s only
            "1\t4\t1\t1500.5\t68000\t100\t0.999\t0.1\t1.5",       // slope too low
        ]);
        // Racehorse layout (26 columns, commas) with the frequency-correction m/z window in columns 17 and 18.
        var row = Enumerable.Repeat("0", 26).ToArray();
        (row[0], row[1], row[3], row[10], row[11], row[12], row[13], row[14], row[17], row[18]) = ("2", "7", "1800.25", "3", "900000", "0.998", "0", "1", "1800.20", "1800.30");
        File.WriteAllLines(Path.Combine(dir, "Extracted_Stori2.csv"), [string.Join(",", Enumerable.Range(0, 26).Select(i => $"c{i}")), string.Join(",", row)]);
        File.WriteAllText(Path.Combine(dir, "other.csv"), "not read");

        // Read where the decimal mark is a comma: the files' dot-decimal values still parse as such.
        var ions = InCommaCulture(() => new PingOutputParser().ParseDirectory(new DirectoryInfo(dir), 0.99, 0.5, 1000).OrderBy(x => x.ScanNumber).ToList());

        Assert.Equal(2, ions.Count);
        Assert.Equal((1, 1, 1200.5, 500000.0, 0.1, 1.5), (ions[0].ScanNumber, ions[0].IonNumber, ions[0].Mz, ions[0].Slope, ions[0].TimeOfBirth!.Value, ions[0].TimeOfDeath!.Value));
        Assert.Null(ions[0].FrequencyCorrectionMzDistance);
        Assert.Equal((2, 7, 1800.25, 900000.0), (ions[1].ScanNumber, ions[1].IonNumber, ions[1].Mz, ions[1].Slope));
        Assert.Equal(0.10, ions[1].FrequencyCorrectionMzDistance!.Value, 1e-9);

        var tpDir = Directory.CreateDirectory(Path.Combine(dir, "tp")).FullName;
        File.WriteAllLines(Path.Combine(tpDir, "tp.tsv"),
        [
            "scan\tmz\tfreq\tslope\tr2\ttod",
            "5\t1200.5\t73000\t500000\t0.999\t1.5",
            "6\t1300.5\t70000\t500000\t0.99\t1.5",     // r² equal to the cutoff: the cutoffs are strict
        ]);
        var tp = Assert.Single(InCommaCulture(() => new TruePositive527Parser().ParseDirectory(new DirectoryInfo(tpDir), 0.99, 0.5, 1000).ToList()));
        Assert.Equal((5, 1200.5, 73000.0, 0.0, 1.5), (tp.ScanNumber, tp.Mz, tp.Frequency, tp.TimeOfBirth!.Value, tp.TimeOfDeath!.Value));
    }

    private static T InCommaCulture<T>(Func<T> read)
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { return read(); }
        finally { CultureInfo.CurrentCulture = culture; }
    }
}
