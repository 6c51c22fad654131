/*
 * Scores how alike two spectra are inside one window, using cosine similarity. The file overload
 * turns each input into a centroid spectrum: it reads scan 1 of an mzML file, or builds a
 * kernel-density profile from the charged ions of a .dmt or .i2ms database and centroids that
 * profile. The spectrum overload then paints each centroid as a Gaussian onto a grid with 0.2
 * spacing across the window, and compares the two grids. The window bounds serve as mass limits
 * when ions are selected and as m/z limits when the grid is filled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.Kernel;
using Welveza.I2MS.SpectrumCreation;
using Welveza.IO.Mzml;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.I2MS.IgMS
{

    public class SpectralCorrelation
    {
        private double _mzWindowLow;
        private double _mzWindowHigh;
        /// <summary>
        /// Grid spacing, and the fraction of a peak's central height below which its tails stop
        /// being added.
        /// </summary>
        private double _sampleRate = 0.2;
        private double _cutoffPercent = 0.001;

        public SpectralCorrelation(double massWindowLow, double massWindowHigh)
        {
            this._mzWindowHigh = massWindowHigh;
            this._mzWindowLow = massWindowLow;
        }

        public async Task<double> Correlate(string fileA, string fileB, bool normalize, ICentroider centroider, IAverager averager)
        {
            
            ICentroidSpectrum specA = await GetCentroidSpectrum(fileA, centroider, averager);
            ICentroidSpectrum specB = await GetCentroidSpectrum(fileB, centroider, averager);
            return this.Correlate(specA, specB, normalize);
        }

        /// <summary>
        /// Extensions are compared without regard to case. Anything other than .mzml, .dmt or .i2ms
        /// throws NotSupportedException.
        /// </summary>
        private async Task<ICentroidSpectrum> GetCentroidSpectrum(string filePath, ICentroider centroider, IAverager averager)
        {
            if (Path.GetExtension(filePath).ToLower() == ".mzml")
            {
                MzmlFileReader reader = await MzmlFileReader.Create(filePath, centroider, averager, true);
                return await reader.GetCentroidScanData(1);
            }
            if (Path.GetExtension(filePath).ToLower() == ".dmt" || Path.GetExtension(filePath).ToLower() == ".i2ms")
            {
                var parameters = new KdeMassSpectrumCreator.Parameters();
                double ionFunnelUpperMzResolution = 140000;
                double defaultMz = 200;
                // Leaves one processor free but keeps at least one worker: 8 processors give 7,
                // and 1 gives 1.
                var parallelOptions = new ParallelOptions
                {
                    MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1)
                };
                INoiseCalculator noiseCalculator = null;

                var gaussianFactory = new NormalDistributionFactory(new ResolutionBandwidthCalculator(ionFunnelUpperMzResolution, defaultMz));
                var binnerFactory = new BinnerFactory((minMass, maxMass, cutOffSigma) => new KernelDensityEstimation.Binner.FixedSampleRateBinner(0.01, minMass, maxMass, cutOffSigma));

                var creator = new KdeMassSpectrumCreator(parameters, gaussianFactory, binnerFactory, parallelOptions, noiseCalculator);

                var profile = creator.Create((await GetIonsInRange(filePath, _mzWindowLow, _mzWindowHigh)).ToArray());
                return  centroider.CalculateCentroidData(profile, null);
                
            }
            else
            {
                throw new NotSupportedException(Path.GetExtension(filePath).ToLower() + " files are not supported.");
            }
        }

        /// <summary>
        /// Reads every ion with a positive charge, and closes the connection before returning.
        /// </summary>
        private IChargeAssignedIon[] GetIons(string file)
        {
            IChargeAssignedIon[] ions;
            using (var conn = new SQLite.SQLiteConnection(file))
            {
                ions = conn.Query<I2msIon>("Select * From Ion Where Charge > 0").ToArray();
            }
            return ions;
        }
        /// <summary>
        /// Runs pending migrations and finds the lowest and highest nonzero charge. For each charge
        /// in that range it converts the mass bounds to m/z using the proton mass, then collects
        /// the ions inside that m/z range. Only Mz and Charge are selected, so every other field of
        /// the returned ions keeps its default.
        /// </summary>
        public async Task<IChargeAssignedIon[]> GetIonsInRange(string file, double minMass, double maxMass)
        {
            (new SQLiteI2msDatabaseAdmin(file)).UpdateIfNeeded();
            using var conn = new SQLite.SQLiteConnection(file);
            metaData data  = conn.Query<metaData>("Select Max(Charge) as maxCharge, min(Charge) as minCharge, max(Mz) as maxMz, min(Mz) as minMz from Ion where Charge != 0").FirstOrDefault();
            if (data == null)
            {
                throw new Exception("No metadata found");
            }
            IList<IChargeAssignedIon> ions = new List<IChargeAssignedIon>();

            // The per-charge queries run on a worker thread, and each query opens its own
            // connection.
            await Task.Run(() =>
            {
                for (int i = data.minCharge; i <= data.maxCharge; i++)
                {
                    double massToMzLow = ProteomicsUtility.ConvertMassToMz(minMass, i, 1.007276466);
                    double massToMzHigh = ProteomicsUtility.ConvertMassToMz(maxMass, i, 1.007276466);

                    using (var conn2 = new SQLite.SQLiteConnection(file))
                    {
                        var newIons = conn2.Query<I2msIon>("Select Mz, Charge from Ion Where Charge = ? and Mz >= ? and Mz <= ?", i, massToMzLow, massToMzHigh);
                        ions.AddRange(newIons);
                    }
                }
            });
            return ions.ToArray();
        }

        /// <summary>
        /// Both grids share the same window and spacing, so their lengths are equal. When normalize
        /// is set, each grid is first divided by its own maximum.
        /// </summary>
        public double Correlate(ICentroidSpectrum spectrumA, ICentroidSpectrum spectrumB, bool normalize)
        {
            double[] a = this.getGausianFittedArray(spectrumA);
            
            double[] b = this.getGausianFittedArray(spectrumB);
            if (normalize)
            {
                double normA = a.Max();
                double normB = b.Max();
                
                for(int i = 0; i < b.Length; i++)
                {
                    a[i] = a[i] / normA;
                    b[i] = b[i] / normB;
                }
                
            }

            var corr = this.CosCorr(a, b);
           
            
            return corr;
        }

        /// <summary>
        /// Length is the window width divided by the spacing, truncated, so a 1000 to 2000 window
        /// gives 5000 points. A centroid at 1000.5 lands on index 2. Each 0.2 step away scales the
        /// peak by exp(-0.8), about 0.45, then exp(-3.2), about 0.04, then exp(-7.2), about 0.0007,
        /// which falls under the 0.001 cutoff. A peak therefore reaches two points on each side of
        /// its centre. Points are measured from the true centroid, not from grid positions.
        /// </summary>
        private double[] getGausianFittedArray(ICentroidSpectrum centroidSpec)
        {
            double[] mzVals = centroidSpec.GetMz();
            var intensity = centroidSpec.GetIntensity();

            int arrayLength = (int)((_mzWindowHigh - _mzWindowLow) / _sampleRate);

            var specArray = new double[arrayLength];


            for (int i = 0; i < mzVals.Length; i++)
            {
                if (mzVals[i] >= _mzWindowLow && mzVals[i] <= _mzWindowHigh) //If the value is within the range, add it to the array
                {
                    double center = mzVals[i];
                    double amp = intensity[i];
                    int centerIndex = (int)((center - _mzWindowLow) / _sampleRate);

                    // The exponent is zero at the centre, so this equals amp, and the cutoff
                    // becomes 0.001 times the centroid's intensity.
                    var centerIntensity = GaussianDenisity(center, amp, center);
                    //Add from the center to the left
                    for (int j = centerIndex; j >= 0; j--)
                    {
                        double mz = center - (centerIndex - j) * _sampleRate;
                        double newIntensity = GaussianDenisity(mz, amp, center);
                        if (newIntensity < _cutoffPercent * centerIntensity)
                        {
                            break;
                        }
                        else
                        {
                            // Overlapping peaks add, so their tails sum at each shared point.
                            specArray[j] += newIntensity;
                        }
                    }
                    //Add from the center to the right
                    for (int j = centerIndex + 1; j < arrayLength; j++)
                    {
                        double mz = center + (j - centerIndex) * _sampleRate;
                        double newIntensity = GaussianDenisity(mz, amp, center);
                        if (newIntensity < _cutoffPercent * centerIntensity)
                        {
                            break;
                        }
                        else
                        {
                            specArray[j] += newIntensity;
                        }
                    }

                }
            }

            return specArray;
        }

        /// <summary>
        /// Unnormalized Gaussian: equal to amplitude at the centre, and scaled by exp(-d²/width) at
        /// distance d. The width 0.05 divides the squared distance directly.
        /// </summary>
        private double GaussianDenisity(double x, double amplitude, double center, double width = 0.05)
        {
            return amplitude * Math.Exp(-(Math.Pow((x - center), 2)) / width);
        }


        /// <summary>
        /// Divides the dot product by the product of the two vector lengths. The result lies
        /// between 0 and 1 for nonnegative data. An all-zero array gives 0 over 0, which is NaN.
        /// </summary>
        private double CosCorr(double[] A, double[] B)
        {
            if (A.Length != B.Length)
            {
                throw new Exception("Arrays Must Be The Same Length");
            }
            double dotproduct = 0;
            double magA = 0;
            double magB = 0;

            for (int i = 0; i < A.Length; i++)
            {
                dotproduct += A[i] * B[i];
                magA += Math.Pow((A[i]), 2);
                magB += Math.Pow((B[i]), 2);
            }
            return dotproduct / (Math.Sqrt(magA) * Math.Sqrt(magB));
        }


        /// <summary>
        /// Row shape for the charge and m/z range query; only minCharge and maxCharge are read.
        /// </summary>
        internal class metaData
        {
            public int maxCharge { get; set; }
            public int minCharge { get; set; }
            public double minMz { get; set; }
            public double maxMz { get; set; }
        }
    }
}
