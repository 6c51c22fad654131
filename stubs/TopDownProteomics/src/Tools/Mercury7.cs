// Stands in for the TopDownProteomics package (isotopic distribution generation).
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;

namespace TopDownProteomics.Tools
{
    /// <summary>Computes isotopic distributions of chemical formulas.</summary>
    public interface IIsotopicDistributionGenerator
    {
        IIsotopicDistribution GenerateIsotopicDistribution(ChemicalFormula formula);
        IChargedIsotopicDistribution GenerateChargedIsotopicDistribution(ChemicalFormula formula, int charge);
        /// <summary>One distribution per charge from <paramref name="firstCharge"/> to <paramref name="lastCharge"/>.</summary>
        IList<IChargedIsotopicDistribution> GenerateChargedIsotopicDistributions(ChemicalFormula formula, int firstCharge, int lastCharge);
    }

    /// <summary>
    /// Aggregated isotopic distribution by convolution of the elements' isotope patterns (Mercury-style):
    /// peaks are binned by nominal mass (neutron count), each bin keeping its probability and its
    /// probability-weighted mean mass. Element patterns are raised to their counts by repeated squaring.
    /// After every convolution the peaks at either end whose probability is below
    /// <c>limit</c> times the largest are dropped. Intensities of the result add up to 1;
    /// masses are ascending and one isotope (about 1 Da) apart.
    /// </summary>
    public class Mercury7 : IIsotopicDistributionGenerator
    {
        private readonly double _limit;
        private readonly double _chargeCarrier;

        /// <param name="peakWidthBelowOneThousand">Relative probability (to the largest peak) below which end peaks are pruned.</param>
        /// <param name="chargeCarrier">Mass of the charge carrier used for charged distributions.</param>
        public Mercury7(double peakWidthBelowOneThousand, double chargeCarrier = 1.007276466)
        {
            _limit = peakWidthBelowOneThousand;
            _chargeCarrier = chargeCarrier;
        }

        public IIsotopicDistribution GenerateIsotopicDistribution(ChemicalFormula formula)
        {
            Pattern result = null;
            foreach (var item in formula.GetElements())
            {
                if (item.Count < 0)
                    throw new ArgumentException($"Cannot compute an isotopic distribution with a negative count of {item.Entity.Symbol}.");
                var pattern = Power(Pattern.FromIsotopes(item.Entity.Isotopes), item.Count);
                result = result == null ? pattern : Convolve(result, pattern);
            }

            double monoisotopicMass = formula.GetMass(MassType.Monoisotopic);
            if (result == null)
                return new IsotopicDistribution(monoisotopicMass, Array.Empty<double>(), Array.Empty<double>());

            double total = result.Probabilities.Sum();
            var masses = new double[result.Probabilities.Length];
            var intensities = new double[masses.Length];
            for (int i = 0; i < masses.Length; i++)
            {
                intensities[i] = result.Probabilities[i] / total;
                masses[i] = result.MeanMass(i);
            }

            return new IsotopicDistribution(monoisotopicMass, masses, intensities);
        }

        public IChargedIsotopicDistribution GenerateChargedIsotopicDistribution(ChemicalFormula formula, int charge)
            => GenerateIsotopicDistribution(formula).CreateChargedDistribution(charge, _chargeCarrier);

        public IList<IChargedIsotopicDistribution> GenerateChargedIsotopicDistributions(ChemicalFormula formula, int firstCharge, int lastCharge)
        {
            var distribution = GenerateIsotopicDistribution(formula);
            var result = new List<IChargedIsotopicDistribution>();
            for (int charge = firstCharge; charge <= lastCharge; charge++)
                result.Add(distribution.CreateChargedDistribution(charge, _chargeCarrier));
            return result;
        }

        private Pattern Power(Pattern pattern, int power)
        {
            Pattern result = Pattern.One;
            Pattern square = pattern;
            while (power > 0)
            {
                if ((power & 1) != 0)
                    result = Convolve(result, square);
                power >>= 1;
                if (power > 0)
                    square = Convolve(square, square);
            }
            return result;
        }

        private Pattern Convolve(Pattern a, Pattern b)
        {
            int length = a.Probabilities.Length + b.Probabilities.Length - 1;
            var p = new double[length];
            var m = new double[length];
            for (int i = 0; i < a.Probabilities.Length; i++)
            {
                double pa = a.Probabilities[i];
                if (pa == 0) continue;
                double ma = a.MeanMass(i);
                for (int j = 0; j < b.Probabilities.Length; j++)
                {
                    double pab = pa * b.Probabilities[j];
                    p[i + j] += pab;
                    m[i + j] += pab * (ma + b.MeanMass(j));
                }
            }

            return Prune(new Pattern(p, m));
        }

        /// <summary>Drops the end peaks below the limit (relative to the largest), keeping at least the largest.</summary>
        private Pattern Prune(Pattern pattern)
        {
            var p = pattern.Probabilities;
            double threshold = p.Max() * _limit;
            int first = 0, last = p.Length - 1;
            while (first < last && p[first] < threshold) first++;
            while (last > first && p[last] < threshold) last--;
            if (first == 0 && last == p.Length - 1)
                return pattern;

            int count = last - first + 1;
            return new Pattern(p.AsSpan(first, count).ToArray(), pattern.WeightedMasses.AsSpan(first, count).ToArray());
        }

        /// <summary>Peaks one nominal mass apart: probabilities and probability-weighted mass sums.</summary>
        private sealed class Pattern
        {
            private const double NeutronSpacing = 1.00286864; // average spacing of isotopic peaks

            public static readonly Pattern One = new Pattern(new[] { 1.0 }, new[] { 0.0 });

            public Pattern(double[] probabilities, double[] weightedMasses)
            {
                Probabilities = probabilities;
                WeightedMasses = weightedMasses;
            }

            public double[] Probabilities { get; }
            public double[] WeightedMasses { get; }

            /// <summary>Mean mass of peak <paramref name="i"/>; an empty peak is placed one spacing from a neighbour.</summary>
            public double MeanMass(int i)
            {
                if (Probabilities[i] > 0)
                    return WeightedMasses[i] / Probabilities[i];
                for (int k = 1; k < Probabilities.Length; k++)
                {
                    if (i - k >= 0 && Probabilities[i - k] > 0)
                        return WeightedMasses[i - k] / Probabilities[i - k] + k * NeutronSpacing;
                    if (i + k < Probabilities.Length && Probabilities[i + k] > 0)
                        return WeightedMasses[i + k] / Probabilities[i + k] - k * NeutronSpacing;
                }
                return 0.0;
            }

            /// <summary>An element's isotopes binned by neutron count, lightest first.</summary>
            public static Pattern FromIsotopes(IEnumerable<IIsotope> isotopes)
            {
                var list = isotopes.OrderBy(x => x.NeutronCount).ToList();
                int minNeutrons = list[0].NeutronCount;
                int length = list[^1].NeutronCount - minNeutrons + 1;
                var p = new double[length];
                var m = new double[length];
                foreach (var isotope in list)
                {
                    int index = isotope.NeutronCount - minNeutrons;
                    p[index] += isotope.RelativeAbundance;
                    m[index] += isotope.RelativeAbundance * isotope.AtomicMass;
                }
                return new Pattern(p, m);
            }
        }
    }
}
