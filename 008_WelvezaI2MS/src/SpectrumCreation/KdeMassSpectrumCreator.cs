/*
 * Turns ions into a profile spectrum by kernel density estimation. A kernel factory makes one
 * kernel per ion, a shared binner sums the kernels (weighted by intensity or by one) over a range,
 * and an optional noise calculator attaches sampled noise. The Create overloads work on mass,
 * grouping ions by charge and skipping charge zero, while CreateMz works per ion on m/z. When
 * bounds are not given, both widen the extreme ions' kernels by a cutoff sigma read once in the
 * constructor. The static CreateChargeSeparated instead builds one fixed-grid spectrum per charge
 * without a binner.
 */
#nullable enable
using Welveza.I2MS.Kernel;
using Welveza.I2MS.SpectralProcessing;
using Welveza.I2MS.ChargeAssignment;
using Welveza.KernelDensityEstimation.Binner;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using System.Diagnostics.CodeAnalysis;
using System;

namespace Welveza.I2MS.SpectrumCreation
{
    public class KdeMassSpectrumCreator
    {
        private readonly ParallelOptions _po;
        private readonly Parameters _parameters;
        private readonly INoiseCalculator? _noiseCalculator;
        private readonly IBinnerFactory _binnerFactory;

        private readonly double _cutOffSigma;
        private readonly IKernelFactory _kernelFactory;

        public KdeMassSpectrumCreator(
            Parameters parameters,
            IKernelFactory kernelFactory,
            IBinnerFactory binnerFactory,
            ParallelOptions po,
            INoiseCalculator? noiseCalculator = null)
        {
            _parameters = parameters;
            _kernelFactory = kernelFactory;
            _po = po;
            _noiseCalculator = noiseCalculator;
            _binnerFactory = binnerFactory;

            // Read once here, so later changes to the parameters object do not affect this
            // instance's bounds or binners.
            _cutOffSigma = _parameters.GetParameter<double>(Parameters.CutoffSigma);
        }

        public IProfileSpectrum Create(ISpectralIon[] singleIons) => Create((ReadOnlyMemory<ISpectralIon>)singleIons);

        public IProfileSpectrum Create<T>(ReadOnlyMemory<T> singleIons) where T : ISpectralIon
        {
            if (singleIons.IsEmpty)
            {
                throw new SpectrumCreationException("No ions in array");
            }

            // The lowest ion is picked by mass, but its kernel is built from that ion's m/z and
            // charge; the kernel's lower bound at the cutoff sigma becomes the start of the range,
            // so the left tail of the lowest peak is kept.
            var lowestMass = singleIons.Span.FirstWithMin(m => m.GetMass());
            var kernelLowest = _kernelFactory.CreateKernel(lowestMass.Mz, lowestMass.Charge);

            var lowerbound = kernelLowest.GetLowerBound(_cutOffSigma);
            var upperbound = GetUpperBound(singleIons);

            return Create(singleIons, lowerbound, upperbound);
        }

        public IProfileSpectrum Create(ISpectralIon[] singleIons, double minMass)
            => Create((ReadOnlyMemory<ISpectralIon>)singleIons, minMass);

        public IProfileSpectrum Create<T>(ReadOnlyMemory<T> singleIons, double minMass) where T : ISpectralIon
        {
            // Only the upper end is derived here, and the caller's minimum is used as given.
            var upperbound = GetUpperBound(singleIons);

            return Create(singleIons, minMass, upperbound);
        }

        private double GetUpperBound<T>(ReadOnlyMemory<T> singleIons) where T : ISpectralIon
        {
            var highestMass = singleIons.Span.FirstWithMax(m => m.GetMass());

            var kernelHighest = _kernelFactory.CreateKernel(highestMass.Mz, highestMass.Charge);
            var upperbound = kernelHighest.GetUpperBound(_cutOffSigma);
            return upperbound;
        }

        public IProfileSpectrum Create(ISpectralIon[] singleIons, double minMass, double maxMass, bool applyIntensity = true)
            => Create((ReadOnlyMemory<ISpectralIon>)singleIons, minMass, maxMass, applyIntensity);

        public IProfileSpectrum Create<T>(
            ReadOnlyMemory<T> singleIons,
            double minMass,
            double maxMass,
            bool applyIntensity = true) where T : ISpectralIon
        {
            // One binner spans the whole range and is shared by every charge group below, which
            // call BinKernel on it in parallel.
            var binner = _binnerFactory.Create(minMass, maxMass, this._cutOffSigma);
            // Grouping lets each parallel task pass one charge to the kernel factory and skip
            // charge-zero ions as a block.
            var chargeGrouped = GroupIonsByCharge(singleIons.Span);

            // This holds a running sum, not a mean. It grows only when applyIntensity is set,
            // through atomic adds because groups run concurrently, and is turned into a mean
            // lazily in the noise step.
            double averageIntensity = 0;

            System.Threading.Tasks.Parallel.ForEach(chargeGrouped, _po, (chargeCips) =>
            {               
                var ions = chargeCips.Value;
                var charge = chargeCips.Key;

                if (charge != 0)
                {
                    for (int k = 0; k < ions.Count; k++)
                    {
                            var kernel = _kernelFactory.CreateKernel(ions[k].Mz, charge);

                            // With applyIntensity, each kernel is weighted by the ion's
                            // MassIntensity; otherwise every ion counts as one, so the spectrum
                            // reflects ion counts.
                            if (applyIntensity)
                            {
                                binner.BinKernel(kernel, ions[k].MassIntensity);
                                Utility.AtomicDoubleAdd(ref averageIntensity, ions[k].MassIntensity);
                            }
                            else
                            {
                                binner.BinKernel(kernel, 1);
                            }
                    };
                }
            });
            
            var mzs = binner.GetXValues();
            var intensities = binner.GetYValues();

            // The mean divides the summed intensity by the number of nonzero-charge ions, matching
            // the ions that were binned; weights 2, 4 and 6 on three charged ions plus one
            // charge-zero ion give 12 / 3 = 4.
            var sampledNoise = CreateSampledNoise(applyIntensity, () => averageIntensity / chargeGrouped.Where(x => x.Key != 0).Sum(x => x.Value.Count), mzs, intensities);

            return new ProfileSpectrum(mzs, intensities, sampledNoise);
        }

        private ISampledNoise? CreateSampledNoise(bool applyIntensity, Func<double> getAverageIntensity, double[] masses, double[] intensities)
        {
            ISampledNoise? sampledNoise = null;
            // The delegate is evaluated, and the mean ion intensity passed, only for a
            // ConstIonCountNoiseCalculator with applyIntensity set. Any other calculator, or that
            // one without intensities, gets just masses and intensities, and a missing calculator
            // leaves the noise null.
            if (applyIntensity && _noiseCalculator is ConstIonCountNoiseCalculator countNoiseCalculator)
            {
                var averageIntensity = getAverageIntensity();
                sampledNoise = countNoiseCalculator.CalculateNoise(masses, intensities, averageIntensity);
            }
            else
            {
                sampledNoise = _noiseCalculator?.CalculateNoise(masses, intensities);
            }

            return sampledNoise;
        }

        private static Dictionary<int, List<T>> GroupIonsByCharge<T>(ReadOnlySpan<T> singleIons) where T : ISpectralIon
        {
            // Maps each charge to its ions in input order, so every ion lands in exactly one list.
            Dictionary<int, List<T>> chargeGrouped = new();

            for (var i = 0; i < singleIons.Length; i++)
            {
                if (!chargeGrouped.ContainsKey(singleIons[i].Charge))
                {
                    chargeGrouped[singleIons[i].Charge] = new List<T>();
                }

                chargeGrouped[singleIons[i].Charge].Add(singleIons[i]);
            }

            return chargeGrouped;
        }

        public IProfileSpectrum CreateMz(IHasMz[] singleIons) => CreateMz((ReadOnlyMemory<IHasMz>)singleIons);

        public IProfileSpectrum CreateMz<T>(ReadOnlyMemory<T> singleIons) where T : IHasMz
        {
            // Bounds come from m/z-only kernels for the lowest and highest m/z, widened by the
            // cutoff sigma; intensities are always applied on this path.
            var lowestMass = singleIons.Span.FirstWithMin(m => m.Mz);
            var highestMass = singleIons.Span.FirstWithMax(m => m.Mz);

            var kernelLowest = _kernelFactory.CreateKernelMz(lowestMass.Mz);
            var kernelHighest = _kernelFactory.CreateKernelMz(highestMass.Mz);

            var lowerbound = kernelLowest.GetLowerBound(_cutOffSigma);
            var upperbound = kernelHighest.GetUpperBound(_cutOffSigma);
            return CreateMz(singleIons, lowerbound, upperbound, true);
        }

        public IProfileSpectrum CreateMz(IHasMz[] singleIons, double min, double max, bool applyIntensity = true)
            => CreateMz((ReadOnlyMemory<IHasMz>)singleIons, min, max, applyIntensity);

        public IProfileSpectrum CreateMz<T>(ReadOnlyMemory<T> singleIons, double min, double max, bool applyIntensity = true) where T : IHasMz
        {
            var binner = _binnerFactory.Create(min, max, this._cutOffSigma);

            double averageIntensity = 0;
            
            System.Threading.Tasks.Parallel.For(0, singleIons.Length, _po, i =>
            {
                var singleIonsSpan = singleIons.Span;
                var kernel = _kernelFactory.CreateKernelMz(singleIonsSpan[i].Mz);
                // An ion is weighted by MzIntensity only if it implements IMzMassIntensity and
                // applyIntensity is set, and other ions count as one. The span is taken inside the
                // lambda because a span cannot be captured by the parallel delegate.
                if (singleIonsSpan[i] is IMzMassIntensity sp && applyIntensity)
                {
                    binner.BinKernel(kernel, sp.MzIntensity);
                    Utility.AtomicDoubleAdd(ref averageIntensity, sp.MzIntensity);
                }
                else
                {
                    binner.BinKernel(kernel, 1);
                }
            });
            
            var mzs = binner.GetXValues();
            var intensities = binner.GetYValues();

            // The mean divides by every ion, including those binned with weight one because they
            // lack IMzMassIntensity.
            var sampledNoise = CreateSampledNoise(applyIntensity, () => averageIntensity / singleIons.Length, mzs, intensities);

            return new ProfileSpectrum(mzs, intensities, sampledNoise);
        }

        public static Dictionary<int, IProfileSpectrum> CreateChargeSeparated(
            ISpectralIon[] singleIons,
            double sampleRate,
            double cutoff,
            IKernelFactory kernelFactory,
            ParallelOptions po)
        {
            Dictionary<int, IProfileSpectrum> outDict = new();

            // Each charge becomes one group and one output spectrum, so dictionary keys cannot
            // collide.
            var groups = singleIons.GroupBy(ch => ch.Charge).ToArray();

            System.Threading.Tasks.Parallel.ForEach(groups, po, (chargeCips) =>
            {
                var minMass = chargeCips.Min(m => m.GetMass());
                // Each group gets its own mass grid from its lowest to its highest mass, sized as
                // the truncated span over the sample rate plus one, so grids for different charges
                // generally differ in start and length.
                var arrayLength = (int)((chargeCips.Max(m => m.GetMass()) - minMass) / sampleRate) + 1;

                double[] mzs = new double[arrayLength];
                double[] intensities = new double[arrayLength];

                for (int i = 0; i < arrayLength; i++)
                {
                    var mz = minMass + (i * sampleRate);
                    mzs[i] = mz;
                }

                var combos = chargeCips.ToArray();
                // All members of a group share this charge; a charge-zero group still gets a grid,
                // but its intensities stay zero.
                var charge = combos[0].Charge;

                if (charge != 0)
                {
                    // One cell moves mass by the sample rate, which is m/z by sampleRate / charge;
                    // at rate 0.02 and charge 2, each step moves m/z by 0.01.
                    var divisor = sampleRate / charge;

                    for (int k = 0; k < combos.Length; k++)
                    {
                        // The kernel is built for charge 1 at the ion's m/z and weighted by
                        // MzIntensity. Each walk stops at the first value below the cutoff or at
                        // the grid edge; the left loop includes the start cell and the right loop
                        // begins after it.
                        var kernel = kernelFactory.CreateKernel(combos[k].Mz, 1);
                        var startIndex = (int)((combos[k].GetMass() - minMass) / sampleRate);
                        var i = startIndex;

                        while (i >= 0)
                        {
                            // The start index comes from mass and steps move m/z by the sample
                            // rate divided by charge, so the values are accumulated into mass cells.
                            var mz = combos[k].Mz - ((startIndex - i) * divisor);
                            var val = kernel.Density(mz, combos[k].MzIntensity);
                            if (val < cutoff) break;
                            Utility.AtomicDoubleAdd(ref intensities[i--], val);
                        }

                        i = startIndex + 1;
                        while (i < mzs.Length)
                        {
                            var mz = combos[k].Mz + ((i - startIndex) * divisor);
                            var val = kernel.Density(mz, combos[k].MzIntensity);
                            if (val < cutoff) break;
                            Utility.AtomicDoubleAdd(ref intensities[i++], val);
                        }
                    }
                }

                // Groups finish in parallel, so insertion into the shared dictionary is locked.
                lock (outDict)
                {
                    outDict.Add(charge, new ProfileSpectrum(mzs, intensities));
                }
            });

            return outDict;
        }

        public class Parameters : ParametersBase
        {
            public static string CutoffSigma = "CutoffSigma";

            public override void EnsureDefaultValues()
            {
                // The default of 3 sets the sigma used for range bounds and passed to every
                // binner.
                SetParameter(CutoffSigma, 3, false);
            }
        }
    }
}
