using System.Numerics;
using Welveza.I2MS.Transients.Segmentation;

namespace Welveza.I2MS.Transients
{
    /// <summary>
    /// One peak's segmented STORI result: the FT peak, its STORI plot and the linear segments fitted to the plot.
    /// </summary>
    public class StoriPeak
    {
        public StoriPeak(FTPeak ftPeak, StoriPlot storiPlot, ContiguousSegments segments)
        {
            FTPeak = ftPeak;
            StoriPlot = storiPlot;
            Segments = segments;
            // The largest magnitude of the plot, the height the segment thresholds scale with.
            StoriMax = storiPlot.Data.Length == 0 ? 0 : storiPlot.Data.Max(x => Complex.Abs(x));
        }

        public FTPeak FTPeak { get; }

        public StoriPlot StoriPlot { get; }

        public ContiguousSegments Segments { get; }

        public double StoriMax { get; }
    }
}
