/*
 * Measures how alike two mass spectra are. The first centroid scan of each mzML file is rendered
 * onto a shared grid of 0.2-wide bins spanning the mass window, with each centroid spread as a
 * Gaussian bump. The two grids are then compared by cosine similarity, optionally after scaling
 * each grid by its overall maximum or by its maximum inside a fixed standard range.
 */
using System;
using Welveza.IO.Mzml;
using Welveza.SpectralProcessing;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using Welveza.MassSpectrometry;
using Welveza.Tools;
using System.Linq;

namespace Welveza.I2MS.IgMS
{
    public class IgGCorrelation
    {
        public enum normalizeType { None = 0, Whole_Spectrum = 1, Spiked_Standard = 2 };

        private double _mzWindowLow { get; set; }
        private double _mzWindowHigh { get; set; }
        /// <summary>
        /// Bin width of the grid, in mass units.
        /// </summary>
        private double _sampleRate { get; set; } = .2;
        /// <summary>
        /// Spreading of a centroid stops once its density falls below this fraction of its peak
        /// value.
        /// </summary>
        private double _cutoffpercent { get; set; } = .001;
        /// <summary>
        /// Mass range whose bins supply the maximum for Spiked_Standard normalisation.
        /// </summary>
        private Tuple<double, double> _stdmaxrange { get; set; } = new Tuple<double, double>(24250, 24280);

        public IgGCorrelation(double mzWindowLow, double mzWindowHigh)
        {
            _mzWindowHigh = mzWindowHigh;
            _mzWindowLow = mzWindowLow;
        }

        /// <summary>
        /// Both grids have equal length because both use this instance's window; a norm value
        /// outside the enumeration returns 0.
        /// </summary>
        public async Task<double> CosCorrMzmls(string mzmlFile1, string mzmlFile2, normalizeType norm = 0)
        {
            var array1 = await getGausianFittedArray(mzmlFile1);
            var array2 = await getGausianFittedArray(mzmlFile2);

            switch (norm)
            {
                case (normalizeType.None):
                    {
                        return CosCorr(array1, array2);
                    }
                case (normalizeType.Whole_Spectrum):
                    {
                        var max1 = array1.Max();
                        var max2 = array2.Max();

                        for (int i = 0; i < array2.Length; i++)
                        {
                            array1[i] = array1[i] / max1;
                            array2[i] = array2[i] / max2;
                        }
                        return CosCorr(array1, array2);
                    }
                case (normalizeType.Spiked_Standard):
                    {
                        // Bin i starts at mass _mzWindowLow + i * 0.2, so only bins starting
                        // inside the standard range count; with a window starting at 20000, those
                        // are bins 21250 to 21400.
                        var max1 = array1.Where((x, i) => i * _sampleRate + _mzWindowLow >= _stdmaxrange.Item1 && i * _sampleRate + _mzWindowLow <= _stdmaxrange.Item2).Max();
                        var max2 = array2.Where((x, i) => i * _sampleRate + _mzWindowLow >= _stdmaxrange.Item1 && i * _sampleRate + _mzWindowLow <= _stdmaxrange.Item2).Max();

                        for (int i = 0; i < array2.Length; i++)
                        {
                            array1[i] = array1[i] / max1;
                            array2[i] = array2[i] / max2;
                        }

                        return CosCorr(array1, array2);
                    }
                default:
                    return 0;
            }
        }

        private async Task<double[]> getGausianFittedArray(string mzmlFile)
        {
            Centroider centroider = new Centroider();
            Averager averager = new Averager(trimmingSize: 1);
            var mzmlFileReader = await MzmlFileReader.Create(
                mzmlFile,
                centroider,
                averager,
                calculateIndices: true,
                forceSequentialIndicesFromOne: false
            );
            var scanData = await mzmlFileReader.GetCentroidScanData(scanNumber: 1);
            var masses = scanData.GetMz();
            var intensities = scanData.GetIntensity();

            // The bin count is truncated, so a window from 20000 to 30000 gives 50000 bins; a mass
            // at the top edge is clamped into the last bin below.
            int binAmount = (int)((_mzWindowHigh - _mzWindowLow) / _sampleRate);
            var bins = new double[binAmount];

            for (int i = 0; i < masses.Length; i++)
            {
                if (masses[i] >= _mzWindowLow && masses[i] <= _mzWindowHigh)
                {
                    var mass = masses[i];
                    var intensity = intensities[i];
                    int binIndex = (int)((mass - _mzWindowLow) / _sampleRate);

                    // The density at the centroid itself equals its intensity, since the exponent
                    // is 0 there.
                    var maxBinValue = GaussianDenisity(mass, intensity, mass, .05);

                    int bin = Math.Min(binIndex, binAmount - 1);
                    while (bin >= 0)
                    {
                        // Densities are evaluated at whole multiples of 0.2 from the centroid
                        // mass, not at bin centres. With width 0.05 the relative values are 1,
                        // about 0.45, 0.041 and 0.00075, so under the 0.001 cutoff a centroid
                        // fills its own bin and two on each side.
                        var dist = mass - (binIndex - bin) * _sampleRate;
                        var density = GaussianDenisity(dist, intensity, mass, .05);
                        if (density < _cutoffpercent * maxBinValue)
                            break;
                        // Densities are added, so where neighbouring peaks overlap their
                        // tails sum.
                        bins[bin--] += density;
                    }

                    bin = binIndex + 1;

                    while (bin < binAmount)
                    {
                        var dist = mass + (bin - binIndex) * _sampleRate;
                        var density = GaussianDenisity(dist, intensity, mass, .05);
                        if (density < _cutoffpercent * maxBinValue)
                            break;
                        bins[bin++] += density;
                    }
                }
            }
            return bins;
        }

        /// <summary>
        /// Unnormalised Gaussian that peaks at amplitude; width divides the squared distance
        /// directly, so it is not a standard deviation.
        /// </summary>
        private double GaussianDenisity(double x, double amplitude, double center, double width = .05)
        {
            return amplitude * Math.Exp(-Math.Pow(x - center, 2) / width);
        }

        /// <summary>
        /// Cosine of the angle between the two vectors: 1 for proportional arrays and 0 when no bin
        /// is non-zero in both.
        /// </summary>
        private double CosCorr(double[] A, double[] B)
        {
            if (A.Length != B.Length)
                throw new Exception("Arrays Must Be The Same Length");

            double numerator = 0;
            double asum = 0;
            double bsum = 0;

            for (int i = 0; i < A.Length; i++)
            {
                numerator += A[i] * B[i];
                asum += Math.Pow(A[i], 2);
                bsum += Math.Pow(B[i], 2);
            }

            return numerator / (Math.Sqrt(asum) * Math.Sqrt(bsum));
        }
    }
}
