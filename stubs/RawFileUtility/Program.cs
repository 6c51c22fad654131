// Stands in for the vendor's RawFileUtility console converter (BrimerelFisher.RawFileUtility_console.exe), which the
// Spectrum tab's "Centroid RAW" export runs as: "-X<mzML>" "-R<raw>" -to_raw -nogui. It reads the spectra of the mzML
// with Welveza.IO's reader and writes them with RawFileFormat.Write to the raw file, in the vendor stand-in's own text
// format: one scan a spectrum, with its centroids and a filter made from the spectrum's header.
using System.Globalization;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.RawFileReader;
using Welveza;
using Welveza.IO.Mzml;
using Welveza.SpectralProcessing;

string mzmlPath = args.FirstOrDefault(a => a.StartsWith("-X", StringComparison.Ordinal))?.Substring(2);
string rawPath = args.FirstOrDefault(a => a.StartsWith("-R", StringComparison.Ordinal))?.Substring(2);
if (mzmlPath == null || rawPath == null || !args.Contains("-to_raw"))
{
    Console.Error.WriteLine("usage: BrimerelFisher.RawFileUtility_console \"-X<mzML>\" \"-R<raw>\" -to_raw [-nogui]");
    return 1;
}

var content = new RawFileContent();
using (var reader = await MzmlFileReader.Create(mzmlPath, new Centroider(), null))
{
    // Profile spectra are centroided by the reader; scans are numbered from 1 in the file's order.
    await foreach (var (spectrum, info) in reader.GetCentroidScans())
    {
        int number = content.Scans.Count + 1;
        double[] masses = spectrum.GetMz();
        content.Scans.Add(new RawScan
        {
            ScanNumber = number,
            RetentionTime = info.RetentionTime ?? 0,
            Filter = Filter(info, masses),
            Centroids = new CentroidStream { ScanNumber = number, Masses = masses, Intensities = spectrum.GetIntensity() },
        });
    }
}

RawFileFormat.Write(rawPath, content);
return 0;

// Analyzer, polarity, centroid data, MS order, precursors (mass@activation energy) and the scan windows; without
// windows the range spans the centroids' m/z.
static string Filter(IScanInfo info, double[] masses)
{
    var culture = CultureInfo.InvariantCulture;
    string analyzer = info.DetectionType switch
    {
        DetectionType.FTMS => "FTMS ",
        DetectionType.TOFMS => "TOF ",
        DetectionType.ITMS => "ITMS ",
        DetectionType.ASTMS => "ASTMS ",
        _ => string.Empty,
    };
    string precursors = string.Concat(info.Precursors.Where(p => p.FragmentationMethodId != null)
        .Select(p => string.Format(culture, " {0:F4}@{1}{2:F2}", p.TargetMz, p.FragmentationMethodId.ToLowerInvariant(), p.CollisionEnergy ?? 0)));
    var ranges = info.MzRanges is { Count: > 0 }
        ? info.MzRanges.Select(r => (r.Min, r.Max))
        : [(masses.Length > 0 ? Math.Floor(masses.Min()) : 0, masses.Length > 0 ? Math.Ceiling(masses.Max()) : 0)];
    return string.Format(culture, "{0}{1} c {2}{3} [{4}]", analyzer, info.IsNegativeMode ? "-" : "+",
        info.Level > 1 ? "ms" + info.Level : "ms", precursors,
        string.Join(", ", ranges.Select(r => string.Format(culture, "{0:F4}-{1:F4}", r.Item1, r.Item2))));
}
