/*
 * Estimates how many distinct species make up a mass spectrum relative to its dominant one. Each
 * method first trims the profile spectrum to [massLow, massHigh], then zeroes points inside four
 * fixed standard ranges and takes their highest intensity as the reference height for a cutoff.
 * Calculate and CalculateNew then repeatedly take the most intense remaining centroid, sum profile
 * intensity in an averagine-sized window around it and drop the centroids that window covers.
 * CalculateSimple instead reports the fraction of 1-unit mass bins holding a centroid above the
 * cutoff.
 */
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;

namespace Welveza.I2MS.IgMS
{
    public class DegreeOfClonality
    {
        public DOCResult Calculate(
            IProfileSpectrum profileSpectrum,
            ICentroidSpectrum centroidSpectrum,
            double massLow,
            double massHigh,
            double lowWindowAdjustment,
            double highWindowAdjustment,
            IIsotopicDistributionGenerator isotopicDistributionGenerator,
            ICoreInformationProvider coreInformationProvider,
            double percentCutoff = 0.05,
            Func<double, bool> NoiseRemovalFunction = null
        )
        {
            // Closed mass ranges treated as spiked standards; FindMaxandRemoveStd zeroes them in
            // the profile and measures their apex.
            List<Tuple<double, double>> stdPeaks = new List<Tuple<double, double>>()
            {
                new Tuple<double, double>(24226, 24349),
                new Tuple<double, double>(25020, 25201),
                new Tuple<double, double>(25339, 25440),
                new Tuple<double, double>(27655, 27720),
            };

            // Trimming comes first, so the reference height only sees standard points inside
            // [massLow, massHigh]; if no standard range overlaps that span the height is 0, the
            // cutoff is 0 and the early return does not trigger for non-negative intensities.
            profileSpectrum = TrimSpectrum(profileSpectrum, massLow, massHigh);

            double maxPeakHeight = FindMaxandRemoveStd(ref profileSpectrum, stdPeaks);

            IList<double> profileMasses = profileSpectrum.GetMz().ToList();
            IList<double> profileIntensities = profileSpectrum.GetIntensity().ToList();

            // Only centroids inside the mass range and outside the standard ranges take part.
            double[] allCentroidMasses = centroidSpectrum.GetMz();
            double[] allCentroidIntensities = centroidSpectrum.GetIntensity();
            IList<double> masses = new List<double>();
            IList<double> intensities = new List<double>();
            for (int c = 0; c < allCentroidMasses.Length; c++)
            {
                double m = allCentroidMasses[c];
                if (m >= massLow && m <= massHigh && !stdPeaks.Any(x => x.Item1 <= m && x.Item2 >= m))
                {
                    masses.Add(m);
                    intensities.Add(allCentroidIntensities[c]);
                }
            }

            // The total is taken after the standards are zeroed, so they do not count toward the
            // DoC2 ratio.
            double totalIgGIntensity = profileIntensities.Sum();
            double currentSum = 0;
            double peakSum = 0;

            IList < DOCResult.PeakInformation > peakResults = new List<DOCResult.PeakInformation>();

            // DefaultIfEmpty makes an empty centroid list give 0 instead of throwing, which then
            // returns null whenever the cutoff is above 0.
            double maxCentroidPeak = intensities.DefaultIfEmpty(0).Max();

            // Null means the strongest sample centroid is below percentCutoff of the standard
            // apex; for example, with an apex of 1e6 and the default 0.05, a centroid needs at
            // least 50000.
            if (maxCentroidPeak < maxPeakHeight * percentCutoff)
                return null;

            // Windows are taken in falling centroid intensity. Each pass must remove at least the
            // chosen centroid for the loop to end; the centroid lies in its own window while both
            // window widths are non-negative.
            while (intensities.Any())
            {
                int maxIndex = MathUtility.IndexOfMax(intensities, d => d);
                double centroidMass = masses[maxIndex];
                IIsotopicDistribution averagineDistribution = AveragineUtility.GetAveragineDistribution(isotopicDistributionGenerator, centroidMass, coreInformationProvider);
                int averagineMaxIndex = MathUtility.IndexOfMax(averagineDistribution.Intensities, d => d);
                // Window widths follow the averagine envelope at this mass: low is the apex minus
                // the first isotope mass plus lowWindowAdjustment, and high is the last isotope
                // mass minus the apex plus highWindowAdjustment. For an envelope from 24990 to
                // 25010 with its apex at 25002 and both adjustments 1, the window runs 13 below
                // and 9 above the centroid.
                double massLowWindow = averagineDistribution.Masses[averagineMaxIndex] - averagineDistribution.Masses[0] + lowWindowAdjustment;
                double massHighWindow = averagineDistribution.Masses[averagineDistribution.Length - 1] - averagineDistribution.Masses[averagineMaxIndex] + highWindowAdjustment;

                double localSum = 0;
                // Scans from the highest mass downward and breaks at the first point below the
                // window, so profile masses must ascend; points above the window are passed over.
                for (int i = profileMasses.Count - 1; i >= 0; i--)
                {
                    if (profileMasses[i] >= centroidMass - massLowWindow && profileMasses[i] <= centroidMass + massHighWindow)
                    {
                        double intensity = profileIntensities[i];
                        // NoiseRemovalFunction returns true for an intensity that should be
                        // counted; with no function, every point in the window counts.
                        if (NoiseRemovalFunction == null || NoiseRemovalFunction(profileIntensities[i]))
                            localSum += profileIntensities[i];
                    }
                    else if (profileMasses[i] < centroidMass - massLowWindow)
                    {
                        break;
                    }
                }

                // peakSum becomes the first non-zero window sum, normally the one from the most
                // intense centroid; a zero sum leaves it to the next window.
                if (peakSum == 0)
                    peakSum = localSum;

                currentSum += localSum;

                // Remove all centroid masses within range
                {
                    // Uses the same descending scan with an early break, so centroid masses must
                    // also ascend; removing from the end keeps the lower indices valid.
                    for (int i = masses.Count - 1; i >= 0; i--)
                    {
                        if (masses[i] >= centroidMass - massLowWindow && masses[i] <= centroidMass + massHighWindow)
                        {
                            masses.RemoveAt(i);
                            intensities.RemoveAt(i);
                        }
                        else if (masses[i] < centroidMass - massLowWindow)
                        {
                            break;
                        }
                    }
                }

                peakResults.Add(new DOCResult.PeakInformation(
                    centroidMass,
                    massLowWindow,
                    massHighWindow,
                    localSum,
                    currentSum,
                    totalIgGIntensity
                ));
            }

            // DoC1 is the sum of all window intensities over the first window's sum, and DoC2 is
            // the whole-profile intensity over it; windows summing 100, 50 and 25 with a profile
            // total of 200 give 1.75 and 2.0.
            return new DOCResult(
                currentSum / peakSum,
                totalIgGIntensity / peakSum,
                peakResults);
        }

        /// <summary>
        /// Follows the same greedy window loop as Calculate, but it builds its own centroids and
        /// applies the height cutoff to each profile point instead of using a noise function.
        /// </summary>
        public DOCResult CalculateNew(
            IProfileSpectrum profileSpectrum,
            double massLow,
            double massHigh,
            double lowWindowAdjustment,
            double highWindowAdjustment,
            IIsotopicDistributionGenerator isotopicDistributionGenerator,
            ICoreInformationProvider coreInformationProvider,
            double percentCutoff = 0.1
        )
        {
            List<Tuple<double, double>> stdPeaks = new List<Tuple<double, double>>()
            {
                new Tuple<double, double>(24226, 24349),
                new Tuple<double, double>(25020, 25201),
                new Tuple<double, double>(25339, 25440),
                new Tuple<double, double>(27655, 27720),
            };

            profileSpectrum = TrimSpectrum(profileSpectrum, massLow, massHigh);

            double maxPeakHeight = FindMaxandRemoveStd(ref profileSpectrum, stdPeaks);

            // Centroids come from the trimmed profile with the standards already zeroed, so no
            // separate mass or standard filter is applied to them.
            var centroidSpectrum = new Centroider().CalculateCentroidData(profileSpectrum);

            IList<double> profileMasses = profileSpectrum.GetMz().ToList();
            IList<double> profileIntensities = profileSpectrum.GetIntensity().ToList();

            IList<double> masses = centroidSpectrum.GetMz().ToList();
            IList<double> intensities = centroidSpectrum.GetIntensity().ToList();

            double totalIgGIntensity = profileIntensities.Sum();
            double currentSum = 0;
            double peakSum = 0;

            IList<DOCResult.PeakInformation> peakResults = new List<DOCResult.PeakInformation>();

            // Without DefaultIfEmpty, an empty centroid list makes Max throw
            // InvalidOperationException.
            double maxCentroidPeak = intensities.Max();

            if (maxCentroidPeak < maxPeakHeight * percentCutoff)
                return null;

            while (intensities.Any())
            {
                int maxIndex = MathUtility.IndexOfMax(intensities, d => d);
                double centroidMass = masses[maxIndex];
                IIsotopicDistribution averagineDistribution = AveragineUtility.GetAveragineDistribution(isotopicDistributionGenerator, centroidMass, coreInformationProvider);
                int averagineMaxIndex = MathUtility.IndexOfMax(averagineDistribution.Intensities, d => d);
                double massLowWindow = averagineDistribution.Masses[averagineMaxIndex] - averagineDistribution.Masses[0] + lowWindowAdjustment;
                double massHighWindow = averagineDistribution.Masses[averagineDistribution.Length - 1] - averagineDistribution.Masses[averagineMaxIndex] + highWindowAdjustment;

                double localSum = 0;
                for (int i = profileMasses.Count - 1; i >= 0; i--)
                {
                    if (profileMasses[i] >= centroidMass - massLowWindow && profileMasses[i] <= centroidMass + massHighWindow)
                    {
                        double intensity = profileIntensities[i];
                        // Only profile points at or above percentCutoff of the standard apex are
                        // summed; with an apex of 1e6 and the default 0.1, a point needs at least
                        // 100000.
                        if (intensity >= maxPeakHeight * percentCutoff)
                            localSum += intensity;
                    }
                    else if (profileMasses[i] < centroidMass - massLowWindow)
                    {
                        break;
                    }
                }

                if (peakSum == 0)
                    peakSum = localSum;

                currentSum += localSum;

                // Remove all centroid masses within range
                {
                    for (int i = masses.Count - 1; i >= 0; i--)
                    {
                        if (masses[i] >= centroidMass - massLowWindow && masses[i] <= centroidMass + massHighWindow)
                        {
                            masses.RemoveAt(i);
                            intensities.RemoveAt(i);
                        }
                        else if (masses[i] < centroidMass - massLowWindow)
                        {
                            break;
                        }
                    }
                }

                peakResults.Add(new DOCResult.PeakInformation(
                    centroidMass,
                    massLowWindow,
                    massHighWindow,
                    localSum,
                    currentSum,
                    totalIgGIntensity
                ));
            }

            return new DOCResult(
                currentSum / peakSum,
                totalIgGIntensity / peakSum,
                peakResults);
        }

        /// <summary>
        /// Returns the fraction of 1-unit mass bins across the range that hold at least one
        /// qualifying centroid; how many centroids share a bin does not change the result.
        /// </summary>
        public double CalculateSimple(
            IProfileSpectrum profileSpectrum,
            ICentroidSpectrum centroidSpectrum,
            double massLow,
            double massHigh,
            double
            percentCutoff = 0.05,
            Func<double, bool> NoiseRemovalFunction = null
        )
        {
            List<Tuple<double, double>> stdPeaks = new List<Tuple<double, double>>()
            {
                new Tuple<double, double>(24226, 24349),
                new Tuple<double, double>(25020, 25201),
                new Tuple<double, double>(25339, 25440),
                new Tuple<double, double>(27655, 27720),
            };

            profileSpectrum = TrimSpectrum(profileSpectrum, massLow, massHigh);

            double maxPeakHeight = FindMaxandRemoveStd(ref profileSpectrum, stdPeaks);

            double[] masses = centroidSpectrum.GetMz();
            double[] intensities = centroidSpectrum.GetIntensity();

            double binSpacing = 1.0;
            // The bin count is the truncated span plus one: massLow 20000 and massHigh 30000 give
            // 10001 bins.
            int[] bins = new int[(int)((massHigh - massLow) / binSpacing) + 1];

            for (int i = 0; i < masses.Length; i++)
            {
                // Strict bounds keep the bin index between 0 and the last bin; centroids inside
                // the standard ranges are not filtered out here.
                if (masses[i] > massLow && masses[i] < massHigh)
                {
                    double mass = masses[i];
                    double intensity = intensities[i];
                    int binIndex = GetBinIndex(mass, massLow, binSpacing);

                    if (intensity >= maxPeakHeight * percentCutoff)
                    {
                        if (NoiseRemovalFunction == null || NoiseRemovalFunction(intensity))
                            bins[binIndex]++;
                    }
                }
            }
            // For example, 500 occupied bins out of 10001 gives about 0.05.
            return ((double)bins.Where(x => x > 0).Count()) / bins.Length;
        }

        /// <summary>
        /// Truncates toward zero, so mass 20000.7 with massLow 20000 and spacing 1 falls in bin 0.
        /// </summary>
        private int GetBinIndex(double mass, double massLow, double spacing = 1)
        {
            return (int)((mass - massLow) / spacing);
        }

        /// <summary>
        /// Replaces the caller's spectrum, keeping its SampledNoise, with one of the same masses
        /// where points inside any standard range have intensity 0; keeping those points rather
        /// than dropping them leaves the mass grid unchanged. Returns the highest original
        /// intensity seen in those ranges, or 0 if none fall inside.
        /// </summary>
        private double FindMaxandRemoveStd(ref IProfileSpectrum profileSpectrum, List<Tuple<double, double>> stdPeaks)
        {
            double[] masses = profileSpectrum.GetMz();
            double[] intensities = profileSpectrum.GetIntensity();
            ISampledNoise sampledNoise = profileSpectrum.SampledNoise;

            List<double> masses2 = new List<double>();
            List<double> intensities2 = new List<double>();
            double maxPeakHeight = 0;

            for (int i = 0; i < masses.Length; i++)
            {
                if (stdPeaks.Where(x => x.Item1 <= masses[i] && x.Item2 >= masses[i]).ToArray().Length == 0)
                {
                    intensities2.Add(intensities[i]);
                    masses2.Add(masses[i]);
                }
                else
                {
                    if (maxPeakHeight < intensities[i])
                        maxPeakHeight = intensities[i];

                    intensities2.Add(0);
                    masses2.Add(masses[i]);
                }
            }

            profileSpectrum = new ProfileSpectrum(masses2.ToArray(), intensities2.ToArray(), sampledNoise);
            return maxPeakHeight;
        }

        /// <summary>
        /// Returns a new spectrum holding only points whose masses lie in the closed range [low,
        /// high], in their original order and with the same SampledNoise.
        /// </summary>
        private IProfileSpectrum TrimSpectrum(IProfileSpectrum profileSpectrum, double low, double high)
        {
            double[] masses = profileSpectrum.GetMz();
            double[] intensities = profileSpectrum.GetIntensity();

            IList<double> masses2 = new List<double>();
            IList<double> intensities2 = new List<double>();

            for (int i = 0; i < profileSpectrum.Length; i++)
            {
                if (masses[i] >= low && masses[i] <= high)
                {
                    masses2.Add(masses[i]);
                    intensities2.Add(intensities[i]);
                }
            }

            return new ProfileSpectrum(masses2.ToArray(), intensities2.ToArray(), profileSpectrum.SampledNoise);
        }
    }
}
