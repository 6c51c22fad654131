/*
 * Builds a profile spectrum on a fixed, evenly spaced mass grid by adding one normal density per
 * ion. The sample rate, standard deviation and cutoff are read from the nested Parameters class on
 * each call. Create first lays out masses from the lowest to the highest ion mass. It then runs in
 * parallel over ions, adding each positively charged ion's density to nearby cells with atomic
 * adds, because ions share cells.
 */
#nullable enable
using Welveza.I2MS.ChargeAssignment;
using Welveza.MassSpectrometry;
using MathNet.Numerics.Distributions;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using System.Diagnostics.CodeAnalysis;

namespace Welveza.I2MS.SpectrumCreation
{
    public class KdeFixedMassSpectrumCreator
    {
        private Parameters _parameters;

        public KdeFixedMassSpectrumCreator(Parameters parameters)
        {
            _parameters = parameters;
        }

        public IProfileSpectrum Create(ISpectralIon[] singleIons)
        {
            var sampleRate = _parameters.GetParameter<double>(Parameters.SampleRate);
            var stdDev = _parameters.GetParameter<double>(Parameters.StandardDeviation);
            var cutoff = _parameters.GetParameter<double>(Parameters.Cutoff);

            // An empty ion array makes Min throw, as LINQ does for an empty sequence of doubles.
            var minMass = singleIons.Min(m => m.GetMass());
            // The cell count is the mass span divided by the sample rate, truncated, plus one; for
            // masses 1000 to 1002 at rate 0.5 this gives 4 + 1 = 5 cells at 1000, 1000.5, 1001,
            // 1001.5 and 1002.
            var arrayLength = (int) ((singleIons.Max(m => m.GetMass()) - minMass)/sampleRate) + 1;

            double[] mzs = new double[arrayLength];
            double[] intensities = new double[arrayLength];

            System.Threading.Tasks.Parallel.For(0, arrayLength, (i) =>
            {
                var mz = minMass + (i * sampleRate);
                mzs[i] = mz;
            });

            System.Threading.Tasks.Parallel.For(0, singleIons.Length, (i) =>
            {
                // Ions with zero or negative charge add nothing, but their masses still set the
                // grid's ends above.
                if (singleIons[i].Charge > 0)
                {
                    Normal normal = new Normal(singleIons[i].GetMass(), stdDev);
                    // Truncation starts the walk at the cell at or below the ion mass: 1000.7 at
                    // rate 0.5 from 1000 gives 1.4, so cell 1 (1000.5). The left loop covers that
                    // cell and the right loop starts one past it, so no cell is added twice.
                    var startIndex = (int)((singleIons[i].GetMass() - minMass) / sampleRate);

                    var k = startIndex;
                    while (k >= 0)
                    {
                        var val = normal.Density(mzs[k]);
                        // The density is not weighted by intensity, so every ion adds the same
                        // peak shape; the walk stops at the first cell under the cutoff or at the
                        // grid edge.
                        if (val < cutoff) break;
                        Utility.AtomicDoubleAdd(ref intensities[k--], val);
                    }

                    k = startIndex + 1;
                    while (k < mzs.Length)
                    {
                        var val = normal.Density(mzs[k]);
                        if (val < cutoff) break;
                        Utility.AtomicDoubleAdd(ref intensities[k++], val);
                    }
                }
            });

            return new ProfileSpectrum(mzs, intensities);
        }

        public class Parameters : ParametersBase
        {
            public static string SampleRate = "SampleRate";
            public static string StandardDeviation = "StandardDeviation";
            public static string Cutoff = "Cutoff";

            public override void EnsureDefaultValues()
            {
                SetParameter(SampleRate, 0.02, false);
                SetParameter(StandardDeviation, 0.1, false);
                SetParameter(Cutoff, 0.01, false);
            }
        }
    }
}
