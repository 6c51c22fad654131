/*
 * Turns charge-assigned ions into spectra by counting ion masses in logarithmically spaced bins of
 * fixed parts-per-million width, starting at mass 1000. Each occupied bin becomes one centroid
 * whose intensity is its ion count. CreateCentroidSpec returns these directly. CreateProfileSpec
 * spreads each centroid as a Gaussian of width 0.1 over a 0.05 grid, summing overlaps from
 * parallel workers with atomic adds, and attaches noise when a calculator is given.
 */
using MathNet.Numerics.Distributions;
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.Kernel;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;

namespace Welveza.I2MS.SpectrumCreation
{
    public class PPMMassSpectrumCreator
    {
        private ParallelOptions _po;
        private INoiseCalculator _noiseCalculator;

        public PPMMassSpectrumCreator(ParallelOptions po, INoiseCalculator noiseCalculator)
        {
            this._po = po;
            this._noiseCalculator = noiseCalculator;
        }

        public CentroidSpectrum CreateCentroidSpec(IEnumerable<ISpectralIon> source, double PPM = 5)
        { 
            var mzIn = CreateMzIntensityData(source, PPM);
            var mz = mzIn.GetMz();
            var intData = mzIn.GetIntensity();
            // Resolutions are all zero and no noise is attached.
            var res = new double[mz.Length];

            return new CentroidSpectrum(mz, intData, res, (ISampledNoise)null);
        }

        public ProfileSpectrum CreateProfileSpec(IEnumerable<ISpectralIon> source, double PPM = 5)
        {
            var mzIn = CreateMzIntensityData(source, PPM);
            var mzData = mzIn.GetMz();
            var intData = mzIn.GetIntensity();

            // Bins are emitted in index order, so the first and last centroids are the lowest and
            // highest masses.
            double minMass = mzData[0];
            double maxMass = mzData[^1];

            double sampleRate = 0.05;
            // 0.05 mass-unit grid; the final partial step is truncated, and one extra point keeps
            // the top peak on the grid.
            int length = (int)(((maxMass - minMass) / sampleRate)) + 1;
            double[] intensities = new double[length];
            double[] masses = new double[length];

            //Compute masses
            Parallel.For(0, length, _po, i =>
            {
                double mass = minMass + (i * sampleRate);
                masses[i] = mass;
            });

            //Gaussian
            Parallel.For(0, mzData.Length, _po, i =>
            {
                // Each curve's area equals the ion count; at its centre the density is about 3.99
                // times the count.
                var stdDev = new Normal(mzData[i], 0.1);
                int index = (int)((mzData[i] - minMass) / sampleRate);
                // Spreading stops below 1% of peak height, about 0.3 mass units or six grid steps
                // per side.
                var cutoff = stdDev.Density(mzData[i]) * intData[i] * 0.01;

                //Left
                for (int j = index; j >= 0 && j < masses.Length;)
                {
                    // Offsets are whole steps from the exact centroid mass, so samples sit off the
                    // grid by the centroid's fractional position.
                    double mass = mzData[i] - ((index - j) * sampleRate);
                    var density = stdDev.Density(mass) * intData[i];
                    if (density < cutoff)
                        break;
                    // Neighbouring peaks handled in parallel write the same grid points, so each
                    // addition is atomic.
                    Utility.AtomicDoubleAdd(ref intensities[j--], density);
                }

                //Right
                for (int j = index + 1; j < masses.Length && j >= 0;)
                {
                    double mass = mzData[i] + ((j - index) * sampleRate);
                    var density = stdDev.Density(mass) * intData[i];
                    if (density < cutoff)
                        break;
                    Utility.AtomicDoubleAdd(ref intensities[j++], density);
                }
            });

            //Compute noise
            ISampledNoise noise = null;
            if (_noiseCalculator != null)
            {
                noise = _noiseCalculator.CalculateNoise(masses, intensities);
            }

            return new ProfileSpectrum(masses, intensities, noise);
        }

        private MzIntensityData CreateMzIntensityData(IEnumerable<ISpectralIon> source, double PPM)
        {
            // Bin width in log-mass: 5 ppm gives 5e-6.
            double uL = PPM * 0.000001;
            double lL = 1000;
            // An empty source throws, as Max does on an empty sequence; the 5000 headroom keeps
            // the heaviest ion's bin inside the array.
            double maxMass = source.Max(o => ChargeAssignmentUtility.GetMass(o) + 5000);

            // Example at 5 ppm: a top mass of 10000 gives (ln 15000 − ln 1000)/5e-6 ≈ 541,610
            // bins.
            int numBins = (int)((Math.Log(maxMass) - Math.Log(lL)) / uL);
            int[] masses = new int[numBins];

            foreach (var ion in source)
            {
                // Every ion must be an IChargeAssignedIon, and binning assumes masses of at least
                // 1000.
                int tempV = (int)((Math.Log(ChargeAssignmentUtility.GetMass((IChargeAssignedIon)ion)) - Math.Log(lL)) / uL);
                if (tempV == maxMass)
                    tempV--;
                masses[tempV]++;
            }

            var secMass = new List<double>(masses.Length);
            var secInt = new List<double>(masses.Length);
            for (int i = 0; i < masses.Length; i++)
            {
                if (masses[i] > 0)
                {
                    // Each centroid sits at its bin's lower edge.
                    secMass.Add(Math.Exp(Math.Log(lL) + (uL * i)));
                    secInt.Add(masses[i]);
                }
            }

            return new MzIntensityData(secMass.ToArray(), secInt.ToArray());
        }
    }
}
