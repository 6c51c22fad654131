/*
 * Finds ions within one m/z peak whose slope is a whole multiple of a common slope and splits each
 * into that many ions. FindAndFixMultiIonEvents builds a KDE m/z spectrum from the ions sorted by
 * m/z, cuts it into valley-to-valley peaks and, tallest peak first, builds a KDE of that peak's
 * ion slopes. FindSlopeOrderedPeaks centroids the slope profile, fits a width to each apex and
 * drops weaker apexes inside a stronger one's window. FindMultiIonEvents then treats the tallest
 * unmarked apexes as base slopes and rewrites ions near two, three or more times them. Rewritten
 * copies replace their originals and the added ions are appended.
 */
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearRegression;
using MathNet.Numerics.Optimization;
using Welveza.I2MS.Database.I2MS;
using Welveza.I2MS.Kernel;
using Welveza.I2MS.SpectrumCreation;
using Welveza.KernelDensityEstimation.Binner;
using Welveza.MassSpectrometry;
using Welveza.SpectralProcessing;
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using TopDownProteomics;
using TopDownProteomics.MassSpectrometry;

namespace Welveza.I2MS.Transients
{
    public class MultiIonEventFilter
    {
        private readonly double _slopeSampleRate;
        private readonly double _sigmaCutOff;
        private readonly int _maxMultiIonLevel;
        private readonly int _topSlopePeaks;
        private readonly double _peakPercent;
        private readonly double _slopeKDEBandwidth;
        private readonly double _ppm;
        private readonly bool _forceToApex;
        
        /// <summary>
        /// Reads every setting once; the filter holds no other state between calls, so one instance
        /// can be reused.
        /// </summary>
        public MultiIonEventFilter(Parameters parameters)
        {
            _ppm = parameters.GetParameter<double>(Parameters.MzPPM);
            _slopeSampleRate = parameters.GetParameter<double>(Parameters.SlopeSampleRate);
            _sigmaCutOff = parameters.GetParameter<double>(Parameters.SigmaCutOff);
            _maxMultiIonLevel = parameters.GetParameter<int>(Parameters.MaxMultiIonLevel);
            _topSlopePeaks = parameters.GetParameter<int>(Parameters.TopSlopePeaks);
            _peakPercent = parameters.GetParameter<double>(Parameters.MzPeakPickerPercentCutoff);
            _slopeKDEBandwidth = parameters.GetParameter<double>(Parameters.SlopKDEBandwidth);
            _forceToApex = parameters.GetParameter<bool>(Parameters.ForceToApex);
        }

        /// <summary>
        /// Returns an empty array as soon as cancellation is seen or a peak's slope KDE can't be
        /// built. Otherwise it returns the input ions in their original order, with rewritten
        /// copies swapped in, followed by every added ion. The input array itself is not changed.
        /// An empty input throws, because Max has no value to return.
        /// </summary>
        public ISingleIon[] FindAndFixMultiIonEvents(ISingleIon[] singleIons, ParallelOptions po, StoriGroupLoader loader = null, CancellationToken token = default, IProgress<double> progress = null)
        {
            if (token.IsCancellationRequested) return Array.Empty<ISingleIon>();
            progress?.Report(0.0);

            // Added ions are numbered upward from here, so each new number is larger than every
            // input ion number.
            var curIonNumber = singleIons.Max(x => x.IonNumber);

            var sortedByMz = new ISingleIon[singleIons.Length];
            Array.Copy(singleIons, sortedByMz, singleIons.Length);

            if (token.IsCancellationRequested) return Array.Empty<ISingleIon>();
            // FindMzPeaks walks the ions in step with the spectrum's m/z axis, so they must be in
            // ascending m/z order; each peak then names a half-open index range of this array.
            Array.Sort(sortedByMz, (i1, i2) => i1.Mz.CompareTo(i2.Mz));

            // The m/z spectrum is a kernel density estimate binned at _ppm, with its bandwidth
            // taken from a resolution of 140000 at reference mass 200.
            var binnerFactory = new BinnerFactory((minMass, maxMass, sigma) => new PPMBinner(_ppm, minMass, maxMass, sigma));
            var resolution = 140000;
            var referenceMass = 200;
            var resolutionBandwidthCalculator = new ResolutionBandwidthCalculator(resolution, referenceMass);
            var MzSpecCreator = new KdeMassSpectrumCreator(new KdeMassSpectrumCreator.Parameters(), new NormalDistributionFactory(resolutionBandwidthCalculator), binnerFactory, po);
            var spectrum = MzSpecCreator.CreateMz(sortedByMz);

            if (token.IsCancellationRequested) return Array.Empty<ISingleIon>();
            // Each peak's ion range is disjoint from the others, so the tallest-first order only
            // decides the progress steps and the order in which new ion numbers are handed out.
            var mzPeakRanges = FindMzPeaks(spectrum, sortedByMz, _peakPercent).OrderByDescending(x => x.PeakIntensity).ToArray();
            var slopeCentroider = new Centroider();
            
            var eventsFound = new List<ISingleIon>();
            var ionsToUpdate = new List<ISingleIon>();

            bool cancel = false;
            int i = 0;
            while (!cancel && i < mzPeakRanges.Length)
            {
                if (token.IsCancellationRequested) return Array.Empty<ISingleIon>();

                var peak = mzPeakRanges[i];
                var mzPeakIons = GetIonsFromMzPeak(peak, sortedByMz);
                // The slope KDE uses bandwidth _slopeKDEBandwidth and grid step _slopeSampleRate,
                // and stops adding a kernel once its density falls below 1e-7.
                var sampledSlopes = CreateKde(mzPeakIons.Select(x => x.Slope).ToArray(), _slopeKDEBandwidth, 1e-7, _slopeSampleRate);
                // CreateKde returns null for an empty slope list, and this abandons the whole run,
                // not only this peak.
                if (sampledSlopes is null) return Array.Empty<ISingleIon>();

                var sortedSlopePeaks = FindSlopeOrderedPeaks(slopeCentroider, sampledSlopes);

                // FindMultiIonEvents scans ions from the low end and stops at the top of each
                // range, which needs ascending slope order.
                Array.Sort(mzPeakIons, (ion1, ion2) => ion1.Slope.CompareTo(ion2.Slope));
                // Results come back through the two lists, and curIonNumber carries the ion
                // numbering from one peak to the next.
                FindMultiIonEvents(sortedSlopePeaks, mzPeakIons, eventsFound, ionsToUpdate, ref curIonNumber, _topSlopePeaks);


                i++;
                progress?.Report((double)i / mzPeakRanges.Length);
            }

            // When a loader is given, it receives the added ions and the rewritten copies before
            // the merged array is built.
            if(loader != null)
            {
                loader.LoadSingleIons(eventsFound);
                loader.UpdateIons(ionsToUpdate);
            }

            // The result is the original ions followed by the newly created ones. Rewrites made
            // inside FindMultiIonEvents went into copies, so each takes its original's place here.
            var finalIons = new ISingleIon[singleIons.Length + eventsFound.Count];
            Array.Copy(singleIons, finalIons, singleIons.Length);
            var rewritten = new Dictionary<(int, int, int), ISingleIon>();
            // Rewritten copies keep their original's group, scan and ion number, which lets this
            // key find the original's slot; if one ion was rewritten more than once, the last copy
            // in the list wins.
            foreach (var ion in ionsToUpdate) rewritten[(ion.StoriGroupId, ion.ScanNumber, ion.IonNumber)] = ion;
            for (int j = 0; j < singleIons.Length; j++)
                if (rewritten.TryGetValue((singleIons[j].StoriGroupId, singleIons[j].ScanNumber, singleIons[j].IonNumber), out var newIon)) finalIons[j] = newIon;

            // Added ions follow all originals, in the order they were created.
            Array.Copy(eventsFound.ToArray(), 0, finalIons, singleIons.Length, eventsFound.Count);

            progress?.Report(1.0);

            return finalIons;
        }


        /// <summary>
        /// An m/z span between two spectrum valleys. PeakIntensity is the highest spectrum point
        /// between them, and IonStartIndex to IonEndIndex is a half-open range into the m/z-sorted
        /// ions.
        /// </summary>
        class mzPeak
        {
            public mzPeak(double startMz, double endMz, double peakIntensity)
            {
                StartMz = startMz;
                EndMz = endMz;
                PeakIntensity = peakIntensity;
            }
            public double PeakIntensity { get; set; }
            public double StartMz { get; set; }
            public double EndMz { get; set; }
            public int IonStartIndex { get; set; }
            public int IonEndIndex { get; set; }  
        }

        /// <summary>
        /// One apex of the slope KDE. Index is its grid position and Stdv the width set by
        /// FitPeakToGaussian, which stays 0 when the fit is rejected. multiIonLevel stays 0 unless
        /// a taller base apex claims this one as its multiple.
        /// </summary>
        class SlopePeak
        {
            public int Index { get; set; }
            public double ApexSlope { get; set; }
            public double ApexHeight { get; set; }
            public double Stdv { get; set; }
            public double minSlopeRange { get; set; }
            public double maxSlopeRange { get; set; }
            public int multiIonLevel { get; set; }

        }

        /// <summary>
        /// Copies the range so the slope sort and the in-place rewrites that follow leave the
        /// m/z-sorted array untouched.
        /// </summary>
        static ISingleIon[] GetIonsFromMzPeak(mzPeak peak, ISingleIon[] ions)
        {
            var count = peak.IonEndIndex - peak.IonStartIndex;
            var extractedIons = new ISingleIon[count];
            Array.Copy(ions, peak.IonStartIndex, extractedIons, 0, count);
            return extractedIons;
        }

        /// <summary>
        /// Walks peaks in descending height. Each peak still at level 0 becomes a base and counts
        /// toward topN; peaks already marked as some base's multiple are passed over without
        /// counting. For each level, a later apex inside that level's range is marked with the
        /// level, and every ion whose slope is in (minSlope, maxSlope] is replaced by a copy plus
        /// level-1 new ions. Returns the number of ions taken at level 2.
        /// </summary>
        private int FindMultiIonEvents(IList<SlopePeak> peaks, Span<ISingleIon> mzPeakIons, List<ISingleIon> newIons,List<ISingleIon> ionsToUpdate, ref int MaxIonNumber, int topN = 1)
        {
            int found = 0;
            int count = 0, i = 0;
            while (count < topN && i < peaks.Count)
            {
                if(peaks[i].multiIonLevel == 0) { 
                    count++;

                    var ranges = GetMultiIonRanges(peaks[i]);
                    //iterare over mult ion levels
                    foreach (var level in ranges)
                    {
                        var mzlevel = level.Key;
                        (double minSlope, double maxSlope) = level.Value;

                        //loop to find the correct index
                        for (int j = i+1; j < peaks.Count; j++)
                        {
                            // Only later, shorter apexes can be marked, and this test is open at
                            // both ends, unlike the ion range below; an apex inside two ranges
                            // keeps the later level.
                            if (peaks[j].ApexSlope < maxSlope && peaks[j].ApexSlope > minSlope)
                            {
                                peaks[j].multiIonLevel = mzlevel;
                            }
                        }
                        // k restarts at 0 for each level, and the first loop skips slopes at or
                        // below minSlope.
                        int k = 0;
                        while( k < mzPeakIons.Length && mzPeakIons[k].Slope <= minSlope) k++;
                        while (k < mzPeakIons.Length && mzPeakIons[k].Slope <= maxSlope)
                        {
                            if(mzlevel == 2) found++;

                            var ion = mzPeakIons[k];
                            if (!_forceToApex)
                            { 
                                // The slope drops by (level-1) times the base apex: with an apex
                                // of 100000, an ion at 205000 becomes 105000 at level 2, and one
                                // at 300000 becomes 100000 at level 3. The copy keeps its ion
                                // number so it can take the original's place later.
                                var newIon = new SingleIon(ion.StoriGroupId, ion.ScanNumber, ion.IonNumber, ion.Mz, ion.Slope - (mzlevel - 1) * peaks[i].ApexSlope, ion.RSquared, ion.TimeOfBirth, ion.TimeOfDeath, true,1, null);
                                mzPeakIons[k] = newIon;
                                ionsToUpdate.Add(newIon);

                                // A level-n ion yields n-1 new ions with the same slope and fresh
                                // numbers, so n ions share the original's m/z and birth and death
                                // times.
                                for (int ionIndex = 1; ionIndex < mzlevel; ionIndex++)
                                {
                                    newIons.Add(new SingleIon(ion.StoriGroupId, ion.ScanNumber, ++MaxIonNumber, ion.Mz, ion.Slope - (mzlevel - 1) * peaks[i].ApexSlope, ion.RSquared, ion.TimeOfBirth, ion.TimeOfDeath, true, 1, null));
                                }
                            }
                            else
                            {
                                // With _forceToApex, every copy gets exactly the base apex slope
                                // instead of the shifted measured slope.
                                var newIon = new SingleIon(ion.StoriGroupId, ion.ScanNumber, ion.IonNumber, ion.Mz, peaks[i].ApexSlope, ion.RSquared, ion.TimeOfBirth, ion.TimeOfDeath, true, 1, null);
                                mzPeakIons[k] = newIon;
                                ionsToUpdate.Add(newIon);

                                for (int ionIndex = 1; ionIndex < mzlevel; ionIndex++)
                                {
                                    newIons.Add(new SingleIon(ion.StoriGroupId, ion.ScanNumber, ++MaxIonNumber, ion.Mz, peaks[i].ApexSlope, ion.RSquared, ion.TimeOfBirth, ion.TimeOfDeath, true, 1, null));
                                }
                            }

                            k++;
                        }
                    }
                }
                i++;
            }
            return found;
        }

        /// <summary>
        /// Keys run from 2 to _maxMultiIonLevel inclusive, which is 2 through 8 with the default.
        /// Each range is centred on level times the apex with half-width Stdv * _sigmaCutOff - 1:
        /// an apex of 100000, Stdv 5000 and cutoff 4 give (180001, 219999) at level 2. When Stdv is
        /// 0 the half-width is -1, the bounds cross, and no ion or apex falls inside.
        /// </summary>
        private Dictionary<int, Tuple<double, double>> GetMultiIonRanges(SlopePeak peak)
        {
            Dictionary<int, Tuple<double, double>> levels = new();
            for (int i = 2; i < _maxMultiIonLevel+1; i++)
            {
                levels.Add(i, new( peak.ApexSlope*i - (peak.Stdv*_sigmaCutOff - 1),(peak.ApexSlope * i + (peak.Stdv * _sigmaCutOff - 1))));
            }

            return levels;
        }

        /// <summary>
        /// Estimates width from the run of points around peak.Index that stay above
        /// peakHeightWindow of the apex height (20% by default). The width is stored only if SD *
        /// _sigmaCutOff + 1 is at most half the apex slope; otherwise Stdv keeps its previous
        /// value, which is 0 for a new peak.
        /// </summary>
        private void FitPeakToGaussian(SlopePeak peak, IProfileSpectrum profileSpectrum, double peakHeightWindow = 0.2)
        {
            var middle = peak.Index;
            var yValue = peak.ApexHeight;

            var mzs = profileSpectrum.GetMz();
            var intensities = profileSpectrum.GetIntensity();

            // end stops on the first point at or below the threshold, or at the array length, and
            // is left out of the slice.
            int end = middle;
            while (end < intensities.Length)
            {
                if (intensities[end] <= yValue * peakHeightWindow) break;
                end++;
            }
            // beginning stops on the first point at or below the threshold going left, or at 0,
            // and that point is kept in the slice.
            int beginning = peak.Index;
            while (beginning > 0)
            {
                if (intensities[beginning] <= yValue * peakHeightWindow) break;
                beginning--;
            }

            var xSpan = mzs.AsSpan().Slice(beginning, end - beginning);
            var ySpan = intensities.AsSpan().Slice(beginning, end - beginning);

            var SD = FitToGaussian(xSpan, ySpan);


            if ((SD * _sigmaCutOff + 1) > peak.ApexSlope/2) return; // peak width overlaps apex

            peak.Stdv = SD;
        }

        /// <summary>
        /// Each centroid becomes a SlopePeak whose Index is its distance from the profile's first
        /// slope divided by the grid step, truncated. After the widths are fitted, the peaks are
        /// sorted tallest first. Each surviving peak then removes every shorter peak whose apex
        /// lies strictly inside apex ± Stdv * _sigmaCutOff. A removed peak removes nothing itself,
        /// and a peak with Stdv 0 removes none. The returned list keeps the height order that
        /// FindMultiIonEvents depends on.
        /// </summary>
        private IList<SlopePeak> FindSlopeOrderedPeaks(Centroider centroider, IProfileSpectrum slopeSpectrum)
        {
            IList<SlopePeak> Slopes = new List<SlopePeak>();
            var cent = (IMzIntensityData)centroider.CalculateCentroidData(slopeSpectrum);
            var CentroidedMZs = cent.GetMz();
            var CentroidedIntensities = cent.GetIntensity();
            for (int k = 0; k < CentroidedMZs.Length; k++)
            {
                var peak = new SlopePeak
                {
                    ApexSlope = CentroidedMZs[k],
                    ApexHeight = CentroidedIntensities[k],
                    Index = (int)((CentroidedMZs[k] - slopeSpectrum.FirstMz) / _slopeSampleRate),
                };
                FitPeakToGaussian(peak, slopeSpectrum);
                Slopes.Add(peak);

            }


            var sortedPeaks = Slopes.OrderByDescending(x => x.ApexHeight).ToList();
            var peaksToRemove = new List<SlopePeak>();
            for (int i = 0; i < sortedPeaks.Count(); i++)
            {
                //remove peak overlaps
                if (peaksToRemove.Contains(sortedPeaks[i])) continue;

                var maxSlope = sortedPeaks[i].ApexSlope + sortedPeaks[i].Stdv*_sigmaCutOff;
                var minSlope = sortedPeaks[i].ApexSlope - sortedPeaks[i].Stdv * _sigmaCutOff;
                for (int j = i+1; j < sortedPeaks.Count(); j++)
                {
                    if(sortedPeaks[j].ApexSlope < maxSlope && sortedPeaks[j].ApexSlope > minSlope)
                    {
                        peaksToRemove.Add(sortedPeaks[j]);
                    }
                }
            }

            foreach (var peak in peaksToRemove)
            {
                sortedPeaks.Remove(peak);
            }
            return sortedPeaks;
        }

        /// <summary>
        /// Point i is a valley when it is lower than the point before it and no higher than the
        /// point after, and the curve rises again after any flat run. Each valley closes a peak
        /// that reaches back to the previous valley, left, and claims the ions not yet claimed with
        /// m/z up to the valley's m/z. The peak is kept only if it has ions and its highest point
        /// reaches peakPickingFilterPercent of the spectrum maximum.
        /// </summary>
        private ICollection<mzPeak> FindMzPeaks(IMzIntensityData mzSpectrum, ISingleIon[] ions, double peakPickingFilterPercent = .01)
        {
            var mz = mzSpectrum.GetMz();
            var intensities = mzSpectrum.GetIntensity();
            var peaks = new List<mzPeak>();
            // maxInt holds that threshold rather than the maximum itself: with 0.01 a peak must
            // reach 1% of the tallest point.
            var maxInt = intensities.Max() * peakPickingFilterPercent;
            int left = 0;
            int ionCounter = 0;

            for (int i = 1; i < mz.Length - 1; i++)
            {
                if (intensities[i - 1] > intensities[i] && intensities[i] <= intensities[i + 1])
                {
                    //skip to end of plateus
                    int k = i+1;
                    while (k < mz.Length && intensities[i] == intensities[k]) k++;

                    // A flat run that falls again or reaches the end leaves left unchanged, so the
                    // next valley's peak also covers this stretch.
                    if(k < mz.Length && intensities[i] < intensities[k]) // gone down false positive
                    {
                        List<ISingleIon> mzIons = new();

                        // Ions under a peak that fails the intensity test are still consumed, so
                        // they end up in no peak.
                        int ionCounterStart = ionCounter;
                        while (ions[ionCounter].Mz <= mz[i])
                        {
                            mzIons.Add(ions[ionCounter++]);
                        }

                        if (mzIons.Count > 0)
                        {
                            double peakInt = 0;
                            for (int j = left; j <= i; j++)
                            {
                                if (intensities[j] > peakInt)
                                {
                                    peakInt = intensities[j];
                                }
                            }
                            if (peakInt >= maxInt)
                            {
                                peaks.Add(new mzPeak(mz[left], mz[k], peakInt) { IonStartIndex = ionCounterStart, IonEndIndex = ionCounter });
                            }
                        }

                        // The next peak starts at this valley's first point i, while this peak's
                        // EndMz used mz[k], the end of the flat run.
                        left = i;
                    }

                }
            }

            return peaks;
        }

        /// <summary>
        /// Fits ln y as a quadratic a x² + b x + c by normal equations. For a Gaussian a =
        /// -1/(2σ²), so 2*sqrt(-ln2/a) is its full width at half maximum, which is then divided by
        /// 2.634. Points with zero intensity give -infinity and are dropped. Any exception from the
        /// fit returns 0, which leaves a zero width.
        /// </summary>
        private double FitToGaussian(Span<double> xValues, Span<double> yValues)
        {
            var cleanedX = new List<double>();
            var cleanedY = new List<double>();
            for (int i = 0; i < xValues.Length; i++)
            {

                var newY = Math.Log(yValues[i]);
                if (!double.IsInfinity(newY))
                {
                    cleanedX.Add(xValues[i]);
                    cleanedY.Add(newY);
                }
            }
            try
            {
                var fit = MathNet.Numerics.Polynomial.Fit(cleanedX.ToArray(), cleanedY.ToArray(), 2, DirectRegressionMethod.NormalEquations);
                var a = fit.Coefficients[2];
                var b = fit.Coefficients[1];
                var c = fit.Coefficients[0];


                var mean = -1 * (b / (2 * a));
                var amplitudeCoef = Math.Exp(fit.Evaluate(mean));
                var SD = 2 * Math.Sqrt((-Math.Log(2)) / a)/ 2.634;

                return SD;


            }
            catch (Exception e)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Builds a density profile on a grid from the smallest to the largest value. Each value
        /// adds a Normal(value, stdDev) density to the grid, walking outward from its cell until
        /// the density drops below cutoff. The grid is not extended past the data, so kernel tails
        /// beyond the minimum and maximum are cut off.
        /// </summary>
        IProfileSpectrum? CreateKde(double[] data, double stdDev, double cutoff, double sampleRate)
        {
            if (!data.IsNotNullAndAny()) return null;

            var minMass = data.Min();
            var maxMass = data.Max();

            // Count is floor((max - min) / sampleRate) + 1: values from 100000 to 150000 at step
            // 10000 give 6 grid points.
            int count = (int)((maxMass - minMass) / sampleRate) + 1;
            var mzs = new double[count];
            var intensities = new double[count];

            Parallel.For(0, count, i =>
            {
                var mz = minMass + i * sampleRate;
                mzs[i] = mz;
            });

            // Values are spread in parallel and several can hit the same cell, so each addition
            // goes through AtomicDoubleAdd.
            Parallel.For(0, data.Length, i =>
            {
                var n = new Normal(data[i], stdDev);
                // startPos is the cell at or below the value. The downward walk includes it and
                // the upward walk begins one above, so no cell is counted twice. Density only
                // falls moving away from the mean, so the first value under cutoff can end each
                // walk. With bandwidth 25000 and cutoff 1e-7, the peak density is about 1.6e-5, so
                // each kernel reaches about 3.2 bandwidths, some 80000 either side.
                var startPos = (int)((data[i] - minMass) / sampleRate);

                int index = startPos;
                while (index >= 0)
                {
                    var dens = n.Density(mzs[index]);
                    if (dens < cutoff) break;
                    Welveza.Tools.Utility.AtomicDoubleAdd(ref intensities[index--], dens);
                }

                index = startPos + 1;
                while (index < mzs.Length)
                {
                    var dens = n.Density(mzs[index]);
                    if (dens < cutoff) break;
                    Welveza.Tools.Utility.AtomicDoubleAdd(ref intensities[index++], dens);
                }
            });

            return new ProfileSpectrum(mzs, intensities);
        }

        /// <summary>
        /// Keys read by the constructor; EnsureDefaultValues fills in a default for each one.
        /// </summary>
        public class Parameters : ParametersBase
        {
            public static string MzPPM = "MzPPM";
            public static string SlopeSampleRate = "SlopeSampleRate";
            public static string SlopKDEBandwidth = "SlopKDEBandwidth";
            public static string SigmaCutOff = "SigmaCutOff";
            public static string MaxMultiIonLevel = "MaxMultiIonLevel";
            public static string TopSlopePeaks = "TopSlopePeaks";
            public static string MzPeakPickerPercentCutoff = "MzPeakPickerPercentCutoff";

            public static string ForceToApex = "ForceToApex";

            /// <summary>
            /// Defaults are 1 ppm m/z binning, a slope grid of 10000 with a KDE bandwidth of 25000,
            /// a 4-sigma cutoff, multiples up to 8, one base slope per m/z peak, a 1% peak
            /// threshold, and measured slopes shifted rather than forced to the apex.
            /// </summary>
            public override void EnsureDefaultValues()
            {
                SetParameter(MzPPM, 1);
                SetParameter(SlopeSampleRate, 10000);
                SetParameter(SlopKDEBandwidth, 25000);
                SetParameter(SigmaCutOff, 4);
                SetParameter(MaxMultiIonLevel, 8);
                SetParameter(TopSlopePeaks, 1);
                SetParameter(MzPeakPickerPercentCutoff, .01);
                SetParameter(ForceToApex, false);
            }
        }
    }
}
