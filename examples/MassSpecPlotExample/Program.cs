/*
 * Builds a chromatogram control and an XY plot control and fills both with the same generated
 * two-trace data. It then either shows them stacked in a window or, given "--png DIR", renders
 * each one off-screen into a PNG. FillPlots runs before the branch, so the window and the PNG
 * output both start from filled controls. SavePng receives each control's Draw method as a
 * delegate, so one bitmap-and-count routine serves both controls. The exit code is 1 only when a
 * PNG came out all white.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using BrimerelFisher.CommonCore.MassSpecPlot.Controls;

namespace MassSpecPlotExample
{
    /// <summary>
    /// Hosts the MassSpecPlot controls: a form with a chromatogram and an XY plot. With
    /// "--png DIR" it draws each control into a PNG in DIR instead and checks that the PNG is not
    /// blank.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Size of each PNG; the window is twice this tall so each split panel gets about one PNG's
        /// height.
        /// </summary>
        private const int Width = 800;
        private const int Height = 500;

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for Application.Run and its controls.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            var chromatogram = new ChromatogramPlotControl { Dock = DockStyle.Fill };
            var xy = new XYPlotControl { Dock = DockStyle.Fill };
            FillPlots(chromatogram, xy);

            // Any other argument shape, including "--png" with no folder, falls through to the
            // window.
            if (args.Length == 2 && args[0] == "--png")
            {
                Directory.CreateDirectory(args[1]);
                // Both PNGs are written before the results are combined, so a blank chromatogram
                // does not stop xy.png from being saved.
                bool chromatogramDrawn = SavePng(chromatogram.Draw, Path.Combine(args[1], "chromatogram.png"));
                bool xyDrawn = SavePng(xy.Draw, Path.Combine(args[1], "xy.png"));
                return chromatogramDrawn && xyDrawn ? 0 : 1;
            }

            // Horizontal orientation stacks the panels, so the chromatogram sits above the XY
            // plot.
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(chromatogram);
            split.Panel2.Controls.Add(xy);
            var form = new Form { Text = "MassSpecPlot example", Width = Width, Height = 2 * Height };
            form.Controls.Add(split);
            Application.Run(form);
            return 0;
        }

        /// <summary>
        /// Two chromatograms of Gaussian peaks over 0..10 minutes, and 1 + sine and 1 + cosine as
        /// XY traces.
        /// </summary>
        private static void FillPlots(ChromatogramPlotControl chromatogram, XYPlotControl xy)
        {
            // 201 points at 0.05-minute steps cover t = 0 to 10 inclusive (200 × 0.05 = 10).
            const int points = 201;
            var times = new double[2][];
            var intensities = new double[2][];
            var scans = new int[2][];
            var x = new double[2][];
            var y = new double[2][];
            for (int trace = 0; trace < 2; trace++)
            {
                times[trace] = new double[points];
                intensities[trace] = new double[points];
                scans[trace] = new int[points];
                x[trace] = new double[points];
                y[trace] = new double[points];
                for (int i = 0; i < points; i++)
                {
                    double t = i * 0.05;
                    times[trace][i] = t;
                    scans[trace][i] = i + 1;
                    // Trace 0 has peaks at t = 3 (height 1e6) and t = 7 (4e5). For trace 1 both
                    // centres become t = 6, so its peaks overlap there, summing to about 1.4e6.
                    intensities[trace][i] = 1e6 * Math.Exp(-Math.Pow(t - 3 - 3 * trace, 2) / 0.1)
                        + 4e5 * Math.Exp(-Math.Pow(t - 7 + trace, 2) / 0.05);
                    x[trace][i] = t;
                    // Sine and cosine lie in [-1, 1], so every y value falls between 0 and 2.
                    y[trace][i] = 1 + (trace == 0 ? Math.Sin(t) : Math.Cos(t));
                }
            }

            // The counter is passed by reference, so it must be a variable rather than a literal.
            int counter = 0;
            chromatogram.AddChromatogramTraces(times, intensities, scans, 2, ref counter);
            xy.AddTraces(x, y, 2);
            xy.DataUpdateComplete();
        }

        /// <summary>
        /// Draws into a white bitmap, saves it as PNG and reports how many pixels the plot
        /// changed; false when it changed none.
        /// </summary>
        private static bool SavePng(Action<Rectangle, Graphics> draw, string path)
        {
            using (var bitmap = new Bitmap(Width, Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    // The white fill is the baseline for the count below; any pixel the plot
                    // leaves untouched counts as not drawn.
                    graphics.Clear(Color.White);
                    draw(new Rectangle(0, 0, Width, Height), graphics);
                }

                bitmap.Save(path, ImageFormat.Png);
                int drawn = 0;
                // Pixels are compared as ARGB integers because Color equality also compares names,
                // so a pixel read back from GetPixel would never equal Color.White.
                int white = Color.White.ToArgb();
                // GetPixel is called once per pixel, 800 × 500 = 400,000 calls per PNG.
                for (int row = 0; row < Height; row++)
                {
                    for (int column = 0; column < Width; column++)
                    {
                        if (bitmap.GetPixel(column, row).ToArgb() != white)
                        {
                            drawn++;
                        }
                    }
                }

                Console.WriteLine($"{Path.GetFileName(path)}: {drawn} of {Width * Height} pixels drawn");
                return drawn > 0;
            }
        }
    }
}
