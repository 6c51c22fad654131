using System;
using System.Collections.Concurrent;
using System.Linq;
using TopDownProteomics;
using TopDownProteomics.Tools;
using TopDownProteomics.Chemistry;
using Welveza;
using Welveza.MassSpectrometry;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.SpectralProcessing.Deconvolution
{
    /// <summary>
    /// Data computed for Estimate Thrash Averagine Composition feature.
    /// </summary>
    /// <param name="Intensities">Isotopic distribution from computation.</param>
    /// <param name="MaxIndex">Index of the most abundant isotope.</param>
    /// <param name="FirstIndex">First index above abundance threshold.</param>
    /// <param name="LastIndex">Last index above abundance threshold.</param>
    /// <param name="Weight">Weight computed in relation to the charge states in the fit algorithm.</param>
    /// <param name="Weight2">Extra weighting factor for certain types of isotopic distributions.</param>
    public record ThrashAveragineInfo(
        double[] Intensities,
        int MaxIndex,
        int FirstIndex,
        int LastIndex,
        double Weight,
        double Weight2)
    {
        /// <summary>
        /// Returned for distributions with no peaks; the weights are zero and the intensity array
        /// is empty.
        /// </summary>
        public static ThrashAveragineInfo Empty = new ThrashAveragineInfo(
            Array.Empty<double>(), 0, 0, 0, 0, 0);
    }

    /// <summary>
    /// IThrashAveragineCache that pre-computes averagine distributions
    /// by running Mercury7 for the specified isotopic distribution method.
    /// Because Mercury7 is recomputed for each entry in the array, a faster
    /// isotopic distribution method is typically desired.
    /// </summary>
    public class PrecomputedAveragineCache : IThrashAveragineCache
    {
        public const string Dna = "C195H246N75O118P19";
        public const string Rna = "C190H236N75O138P19";
        /// <summary>
        /// Relative intensity, as a fraction of the most intense isotope, that an isotope must
        /// reach to fall inside the fitting range.
        /// </summary>
        private const double AVERAGINE_ISOTOPIC_THRESHOLD = 0.2;
        private readonly int _bucketSize;
        private readonly int _maxMass;
        private ThrashAveragineInfo[] _cache;

        /// <summary>
        /// Create and fill a precomputed averagine cache for the Cache-Fit-Isotopics algorithm.
        /// </summary>
        /// <param name="infoProvider">Supplies relevant element information.</param>
        /// <param name="bucketSize">Size of each bucket, determines index into this
        /// cache.</param>
        /// <param name="maxMass">Maximum mass that this cache should represent. Should
        /// be relevant to the search requirements.</param>
        /// <param name="generator">Generator used to compute isotopic distributions. Mercury7 is used
        /// by default if null.</param>
        /// <returns></returns>
        public static PrecomputedAveragineCache CreateAndFill(
            ICoreInformationProvider infoProvider, int bucketSize,
            int maxMass, IIsotopicDistributionGenerator? generator = null)
        {
            if (generator == null)
                generator = GetDefaultGenerator();

            // The generator is captured by this closure and runs once per bucket while the
            // constructor fills the cache.
            Func<double, IIsotopicDistribution> finalGen = (mass) =>
                AveragineUtility.GetAveragineDistribution(
                    generator, mass, infoProvider);

            return new PrecomputedAveragineCache(bucketSize, maxMass, finalGen);
        }

         /// <summary>
        ///  Create and fill a precomputed averagine cache for the Cache-Fit-Isotopics algorithm.
        /// </summary>
        /// <param name="infoProvider">Supplies relevant element information.</param>
        /// <param name="bucketSize">Size of each bucket, determines index into this
        /// cache.</param>
        /// <param name="maxMass">Maximum mass that this cache should represent. Should
        /// be relevant to the search requirements.</param>
        /// <param name="chemicalFormulaText">Chemical formula expressed in text to use as an averagine composition.</param>
        /// <param name="generator">Generator used to compute isotopic distributions. Mercury7 is used
        /// by default if null.</param>
        /// <returns></returns>
        public static PrecomputedAveragineCache CreateAndFill(
            ICoreInformationProvider infoProvider, int bucketSize,
            int maxMass, string chemicalFormulaText, IIsotopicDistributionGenerator? generator = null)
        {
            if (generator == null)
                generator = GetDefaultGenerator();

            // Parse to get cardinalities
            ChemicalFormula formula = ChemicalFormula.ParseString(chemicalFormulaText,
                infoProvider);

            Func<double, IIsotopicDistribution> finalGen = (mass) => 
                GetAveragineDistributionFromFormula(generator, mass, formula);

            return new PrecomputedAveragineCache(bucketSize, maxMass, finalGen);
        }

        private PrecomputedAveragineCache(int bucketSize, int maxMass, 
            Func<double, IIsotopicDistribution> getIsotopicDistribution)
        {
            _bucketSize = bucketSize;
            _maxMass = maxMass;
            // Covers masses 0 to maxMass inclusive. For example, maxMass 10000 and bucketSize 100
            // give 101 buckets, and mass 10000 falls in bucket 100.
            _cache = new ThrashAveragineInfo[maxMass / bucketSize + 1];

            FillCache(getIsotopicDistribution);
        }

        public int MaxMass { get { return _maxMass; } }
        public int BucketSize { get { return _bucketSize; } }

        private static Mercury7 GetDefaultGenerator()
        {
            return new Mercury7(peakWidthBelowOneThousand: 0.000001);
        }

        private void FillCache(Func<double, IIsotopicDistribution> getIsotopicDistribution)
        {
            int prevMaxIndex = -1;

            for (int i = 0; i < _cache.Length; i++)
            {
                // Each bucket is computed at its midpoint; for example, bucket 2 with size 100
                // uses mass 250.
                double mass = _bucketSize * (i + 0.5);
                var dist = getIsotopicDistribution(mass);

                // The number of isotopic peaks should never go backwards - if it appears
                // that way, then we pad the distribution to the previous length
                if (dist.Length < prevMaxIndex)
                {
                    var newMzs = new double[prevMaxIndex];
                    var newIntens = new double[prevMaxIndex];

                    for (int a = 0; a < dist.Length; a++)
                    {
                        newMzs[a] = dist.Masses[a];
                        newIntens[a] = dist.Intensities[a];
                    }

                    dist = new IsotopicDistribution(dist.MonoisotopicMass, newMzs, newIntens);   
                }

                prevMaxIndex = dist.Length;
                _cache[i] = CreateInfo(dist);
            }
        }

        private static IsotopicDistribution GetAveragineDistributionFromFormula(IIsotopicDistributionGenerator generator, 
            double mass, ChemicalFormula formula)
        {
            ChemicalFormula? scaledModel = ScaleModelFormula(mass, formula);

            if (scaledModel == null)
                return new IsotopicDistribution(mass, Array.Empty<double>(),
                    Array.Empty<double>());

            IIsotopicDistribution prevDistribution = generator.GenerateIsotopicDistribution(
                scaledModel
            );

            // Take the isotopic distribution and shift back to the relevant - accurate monoisotopic peak
            double delta = prevDistribution.MonoisotopicMass - mass;
            for (int i = 0; i < prevDistribution.Length; i++)
                prevDistribution.Masses[i] -= delta;

            return new IsotopicDistribution(mass, prevDistribution.Masses, 
                prevDistribution.Intensities);
        }

        private static ChemicalFormula? ScaleModelFormula(double mass, ChemicalFormula modelFormula)
        {
            // Each element count is scaled by mass over model mass and rounded. For example, a
            // model of mass 1000 at a target of 2500 scales C50 to C125.
            double monoisotopicMass = modelFormula.GetMass(MassType.Monoisotopic);
            double scalingFactor = mass / monoisotopicMass;
            var newElems = modelFormula.GetElements().Select(x => new EntityCardinality<IElement>(x.Entity,
                (int)Math.Round(x.Count * scalingFactor))).ToArray();

            // Returns null only when the model has no elements; low masses can still round every
            // count to zero without returning null.
            if (newElems.Length > 0)
                return new ChemicalFormula(newElems);
            else
                return null;
        }

        internal static ThrashAveragineInfo CreateInfo(IIsotopicDistribution dist)
        {
            if (dist.Length == 0)
                return ThrashAveragineInfo.Empty;

            double maxIntensity = 0;
            int maxIndex = 0;

            double[] intensity = new double[dist.Length];

            for (int k = 0; k < dist.Intensities.Count; k++)
            {
                if (dist.Intensities[k] > maxIntensity)
                {
                    maxIntensity = dist.Intensities[k];
                    maxIndex = k;
                }
            }

            for (int k = 0; k < dist.Intensities.Count; k++)
            {
                // If every intensity is zero, maxIntensity stays 0 and these values become NaN.
                intensity[k] = dist.Intensities[k] / maxIntensity;
            }

            // Determine isotopes above 20% threshold
            double threshold = AVERAGINE_ISOTOPIC_THRESHOLD;

            int maximumIndex = intensity.Length;
            int firstIndex = maxIndex;
            // The range starts by including the isotope after the maximum even when it is below
            // the threshold; only when the maximum is the last isotope does it end there.
            int lastIndex = Math.Min(maxIndex + 1, maximumIndex - 1);

            while (firstIndex > 0)
            {
                if (intensity[firstIndex - 1] >= threshold)
                {
                    firstIndex--;
                }
                else
                {
                    break;
                }
            }

            while (lastIndex < maximumIndex - 1)
            {
                if (intensity[lastIndex + 1] >= threshold)
                {
                    lastIndex++;
                }
                else
                {
                    break;
                }
            }

            double numberOfIntensities = 1.0 + lastIndex - firstIndex;
            // Example: 3 isotopes in range give a weight of 2*3+1 = 7.
            double weight = 2.0 * numberOfIntensities + 1;
            double squaredSum = 0.0;

            for (int j = firstIndex; j <= lastIndex; j++)
            {
                squaredSum += intensity[j] * intensity[j];
            }

            // Divides by the sum of squared normalized intensities inside the range; this is at
            // least 1 because the maximum isotope is included.
            double weight2 = weight / squaredSum;

            return new ThrashAveragineInfo(intensity, maxIndex, firstIndex, lastIndex, weight, weight2);
        }

        /// <summary>
        /// Gets the Thrash Averagine information for a given mass.
        /// </summary>
        /// <param name="mass">Mass of molecule to determine isotopic distribution.</param>
        /// <returns>Thrash Averagine Info for the chosen mass.</returns>
        public ThrashAveragineInfo GetAveragineInformation(double mass)
        {
            // Truncates to a bucket; for example, mass 250.7 with size 100 gives bucket 2. Masses
            // above maxMass + bucketSize - 1 or below 0 fall outside the array.
            int bucket = (int)mass / _bucketSize;
            return _cache[bucket];
        }
    }
}
