/*
 * Turns a complex frequency-domain section around a peak into a StoriPlot series and, if asked,
 * into a frequency-corrected one. ComputeStori first cleans the section, by clamping it to a
 * sinc-like model or by weighting it with a logistic window, as the parameters choose. It then
 * finds the fractional apex by bounded minimization of the negated interpolated magnitude, stores
 * the new section on the peak, and correlates a shift-corrected window of it with rows of
 * HeavisideMatrix. FrequencyCorrectStori differentiates that series, unwraps its phase and fits
 * piecewise-linear segments to find frequency jumps, then re-correlates each segment at its own
 * frequency and stitches them together. Both end by resampling, so the unpadded share of the
 * transient fills the whole output.
 */
using System.Numerics;
using Google.FlatBuffers;
using MathNet.Numerics.Statistics;
using Welveza.Tools;
using Welveza.I2MS.Transients.Segmentation;
using static Welveza.Tools.VectorUtility;
using Range = Welveza.Range;

namespace Welveza.I2MS.Transients;

public partial class HeavisideSectionProcessor
{
    /// <summary>
    /// Most switches (UpdateHzMz, suppression modes, model widths) are read from here on each call;
    /// only the values below are cached.
    /// </summary>
    private StoriTransientProcessor.Parameters _parameters;
    /// <summary>
    /// Optional; when null, failures are simply not counted.
    /// </summary>
    private IThresholdAggregator? _aggregator;
    /// <summary>
    /// True only when the Vectorize parameter is set and the CPU reports SSE4.1, so the vector
    /// paths never run without that instruction set.
    /// </summary>
    private bool _vectorize;
    /// <summary>
    /// Row count of every series built here. phase_slope_to_deltaF and the stitching use it, while
    /// range and duration code reads HeavisideMatrix.TargetStoriSize.
    /// </summary>
    private int _targetStoriSize;
    private GaussianFilter _gaussianFilter;
    /// <summary>
    /// When true, get_frequency_transitions skips correction for a region whose phase spread is
    /// below the FC_required tolerance.
    /// </summary>
    private bool _selective_fc;
    private int _fcKinkLength;
    private double _min_freqshift_duration = 0.05; // minimum sti duration for a subsection in seconds
    /// <summary>
    /// FC_required scales this by 10/SNR and by sqrt(2.048/duration); for SNR 100 over 2.048 s the
    /// tolerance is 0.02 rad.
    /// </summary>
    private double _phase_dev_tol = 0.2; // tolerance of standard deviations
    /// <summary>
    /// Turned into bins in get_delta_frequency_limits, and used only on a side where the peak has
    /// no boundary.
    /// </summary>
    private double _abs_delta_freq_limit_hz = 25.0; // maximum delta frequency
    
    private double twopi = 2 * Math.PI;
    public HeavisideSectionProcessor(HeavisideMatrix heavySideMatrix, StoriTransientProcessor.Parameters parameters, IThresholdAggregator? aggregator = null)
    {
        HeavisideMatrix = heavySideMatrix;
        _parameters = parameters;
        _aggregator = aggregator;
        _vectorize = _parameters.GetParameter<bool>(StoriTransientProcessor.Parameters.Vectorize) && System.Runtime.Intrinsics.X86.Sse41.IsSupported;
        _targetStoriSize = _parameters.GetParameter<int>(StoriTransientProcessor.Parameters.TargetStoriSize);
        _gaussianFilter = new GaussianFilter();
        _gaussianFilter.BuildKernel();
        _selective_fc = _parameters.GetParameter<bool>(StoriTransientProcessor.Parameters.FcSelectiveCorrection);
        _fcKinkLength = _parameters.GetParameter<int>(StoriTransientProcessor.Parameters.FcKinkLength);
    }

    public HeavisideMatrix HeavisideMatrix { get; }

    /// <summary>
    /// Needs peak.FTSection, normally set by ComputeStori first. It returns (null, null) when the
    /// peak has no section, and the input plot with null transitions when no usable transitions are
    /// found. Otherwise the plot also carries the m/z range spanned by the transition frequencies.
    /// </summary>
    public (StoriPlot correctedStoriPlot, FrequencyTransition[] transitions) FrequencyCorrectStori(StoriPlot uncorrectedStoriPlot, FTPeak peak, TransientInfo transientInfo)
    {
        if(peak.FTSection is not null)
        {
            // get the delta-Stori function to estimate frequency shifts
            var dstori = GetdStori(uncorrectedStoriPlot);

            // unwrap phases and calculate the absolute magnitudes
            var phases = new double[dstori.Length];
            var abs_mags = new double[dstori.Length];
            for (int i = 0; i < dstori.Length; i++)
            {
                phases[i] = dstori[i].Phase;
                abs_mags[i] = dstori[i].Magnitude;
            }

            var phases_unwrapped = unwrap(phases);

            // The smoothed magnitude only picks the region to fit; the fit itself runs on the
            // unwrapped phase.
            var abs_sm_dstori_mags = _gaussianFilter.GaussianFilter1d(abs_mags); 
                     
            // Detect frequency transition edges across 2-d axis of elapsed acquisition time and angular phase progression
            var transitions = get_frequency_transitions(abs_sm_dstori_mags, phases_unwrapped, transientInfo, peak, kinkLength: _fcKinkLength);
            
            // Null means correction was judged unneeded or the fit gave no segment. Empty means a
            // shift left the limits or the range collapsed. Either way the uncorrected plot is
            // returned unchanged.
            if(transitions is null || transitions.Length == 0)
            {
                return (uncorrectedStoriPlot, null);
            }
            
            // Rows no transition covers stay zero. The first transition starts at row 0 and the
            // last ends at the final row, so all rows get filled.
            var stori_sections = new Complex[_targetStoriSize];

            double accumulating_angle = 0;
            // Bin step from the previous segment's frequency to this one's; zero for the first
            // segment, so it gets no rotation.
            double trailing_delta_index = 0;

            var mzMax = double.MinValue;
            var mzMin = double.MaxValue;
            
            for (int i = 0; i < transitions.Length; i++)
            {
                var current_transition = transitions[i];
                
                var tmzValue = transitions[i].GetMz(transientInfo);
                
                mzMin = Math.Min(tmzValue, mzMin);
                mzMax = Math.Max(tmzValue, mzMax);
                
                // Same section data, re-centred on this segment's fractional frequency, so the
                // correlation demodulates at the shifted frequency.
                var subsection = new FTSection(peak.FTSection.Section, current_transition.FrequencyIndex);
                // The exclusive maximum End+1 makes this segment also write its end row. That row
                // is the next segment's start row and serves as its anchor.
                var current_stori_range = new Welveza.Range<int>(current_transition.StartStoriIndex, current_transition.EndStoriIndex + 1); // last includes one frame after edge

                var subset_stori = 
                    stori_by_correlate(subsection, current_stori_range);

                // Adds 2π times the bin step times the fraction of rows elapsed. Example: a
                // 0.3-bin step starting at row 512 of 1024 adds 2π·0.3·0.5 = 0.3π rad.
                accumulating_angle += twopi * trailing_delta_index * current_transition.StartStoriIndex / _targetStoriSize;
                var phase_factor =  Complex.Exp(new Complex(0, -accumulating_angle));
                var sub00 = subset_stori[current_stori_range.Minimum]  * phase_factor;

                for (int y = current_stori_range.Minimum; y < current_stori_range.Maximum; y++)
                {
                    // Each row is offset by the stored value at the start row minus this segment's
                    // own first value, so the segment begins where the previous one ended. The
                    // start row itself keeps its value. The first segment starts from a zero row,
                    // so the series begins at zero.
                    stori_sections[y] = (subset_stori[y] * phase_factor) + stori_sections[current_transition.StartStoriIndex] - sub00;
                }
                

                if (i + 1 < transitions.Length)
                {
                    trailing_delta_index = current_transition.FrequencyIndex - transitions[i + 1].FrequencyIndex;
                }
            }

            if (_parameters.GetParameter<bool>(StoriTransientProcessor.Parameters.UpdateHzMz))
            {
                if (!transientInfo.ContainsCorrectedMzValues)
                {
                    // Absolute bin index of the refined apex; the update is skipped when
                    // transientInfo already holds corrected m/z values.
                    var reindex = peak.FTSectionOffset + peak.FTSection.ApexIndex;
                    peak.UpdateHz(transientInfo, reindex);
                    peak.UpdateMz(transientInfo, reindex);
                }
            }
            
            // Share of the padded transient that is real data; the loop below stretches that many
            // leading rows over the full length.
            var unclippedWindow = (double)transientInfo.TransientSize / transientInfo.PaddedTransientSize;
            var int_unclippedWindow = (int)(stori_sections.Length * unclippedWindow);

            var outputFC = stori_sections;
            
            if (int_unclippedWindow != stori_sections.Length)
            {
                // Example: 1024 rows, 1000 real of 2000 padded samples give a window of 512 and a
                // scale of 511/1023 ≈ 0.4995. Output row 1023 reads row 511, and row 2 falls at
                // 0.999, between rows 0 and 1.
                var linear_scale_to_clip = (int_unclippedWindow - 1) / (double)(stori_sections.Length - 1);

                outputFC = new Complex[stori_sections.Length];
                
                for (int i = 0; i < outputFC.Length; i++)
                {
                    var xf = linear_scale_to_clip * i;
                    var xf_floor = (int)(Math.Floor(xf));
                    var xf_ceil = (int)(Math.Ceiling(xf));

                    // An exact integer position is copied. Otherwise ceiling minus floor is 1 and
                    // the value is linearly interpolated.
                    if (xf_floor == xf_ceil)
                    {
                        outputFC[i] = stori_sections[xf_floor];
                    }
                    else
                    {
                        var va = stori_sections[xf_floor];
                        var vb = stori_sections[xf_ceil];

                        outputFC[i] = ((xf - xf_floor) * (vb - va) / (xf_ceil - xf_floor)) + va;
                    }
                }
            }
            
            return (new StoriPlot(outputFC)
            {
                Apex = peak.FTSection.ApexIndex,
                FrequencyCorrectLowMz = mzMin,
                FrequencyCorrectHighMz = mzMax
            }, transitions);
        }

        // Only reached when the peak has no FTSection.
        _aggregator?.Increment(ThresholdEvent.HeavySideSuppressFailed, 1);
        return (null, null);
    }

    /// <summary>
    /// Unwraps a phase series by removing 2π jumps. Example: [3.0, -3.0] has difference -6.0, which
    /// maps to 0.283. The correction is 6.283, so the output is [3.0, 3.283].
    /// </summary>
    private double[] unwrap(double[] p)
    {
        var period = 2 * double.Pi;
        var dp = diff(p);
        var discont = period / 2;
        var interval_high = period / 2;
        var interval_low = -interval_high;
        // Shifting by π before mod and back maps each difference into [-π, π). mod adds one period
        // first because C# % keeps the dividend's sign; this suffices since differences of
        // Complex.Phase values never fall below -2π.
        var heaviside = mod(dp.Select(x => x - interval_low).ToArray(), period).Select(x => x + interval_low).ToArray();
        for (int i = 0; i < heaviside.Length; i++)
        {
            // A difference landing exactly on -π but coming from a positive jump is set to +π, so
            // that jump keeps its sign.
            if (heaviside[i] == interval_low && dp[i] > 0)
            {
                heaviside[i] = interval_high;
            }
        }
        
        var ph_correct = new double[dp.Length];
        for (int i = 0; i < dp.Length; i++)
        {
            ph_correct[i] = heaviside[i] - dp[i];
        }
        
        for (int i = 0; i < ph_correct.Length; i++)
        {
            // Differences smaller than π are real phase changes, not wraps, and get no correction.
            if (Math.Abs(dp[i]) < discont)
            {
                ph_correct[i] = 0;
            }
        }
        
        var cumsum = cumSum(ph_correct);
        var result = new double[p.Length];
        
        // Sample k gets the summed corrections of the first k differences; sample 0 is left as it
        // is.
        for (int i = 1; i < p.Length; i++)
        {
            result[i] = p[i] + cumsum[i - 1];
        }

        result[0] = p[0];

        return result;
    }

    /// <summary>
    /// Running totals, e.g. [1, 2, 3] gives [1, 3, 6].
    /// </summary>
    private double[] cumSum(double[] p)
    {
        var result = new double[p.Length];
        double lastSum = 0;

        for (int i = 0; i < p.Length; i++)
        {
            lastSum += p[i];
            result[i] = lastSum;
        }

        return result;
    }

    /// <summary>
    /// Gives values in [0, period) for any input of at least -period.
    /// </summary>
    private double[] mod(double[] doubles, double period)
    {
        var result = new double[doubles.Length];

        for (int i = 0; i < result.Length; i++)
        {
            result[i] = (doubles[i] + period) % period;
        }
        return result;
    }
        
    /// <summary>
    /// Consecutive differences, one shorter than the input: [1, 4, 9] gives [3, 5].
    /// </summary>
    private double[] diff(double[] p, int n = 1)
    {
        var result = new double[p.Length - 1];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = p[i + 1] - p[i];
        }
        return result;
    } 
    
    /// <summary>
    /// Central-difference derivative of the series, with one-sided differences at both ends.
    /// Example: [0, 1, 4, 9] gives forward steps 1, 3, 5, padded to [1, 1, 3, 5, 5], and averaging
    /// neighbours gives [1, 2, 4, 5].
    /// </summary>
    private Complex[] GetdStori(StoriPlot storiPlot)
    {
        var storiPlotDataPad = new Complex[storiPlot.Data.Length + 1];
        
        for (int i = 0; i < storiPlot.Data.Length - 1; i++)
        {
            storiPlotDataPad[i + 1] = storiPlot.Data[i + 1] - storiPlot.Data[i];
        }
        
        storiPlotDataPad[0] = storiPlotDataPad[1];
        storiPlotDataPad[storiPlot.Data.Length] = storiPlotDataPad[storiPlot.Data.Length - 1];
        
        var storiPlotData = new Complex[storiPlot.Data.Length];
        for (int i = 0; i < storiPlot.Data.Length; i++)
        {
            storiPlotData[i] = 0.5 * (storiPlotDataPad[i] + storiPlotDataPad[i + 1]);
        }

        return storiPlotData;
    }
    
    /// <summary>
    /// Chooses a row range, fits segments to the phase there, and narrows the range up to five
    /// times until every segment's shift stays within the frequency limits. Returns null when
    /// correction is unneeded or the fit is empty, and an empty array when no acceptable fit is
    /// found. Each transition spans from its segment start to the next one.
    /// </summary>
    private FrequencyTransition[]? get_frequency_transitions(double[] abs_sm_dstori, double[] dstori_phase, TransientInfo transientInfo, FTPeak peak, Tuple<int, int>? start_stop = null, int kinkLength = 50, double rel_min_dstori_threshold = 0.2, bool extend_to_left = true)
    {
        int start;
        int stop;
        
        if (start_stop is null)
        {
            start_stop = estimate_start_stop(abs_sm_dstori, rel_min_dstori_threshold);
        }

        if (start_stop is not null)
        {
            (start, stop) = start_stop;
        }
        else
        {
            // Reached only when estimate_start_stop yields null: the whole series is used.
            stop = HeavisideMatrix.TargetStoriSize - 1;
            start = 0;
        }

        if (_selective_fc && !FC_required(start, stop, dstori_phase, transientInfo, peak))
        {
            return null;
        }

        // Up to five fits, each on a narrower range after a failed one.
        var robustness = 5;
        var reduce_and_repeat = false;

        var fractional_frequencies = new List<int>();
        var frequency_shifts = Array.Empty<double>();
        var thetas = Array.Empty<double>();
        var best_point_locs = Array.Empty<double>();
        
        for (; robustness > 0; robustness--)
        {
            // A range collapsed to one row cannot be fitted and gives no transitions.
            if(start == stop)
            {
                return [];
            }
            
            (thetas, best_point_locs, var kink_indices) = CreatePieceWiseEngine(transientInfo)
                .piecewise_fit(dstori_phase[start..(stop + 1)], kinkLength);
            
            // Each theta is a fitted phase slope in radians per row, converted to a shift in bins.
            // The kink list must hold one entry more than thetas: with its last entry dropped and
            // start added, entry i is where segment i begins, and the end appended later bounds
            // the last segment.
            frequency_shifts = new double[thetas.Length];
            for (int i = 0; i < thetas.Length; i++)
            {
                frequency_shifts[i] = phase_slope_to_deltaF(thetas[i], transientInfo);
            }
            
            if(frequency_shifts.Length == 0)
            {
                return null;
            }
            
            // scale up to full size
            fractional_frequencies = kink_indices[..^1].Select(x => x + start).ToList();

            // check that only one subset matches
            var iBest = 0;
            var min = double.MaxValue;
            // The segment starting nearest the middle of [start, stop] is the reference, e.g. 500
            // for the range 100 to 900.
            var center = 0.5 * (stop - start) + start;
            for (int i = 0; i < fractional_frequencies.Count; i++)
            {
                var current = Math.Abs(fractional_frequencies[i] - center);
                if (current < min)
                {
                    iBest = i;
                    min = current;
                }
            }

            var ppiBest = frequency_shifts[iBest];
            var (min_f, max_f) = get_delta_frequency_limits(transientInfo, peak);
                
            // If even the reference segment is out of limits, the whole region is rejected.
            if (is_outside_frequency_limits(ppiBest, (min_f, max_f)))
            {
                return Array.Empty<FrequencyTransition>();
            }

            reduce_and_repeat = false;

            // Scanning left from the reference, the first segment out of limits moves start to the
            // start of the segment right of it, dropping it and everything further left. i+1
            // always exists because the reference itself passed.
            for (int i = iBest; i > -1; i--)
            {
                if (is_outside_frequency_limits(frequency_shifts[i], (min_f, max_f)))
                {
                    reduce_and_repeat = true;
                    start = fractional_frequencies[i + 1];
                    break;
                }
            }
            
            // Scanning right, the first segment out of limits moves stop to its own start.
            for (int i = iBest; i < frequency_shifts.Length; i++)
            {
                if (is_outside_frequency_limits(frequency_shifts[i], (min_f, max_f)))
                {
                    reduce_and_repeat = true;
                    stop = fractional_frequencies[i];
                    break;
                }
            }

            if (!reduce_and_repeat)
            {
                break;
            }
        }

        // Still out of limits after five fits.
        if (reduce_and_repeat)
        {
            return Array.Empty<FrequencyTransition>();
        }
        
        var frequency_transitions = new FrequencyTransition[frequency_shifts.Length];

        // The first segment is stretched to row 0 and the final end set to the last row, so the
        // transitions cover the whole series though the fit used only [start, stop].
        if (extend_to_left)
        {
            fractional_frequencies[0] = 0;
        }
        fractional_frequencies.Add(_targetStoriSize - 1);
            
        for (var i = 0; i < frequency_shifts.Length; i++)
        {
            // Absolute fractional bin of the segment: the apex plus its shift.
            var frequency_index = peak.FTSection.ApexIndex + frequency_shifts[i];
            frequency_transitions[i] = new FrequencyTransition(frequency_index, 
                fractional_frequencies[i], fractional_frequencies[i + 1], thetas[i], best_point_locs[i], peak);

        }
        
        return frequency_transitions;

    }

    private Segmentation.PieceWiseFitBase CreatePieceWiseEngine(TransientInfo transientInfo)
    {
        if (_parameters.GetParameter<bool>(StoriTransientProcessor.Parameters.FcUseAdaptiveAlgorithm))
        {
            // Adaptive fitting gets a list of segment durations in rows; the other engine gets a
            // fixed 50.
            var seq = FC_linear_duration_sequence(transientInfo);
            return new RecursiveKinks(new Kinker(_parameters), seq);
        }
        
        return new ContinuousPieceWiseLinearFit(new Kinker(_parameters), 50);
    }
    
    private int[] FC_linear_duration_sequence(TransientInfo transientInfo)
    {
        // Rows spanned by the minimum shift duration. Example: 1024 rows over 1.024 s give 50,
        // growing by 1.5 to 75, 112, 169, 253 and 380; the next value, 570, exceeds 512 and stops
        // the loop. The result is returned largest first.
        double time_factor = HeavisideMatrix.TargetStoriSize * _min_freqshift_duration / transientInfo.AcquisitionTime;
        var sequence = new List<int>();
        while (true)
        {
            // Math.Round rounds halves to even, so 112.5 becomes 112.
            var tfi = (int)(Math.Round(time_factor));
            if (HeavisideMatrix.TargetStoriSize / 2 < tfi)
            {
                break;
            }
            sequence.Add(tfi);
            time_factor *= 1.5;
        }

        return sequence.OrderByDescending(x => x).ToArray();
    }
    
    /// <summary>
    /// Correction is needed when the phase standard deviation over [start, stop] reaches a
    /// tolerance. The tolerance falls as SNR rises and as the region's share of the acquisition
    /// time grows.
    /// </summary>
    private bool FC_required(int start, int stop, Memory<double> dstori_phase, TransientInfo transientInfo, FTPeak peak)
    {
        var region = dstori_phase.Span.Slice(start, stop - start + 1);
        var duration = transientInfo.AcquisitionTime * region.Length / dstori_phase.Length;
        var scale = 10;
        var std_tol = _phase_dev_tol * scale / peak.SNR * Math.Sqrt(2.048 / duration);
        return region.ToArray().StandardDeviation() >= std_tol;
    }

    private bool is_outside_frequency_limits(double f, (double Min, double Max) delta_frequency_limits)
    {
        // Truncation toward zero loosens the test: -2.9 becomes -2 and passes a minimum of -2.5.
        var int_f = (int)f;

        return int_f < delta_frequency_limits.Min || int_f > delta_frequency_limits.Max;
    }
    
    /// <summary>
    /// Allowed shift range in bins relative to the rounded apex. By default it is ±25 Hz over the
    /// bin width in Hz; a peak boundary replaces the default on its side. Both limits are doubled,
    /// then clamped so the apex plus the shift stays within [0, length].
    /// </summary>
    private (double, double) get_delta_frequency_limits(TransientInfo transientInfo, FTPeak peak)
    {
        var aif = (int)(Math.Round(peak.FTSection.ApexIndex));
        var length = peak.FTSection.Section.Length;
        
        var delta = transientInfo.DeltaFrequencyKhz * 1000;

        var min_frequency_range = -_abs_delta_freq_limit_hz / delta;
        var max_frequency_range = _abs_delta_freq_limit_hz / delta;

        
        var (fLeft, fRight) = peak.get_peak_boundaries();

        if (fLeft.HasValue){
            min_frequency_range = fLeft.Value - aif;
        }

        if (fRight.HasValue)
        {
            max_frequency_range = fRight.Value - aif;
        }


        //minimum deltaF limit (must not shift frequencies excessively)
        var computed_min = Math.Max(2 * min_frequency_range, -aif);
        //maximum deltaF limit (must not shift frequencies excessively)
        var computed_max = Math.Min(2 * max_frequency_range, length - aif);

        return (computed_min, computed_max);
    }
    
    /// <summary>
    /// Converts a phase slope in radians per row to bins: N rows span the acquisition time, so Hz =
    /// Nθ/(2πT). Example: θ = 0.01, N = 1000 and T = 2 s give 0.796 Hz, which is 1.59 bins of 0.5
    /// Hz.
    /// </summary>
    private double phase_slope_to_deltaF(double x, TransientInfo transientInfo)
    {
        return (_targetStoriSize * x) / (2 * Math.PI * transientInfo.AcquisitionTime * transientInfo.DeltaFrequencyKhz * 1000);
    }

    /// <summary>
    /// Finds the contiguous run of magnitudes at or above 0.2 of the maximum that FirstWithMax
    /// picks by mean, then trims weak edges from it. The maximum itself always qualifies, since
    /// magnitudes are non-negative, so there is at least one run.
    /// </summary>
    private Tuple<int, int>? estimate_start_stop(double[] abs_sm_dstori, double rel_min_dstori_threshold = 0.2, double alpha = 1.96)
    {
        var apex = abs_sm_dstori.Max();
        var local_extrema = new List<int>();
        
        for (int i = 0; i < abs_sm_dstori.Length; i++)
        {
            if (abs_sm_dstori[i] >= rel_min_dstori_threshold * apex)
            {
                local_extrema.Add(i);
            }
        }

        var subsets = new List<Tuple<int, int, double>>();


        int? lower_local_extrema = null;
        int? upper_local_extrema = null;
        
        for (int i = 0; i < local_extrema.Count; i++)
        {
            var v = local_extrema[i];
            // A value whose left neighbour is absent opens a run and one whose right neighbour is
            // absent closes it. Example: indices [3, 4, 5, 9, 10] form the runs 3..5 and 9..10.
            if (!local_extrema.Contains(v - 1))
            {
                lower_local_extrema = v;
            }
                
            if (!local_extrema.Contains(v + 1))
            {
                upper_local_extrema = v;
            }


            if (lower_local_extrema.HasValue && upper_local_extrema.HasValue)
            {
                var average = abs_sm_dstori[lower_local_extrema.Value..(upper_local_extrema.Value + 1)].Average();
                subsets.Add(new Tuple<int, int, double>(lower_local_extrema.Value, upper_local_extrema.Value, average));
                lower_local_extrema = null;
                upper_local_extrema = null;
            }
        }

        
        var (start, stop, _) = subsets.FirstWithMax(x => x.Item3);

        var subarray = abs_sm_dstori[start..(stop + 1)];
        
        var _med = subarray.Median();
        // Median absolute deviation; the cut-off lies 1.96 of these below the median.
        var _stdlike = subarray.Select(x => Math.Abs(x - _med)).Median();
    
        var desired_quantile  = _med - alpha * _stdlike;

        // The first row from the left above the cut-off becomes the start, and the last from the
        // right becomes the stop. Row 0 is never tested from the right, so there the stop stays at
        // the run end.
        int upper_ext = start;
        for (int i = 0; i < subarray.Length; i++)
        {
            if (subarray[i] > desired_quantile)
            {
                upper_ext = i + start;
                break;
            }
        }
        
        int lower_ext = stop;
        for (int i = subarray.Length - 1; i > 0; i--)
        {
            if (subarray[i] > desired_quantile)
            {
                lower_ext = i + start;
                break;
            }
        }

        return new Tuple<int, int>(upper_ext, lower_ext);
    }

    /// <summary>
    /// Cleans the peak's section in one of three ways, stores the result in peak.FTSection and
    /// correlates it with all matrix rows. When cleaning yields null, the failure is counted and
    /// null is returned.
    /// </summary>
    public StoriPlot? ComputeStori(FTPeak peak, TransientInfo transientInfo)
    {
        var maybeFTSection = peak.FTSection;

        FTSection? corrected_ft_section;

        // With suppression on, FcCorrection picks the logistic window; otherwise the sinc-model
        // clamp is used around the refined apex. With suppression off, only the apex is refined.
        if (_parameters.GetParameter<bool>(StoriTransientProcessor.Parameters.HeavySideSuppress))
        {
            if (_parameters.GetParameter<bool>(StoriTransientProcessor.Parameters.FcCorrection))
            {
                corrected_ft_section = fcSuppress(maybeFTSection, peak);
            }
            else
            {
                (var true_apex_x, var true_apex_y) =
                    get_true_apex((int)maybeFTSection.ApexIndex, maybeFTSection.Section, HeavisideMatrix.FrequencyHalfWidth);

                corrected_ft_section = suppress(maybeFTSection, true_apex_x, true_apex_y);
            }
        }
        else
        {
            (var true_apex_x, var _) =
                get_true_apex((int)maybeFTSection.ApexIndex, maybeFTSection.Section, HeavisideMatrix.FrequencyHalfWidth);
            corrected_ft_section = new FTSection(maybeFTSection.Section, true_apex_x);
        }

        if (corrected_ft_section is not null)
        {
            // The peak is changed here, and FrequencyCorrectStori later reads this section.
            peak.FTSection = corrected_ft_section;

            var stori = stori_by_correlate(peak.FTSection);
            if (_parameters.GetParameter<bool>(StoriTransientProcessor.Parameters.UpdateHzMz))
            {
                if (!transientInfo.ContainsCorrectedMzValues)
                {
                    var reindex = peak.FTSectionOffset + peak.FTSection.ApexIndex;
                    peak.UpdateHz(transientInfo, reindex);
                    peak.UpdateMz(transientInfo, reindex);
                }
            }

            var unclippedWindow = (double)transientInfo.TransientSize / transientInfo.PaddedTransientSize;

            var int_unclippedWindow = (int)(stori.Length * unclippedWindow);


            var outputFC = stori;
            
            if (int_unclippedWindow != stori.Length)
            {
                var linear_scale_to_clip = (int_unclippedWindow - 1) / (double)(stori.Length - 1);

                outputFC = new Complex[stori.Length];
                
                for (int i = 0; i < outputFC.Length; i++)
                {
                    var xf = linear_scale_to_clip * i;
                    var xf_floor = (int)(Math.Floor(xf));
                    var xf_ceil = (int)(Math.Ceiling(xf));

                    if (xf_floor == xf_ceil)
                    {
                        outputFC[i] = stori[xf_floor];
                    }
                    else
                    {
                        var va = stori[xf_floor];
                        var vb = stori[xf_ceil];

                        outputFC[i] = ((xf - xf_floor) * (vb - va) / (xf_ceil - xf_floor)) + va;
                    }
                }
            }

            return new StoriPlot(outputFC) { Apex = peak.FTSection.ApexIndex };
        }

        _aggregator?.Increment(ThresholdEvent.HeavySideSuppressFailed, 1);
        return null;
    }
    
    /// <summary>
    /// Finds the fractional apex within one bin of the integer apex by maximizing the interpolated
    /// magnitude. It returns that position and the interpolated value there.
    /// </summary>
    public Tuple<double, Complex> get_true_apex(int int_freq_apex, Complex[] inft, int width, double eps_tol = 1e-5)
    {
        Func<double, double> min_f = f => -Complex.Abs(ft_shift(inft, int_freq_apex, f, width));
        var xatol = 1e-5;
        // Bounds just inside ±1 bin.
        var min_bound = -(1.0 - eps_tol);
        var max_bound = -min_bound;

        var apex_shift = _minimize_scalar_bounded(min_f, Tuple.Create(min_bound, max_bound), xatol);
        
        return Tuple.Create(int_freq_apex + apex_shift, ft_shift(inft, int_freq_apex, apex_shift, width));
    }
    
    /// <summary>
    /// Interpolates the spectrum at index + epsilon from the 2·width+1 neighbours, each weighted by
    /// beta(ε)/(ε − m), where m is the neighbour's offset.
    /// </summary>
    private Complex ft_shift(Complex[] inft, int index, double epsilon, int width = 50)
    {
        var check_shift = index + epsilon;
        // Re-centres on the nearest bin: index 50 with ε 0.7 becomes 51 with ε -0.3.
        index = (int)Math.Round(check_shift, 0);
        epsilon = check_shift - index;
        
        var inft_pad = inft;
        // Near the left edge, width+1 zeros are prepended and the index moved, so missing
        // neighbours count as zero.
        if (index - width < 0)
        {
            var copy = new Complex[inft_pad.Length + width + 1];
            Array.Copy(inft_pad, 0, copy, width + 1, inft_pad.Length);
            index += width+1;
            inft_pad = copy;
        }

        if (index + 1 + width > inft.Length - 1)
        {
            var copy = new Complex[inft_pad.Length + width + 1];
            Array.Copy(inft_pad, 0, copy, 0, inft_pad.Length);
            inft_pad = copy;
        }
        
        var corrected_ft_value = Complex.Zero;
        int ILEFT = (index - width); //inclusive left side limit
        int IRIGHT = (index + width + 1); //exclusive right side limit
        
        var ft_shift_corr = get_beta_correct(epsilon);

        var subtr_pad = width * 2;

        for (var i = ILEFT; i < IRIGHT; i++)
        {
            // The denominator runs from width+ε at the leftmost neighbour down to -width+ε at the
            // rightmost, i.e. ε − m.
            corrected_ft_value += (inft_pad[i] * ft_shift_corr) / (subtr_pad-- - width + epsilon);
        }
        return corrected_ft_value;
        
    }
    
    /// <summary>
    /// The same weights as ft_shift as a kernel: element k weights offset k − width.
    /// </summary>
    private Complex[] shift_and_reverse_correlation_array(double epsilon, int width = 100)
    {
        var ft_shift_corr = get_beta_correct(epsilon);

        var correlate_vector = new Complex[width * 2 + 1];

        var subtr = width * 2;
        
        for (var i = 0; i < correlate_vector.Length; i++)
        {
            correlate_vector[i] = ft_shift_corr / (subtr-- - width + epsilon);
        }

        return correlate_vector;
        
    }



    private Complex get_beta_correct(double epsilon)
    {
        // Example: ε = 0.25 gives (1 − i)/(2π); ε = 0 gives 0.
        var e = twopi * epsilon;
        return new Complex(Math.Sin(e), -(1 - Math.Cos(e))) / twopi;
    }

    /// <summary>
    /// Windows the section when other peaks share it, then refines the apex on the windowed data.
    /// Returns null when the window cannot be built.
    /// </summary>
    public FTSection fcSuppress(FTSection fTSection, FTPeak peak)
    {
        var peaks = peak.OtherPeaksInSection;

        var boundary = peak.get_peak_boundaries();
        
        var fc_section = suppress_sigmoid(uncorrectedffid: fTSection.Section, apex_x: fTSection.ApexIndex, boundary: boundary, others: peaks);

        if (fc_section is not null)
        {
            (var true_apex_x, var _) =
                get_true_apex((int)fTSection.ApexIndex, fc_section, HeavisideMatrix.FrequencyHalfWidth);

            return new FTSection(fc_section, true_apex_x);
        }
        
        return null;
    }
    
    /// <summary>
    /// Suppresses the other peaks of an FT section by weighting it with a two-sided logistic window around
    /// the apex whose half-widths reach the peak's own boundaries. A section with no other peaks is returned
    /// as it is; a peak whose boundary runs off the section cannot be windowed and gives null.
    /// </summary>
    private Complex[]? suppress_sigmoid(Complex[] uncorrectedffid, double apex_x, Tuple<int?, int?> boundary, ICollection<Tuple<int, double>>? others)
    {
        if (others is null || others.Count == 0)
            return uncorrectedffid;

        if (boundary.Item1 is null || boundary.Item2 is null)
            return null;

        var window = new double[uncorrectedffid.Length];
        for (int i = 0; i < window.Length; i++)
            window[i] = i - apex_x;
        scaled_expit_teo_sided(window, [apex_x - boundary.Item1.Value, boundary.Item2.Value - apex_x]);

        var result = new Complex[uncorrectedffid.Length];
        for (int i = 0; i < result.Length; i++)
            result[i] = uncorrectedffid[i] * window[i];
        return result;
    }

    /// <summary>
    /// Overwrites each signed distance with a weight, using the left half-width for negative
    /// distances and the right one otherwise.
    /// </summary>
    private void scaled_expit_teo_sided(double[] x, double?[] xh_lr, double eps = 0.999)
    {
        if (xh_lr[0] is null || xh_lr[1] is null)
        {
            throw new ArgumentException("xh_lr cannot be null");
        }
        
        
        // With eps 0.999 the log term is about -6.906. The weight is then 1 at the apex, about 0.5
        // at the half-width and about 0.001 at twice the half-width.
        var a = -xh_lr[0].Value / Math.Log((1 / eps) - 1);
        var b = -xh_lr[1].Value / Math.Log((1 / eps) - 1);

        for (int i = 0; i < x.Length; i++)
        {
            if (x[i] < 0)
            {
                x[i] = expit((xh_lr[0].Value - Math.Abs(x[i])) / a) / eps;
            }
            else
            {
                x[i] = expit((xh_lr[1].Value - Math.Abs(x[i])) / b) / eps;
            }
        }
    }

    private double expit(double x)
    {
        return 1 / (1 + Math.Exp(-x));
    }

    /// <summary>
    /// Clamps the section to a sinc model using widths and a factor from the parameters. Returns
    /// null when no model fits.
    /// </summary>
    public FTSection suppress(FTSection fTSsection, double apex_x, Complex apex_v)
    {
        int max_width = _parameters.GetParameter<int>(StoriTransientProcessor.Parameters.MaxModelPeakWidth);
        int correct_width = _parameters.GetParameter<int>(StoriTransientProcessor.Parameters.ModelCorrectWidth);
        double correct_factor = _parameters.GetParameter<double>(StoriTransientProcessor.Parameters.HeavySideCorrectionFactor);
        
        var suppressed = suppress_interference(fTSsection.Section, (int)fTSsection.ApexIndex, apex_x, apex_v, max_width, correct_width, correct_factor);

        if (suppressed is not null)
        {
            var (uncorrectedffid, _) = suppressed;
            return new FTSection(uncorrectedffid, apex_x);
        }

        return null;

    }

    
    /// <summary>
    /// Crops to [apex − correct_width, apex + correct_width), within the section, and clamps bins
    /// above the model envelope. The second item is the count of bins kept left of the apex.
    /// </summary>
    private Tuple<Complex[], int>? suppress_interference(Complex[] ffid, int apex_x, double apex_xf, Complex apex_y, int max_width = 10, int correct_width = 20, double correct_factor = 0.2)
    {

        var op = model_sinc_peak(ffid, apex_x, apex_y, max_width);
        
        if (op is null)
        {
            return null;
        }
        
        (var x, var func) = op;

        // Full model width in bins; at or beyond correct_width the crop is returned unclamped.
        var xceil = (int)Math.Ceiling(x);

        var ILEFT = Math.Max(0, apex_x - correct_width);

        var IRIGHT = Math.Min(apex_x + correct_width, ffid.Length);

        // Example: apex 7 with correct_width 20 keeps 7 bins on the left.
        var ILFRONT = apex_x - Math.Max(0, apex_x - correct_width); //is 20 for standard

        var out_ffid = new Complex[IRIGHT - ILEFT];

        int i = 0;
        for (int fi = ILEFT; fi < IRIGHT; fi++)
        {
            out_ffid[i++] = ffid[fi];
        }

        if (xceil >= correct_width)
        {
            return Tuple.Create(out_ffid, ILFRONT);
        }

        double[] heavyside = new double[IRIGHT - ILEFT];
        
        i = 0;
        for (int fi = ILEFT; fi < IRIGHT; fi++)
        {
            heavyside[i++] = func(fi - apex_xf);
        }

        double[] abs_y = new double[IRIGHT - ILEFT];
        i = 0;

        for (int fi = ILEFT; fi < IRIGHT; fi++)
        {
            abs_y[i++] = Complex.Abs(ffid[fi]);
        }

        double[] normalizer = new double[IRIGHT - ILEFT];

        i = 0;
        for (int fi = ILEFT; fi < IRIGHT; fi++)
        {
            // When |y| exceeds the envelope it is the larger value, so the bin's magnitude becomes
            // envelope × (1 + factor) and its phase is kept. Example: envelope 2, factor 0.2 and
            // |y| = 5 give 0.48, hence magnitude 2.4.
            normalizer[i++] =
                heavyside[fi - ILEFT] * (1 + correct_factor) / Math.Max(heavyside[fi - ILEFT], abs_y[fi - ILEFT]);
        }

        //FFT(expect a sham for frequency domain because it is a section) correction

        for (int fi = 0; fi < out_ffid.Length; fi++)
        {
            if (abs_y[fi] > heavyside[fi] * (1 + correct_factor))
            {
                out_ffid[fi] = out_ffid[fi] * normalizer[fi];
            }
        }

        return Tuple.Create(out_ffid, ILFRONT);


    }


    
    /// <summary>
    /// Fits a 1/|d| magnitude envelope from where the mean of the symmetric magnitudes first falls
    /// to 2/π of the apex. Null when apex ± max_width leaves the section or no such point lies
    /// within max_width.
    /// </summary>
    private Tuple<double, Func<double,double>>? model_sinc_peak(Complex[] ffid, int apex_x, Complex apex_y, int max_width = 10)
    {
        if (apex_x - max_width < 0 || apex_x + max_width >= (ffid.Length))
        {
            return null;
        }

        double almost_half_ht = Complex.Abs(apex_y) * 2.0 / Math.PI;

        double upper_abs = Complex.Abs(apex_y);

        double? weighted_i = null;
        
        for (int i = 1; i < max_width + 1; i++)
        {
            double mean_ht = (Complex.Abs(ffid[apex_x - i]) + Complex.Abs(ffid[apex_x + i])) / 2;
            
            if (mean_ht <= almost_half_ht)
            {

                var d1 = upper_abs - almost_half_ht;
                var d2 = almost_half_ht - mean_ht;

                // Linear interpolation between offsets i−1 and i. Example: apex 10 (threshold
                // 6.366), means 8 and then 5, gives 1 + 1.634/3 ≈ 1.545.
                weighted_i = (i * d1 + (i - 1) * d2) / (d1 + d2);

                break;
            }

            upper_abs = mean_ht;
        }
        if (weighted_i is not null)
        {
            // The envelope equals the threshold at that offset and decays as 1/|d|; only an exact
            // 0 returns the apex magnitude.
            Func<double, double> abs_func = i => (i == 0) ? Complex.Abs(apex_y) : weighted_i.Value * almost_half_ht / Math.Abs(i);
            
            return Tuple.Create(2 * weighted_i.Value, abs_func);
        }

        return null;
    }


    /// <summary>
    /// Correlates around the section's apex with FrequencyHalfWidth, over all rows or only the
    /// given range.
    /// </summary>
    private Complex[] stori_by_correlate(FTSection fTSection, Welveza.Range<int>? tsubrange = null)
    {
        var width = HeavisideMatrix.FrequencyHalfWidth;

        return hsft_correlate(HeavisideMatrix, fTSection.Section, fTSection.ApexIndex, width, tsubrange: tsubrange);

    }

    
    /// <summary>
    /// Builds the 2·width+1 shift-corrected values around omega and takes their dot product with
    /// each matrix row in range. Rows outside the range stay zero.
    /// </summary>
    private Complex[] hsft_correlate(HeavisideMatrix matrix, Complex[] ffid, double omega, int width = 40, double f_tol = 0.001, Welveza.Range<int>? tsubrange = null)
    {
        int tminorigin = tsubrange is not null ? tsubrange.Value.Minimum : 0;
        
        var orgFFT = ft_correct_shift_wrp(ffid, omega, width, f_tol);

        
        if (_vectorize)
        {
            var vtdata = matrix.VectorData;

            var convert = VectorUtility.ConvertToVectorPairs(orgFFT, float.NaN, 0).AsSpan();

            var target = new Complex[vtdata.Length];
            
            var maxSub = tsubrange is not null ? tsubrange.Value.Maximum : matrix.VectorData.Length;
            
            for (var i = tminorigin; i < maxSub; i++)
            {
                target[i] = DotProductComplex(vtdata[i].AsSpan(), convert);
            }

            return target;
        }

        var tdata = matrix.Data;

        var ptarget = new Complex[tdata.Length];

        var maxSubi = tsubrange is not null ? tsubrange.Value.Maximum : matrix.Data.Length;
        
        // Scalar path: each row needs at least as many entries as orgFFT.
        for (var i = tminorigin; i < maxSubi; i++)
        {
            var orgt = tdata[i];
            for (var j = 0; j < orgFFT.Length; j++)
            {
                ptarget[i] += orgt[j] * orgFFT[j];
            }
        }

        
        return ptarget;
    }
    
    /// <summary>
    /// Pads 2·width+1 zeros on both sides, then returns 2·width+1 values around omega, highest bin
    /// first. Example: omega 100.4 gives bin 100 and ε 0.4, and 100.6 gives bin 101 and ε -0.4.
    /// </summary>
    private Complex[] ft_correct_shift_wrp(Complex[] ffid, double omega, int width, double f_tol = 0.001)
    {
        var aif = (int)Math.Round(omega);
        var pad_sub = omega - aif;
        
        var padTotal = 2 * width;
        var orgFFT = new Complex[(padTotal + 1) * 2 + ffid.Length];
        
        int ei = 0;
        for (int i = padTotal + 1; i < ffid.Length + padTotal + 1; i++)
        {
            orgFFT[i] = ffid[ei++];
        }

        aif += (padTotal + 1);

        Complex[] ffid_correcting;
        
        // A near-integer omega takes the samples directly, read from aif+width down to aif−width.
        if (Math.Abs(pad_sub) < f_tol)
        {
            ffid_correcting = new Complex[(width * 2) + 1];
            int i = 0;
            for (int ai = aif - width - 1, j = aif + width; j > (ai); j--)
            {
                ffid_correcting[i++] = orgFFT[j];
            }
        }
        else
        {
            // Otherwise the window is interpolated; convolve-and-reverse also yields highest bin
            // first.
            ffid_correcting = ft_correct_shift(orgFFT, aif - width, aif + width, pad_sub, width);
        }
        
        return ffid_correcting;
    }

    private  Complex[] ft_correct_shift(Complex[] inft, int min_index, int max_index, double epsilon, int width = 50)
    {
        // Needs width extra samples on both sides of the range; the padding above supplies them.
        if (min_index - width < 0 || (max_index + 1 + width) > (inft.Length - 1))
        {
            throw new CorrectionWidthException();
        }
        
        Complex[] uncorrected_range = new Complex[(max_index - min_index) + (2 * width) + 1];
        
        Array.Copy(inft, min_index - width, uncorrected_range, 0, uncorrected_range.Length);

        return ft_correct_shift_section(uncorrected_range, epsilon, width);
    }
    
    /// <summary>
    /// Every call here passes padded data, so the kernel is applied directly.
    /// </summary>
    private Complex[] ft_correct_shift_section(Complex[] infft_section, double epsilon, int width = 100, bool padded = true)
    {
        Complex[] adp;
        
        if (!padded)
        {
            adp = new Complex[(width * 2) + infft_section.Length];
            var cw = 0;
            
            for (var i = width; i < infft_section.Length + width; i++)
            {
                adp[i] = infft_section[cw++];
            }
        }
        else
        {
            adp = infft_section;
        }
        
        var shift_array = shift_and_reverse_correlation_array(epsilon, width);

        if (_vectorize)
        {
            return DirectValidConvolveAndReverseVectors(adp, shift_array);
        }
        
        return DirectValidConvolveAndReverse(adp, shift_array);
        
        
    }
    
    /// <summary>
    /// Valid-mode product: a 4w+1 input with a 2w+1 kernel gives 2w+1 outputs, each the
    /// interpolation around one centre, written in reverse order.
    /// </summary>
    private Complex[] DirectValidConvolveAndReverse(Span<Complex> larger, Span<Complex> smaller)
    {
        var convolveDim = larger.Length - smaller.Length + 1;

        var convole = new Complex[convolveDim];

        for (var i = 0; i < convolveDim; i++)
        {
            for (var j = 0; j < smaller.Length; j++)
            {
                convole[convolveDim - i - 1] += larger[i + j] * smaller[j]; //performs convolve and inversion
            }
        }

        return convole;
    }

    /// <summary>
    /// Fills the same reversed positions as the scalar version, alternating between the two
    /// converted copies and slicing each at i/2.
    /// </summary>
    private Complex[] DirectValidConvolveAndReverseVectors(Span<Complex> larger, Span<Complex> smaller)
    {
        var convolveDim = larger.Length - smaller.Length + 1;

        var convole = new Complex[convolveDim];

        var realLarger = VectorUtility.ConvertToVectorPairs(larger, 0f, 0).AsSpan();
        var imagLarger = VectorUtility.ConvertToVectorPairs(larger, 0f, 1).AsSpan();
        
        var smallerV = VectorUtility.ConvertToVectorPairs(smaller, 0f, 0);
        
        var compute = realLarger;
        
        for (var i = 0; i < convolveDim; i++)
        {
            var ID = i / 2;
            
            convole[convolveDim - i - 1] = DotProductComplex2(compute.Slice(ID, smallerV.Length), smallerV);

            if (compute == realLarger)
            {
                compute = imagLarger;
            }
            else
            {
                compute = realLarger;
            }

        }

        return convole;
    }
    
    
    /// <summary>
    /// Bounded scalar minimization mixing golden-section and parabolic steps. xf is the best point,
    /// nfc the second and fulc the third. Throws when lower exceeds upper and stops after maxiter
    /// evaluations.
    /// </summary>
    private double _minimize_scalar_bounded(Func<double, double> func, Tuple<double, double> bounds, double xatol = 1e-5, int maxiter = 500)
    {
        var maxfun = maxiter;
        
        (var lower, var upper) = bounds;
        
        if (lower > upper)
        {
            throw new System.Exception("The lower bound exceeds the upper bound.");
        }

        double sqrt_eps = Math.Sqrt(2.2e-16);

        var golden_mean = 0.5 * (3 - Math.Sqrt(5));

        var a = lower;
        var b = upper;

        // Starts 0.382 of the way in; for the bounds ±0.99999 that is about -0.236.
        var fulc = a + golden_mean * (b - a);
        
        var nfc = fulc;
        var xf = fulc;

        var rat = 0.0;
        var e = 0.0;
        var x = xf;
        
        var fx = func(x);
        
        int num = 1;

        var fmin_data = Tuple.Create(1, xf, fx);

        var fu = double.PositiveInfinity;

        var ffulc = fx;
        var fnfc = fx;

        var xm = 0.5 * (a + b);
        var tol1 = sqrt_eps * Math.Abs(xf) + xatol / 3.0;
        var tol2 = 2.0 * tol1;
        // Stops once [a, b] is within about 2·tol of the best point.
        while (Math.Abs(xf - xm) > (tol2 - 0.5 * (b - a)))
        {
            var golden = true;
            
            if (Math.Abs(e) > tol1)
            {
                golden = false;
                var r = (xf - nfc) * (fx - fnfc);
                var q = (xf - fulc) * (fx - ffulc);
                var p = (xf - fulc) * q - (xf - nfc) * r;
                q = 2.0 * (q - r);
                if (q > 0.0)
                {
                    p = -p;
                }

                q = Math.Abs(q);
                r = e;
                e = rat;
                
                // A parabolic step is kept only if it is under half the step before last and lands
                // inside (a, b); otherwise a golden step is used.
                if (Math.Abs(p) < Math.Abs(0.5 * q * r) && p > q * (a - xf) && p < q * (b - xf))
                {
                    rat = (p + 0.0) / q;
                    x = xf + rat;

                    // Too close to a bound, it steps tol1 toward the midpoint.
                    if ((x - a) < tol2 || b - x < tol2)
                    {
                        
                        var si = Math.Sign(xm - xf) + (xm - xf == 0 ? 1 : 0);
                        rat = tol1 * si;
                    }
                }
                else
                {
                    golden = true;
                }
            }

            if (golden)
            {
                if (xf >= xm)
                {
                    e = a - xf;
                }
                else
                {
                    e = b - xf;
                }

                rat = golden_mean * e;
            }

            var sign = Math.Sign(rat) + (rat == 0 ? 1 : 0);
            // Every step is at least tol1, so evaluations never repeat a point.
            x = xf + (sign * Math.Max(Math.Abs(rat), tol1));
            fu = func(x);
            num += 1;
            fmin_data = Tuple.Create(num, x, fu);

            // A point no worse than the best becomes the best and cuts the bracket on the far
            // side. A worse point shrinks the bracket on its own side and may replace the second
            // or third best.
            if (fu <= fx)
            {
                if (x >= xf)
                {
                    a = xf;
                }
                else
                {
                    b = xf;
                }

                fulc = nfc;
                ffulc = fnfc;
                nfc = xf;
                fnfc = fx;
                xf = x;
                fx = fu;
            }
            else
            {
                if (x < xf)
                {
                    a = x;
                }
                else
                {
                    b = x;
                }

                if (fu <= fnfc || nfc == xf)
                {
                    fulc = nfc;
                    ffulc = fnfc;
                    nfc = x;
                    fnfc = fu;
                }
                else if (fu <= ffulc || fulc == xf || fulc == nfc)
                {
                    fulc = x;
                    ffulc = fu;
                }

            }

            xm = 0.5 * (a + b);

            //tol 1 is is the absolute value of the best guess x * machine epsilon + absolute fit tolerance
            tol1 = sqrt_eps * Math.Abs(xf) + xatol / 3.0;
            tol2 = 2.0 * tol1;
            if (num >= maxfun)
            {
                break;
            }
        }

        // xf is the location of the minimum, which get_true_apex uses as a fractional bin shift.
        return xf;

    }
}
