// Draws a chromatogram and a spectrum with PlotCore and writes them as SVG files
// into the folder given as the first argument (default ./out).
using BrimerelFisher.CommonCore.PlotCore;
using BrimerelFisher.CommonCore.PlotCore.Plotters;
using BrimerelFisher.CommonCore.PlotCore.Renderers;

string folder = args.Length > 0 ? args[0] : "out";
Directory.CreateDirectory(folder);
var metrics = new CrudeTextMetricProvider();

// A chromatogram: two Gaussian peaks at 2.0 and 3.5 minutes on a small baseline.
var times = new List<double>();
var intensities = new List<double>();
for (int i = 0; i <= 300; i++)
{
    double t = i * 0.02;
    times.Add(t);
    intensities.Add(1000 + 50000 * Math.Exp(-Math.Pow((t - 2.0) / 0.08, 2)) + 20000 * Math.Exp(-Math.Pow((t - 3.5) / 0.1, 2)));
}

var chromatogram = new ChromatogramPlotter();
chromatogram.AddChromatogramTrace(0, times, intensities);
string chromatogramFile = Path.Combine(folder, "chromatogram.svg");
File.WriteAllText(chromatogramFile, chromatogram.RenderSvgString(800, 500, metrics));
Console.WriteLine(chromatogramFile);

// A centroid spectrum of a few sticks.
double[] masses = { 195.09, 301.14, 445.12, 524.26, 622.03, 716.47 };
double[] heights = { 20000, 100000, 45000, 80000, 12000, 30000 };
var points = PeaksPointArray.FromArrays(heights, masses);
var scan = new GraphicsScan(1) { LowMass = 150, HighMass = 750, IsCentroid = true };
scan.SetReadings(points, points.Length, 0);
scan.SetSegmentMassRange(150, 750, 0);

var spectrum = new SpectrumPlotter();
spectrum.CreateSpectrum(scan);
string spectrumFile = Path.Combine(folder, "spectrum.svg");
File.WriteAllText(spectrumFile, spectrum.RenderSvgString(800, 500, metrics));
Console.WriteLine(spectrumFile);
