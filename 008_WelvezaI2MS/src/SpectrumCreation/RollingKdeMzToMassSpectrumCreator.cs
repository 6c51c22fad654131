/*
 * Builds a mass-domain profile spectrum by adding, for each ion, a kernel centred on the mass
 * implied by its m/z and charge onto a fixed mass grid. Create builds the grid and its intensity
 * buffer once, and they persist between AdjustAndCreate calls. Each call therefore changes running
 * totals: it adds ions at their current charge and subtracts them at their previous charge, moving
 * a reassigned ion without rebuilding everything. Charge groups run in parallel with atomic
 * additions, and noise is recomputed over the whole buffer each call.
 */
using Welveza.I2MS.ChargeAssignment;
using Welveza.I2MS.Kernel;
using Welveza.KernelDensityEstimation.Kernels;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;

namespace Welveza.I2MS.SpectrumCreation
{
    public class RollingKdeMzToMassSpectrumCreator : IRollingSpectrumCreator
    {
        private ParallelOptions _po;
        private INoiseCalculator _noiseCalculator;
        private IKernelFactory _kernelFactory;
        /// <summary>
        /// Kept between calls; every returned spectrum is built on these same two arrays.
        /// </summary>
        private double[] _masses = [];
        private double[] _intensities = [];

        private RollingKdeMzToMassSpectrumCreator(
            IKernelFactory kernelFactory,
            ParallelOptions po,
            INoiseCalculator noiseCalculator = null
            )
        {
            this._kernelFactory = kernelFactory;
            this._po = po;
            this._noiseCalculator = noiseCalculator;
        }

        /// <summary>
        /// Set only through Create's object initializer.
        /// </summary>
        private double SampleRate { get; init; }
        private double Cutoff { get; init; }
        private double MinMass { get; init; }
        private double MaxMass { get; init; }
        private double MinCharge { get; init; }
        private double MaxCharge { get; init; }

        /// <summary>
        /// Grid size is floor((maxMass − minMass)/sampleRate) + 1, e.g. 10000 to 10001 at 0.02
        /// gives 51 points starting at minMass.
        /// </summary>
        public static IRollingSpectrumCreator Create(
            Parameters parameters,
            IKernelFactory kernelFactory,
            double minMass,
            double maxMass,
            int minCharge,
            int maxCharge,
            ParallelOptions po,
            INoiseCalculator noiseCalculator = null
            )
        {
            var sampleRate = parameters.GetParameter<double>(Parameters.SampleRate);
            var creator = new RollingKdeMzToMassSpectrumCreator(
                kernelFactory, po, noiseCalculator)
            {
                SampleRate = sampleRate,
                Cutoff = parameters.GetParameter<double>(Parameters.Cutoff),
                MinMass = minMass,
                MaxMass = maxMass,
                MinCharge = minCharge,
                MaxCharge = maxCharge
            };

            int length = (int)((maxMass - minMass) / sampleRate) + 1;
            var masses = new double[length];
            TaskUtility.RunParallelOrSerialFor(0, length, po, (i =>
            {
                double mass = minMass + (i * sampleRate);
                masses[i] = mass;
            }));
            creator._masses = masses;
            // Starts at zero; only AdjustAndCreate changes it afterwards.
            creator._intensities = new double[length];  

            return creator;
        }

        public IProfileSpectrum AdjustAndCreate(IChargeDeltaIon[] singleIons)
        {
            double sampleRate = this.SampleRate;
            var cutoff = this.Cutoff;
            double minMass = this.MinMass;
            var lower = this.MinCharge;
            var upper = this.MaxCharge;

            // Keys are charges; a negated key collects ions whose earlier contribution at that
            // charge is to be removed.
            var dict = new Dictionary<int, List<ISpectralIon>>();
            foreach (var deltaIon in singleIons)
            {
                // An ion outside the range adds nothing at its new charge but can still be removed
                // at its previous one.
                if (deltaIon.Charge >= lower && deltaIon.Charge <= upper)
                {
                    if (!dict.ContainsKey(deltaIon.Charge))
                    {
                        dict.Add(deltaIon.Charge, [deltaIon]);
                    }
                    else
                    {
                        dict[deltaIon.Charge].Add(deltaIon);
                    }
                }
                // An ion with an in-range previous charge is listed twice: once to add, once under
                // the negated key to subtract.
                if (deltaIon.PreviousCharge != null)
                {
                    if (deltaIon.PreviousCharge.Value < lower)
                    {
                        continue;
                    }
                    if (deltaIon.PreviousCharge.Value > upper)
                    {
                        continue;
                    }
                    var pcharge = -deltaIon.PreviousCharge.Value;
                    if (!dict.ContainsKey(pcharge))
                    {
                        dict.Add(pcharge, [deltaIon]);
                    }
                    else
                    {
                        dict[pcharge].Add(deltaIon);
                    }
                }
            }

            TaskUtility.RunParallelOrSerialForEach(dict, _po, chargeCips =>
            {
                var cips = chargeCips.Value;
                var charge = chargeCips.Key;
                // Removal cancels an earlier addition only if the ion's m/z is unchanged and the
                // factory returns the same kernel for that m/z and charge.
                var multiplier = 1.0f; //Used for subtracting previous charge states
                if (charge < 0)
                {
                    charge = -charge;
                    multiplier = -1;
                }

                // A charge or previous charge of zero falls under key 0, which adds and removes
                // nothing.
                if (charge == 0)
                {
                    return;
                }

                for (int i = 0; i < cips.Count; i++)
                {
                    var kernel = _kernelFactory.CreateKernel(cips[i].Mz, charge);
                    // The proton mass is used as the charge carrier when converting m/z to mass.
                    double mass = ProteomicsUtility.ConvertMzToMass(cips[i].Mz,
                        charge,
                        1.007276466);

                    // Each loop starts at the nearest grid point, so a mass outside
                    // [MinMass, MaxMass] adds only the part of its kernel that lies on the grid.
                    int index = (int)((mass - minMass) / sampleRate);
                    for (int j = Math.Min(index, _masses.Length - 1); j >= 0;)
                    {
                        double mass2 = mass - ((index - j) * sampleRate);
                        double density = kernel.Density(mass2);
                        // Cutoff is an absolute density, and each side stops at its first grid
                        // point under it, so kernels are expected to fall off steadily from the
                        // centre.
                        if (density < cutoff)
                            break;
                        // Different charge groups run in parallel and may hit the same grid
                        // points, so additions are atomic.
                        Utility.AtomicDoubleAdd(ref _intensities[j--], density * multiplier);
                    }
                    for (int j = Math.Max(index + 1, 0); j < _masses.Length;)
                    {
                        double mass2 = mass + ((j - index) * sampleRate);
                        double density = kernel.Density(mass2);
                        if (density < cutoff)
                            break;
                        Utility.AtomicDoubleAdd(ref _intensities[j++], density * multiplier);
                    }
                }
            });

            ISampledNoise noise = null;
            if (_noiseCalculator != null)
            {
                // Noise covers the whole accumulated grid, not only this call's changes.
                noise = _noiseCalculator.CalculateNoise(this._masses, this._intensities);
            }

            return new ProfileSpectrum(this._masses, this._intensities, noise);
        }

        /// <summary>
        /// Keys and defaults for the two tuning values that Create reads.
        /// </summary>
        public class Parameters : ParametersBase
        {
            public static string SampleRate = nameof(SampleRate);
            public static string Cutoff = nameof(Cutoff);

            public override void EnsureDefaultValues()
            {
                // Defaults: a 0.02 mass-unit grid step and an absolute kernel-density cutoff of
                // 0.01.
                this.SetParameter(SampleRate, 0.02, false);
                this.SetParameter(Cutoff, 0.01, false);
            }
        }
    }
}
