/*
 * Finds neutral monoisotopic masses in a centroided spectrum by fitting averagine isotope profiles
 * at each candidate charge and keeping fits whose score clears a threshold. Thrash reads its
 * settings from Parameters and passes them to ThrashAim, which walks the spectrum from high to low
 * m/z. Each peak above signal-to-noise sets a window, MatchUtility.match scores every charge in
 * range, and the best score is converted to an RL value by a charge-specific curve. An accepted
 * fit is subtracted from a working copy of the intensities, and the same region is searched again.
 * The accepted charge states are then returned one per mass, or grouped across charges and
 * harmonics and voted on by nominal mass. The averagine cache is the only state kept across calls.
 */
using Welveza.MassSpectrometry;
using Welveza.Tools;
using TopDownProteomics.IO.MzML;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.MassSpectrometry.PairCollections;
using TopDownProteomics.Tools;

namespace Welveza.SpectralProcessing.Deconvolution
{
    /// <summary>
    /// Adapts the THRASH search to IAnalysisToInferMass. An instance keeps its parameters and
    /// averagine cache, and each InferMass call builds a new ThrashAim to do the work.
    /// </summary>
    public class Thrash : IAnalysisToInferMass
    {
        /// <summary>
        /// Both arguments are stored as given. The cache is consulted by ThrashAim for every
        /// averagine lookup, including one per charge tried at each candidate peak.
        /// </summary>
        public Thrash(ThrashParameters parameters, IThrashAveragineCache averagineDistributionCache)
        {
            Parameters = parameters;
            AveragineDistributionCache = averagineDistributionCache;
        }

        public ThrashParameters Parameters { get; }

        public IThrashAveragineCache AveragineDistributionCache { get; }
        /// <summary>
        /// Reported masses come from the monoisotopic m/z of each fit, so they are monoisotopic.
        /// </summary>
        public TopDownProteomics.Chemistry.MassType MassType => TopDownProteomics.Chemistry.MassType.Monoisotopic;
        /// <summary>
        /// The search treats each array element as one peak, so the input is expected to be
        /// centroided.
        /// </summary>
        public PeakDataType PeakDataType => PeakDataType.Centroided;

        public ICollection<IInferredNeutralMass> InferMass(IMzSpectrum spectrum, CancellationToken cancellationToken = default, IProgress<double>? progress = null)
        {
            // Scans the spectrum's full m/z range.
            return InferMass(spectrum, spectrum.FirstMz, spectrum.LastMz, cancellationToken, progress);
        }

        public ICollection<IInferredNeutralMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz, CancellationToken cancellationToken = default, IProgress<double>? progress = null)
        {
            // Uses the same bounds as the scan window.
            return InferMass(spectrum, startMz, endMz, startMz, endMz, cancellationToken, progress);
        }

        public ICollection<IInferredNeutralMass> InferMass(IMzSpectrum spectrum, double startMz, double endMz, double windowStartMz, double windowEndMz, CancellationToken cancellationToken = default, IProgress<double>? progress = null)
        {
            // Every setting is read from Parameters on each call, so changing Parameters between
            // calls affects the next search.
            var min_sn_ratio = Parameters.GetParameter<double>(ThrashParameters.SignalToNoiseCutoff);
            var min_RL_value = Parameters.GetParameter<double>(ThrashParameters.MinimumRL);
            var max_charge_to_check = Parameters.GetParameter<int>(ThrashParameters.MaximumCharge);
            var minChargeToCheck = Parameters.GetParameter<int>(ThrashParameters.MinimumCharge);
            var max_mass_to_check = Parameters.GetParameter<double>(ThrashParameters.MaximumMass);
            var minMassToCheck = Parameters.GetParameter<double>(ThrashParameters.MinimumMass);
            var aver_mass_tolerance = Parameters.GetParameter<double>(ThrashParameters.AveragineToleranceInPpm);
            var chargeStateBinnningMassTolerance = Parameters.GetTolerance(ThrashParameters.ChargeStateBinningMassTolerance);
            var minMassVotingScore = Parameters.GetParameter<double>(ThrashParameters.MinimumMassVotingScore);
            var max_harmonic_to_search = Parameters.GetParameter<int>(ThrashParameters.MaximumHarmonic);
            var extend_averagine_window = Parameters.GetParameter<bool>(ThrashParameters.UseWindowExtension);
            var always_use_RL = Parameters.GetParameter<bool>(ThrashParameters.AlwaysUseRL);
            var usePlusOneChargeFilter = Parameters.GetParameter<bool>(ThrashParameters.PlusOneChargeFilter);
            var window_size = Parameters.GetParameter<double>(ThrashParameters.WindowSize);
            var polarity = Parameters.GetParameter<int>(ThrashParameters.Polarity);
            var minSignalToNoiseForLowMass = Parameters.GetParameter<double>(ThrashParameters.SignalToNoiseCutoffForLowMass);

            // THRASH needs a noise baseline and noise level near each peak for its signal-to-noise
            // tests. A spectrum without sampled noise throws here, before any search work starts.
            if (spectrum.SampledNoise == null)
            {
                throw new TopDownException("THRASH cannot handle spectra without noise.");
            }
            ThrashAim tha = new ThrashAim(AveragineDistributionCache);
            // The window bounds become the scan range of ThrashAim.Thrash. All other settings pass
            // through unchanged, in the order its signature expects.
            var msdata = tha.Thrash(spectrum, windowStartMz, windowEndMz, min_sn_ratio, min_RL_value, minChargeToCheck, max_charge_to_check, minMassToCheck, max_mass_to_check,
                aver_mass_tolerance, chargeStateBinnningMassTolerance, minMassVotingScore, max_harmonic_to_search, minSignalToNoiseForLowMass, cancellationToken, progress, extend_averagine_window, always_use_RL, usePlusOneChargeFilter, window_size, polarity);
            return msdata;
        }

        /// <summary>
        /// Holds the search itself. Its only field is the averagine cache.
        /// </summary>
        internal class ThrashAim
        {
            private IThrashAveragineCache _averagineCache;

            /// <summary>
            /// Added to the requested window size on both sides of a candidate peak, so a 1.0
            /// window reaches 1.05 m/z each way.
            /// </summary>
            private const double WIGGLE = 0.05;
            /// <summary>
            /// Used to convert between m/z and neutral mass. Polarity sets the sign of its
            /// contribution: with polarity -1 each charge subtracts one proton mass.
            /// </summary>
            public const double PROTON_MASS = 1.00727647;
            /// <summary>
            /// Isotope spacing used to extend the left window edge and to compare masses that
            /// differ by one isotope.
            /// </summary>
            private const double AVER_PEAK_SPACING_MZ = 1.00235;
            private const double DATA_WIN_SIZE_MZ = 1.0;
            private const double DATA_WIN_OFFSET_MZ = 0.5;

            public ThrashAim(IThrashAveragineCache averagineCache)
            {
                _averagineCache = averagineCache;
            }
            /// <summary>
            /// Intensities and noise levels are copied into local arrays with ToArray. Accepted
            /// fits are subtracted from that copy, so later candidates are scored against what
            /// earlier fits left behind.
            /// </summary>
            public ICollection<IInferredNeutralMass> Thrash(IMzSpectrum spectrum, double begin_mz,
                double end_mz, double min_sn_ratio, double min_RL_value, int minChargeToCheck, int max_charge_to_check, double minMassToCheck, double max_mass_to_check,
                double ppmAveragineTolerance, Tolerance chargeStateBinningMassTolerance, double votingThreshold, int maxHarmonicToSearch, double minSignalToNoiseForLowMass = 1.5,
                CancellationToken cancellationToken = default, IProgress<double>? progress = null, bool extendWindowL = false, bool alwaysUseRL = false, bool usePlusOneChargeFilter = false,
                double windowSize = 1.0, int polarity = -1)
            {
                // Collects every accepted fit as a single-charge result before any grouping.
                List<ThrashInferredChargeState> matched_peak_data_list = new List<ThrashInferredChargeState>();

                if (spectrum.SampledNoise == null)
                {
                    throw new TopDownException("Sampled noise required.");
                }
                // Noise intensity minus baseline gives the noise level at each sampled noise
                // point. The baseline and level arrays stay index-aligned with noiseMz.
                double[] noiseMz = spectrum.SampledNoise.GetMz();
                var baselinearray = spectrum.SampledNoise.GetBaseline();
                double[] noisearray = spectrum.SampledNoise.GetIntensity().ToArray();
                for (int i = 0; i < noisearray.Length; i++)
                {
                    noisearray[i] = noisearray[i] - baselinearray[i];
                }

                //setup spectrum arrays
                var mzArray = spectrum.GetMz();
                double[] intensities = spectrum.GetIntensity().ToArray();

                // The scan starts at the last point unless end_mz lies inside the data. In that
                // case point_from_mz gives the exact index or, failing that, the first point above
                // end_mz.
                int end_point = mzArray.Length - 1;
                if (end_mz < mzArray[end_point])
                {
                    end_point = point_from_mz( end_mz, mzArray );
                }

                // The scan stops at index 0 unless begin_mz lies above the first point, found the
                // same way.
                int begin_point = 0;
                if (begin_mz > mzArray[0])
                {
                    begin_point = point_from_mz(begin_mz, mzArray);
                }

                // Noise lookup starts at the highest noise m/z and only moves down, following the
                // descending scan of the peaks.
                int noise_start_search_point = noiseMz.Length - 1;

                //setup for % complete reporting
                double full_range_total = end_point - begin_point;
                // full_range_total is the index span used for progress. A window size of zero or
                // less makes each candidate compute its own window from the averagine width at the
                // minimum charge.
                bool resetWindowSizeAfterCharge = false;

                if (windowSize <= 0)
                {
                    resetWindowSizeAfterCharge = true;
                }

                // Each pass finds the highest remaining point above signal-to-noise at or below
                // end_point. The loop ends on cancellation, or when no such point lies at or above
                // begin_point. end_point only moves down when a region yields no accepted fit, so
                // a region keeps being searched while fits are accepted there.
                while (true)
                {                    
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    if (progress != null)
                    {
                        // Progress is the share of the range already passed. With begin_point 0
                        // and end_point moving from 1000 to 250, this reports 1.0 - 250 / 1000 =
                        // 0.75.
                        progress.Report(1.0 - (end_point - begin_point) / full_range_total);
                    }
                    // A result of -1 is always below begin_point, which ends the scan.
                    int point_above_sn = GetNextPointAboveSignalToNoise(mzArray, intensities, noiseMz, baselinearray, noisearray, end_point, min_sn_ratio, ref noise_start_search_point);
                    if (point_above_sn < begin_point)
                    {
                        break;
                    }

                    if (resetWindowSizeAfterCharge)
                    {
                        windowSize = DetermineMaximumPossibleWindowSize(minChargeToCheck, polarity, mzArray[point_above_sn]);
                    }

                    int window_size_left, window_size_right;
                    GetWindowBounds(mzArray, point_above_sn, windowSize, out window_size_left, out window_size_right);
                    // A window holding only the candidate point can't contain an isotope pattern,
                    // so the scan jumps to the point left of it.
                    if (window_size_right == window_size_left)
                    {
                        end_point = window_size_left - 1;
                        continue;
                    }

                    // Converts the ppm setting into an absolute m/z tolerance at the candidate's
                    // m/z. For example, 10 ppm at m/z 1000 gives 0.01. The same value is used for
                    // matching and for subtracting the fit.
                    double averagineSubTolerance = mzArray[point_above_sn] * ppmAveragineTolerance / 1e6;
                    
                    int current_charge;

                    // The charge range is narrowed to charges at which this m/z could give a mass
                    // within the mass limits. ProteomicsUtility.FindCharge computes these and the
                    // results are floored, then clamped by the configured minimum and maximum
                    // charge. An empty range runs the charge loop zero times, which counts as no
                    // match.
                    int max_charge_to_search = (int)(Math.Floor(Welveza.Tools.ProteomicsUtility.FindCharge(max_mass_to_check, mzArray[point_above_sn], true)));
                    max_charge_to_search = Math.Min(max_charge_to_check, max_charge_to_search);
                    int min_charge_to_search = (int)(Math.Floor(Welveza.Tools.ProteomicsUtility.FindCharge(minMassToCheck, mzArray[point_above_sn], true)));
                    min_charge_to_search = Math.Max(minChargeToCheck, min_charge_to_search);
                    //outerloop
                    double figure_of_merit_final;
                    // Repeats the charge search at the same candidate until a pass fails the RL
                    // threshold. Each accepted pass subtracts its fit from intensities, so the
                    // next pass sees only the residual.
                    do
                    {
                        // Going by their assignments, main_mass holds the best figure of merit and
                        // main_matching_peak holds the charge. main_scaling_factor holds the
                        // monoisotopic m/z, main_monoisotopic_mz holds the scaling factor, and
                        // main_intensity holds the index of the matched spectrum point. A
                        // main_matching_peak of 0 means no charge matched.
                        figure_of_merit_final = 0.0;
                        double main_mass = 0;
                        double main_scaling_factor = 0;
                        double main_monoisotopic_mz = 0;
                        int main_intensity = 0;
                        int main_matching_peak = 0;

                        //innerloop
                        for (int currChargeIndex = min_charge_to_search; currChargeIndex <= max_charge_to_search; currChargeIndex++)
                        {
                            // Neutral mass for this charge. At m/z 1000, charge 2 and polarity -1
                            // this is 2000 - 2 × 1.00727647 = 1997.985.
                            current_charge = currChargeIndex;
                            double mass_to_check = mzArray[point_above_sn] * current_charge + (polarity * current_charge * PROTON_MASS);

                            // The averagine profile for that mass is the template that match
                            // compares against.
                            ThrashAveragineInfo averagineInfo = _averagineCache.GetAveragineInformation(mass_to_check);

                            int local_left_window = window_size_left; //save it for checking
                            // With window extension on, the left edge moves left over points
                            // within 10 ppm of one isotope spacing below the first or second
                            // window point, at this charge. The walk stops once the comparison for
                            // the first point returns a value above zero, or when index 1 is
                            // reached.
                            if (extendWindowL)
                            {
                                int max_wind = local_left_window - 1;
                                double v1 = mzArray[window_size_left] - AVER_PEAK_SPACING_MZ / current_charge;
                                double v2 = mzArray[window_size_left + 1] - AVER_PEAK_SPACING_MZ / current_charge;
                                int pm1_res1 = Tolerance.IsWithinTolerance(v1, mzArray[max_wind], Tolerance.Create("10ppm"));
                                int pm1_res2 = Tolerance.IsWithinTolerance(v2, mzArray[max_wind], Tolerance.Create("10ppm"));
                                while (pm1_res1 <= 0 && (max_wind > 1))
                                {
                                    if (pm1_res1 == 0 || pm1_res2 == 0)
                                    {
                                        local_left_window = max_wind;
                                    }
                                    pm1_res2 = Tolerance.IsWithinTolerance(v2, mzArray[max_wind], Tolerance.Create("10ppm"));
                                    pm1_res1 = Tolerance.IsWithinTolerance(v1, mzArray[--max_wind], Tolerance.Create("10ppm"));
                                }
                            }

                            // Scores this charge over the window. The noise baseline and level
                            // passed in are those at the noise index last reached by the
                            // signal-to-noise search. A figure of merit of 0 means no candidate
                            // point fitted.
                            MatchUtility.match(baselinearray[noise_start_search_point],
                                noisearray[noise_start_search_point],
                                min_sn_ratio,
                                current_charge,
                                local_left_window,
                                window_size_right,
                                mzArray.Length,
                                mzArray,
                                intensities,
                                averagineInfo,
                                averagineSubTolerance,
                                minSignalToNoiseForLowMass,
                                out double figure_of_merit,
                                out double mono_mz,
                                out double scaling_factor,
                                out int matching_peak
                            );

                            // With alwaysUseRL, each charge's merit is converted to RL before
                            // comparison, so charges compete on RL. A later charge also replaces
                            // the best so far when that best is charge 1 and the new RL clears
                            // min_RL_value, even if the new RL is lower.
                            if (alwaysUseRL)
                            {
                                double RLmatch_value = get_RL_from_FOM(figure_of_merit, current_charge);
                                if (RLmatch_value > figure_of_merit_final)
                                {
                                    figure_of_merit_final = RLmatch_value;
                                    main_mass = figure_of_merit;
                                    main_matching_peak = current_charge;
                                    main_scaling_factor = mono_mz;
                                    main_monoisotopic_mz = scaling_factor;
                                    main_intensity = matching_peak;
                                }
                                else if (main_matching_peak == 1 && RLmatch_value > min_RL_value)
                                {
                                    figure_of_merit_final = RLmatch_value;
                                    main_mass = figure_of_merit;
                                    main_matching_peak = current_charge;
                                    main_scaling_factor = mono_mz;
                                    main_monoisotopic_mz = scaling_factor;
                                    main_intensity = matching_peak;
                                }
                            }
                            else
                            {
                                // Without alwaysUseRL, charges compete on raw merit. Because the
                                // comparison is strict, a tie keeps the lower charge.
                                if (figure_of_merit > main_mass)
                                {
                                    main_mass = figure_of_merit;
                                    main_matching_peak = current_charge;
                                    main_scaling_factor = mono_mz;
                                    main_monoisotopic_mz = scaling_factor;
                                    main_intensity = matching_peak;
                                }
                            }

                        } //end for current_charge_index....

                        // A charge was chosen. Without alwaysUseRL, its merit is converted to RL
                        // only at this point.
                        if (main_matching_peak > 0)
                        {
                            if (!alwaysUseRL)
                            {
                                figure_of_merit_final = get_RL_from_FOM(main_mass, main_matching_peak);
                            }

                            // At this point if the RL is above the minimum ReLim, its for sure its a good one
                            if (figure_of_merit_final >= min_RL_value)
                            {
                                // Convert the monoisotopic mass back to an mass according to the charge
                                double true_m1 = main_scaling_factor * main_matching_peak + (polarity * main_matching_peak * PROTON_MASS);
                                // Rebuilds the neutral mass from the monoisotopic m/z and charge.
                                // The averagine for this mass supplies the profile and
                                // most-abundant index, used both for the reported intensity and
                                // for subtracting the fit.
                                ThrashAveragineInfo infoForMatchedPeak = _averagineCache.GetAveragineInformation(true_m1);
                                double[] dist_avg = infoForMatchedPeak.Intensities;
                                var max_avgn_index = infoForMatchedPeak.MaxIndex;

                                // A fit outside the mass limits is not reported, but it is still
                                // subtracted from the spectrum below.
                                if ((true_m1 >= minMassToCheck) && ((true_m1 <= max_mass_to_check)))
                                {
                                    // Most abundant m/z is the monoisotopic m/z plus
                                    // max_avgn_index proton masses divided by the charge. For
                                    // example, 999.5 at charge 2 with index 3 gives 999.5 + 1.5109
                                    // = 1001.011. Intensity is the summed averagine intensities
                                    // times the scaling factor.
                                    double main_mono_mz = main_scaling_factor + max_avgn_index * PROTON_MASS / main_matching_peak;
                                    double main_int = dist_avg.Sum() * main_monoisotopic_mz;
                                    matched_peak_data_list.Add(new ThrashInferredChargeState() { Mass = true_m1, Charge = main_matching_peak, MonoisotopicMz = main_scaling_factor, MostAbundantMz = main_mono_mz, Score = figure_of_merit_final, Intensity = main_int, ScalingFactor = main_monoisotopic_mz });
                                }

                                // zero the already matched averagine profile out
                                zero_averagine_distribution(mzArray, intensities, main_monoisotopic_mz, main_intensity, main_matching_peak, max_avgn_index, dist_avg, averagineSubTolerance);
                            } //end if(RLmatch_value >= min_RL_value)
                            else
                            {
                                // A charge that fails the RL threshold moves the scan past the
                                // window's left edge. figure_of_merit_final stays below
                                // min_RL_value, so the do loop ends as well.
                                end_point = window_size_left - 1;
                            }
                        } //end if (main_matching_peak > 0)
                        else
                        {
                            // No charge matched, so the scan skips the whole window.
                            end_point = window_size_left - 1;
                        }

                    } while (figure_of_merit_final >= min_RL_value);
                } //end while i<points


                // A binning tolerance of zero or less skips grouping. Each fit becomes its own
                // mass, with Intensity set to its intensity divided by its charge.
                if(chargeStateBinningMassTolerance.Value <= 0)
                {
                    return matched_peak_data_list.Select(x => new ThrashInferredNeutralMass([x])
                    {
                        Intensity =x.Intensity / x.Charge,
                        SumIntensity = x.Intensity,
                        Mass = x.Mass,
                        MassType = TopDownProteomics.Chemistry.MassType.Monoisotopic,
                        Score = x.Score
                    }).ToList<IInferredNeutralMass>();
                }

                // Otherwise fits are grouped across charge states and harmonics, then voted on by
                // nominal mass.
                return GetCombinedChargeStates(matched_peak_data_list, chargeStateBinningMassTolerance, votingThreshold, maxHarmonicToSearch, usePlusOneChargeFilter, spectrum.FirstMz, minMassToCheck, max_mass_to_check, minChargeToCheck, max_charge_to_check);
            }

            /// <summary>
            /// Window width at a charge is the averagine's isotope count divided by that charge, in
            /// m/z; for example, 30 isotopes at charge 3 gives 10. Called with the minimum charge,
            /// it gives the widest window any charge in range can need.
            /// </summary>
            private double DetermineMaximumPossibleWindowSize(int charge, int polarity, double mz)
            {
                double sampleMass = mz * charge + (polarity * charge * PROTON_MASS);
                return (double)_averagineCache.GetAveragineInformation(sampleMass).Intensities.Length / (double)charge;
            }

            /// <summary>
            /// Walks down from start_search_point and returns the first index where (intensity -
            /// noise baseline) / noise level exceeds min_sn_ratio, or -1 if there is none. The loop
            /// condition stops before index 0, so index 0 is never tested.
            /// </summary>
            private int GetNextPointAboveSignalToNoise(double[] mz, double[] intensity, double[] noiseMz, double[] noiseBaseline, double[] noiseLevel,
                int start_search_point, double min_sn_ratio, ref int noiseStartIndex)
            {
                while (start_search_point > 0)
                {
                    // noiseStartIndex moves down until its noise m/z is at or below the peak m/z,
                    // or reaches 0. Peaks are visited in descending m/z, so the index never has to
                    // move back up. For example, noise at 500, 600 and 700 with a peak at 650
                    // moves the index from 2 to 1.
                    while (noiseMz[noiseStartIndex] > mz[start_search_point] && noiseStartIndex > 0)
                    {
                        noiseStartIndex--;
                    }

                    if ((intensity[start_search_point] - noiseBaseline[noiseStartIndex]) / noiseLevel[noiseStartIndex] > min_sn_ratio)
                        return start_search_point;
                    start_search_point--;
                }
                return -1;
            }

            /// <summary>
            /// The right bound is the last index below mz[point] + (windowSize + WIGGLE). The left
            /// bound is the first index above mz[point] - (windowSize + WIGGLE), and never below 1.
            /// Both bounds include point_above_sn. For a point at 800 with size 1.0, the window
            /// covers m/z strictly between 798.95 and 801.05.
            /// </summary>
            private void GetWindowBounds(double[] mz, int point_above_sn, double windowSize, out int windowLeft, out int windowRight)
            {
                double mass_window_size = windowSize + WIGGLE;

                windowLeft = point_above_sn;
                while ((windowLeft > 0) && mz[windowLeft] > mz[point_above_sn] - mass_window_size)
                {
                    windowLeft--;
                }
                windowLeft++;
                windowRight = point_above_sn;
                while (windowRight < mz.Length && mz[windowRight] < mz[point_above_sn] + mass_window_size)
                {
                    windowRight++;
                }
                windowRight--;
            }
            /// <summary>
            /// Requires ascending m/z. Returns the index of an exact match, otherwise the index of
            /// the first larger value. In [100, 200, 300], a search for 250 returns 2, and a value
            /// above every point returns the array length.
            /// </summary>
            private static int point_from_mz(double mz, double[] spectrum_mz)
            {
                int result = Array.BinarySearch<double>(spectrum_mz, mz);
                if (result >= 0)
                    return result;
                return ~result;
            }

            /// <summary>
            /// Scales the array in place so its maximum becomes 1, and returns the first index
            /// holding that maximum.
            /// </summary>
            private int get_avgn_dist_max(double[] aver_intensities)
            {
                double max = 0.0;
                int k = 0;
                for (int i = 0; i < aver_intensities.Length; ++i)
                {
                    if (aver_intensities[i] > max)
                    {
                        k = i;
                        max = aver_intensities[i];
                    }
                }

                for (int i = 0; i < aver_intensities.Length; ++i)
                {
                    aver_intensities[i] = aver_intensities[i] / max;
                }
                return k;
            }

            /// <summary>
            /// Averagine distribution for the mass, computed by Mercury7 with 1e-6 and the proton
            /// mass as its arguments.
            /// </summary>
            private static IIsotopicDistribution RunMercury7(double mass, ICoreInformationProvider infoProvider)
            {
                return Welveza.MassSpectrometry.AveragineUtility.GetAveragineDistribution(new Mercury7(1e-6, 1.007276466), mass, infoProvider);
            }

            /// <summary>
            /// Returns the distribution scaled to a maximum of 1. Unlike get_avgn_dist_max, ties
            /// leave avgn_distr_max on the last index holding the maximum.
            /// </summary>
            public static double[] CreateAveragineIntensityArray(double mass, ICoreInformationProvider infoProvider, out int avgn_distr_max)
            {
                IIsotopicDistribution iis = RunMercury7(mass, infoProvider);
                double[] retVal = new double[iis.Length];
                var distr_tmp = iis.Intensities;
                double max = distr_tmp.Max();
                avgn_distr_max = 0;
                for (int i = 0; i < iis.Length; i++)
                {
                    retVal[i] = distr_tmp[i] / max;
                    if (distr_tmp[i] == max)
                    {
                        avgn_distr_max = i;
                    }
                }
                return retVal;
            }

            /// <summary>
            /// Converts a figure of merit into an RL value between 0 and 1, using a curve chosen by
            /// charge. A merit of 0 or less gives 0, and so does charge 0. For example, charge 1
            /// with merit 10 gives exp(-17.26 × 10^-1.6591) ≈ exp(-0.378) ≈ 0.685.
            /// </summary>
            private double get_RL_from_FOM(double FOM, int charge)
            {
                if (FOM <= 0)
                    return 0.0;
                /*  ### Here the RL is calculated form the FOM, based on the charge analysis from Fig. S3 and Data shown in Fig. 5c of Horn et al 2000.
			Caveat!!!!  Make sure that the distributions are all scaled the same!!!  */
                double RL;

                switch (charge)
                {
                    case 0:
                        RL = 0.0;
                        break;
                    case 1:
                        RL = Math.Exp(-17.26 * Math.Pow(FOM, -1.6591));
                        break;
                    case 2:
                        // For charge 2, a merit above 13 returns a fixed 0.99 instead of following
                        // the curve.
                        if (FOM > 13)
                            RL = 0.99;
                        else
                            RL = Math.Exp(-19.504 * Math.Exp(-44.115E-3 * FOM));
                        break;
                    case 3:
                        RL = Math.Exp(-73.032 * Math.Pow(FOM, -2.4782));
                        break;
                    case 4:
                        RL = Math.Exp(-500 * Math.Pow(FOM, -3.4658));
                        break;
                    case 5:
                        RL = Math.Exp(-27.370 * Math.Exp(-0.62158 * FOM));
                        break;
                    case 6:
                        RL = Math.Exp(-1000 * Math.Pow(FOM, -4.2));
                        break;
                    case 7:
                        RL = Math.Exp(-30 * Math.Exp(-0.65 * FOM));
                        break;
                    case 8:
                        RL = Math.Exp(-17.028 * Math.Exp(-0.60405 * FOM));
                        break;
                    case 9:
                    case 10:
                        RL = Math.Exp(-18.901 * Math.Exp(-0.58 * FOM));
                        break;
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                        RL = Math.Exp(-18.901 * Math.Exp(-0.58 * FOM));
                        break;
                    // Charges above 15, and negative charges, use this curve. For example, merit 5
                    // gives exp(-6 × e^-2) ≈ 0.44.
                    default:
                        RL = Math.Exp(-6 * Math.Exp(-0.4 * FOM));
                        break;
                }

                return RL;
            }

            /// <summary>
            /// Subtracts a fitted averagine profile from spectrum_intensities in place, clamping at
            /// zero. matching_peak is the spectrum index aligned with aver_dist[max_avgn_index].
            /// Expected isotope positions step outward from it by AVERAGINE_SHIFT_MZ / charge, and
            /// each point within averagineSubTolerance of position i loses aver_dist[i] ×
            /// scaling_factor.
            /// </summary>
            public static void zero_averagine_distribution(double[] spectrum_mz, double[] spectrum_intensities,
                double scaling_factor, int matching_peak, int charge,
                int max_avgn_index, double[] aver_dist, double averagineSubTolerance)
            {
                double deltaMZ = MatchUtility.AVERAGINE_SHIFT_MZ / (double)charge;

                spectrum_intensities[matching_peak] -= aver_dist[max_avgn_index] * scaling_factor;
                if (spectrum_intensities[matching_peak] < 0)
                { spectrum_intensities[matching_peak] = 0.0; }

                double peakMz = spectrum_mz[matching_peak] - deltaMZ;
                int avgPoint = max_avgn_index - 1;
                int spectraPoint = matching_peak - 1;
                // Backward walk. A point inside the tolerance around the expected position is
                // reduced, and the scan moves to the next lower point. A point below that range
                // moves the expected position to the next lower isotope, without moving the point.
                // A point above it is passed over. The walk ends at the first spectrum point or
                // the first averagine isotope.
                while (spectraPoint >= 0 && avgPoint >= 0)
                {
                    if (spectrum_mz[spectraPoint] >= (peakMz - averagineSubTolerance) && spectrum_mz[spectraPoint] <= (peakMz + averagineSubTolerance))
                    {
                        spectrum_intensities[spectraPoint] -= aver_dist[avgPoint] * scaling_factor;
                        if (spectrum_intensities[spectraPoint] < 0.0) spectrum_intensities[spectraPoint] = 0.0;
                    }
                    else if (spectrum_mz[spectraPoint] < (peakMz - averagineSubTolerance))
                    {
                        avgPoint--;
                        peakMz -= deltaMZ;
                        continue;
                    }

                    spectraPoint--;
                }

                /*--------- Go Forward -----------*/
                peakMz = spectrum_mz[matching_peak] + deltaMZ;
                // The forward walk mirrors the backward one toward higher m/z and isotope index.
                // It ends at the last spectrum point or the last averagine isotope.
                avgPoint = max_avgn_index + 1;
                spectraPoint = matching_peak + 1;
                while (spectraPoint < spectrum_mz.Length && avgPoint < aver_dist.Length)
                {
                    if (spectrum_mz[spectraPoint] >= (peakMz - averagineSubTolerance) && spectrum_mz[spectraPoint] <= (peakMz + averagineSubTolerance))
                    {
                        spectrum_intensities[spectraPoint] -= aver_dist[avgPoint] * scaling_factor;
                        if (spectrum_intensities[spectraPoint] < 0.0) spectrum_intensities[spectraPoint] = 0.0;
                    }
                    else if (spectrum_mz[spectraPoint] > (peakMz + averagineSubTolerance))
                    {
                        avgPoint++;
                        peakMz += deltaMZ;
                        continue;
                    }
                    spectraPoint++;
                }
            }

            /// <summary>
            /// Harmonic factors run from 2 to maxHarmonicToSearch: 3 gives [2, 3], and anything
            /// below 2 gives none. Charge states are visited from highest to lowest mass. Each
            /// joins the first group with a member within massTolerance or one isotope spacing off.
            /// Failing that, it joins a group whose member matches one of its harmonic masses,
            /// after which its charge and mass are rewritten in place. States that match nothing
            /// start new groups.
            /// </summary>
            private ICollection<IInferredNeutralMass> GetCombinedChargeStates(ICollection<ThrashInferredChargeState> chargeStates, Tolerance massTolerance, double votingThreshold, int maxHarmonicToSearch, bool usePlusOneChargeFilter, double minMz, double minMass, double maxMass, int minCharge, int maxCharge)
            {
                List<int>? harmonics = null;

                if (maxHarmonicToSearch >= 2)
                {
                    harmonics = Enumerable.Range(2, maxHarmonicToSearch - 1).ToList();
                }
                else
                {
                    harmonics = new List<int>();
                }

                List<ThrashInferredNeutralMass> combinedChargeStates = new List<ThrashInferredNeutralMass>();

                foreach (ThrashInferredChargeState thrashInferredChargeState in chargeStates.OrderByDescending(x => x.Mass))
                {
                    bool combined = false;
                    // Harmonic masses outside minMass..maxMass are dropped before matching.
                    List<double> harmonicMasses = GetHarmonicMasses(thrashInferredChargeState.Mass, harmonics, minMass, maxMass).ToList();

                    foreach (ThrashInferredNeutralMass combinedChargeState in combinedChargeStates)
                    {
                        foreach (ThrashInferredChargeState chargeState in combinedChargeState.ChargeStates)
                        {
                            // A direct match adds the state to this group as it is, without
                            // changing its charge.
                            int withinTolerance = IsWithinToleranceOrOffByOne(thrashInferredChargeState.Mass, chargeState.Mass, massTolerance);
                            if (withinTolerance == 0)
                            {
                                //add all charge states
                                AddChargeState(combinedChargeState.ChargeStates, thrashInferredChargeState);
                                combined = true;
                                break;
                            }

                            for (int i = 0; i < harmonicMasses.Count; i++)
                            {
                                int harmonicWithinTolerance = IsWithinToleranceOrOffByOne(harmonicMasses[i], chargeState.Mass, massTolerance);
                                if (harmonicWithinTolerance == 0)
                                {
                                    // A harmonic match rebuilds the mass from the monoisotopic m/z
                                    // at the multiplied charge, so a state without that m/z
                                    // throws.
                                    double monoisotopicMz = thrashInferredChargeState.MonoisotopicMz ?? throw new TopDownException("Charge state monoisotopic mz cannot be null");

                                    // For example, a charge 3 state matched at harmonic 2 becomes
                                    // charge 6, and its mass is recomputed from the same m/z by
                                    // ProteomicsUtility.ConvertMzToMass.
                                    int charge = harmonics[i] * thrashInferredChargeState.Charge;
                                    double mass = ProteomicsUtility.ConvertMzToMass(monoisotopicMz, charge, 1.007276466);

                                    // If the new charge or mass falls outside the limits, the next
                                    // harmonic is tried instead.
                                    if (charge < minCharge || charge > maxCharge || mass < minMass || mass > maxMass)
                                    {
                                        continue;
                                    }

                                    thrashInferredChargeState.Charge = charge;
                                    thrashInferredChargeState.Mass = mass;

                                    AddChargeState(combinedChargeState.ChargeStates, thrashInferredChargeState);
                                    combined = true;
                                    break;
                                }
                                else if (harmonicWithinTolerance == 1)
                                {
                                    // A result of 1 ends the harmonic search against this member;
                                    // the group's other members are still tried.
                                    break;
                                }
                            }//foreach harmonic

                            if (combined)
                            {
                                break;
                            }                            
                        }
                        if (combined)
                        {
                            break;
                        }
                    }
                    if (!combined)
                    {
                        // A state that matched no group starts a new one on its own.
                        combinedChargeStates.Add(new ThrashInferredNeutralMass([thrashInferredChargeState]));
                    }
                }
                return VoteForBestNominalMass(combinedChargeStates, votingThreshold, usePlusOneChargeFilter, minMz);
            }

            /// <summary>
            /// Lazily yields the mass times each factor, in the order of harmonics, keeping only
            /// results within the mass limits.
            /// </summary>
            private IEnumerable<double> GetHarmonicMasses(double mass, IList<int> harmonics, double minMass, double maxMass)
            {
                foreach (int harmonic in harmonics)
                {
                    double harmonicMass = mass * harmonic;
                    if (harmonicMass >= minMass && harmonicMass <= maxMass)
                    {
                        yield return harmonicMass;
                    }
                }
            }

            /// <summary>
            /// Returns 0 when the masses agree within tolerance. Otherwise it returns the result of
            /// comparing the smaller mass plus one AVER_PEAK_SPACING_MZ with the larger. So 10000.0
            /// and 10001.0 match whenever 10001.00235 is within tolerance of 10001.0.
            /// </summary>
            private int IsWithinToleranceOrOffByOne(double firstMass, double secondMass, Tolerance tolerance)
            {
                if (tolerance.IsWithinTolerance(firstMass, secondMass) == 0)
                {
                    return 0;
                }

                var (smallestMass, largestMass) = GetSmallestAndLargest(firstMass, secondMass);

                    return tolerance.IsWithinTolerance(smallestMass + AVER_PEAK_SPACING_MZ, largestMass);
            }

            private (double smallestMass, double largestMass) GetSmallestAndLargest(double firstMass, double secondMass)
            {
                if (firstMass < secondMass)
                {
                    return (firstMass, secondMass);
                }
                return (secondMass, firstMass);
            }

            /// <summary>
            /// Keeps one state per charge. A new state whose charge already exists is copied into
            /// the existing object, and only if it is more intense; otherwise the new state is
            /// added.
            /// </summary>
            private void AddChargeState(ICollection<IInferredChargeState> chargeStates, ThrashInferredChargeState newChargeState)
            {
                ThrashInferredChargeState? chargeState = chargeStates.FirstOrDefault(x => x.Charge == newChargeState.Charge) as ThrashInferredChargeState;
                if (chargeState != null)
                {
                    if (newChargeState.Intensity > chargeState.Intensity)
                    {
                        chargeState.Copy(newChargeState);
                    }
                }
                else
                {
                    chargeStates.Add(newChargeState);
                }
            }

            /// <summary>
            /// Within each group, charge states are bucketed by mass truncated to an integer. The
            /// largest bucket wins, with ties going to the greater summed intensity. If the
            /// winner's share of all states reaches votingThreshold, the group is kept whole;
            /// otherwise each bucket becomes its own mass. For example, buckets of 3 and 1 give a
            /// share of 0.75, which passes a 0.6 threshold.
            /// </summary>
            private ICollection<IInferredNeutralMass> VoteForBestNominalMass(ICollection<ThrashInferredNeutralMass> masses, double votingThreshold, bool usePlusOneChargeFilter, double minMz)
            {
                List<IInferredNeutralMass> massesWithEnoughVotes = new List<IInferredNeutralMass>(masses.Count);
                foreach (var mass in masses)
                {
                    var massAndNominalAltMass = new Dictionary<int, ICollection<ThrashInferredChargeState>>();
                    foreach (ThrashInferredChargeState chargeState in mass.ChargeStates)
                    {
                        // Truncation puts 10234.9 and 10235.1 into different buckets.
                        int nominalMass = (int)chargeState.Mass;
                        if (!massAndNominalAltMass.ContainsKey(nominalMass))
                        {
                            massAndNominalAltMass[nominalMass] = new List<ThrashInferredChargeState>();
                        }
                        massAndNominalAltMass[nominalMass].Add(chargeState);
                    }

                    var votedMasses = massAndNominalAltMass.OrderByDescending(x => x.Value.Count).ThenByDescending(x => x.Value.Sum(a => a.Intensity)).First().Value;
                    if ((double)votedMasses.Count / massAndNominalAltMass.Sum(x => x.Value.Count) >= votingThreshold)
                    {
                        // When the group passes the vote, the charge-1 filter is applied to the
                        // whole group, not just the winning bucket.
                        if (usePlusOneChargeFilter && !PassesPlusOneChargeFilter(mass.ChargeStates, minMz))
                        {
                            continue;
                        }

                        // Mass comes only from the winning bucket, weighted by intensity.
                        // SumIntensity, Intensity and Score use every charge state in the group.
                        mass.Mass = MathUtility.WeightedAverage(votedMasses, x => x.Mass, x => x.Intensity);
                        mass.SumIntensity = mass.ChargeStates.Sum(x => x.Intensity);
                        mass.Intensity = GetChargeWeightedIntensity(mass.ChargeStates);
                        mass.Score = MathUtility.WeightedAverage(mass.ChargeStates, x => x.Score, x => x.Intensity);

                        massesWithEnoughVotes.Add(mass);
                    }
                    else //if there isn't enough charge states "at" this mass we just split
                    {
                        // Each bucket becomes a separate mass, and the charge-1 filter is applied
                        // to each bucket on its own.
                        foreach (var votedMassList in massAndNominalAltMass.Values)
                        {
                            ICollection<IInferredChargeState> chargeStates = votedMassList.ToList<IInferredChargeState>();
                            if (usePlusOneChargeFilter && !PassesPlusOneChargeFilter(chargeStates, minMz))
                            {
                                continue;
                            }

                            massesWithEnoughVotes.Add(new ThrashInferredNeutralMass(chargeStates)
                            {
                                SumIntensity = chargeStates.Sum(x => x.Intensity),
                                Intensity = GetChargeWeightedIntensity(chargeStates),
                                Score = MathUtility.WeightedAverage(chargeStates, x => x.Score, x => x.Intensity),
                                Mass = MathUtility.WeightedAverage(votedMassList, x => x.Mass, x => x.Intensity),
                                MassType = TopDownProteomics.Chemistry.MassType.Monoisotopic
                            });
                        }
                    }
                }
                return massesWithEnoughVotes;
            }

            /// <summary>
            /// Rejects only a mass that has exactly one charge state, at charge 1, with a
            /// monoisotopic m/z above 2.5 times the spectrum's first m/z. With a first m/z of 400,
            /// the cutoff is 1000. A null m/z compares false and passes.
            /// </summary>
            private bool PassesPlusOneChargeFilter(ICollection<IInferredChargeState> chargeStates, double minMz)
            {
                if (chargeStates.Count == 1)
                {
                    var state = chargeStates.First();
                    if (state.Charge == 1)
                    {
                        var massCutoff = minMz * 2.5;
                        if (state.MonoisotopicMz > massCutoff)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// Sums intensity divided by charge over the charge states. For example, 600 at charge
            /// 2 and 900 at charge 3 give 300 + 300 = 600.
            /// </summary>
            private double GetChargeWeightedIntensity(ICollection<IInferredChargeState> chargeStates)
            {
                return chargeStates.Sum(x => x.Intensity / x.Charge);
            }

            /// <summary>
            /// Mutable result for one neutral mass. ChargeStates is the collection that
            /// AddChargeState extends and that the voting reads.
            /// </summary>
            [System.Diagnostics.DebuggerDisplay("{Mass}")]
            private class ThrashInferredNeutralMass : IInferredNeutralMass
            {
                public ThrashInferredNeutralMass(ICollection<IInferredChargeState> chargeStates)
                {
                    ChargeStates = chargeStates;
                }

                public double Score { get; set; }

                public TopDownProteomics.Chemistry.MassType MassType { get; set; }

                public ICollection<IInferredChargeState> ChargeStates { get; }

                public double SumIntensity { get; set; }

                public double Mass { get; set; }

                public double Intensity { get; set; }
            }

            /// <summary>
            /// One fitted isotope pattern at one charge. ScalingFactor holds the scale chosen by
            /// match.
            /// </summary>
            [System.Diagnostics.DebuggerDisplay("{MonoisotopicMz}@+{Charge}")]
            private class ThrashInferredChargeState : IInferredChargeState
            {
                public double Mass { get; set; }

                public int Charge { get; set; }

                public double Intensity { get; set; }

                public double? MonoisotopicMz { get; set; }

                public double? MostAbundantMz { get; set; }

                public double? AverageMz { get; set; }

                public double Score { get; set; }

                public double ScalingFactor { get; set; }
                public double? AppliedPpmShift { get; set; }

                /// <summary>
                /// Overwrites this object's fields, except AppliedPpmShift, so any collection
                /// already holding it sees the new values.
                /// </summary>
                public void Copy(ThrashInferredChargeState chargeState)
                {
                    Mass = chargeState.Mass;
                    Charge = chargeState.Charge;
                    Intensity = chargeState.Intensity;
                    MonoisotopicMz = chargeState.MonoisotopicMz;
                    MostAbundantMz = chargeState.MostAbundantMz;
                    AverageMz = chargeState.AverageMz;
                    Score = chargeState.Score;
                    ScalingFactor = chargeState.ScalingFactor;
                }
            }
        }

        /// <summary>
        /// Scores how well an averagine profile fits a window of the spectrum at one charge.
        /// </summary>
        internal static class MatchUtility
        {
            /// <summary>
            /// Isotope spacing in m/z at charge 1. Both match and zero_averagine_distribution
            /// divide it by the charge.
            /// </summary>
            public const double AVERAGINE_SHIFT_MZ = 1.0029;
            /// <summary>
            /// Number of scales tried per candidate: 0.75 to 1.25 in steps of 0.05.
            /// </summary>
            private const int N_SCALE_FACTORS = 11;
            private const double MIN_MASS_CUTOFF = 1500;

            /// <summary>
            /// Tries each point from window_left to window_right - 1 whose intensity reaches
            /// noise_level × min_sn_ratio as the averagine's most abundant isotope. For each, it
            /// collects the observed isotope peaks and valleys around it, and it keeps the point
            /// with the largest merit. All outputs are zero when no point scores above zero.
            /// </summary>
            public static void match(double noise_baseline, double noise_level, double min_sn_ratio, int charge, int window_left, int window_right,
                int spectrum_count, double[] mz, double[] intensities, ThrashAveragineInfo averagineInfo, double averagineSubTolerance, double minSnForLowMass,
                out double figure_of_merit, out double mono_mz, out double scaling_factor, out int matching_peak)
            {
                double best_fom = 0;
                double best_mz = 0;
                double best_scale = 0;
                int best_match_pt = 0;
                int start_point = window_left;

                double avg = AVERAGINE_SHIFT_MZ / charge;
                // Valley band, between 45% and 55% of one isotope spacing below each expected
                // isotope position. At charge 2 the spacing is 0.50145, so the band runs from
                // 0.2757 to 0.2257 below it.
                double tIso1 = avg * 0.45;
                double tIso2 = avg * 0.55;

                // Holds 1 / noise_level, so multiplying by it turns an intensity into a
                // signal-to-noise ratio.
                double noise_baseline_inv = 1.0 / noise_level;

                double[] arrIntensity = averagineInfo.Intensities;
                int dist_max = averagineInfo.MaxIndex;
                int distStart = averagineInfo.FirstIndex;
                int distEnd = averagineInfo.LastIndex;

                double maxAverIntensities = arrIntensity[dist_max];
                // clpMax..crpMax covers the most abundant isotope and its two neighbours, or only
                // index 0 when index 0 is the most abundant. nNormalizeStart is 3 or 1 to match.
                int clpMax = dist_max;
                int crpMax = dist_max;

                if (dist_max > 0)
                {
                    clpMax--;
                    crpMax++;
                }

                int nNormalizeStart = crpMax - clpMax + 1;

                double backwardWeightSq = averagineInfo.Weight;
                double weightedArrSq = averagineInfo.Weight2;

                // Observed intensity per averagine isotope for the current candidate. It is
                // cleared before each candidate is scored.
                Span<double> arrayOfMatchingPeaks = stackalloc double[arrIntensity.Length];
                double tMinSegmentNormalized = noise_level * min_sn_ratio;

                while (start_point < window_right)
                {
                    // Tests raw intensity, without baseline correction, against the cutoff.
                    if (intensities[start_point] < tMinSegmentNormalized)
                    {
                        start_point++;
                        continue;
                    }

                    double valleySq = 0;
                    arrayOfMatchingPeaks.Clear();
                    arrayOfMatchingPeaks[dist_max] = intensities[start_point];

                    double sumMaxIntensities = intensities[start_point];
                    double tCurrLvp = 0;
                    double tMaxLvp = 0;
                    double tMzPointer;
                    int iAverPeak;

                    // Backward walk over the lower isotopes. At each step, the largest intensity
                    // within averagineSubTolerance of the expected position is the peak, and the
                    // largest intensity in the valley band is the valley. A point below the
                    // tolerance range closes that isotope through AddMatchingPeak and moves to the
                    // next lower isotope, without advancing the point.
                    if (dist_max > 0)
                    {
                        tMzPointer = mz[start_point] - avg;
                        iAverPeak = dist_max - 1;
                        int iMzPointer = start_point - 1;
                        while (iMzPointer >= 0 && iAverPeak >= distStart)
                        {
                            if ((mz[iMzPointer] >= tMzPointer - tIso2) && (mz[iMzPointer] <= tMzPointer - tIso1))
                            {
                                tCurrLvp = Math.Max(tCurrLvp, intensities[iMzPointer]);
                            }
                            else if ((mz[iMzPointer] >= tMzPointer - averagineSubTolerance) && (mz[iMzPointer] <= tMzPointer + averagineSubTolerance))
                            {
                                tMaxLvp = Math.Max(tMaxLvp, intensities[iMzPointer]);
                            }
                            else if (mz[iMzPointer] < tMzPointer - averagineSubTolerance)
                            {
                                AddMatchingPeak(arrayOfMatchingPeaks, iAverPeak, tMaxLvp, clpMax, crpMax, ref sumMaxIntensities, ref tCurrLvp, noise_baseline, ref valleySq);
                                iAverPeak--;
                                tMzPointer -= avg;
                                tMaxLvp = tCurrLvp = 0;
                                continue;
                            }

                            iMzPointer--;
                        }

                        // Records the last isotope if a peak was seen before the walk ran out of
                        // points or isotopes.
                        if (tMaxLvp > 0)
                        {
                            AddMatchingPeak(arrayOfMatchingPeaks, iAverPeak, tMaxLvp, clpMax, crpMax, ref sumMaxIntensities, ref tCurrLvp, noise_baseline, ref valleySq);
                        }
                    }

                    /*---------------------------- go forward ---------*/
                    tCurrLvp = 0;
                    // Forward walk over the higher isotopes, with the same peak, valley and
                    // closing rules as the backward walk.
                    tMaxLvp = 0;
                    tMzPointer = mz[start_point] + avg;
                    iAverPeak = dist_max + 1;

                    int iMzPointer2 = start_point + 1;
                    while (iMzPointer2 < spectrum_count && iAverPeak <= distEnd)
                    {
                        if ((mz[iMzPointer2] >= tMzPointer - tIso2) && (mz[iMzPointer2] <= tMzPointer - tIso1))
                        {
                            tCurrLvp = Math.Max(tCurrLvp, intensities[iMzPointer2]);
                        }
                        else if ((mz[iMzPointer2] >= tMzPointer - averagineSubTolerance) && (mz[iMzPointer2] <= tMzPointer + averagineSubTolerance))
                        {
                            tMaxLvp = Math.Max(tMaxLvp, intensities[iMzPointer2]);
                        }
                        else if (mz[iMzPointer2] > tMzPointer + averagineSubTolerance)
                        {
                            AddMatchingPeak(arrayOfMatchingPeaks, iAverPeak, tMaxLvp, clpMax, crpMax, ref sumMaxIntensities, ref tCurrLvp, noise_baseline, ref valleySq);
                            iAverPeak++;
                            tMzPointer += avg;
                            tMaxLvp = 0.0;
                            tCurrLvp = 0.0;
                            continue;
                        }
                        iMzPointer2++;
                    }

                    if (tMaxLvp > 0)
                    {
                        AddMatchingPeak(arrayOfMatchingPeaks, iAverPeak, tMaxLvp, clpMax, crpMax, ref sumMaxIntensities, ref tCurrLvp, noise_baseline, ref valleySq);
                    }

                    // When index 0 is the most abundant isotope, the candidate is rejected unless
                    // the next isotope's observed intensity over the noise level reaches
                    // minSnForLowMass.
                    bool flag_adj_3_1 = (dist_max == 0 && (arrayOfMatchingPeaks[1] * noise_baseline_inv) < minSnForLowMass);
                    if (!flag_adj_3_1)
                    {
                        // Starting scale estimate: the mean of the peaks in the normalize range,
                        // less the baseline, divided by the averagine's maximum. For example,
                        // peaks 800, 1000 and 600 with baseline 100 and maximum 1 give 2400 / 3 -
                        // 100 = 700.
                        sumMaxIntensities = (sumMaxIntensities / nNormalizeStart - noise_baseline) / maxAverIntensities;

                        double scaling_numer_factor = 0.0;
                        double best_test_scale = 0.0;
                        for (int n_scale_factors = 0; n_scale_factors < N_SCALE_FACTORS; ++n_scale_factors)
                        {
                            // Scales run from 0.75 to 1.25 times the estimate. A scale whose
                            // predicted maximum falls below the signal-to-noise cutoff is skipped.
                            double curr_scale = sumMaxIntensities * (0.75 + (0.05 * n_scale_factors));
                            if ((maxAverIntensities * curr_scale * noise_baseline_inv) < min_sn_ratio)
                                continue;

                            double curr_scale_inv = 1.0 / curr_scale;
                            double curr_scale_inv_sq = curr_scale_inv * curr_scale_inv;

                            double resultSq = 0;
                            for (int j = distStart; j <= distEnd; j++)
                            {
                                // Compares each observed intensity, divided by the scale, with the
                                // averagine from distStart to distEnd.
                                double res = arrIntensity[j] - (arrayOfMatchingPeaks[j] * curr_scale_inv);
                                resultSq += res * res;

                            }

                            // Weight divided by the residual plus the valley energy at this scale.
                            // The result grows as the fit gets closer and the valleys emptier, and
                            // the best scale is kept.
                            double curr_test_scale = backwardWeightSq / (resultSq + (valleySq * curr_scale_inv_sq));
                            if (curr_test_scale > scaling_numer_factor)
                            {
                                scaling_numer_factor = curr_test_scale;
                                best_test_scale = curr_scale;
                            }
                        } //end for loop

                        // Subtracting Weight2 gives the merit. best_fom starts at 0, so only a
                        // positive merit can be recorded.
                        scaling_numer_factor -= weightedArrSq;
                        if (scaling_numer_factor > best_fom)
                        {
                            best_fom = scaling_numer_factor;
                            best_mz = mz[start_point];
                            best_scale = best_test_scale;
                            best_match_pt = start_point;
                        }
                    }
                    start_point++;
                }

                if (best_fom <= 0) //didnt match at all. 
                {
                    figure_of_merit = 0;
                    mono_mz = 0;
                    scaling_factor = 0;
                    matching_peak = 0;
                }
                else
                {
                    figure_of_merit = best_fom;
                    // Monoisotopic m/z steps back dist_max isotope spacings from the best point.
                    // For example, 1000.5 at charge 2 with dist_max 2 gives 1000.5 - 2 × 0.50145 =
                    // 999.4971.
                    mono_mz = best_mz - dist_max * avg;
                    scaling_factor = best_scale;
                    matching_peak = best_match_pt;
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            private static void AddMatchingPeak(Span<double> matching_peaks, int current_averagine_peak, double peak_max_intensity, int aver_normalize_start, int aver_normalize_end,
                ref double normalize, ref double valley_max_intensity, double noise_baseline, ref double valley_sq)
            {
                // Records the isotope's peak and adds it to the normalize sum when inside the
                // normalize range. Adds the squared valley height above baseline to valley_sq. The
                // valley value is left reduced by the baseline, so callers reset it afterwards.
                matching_peaks[current_averagine_peak] = peak_max_intensity;
                //normalize sums the peak max intensities
                if (current_averagine_peak >= aver_normalize_start && current_averagine_peak <= aver_normalize_end)
                {
                    normalize += peak_max_intensity;
                }
                valley_max_intensity -= noise_baseline;
                if (valley_max_intensity > 0)
                {
                    valley_sq += valley_max_intensity * valley_max_intensity;
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            private static int inline_point_from_mz(double mz, int start_point, int end_point, double[] spectrum_mz)
            {
                // Binary search limited to start_point through end_point - 1. Returns the exact
                // index, or the insertion index when there is no exact match.
                int result = Array.BinarySearch<double>(spectrum_mz, start_point, end_point - start_point, mz);
                if (result >= 0)
                {
                    return result;
                }
                return ~result;
            }

            /// <summary>
            /// Returns the index of the first largest value in start_index..last_index, both ends
            /// inclusive.
            /// </summary>
            private static int get_max_index(int start_index, int last_index, double[] data)
            {
                double max = data[start_index];
                int k, k_ref = start_index;

                for (k = start_index + 1; k <= last_index; ++k)
                {
                    if (data[k] > max)
                    {
                        k_ref = k;
                        max = data[k];
                    }
                }
                return k_ref;
            }
        } // end class
    }
}
