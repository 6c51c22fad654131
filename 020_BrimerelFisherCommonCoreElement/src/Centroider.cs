/*
 * Finds peaks in a mass profile held as parallel mass and abundance arrays. A constructor or
 * SetProfile loads the arrays, and FindPeaks then picks one of four detectors by Algorithm. The
 * LinearInterpolation and InterpolationMat paths scan for rise, apex and fall, then measure each
 * peak's centroid mass and its resolution at ResolutionHeight times the apex. The Tsq and fallback
 * paths stream samples through GetNextSample, which advances the shared _profileIndex and
 * _profileCount, and they merge peaks lying within the merge distance. Streaming consumes the
 * samples until a profile is set again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Business;

namespace BrimerelFisher.CommonCore.Element
{
    /// <summary>
    /// Convert data to centroid format, or find peaks in a profile.
    /// </summary>
    [Serializable]
    public class Centroider
    {
        /// <summary>
        /// Properties of a peak.
        /// </summary>
        [Serializable]
        private struct PeakInfo
        {
            /// <summary>
            /// Sum of the abundances added to the peak so far; RecordPeak reports it as the
            /// intensity and compares it with MinArea.
            /// </summary>
            public double Area;
            /// <summary>
            /// Running sum of Area taken after each sample is added, so Moment divided by Area is
            /// the area-weighted mean count of samples back from the last one added.
            /// </summary>
            public double Moment;
            /// <summary>
            /// Set to 1 when a detector splits the peak as a fragment, and combined with
            /// CentroidResult.MergedMask when peaks merge.
            /// </summary>
            public byte Flag;
            /// <summary>
            /// Number of samples counted into the peak; compared with _maxWidth and
            /// _minimumFragmentWidth, and summed when peaks merge.
            /// </summary>
            public uint PeakWidth;
            /// <summary>
            /// Fractional sample index of the centroid, set by CalculateCentroid and turned into a
            /// mass by RecordPeak.
            /// </summary>
            public double Time;
        }

        private CentroidAlgorithm _algorithm;
        /// <summary>
        /// Mass step between the first two points only, used by FindPeaks to turn the merge width
        /// into a distance in samples.
        /// </summary>
        private double _amuPerSample;
        /// <summary>
        /// Abundances read by every detector; the public SetProfile fills a new array, the array
        /// overload keeps the caller's array.
        /// </summary>
        private double[] _inputAbundances;
        /// <summary>
        /// Masses matching _inputAbundances index by index; only the first two set the step used
        /// for merging.
        /// </summary>
        private double[] _inputMasses;
        /// <summary>
        /// Optional measurer passed to FindPeaks; only the LinearInterpolation path consults it.
        /// </summary>
        private IMeasureCentroid _massFinder;
        /// <summary>
        /// Largest peak width in samples for the streaming detectors; SetProfile sets it to thirty
        /// times its mergeWidth.
        /// </summary>
        private double _maxWidth;
        /// <summary>
        /// Three times the mergeWidth given to SetProfile; FindPeaks divides it by 100 and by
        /// _amuPerSample to get the merge distance in samples.
        /// </summary>
        private double _mergeWidth;
        /// <summary>
        /// A peak is split at a valley only once it holds at least this many samples; 1.1 means two
        /// or more.
        /// </summary>
        private double _minimumFragmentWidth;
        /// <summary>
        /// Number of loaded points; bounds RecordPeak's mass interpolation and the length smoothed
        /// by the InterpolationMat path.
        /// </summary>
        private int _outputPoints;
        /// <summary>
        /// Peak being built or grown by merging; _peak2 receives the next peak found, and _tempPeak
        /// is only the buffer for swapping the two.
        /// </summary>
        private PeakInfo _peak1;
        private PeakInfo _peak2;
        /// <summary>
        /// Samples still unread by GetNextSample; the LinearInterpolation path and
        /// CalculateResolution also read it as the point count.
        /// </summary>
        private uint _profileCount;
        /// <summary>
        /// Index of the next sample GetNextSample returns; stepping it back two makes the samples
        /// that split a fragment be read again.
        /// </summary>
        private int _profileIndex;
        /// <summary>
        /// Sample index just past the last peak found. Initialize and the public SetProfile set it
        /// to zero.
        /// </summary>
        private double _profilePosition;
        /// <summary>
        /// Sample last returned by GetNextSample, or zero once data runs out.
        /// </summary>
        private double _rawSample;
        /// <summary>
        /// Fraction of apex intensity at which width is measured for resolution; the default 0.5
        /// gives the full width at half maximum.
        /// </summary>
        private double _resolutionHeight;
        private PeakInfo _tempPeak;

        /// <summary>
        /// No-arg constructor.
        /// </summary>
        public Centroider()
            => Initialize();

        /// <summary>
        /// Download constructor.
        /// </summary>
        /// <param name="profileData">SimulationResult items.</param>
        /// <param name="numberOfPoints">Array index limit for profileData.</param>
        /// <param name="mergeWidth">Width for peak merging.</param>
        public Centroider(SimulationResult[] profileData, int numberOfPoints, double mergeWidth)
        {
            // Initialize runs first so every setting has its default before SetProfile overwrites
            // the widths and read state.
            Initialize();
            SetProfile(profileData, numberOfPoints, mergeWidth);
        }

        /// <summary>
        /// Performance version.
        /// </summary>
        /// <param name="masses">Mass arary items.</param>
        /// <param name="abundances">Abundance items.</param>
        /// <param name="numberOfPoints">Array index limit.</param>
        /// <param name="mergeWidth">Peak merging width.</param>
        public Centroider(double[] masses, double[] abundances, int numberOfPoints, double mergeWidth = 10
            )
        {
            // The arrays are kept rather than copied, so later changes the caller makes to them
            // are seen by FindPeaks.
            Initialize();
            SetProfile(masses, abundances, numberOfPoints, mergeWidth);
        }

        /// <summary>
        /// Centroid/Peak Detection algorithm.
        /// </summary>
        public CentroidAlgorithm Algorithm
        {
            // Values other than LinearInterpolation, InterpolationMat and Tsq fall through to
            // CalculateCentroidGcq in FindPeaks.
            get => _algorithm;
            set => _algorithm = value;
        }

        /// <summary>
        /// Starting value for area under the profile when searching for peaks.
        /// </summary>
        public double MinArea { get; set; }

        /// <summary>
        /// For computation of the resolution of a centroid.
        /// </summary>
        public double ResolutionHeight
        {
            get => _resolutionHeight;
            set => _resolutionHeight = value;
        }

        /// <summary>
        /// If true, the data will be smoothed before peak detection
        /// </summary>
        public bool Smooth { get; set; }

        /// <summary>
        /// Number of points to smooth the data over.
        /// </summary>
        public int SmoothPoints { get; set; }

        /// <summary>
        /// Number of times to smooth the data.
        /// </summary>
        public int SmoothTimes { get; set; }

        /// <summary>
        /// Threshold for considering data as a peak.
        /// </summary>
        public double Threshold { get; set; }

        /// <summary>
        /// Applies smoothing in place on the profile data.
        /// </summary>
        /// <param name="abundances">Response from profile data.</param>
        /// <param name="length">Number of profile items.</param>
        /// <param name="points">Smoothing points.</param>
        /// <param name="times">Number of times to smooth the points.</param>
        public static void SmoothData(double[] abundances, int length, int points, int times)
        {
            // A null array is left alone without error, unlike the SimulationResult overload.
            if (abundances == null) return;
            // An even width is widened by one so the window is centred: 4 becomes 5.
            if ((points & 1) == 0) points++; // make it odd
            // Widths under three, and windows wider than half of three or fewer points, leave the
            // data unchanged.
            if (points < 3 || (points > length / 2 && length <= 3)) return;
            // Results go to a separate buffer so every value in a pass is averaged from the values
            // left by the previous pass.
            var smoothedResponses = new double[length];
            int halfPoints = points / 2;
            for (int timesIndex = 0; timesIndex < times; timesIndex++)
            {
                // Primes a running sum for the window centred one place before index 0: halfPoints
                // real samples plus halfPoints + 1 copies of the first sample standing in for
                // positions before the start.
                double sum = 0;
                for (int half = 0; half < halfPoints; half++)
                {
                    sum += abundances[half];
                }

                double response1 = abundances[0];
                sum += response1 * (points - halfPoints);
                // Index leaving the window at each step; negative indices take the first sample
                // and indices past the end take the last, so edges are padded with end values. For
                // 3, 6, 9, 12 with three points the result is 4, 6, 9, 11.
                int minus = -halfPoints - 1;
                for (int si = 0; si < length; si++, minus++)
                {
                    if (minus < 0)
                    {
                        sum -= response1;
                    }
                    else
                    {
                        sum -= abundances[minus];
                    }

                    int plus = si + halfPoints;
                    if (plus >= length)
                    {
                        sum += abundances[length - 1];
                    }
                    else
                    {
                        sum += abundances[plus];
                    }

                    smoothedResponses[si] = (sum / points);
                }

                // Copying back only after the full pass lets the next repetition smooth the
                // already smoothed values.
                for (int i = 0; i < length; i++)
                {
                    abundances[i] = smoothedResponses[i];
                }
            }
        }

        /// <summary>
        /// Applies smoothing in place on the profile using Abundance.
        /// </summary>
        /// <param name="profileData">Array of profile data items.</param>
        /// <param name="points">Number of points to use for smoothing.</param>
        /// <param name="times">Number of times to smooth points.</param>
        public static void SmoothData(SimulationResult[] profileData, int points, int times)
        {
            // Unlike the array overload, a null array here throws.
            if (profileData == null) throw new ArgumentNullException("profileData");
            int length = profileData.Length;
            double[] abundances = new double[length];
            // Abundances are copied out so the array smoother can work on them, then written back
            // over each item.
            for (int i = 0; i < length; i++)
            {
                abundances[i] = profileData[i].Abundance;
            }

            SmoothData(abundances, abundances.Length, points, times);
            for (int i = 0; i < length; i++)
            {
                profileData[i].Abundance = abundances[i];
            }
        }

        /// <summary>
        /// Find the Centroids in the provided data.
        /// </summary>
        /// <param name="massMeasure">
        /// Optional, allows the user to provide their own implementation of 
        /// IMeasureCentroid, so the MassPrecision for a given centroid can be different.
        /// </param>
        /// <returns>CentroidResult items.</returns>
        public ReadOnlyCollection<CentroidResult> FindPeaks(IMeasureCentroid massMeasure = null)
        {
            var results = new List<CentroidResult>(100);
            // Stored for the LinearInterpolation path; null there selects the built-in parabolic
            // fit.
            _massFinder = massMeasure;
            // Merge distance in samples: mergeWidth 10 gives _mergeWidth 30, which becomes 0.3
            // after dividing by 100 and then 3 samples at 0.1 mass per sample.
            double threshold = _mergeWidth;
            threshold /= 100.0;
            threshold /= _amuPerSample;
            // Only the Tsq and fallback paths receive the merge distance; the interpolation paths
            // report each peak they find without merging.
            if (_algorithm == CentroidAlgorithm.LinearInterpolation)
            {
                CalculateCentroidOrbitrap(results);
            }
            else if (_algorithm == CentroidAlgorithm.InterpolationMat)
            {
                CalculateCentroidMat(results);
            }
            else if (_algorithm == CentroidAlgorithm.Tsq)
            {
                results = CalculateCentroidTsq(results, threshold);
            }
            else
            {
                results = CalculateCentroidGcq(results, threshold);
            }

            return new ReadOnlyCollection<CentroidResult>(results);
        }


        /// <summary>
        /// Sets a profile for peak finding.
        /// </summary>
        /// <param name="profileData">SimulationResult items.</param>
        /// <param name="numberOfPoints">Limit for the array.</param>
        /// <param name="mergeWidth">Width for peak merge.</param>
        /// <returns>True on success.</returns>
        /// <exception cref="System.ArgumentNullException">profileData is null</exception>
        public bool SetProfile(SimulationResult[] profileData, int numberOfPoints, double mergeWidth)
        {
            if (profileData == null) throw new ArgumentNullException("profileData");
            // Merge distance and maximum width both scale with mergeWidth; FindPeaks turns the
            // merge value into samples.
            _mergeWidth = 3 * mergeWidth;
            _maxWidth = 30 * mergeWidth;
            _outputPoints = numberOfPoints;
            // Only the first numberOfPoints items are copied, so profileData must hold at least
            // that many.
            _inputAbundances = new double[numberOfPoints];
            _inputMasses = new double[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                _inputAbundances[i] = profileData[i].Abundance;
                _inputMasses[i] = profileData[i].Mass;
            }

            // Resetting the read state lets the streaming detectors start again from the first
            // sample.
            _profileCount = (uint)numberOfPoints;
            _profileIndex = 0;
            _profilePosition = 0.0;
            // With fewer than two points no step can be measured, so _amuPerSample keeps its
            // earlier value and false is returned.
            if (numberOfPoints >= 2)
            {

                _amuPerSample = profileData[1].Mass - profileData[0].Mass;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports whether the right-hand crossing is still pending: true while abundance stays at
        /// or above measureAt. On the first sample below it, massAtRight is interpolated between
        /// the previous and this sample; previous 100.0 at 80 and this 100.1 at 20 with measureAt
        /// 50 give 100.0 + 30/60 × 0.1 = 100.05. Equal abundances leave the previous mass.
        /// </summary>
        private static bool GetResolutionDownPending(double previousMass, double abundance, double measureAt,
            double previousAbundance, double mass, ref double massAtRight)
        {
            if (abundance >= measureAt) return true;
            massAtRight = previousMass;
            if (abundance != previousAbundance)
            {
                massAtRight = massAtRight + ((previousAbundance - measureAt) / (previousAbundance - abundance)) *
                              (mass - previousMass);
            }

            return false;
        }

        /// <summary>
        /// Sums abundances from start to end inclusive; the InterpolationMat path reports this sum
        /// as the peak intensity.
        /// </summary>
        private double CalcIntensityMat(int start, int end)
        {
            int i = start;
            double response = 0.0;
            while (i <= end)
                response += _inputAbundances[i++];
            return response;
        }

        /// <summary>
        /// Both outputs stay zero when the apex is the first or last sample, since the fit needs a
        /// neighbour on each side.
        /// </summary>
        private void CalcMassIntensityOrbitrap(int indexApex, out double centroidMass, out double centroidIntensity)
        {
            centroidMass = centroidIntensity = 0;
            if (indexApex == 0 || indexApex + 1 >= _inputAbundances.Length) return;
            if (_massFinder != null)
            {
                var massInt = _massFinder.MeasureCentroid(indexApex, _inputMasses, _inputAbundances);
                centroidMass = massInt.Mass;
                centroidIntensity = massInt.Intensity;
            }
            else
            {
                // Fits a parabola through the apex and its two neighbours: par is the vertex
                // offset in samples, scaled by the left spacing. For 50, 100, 70, denom is 40 and
                // par 0.125, so the mass moves an eighth of a step right and the intensity becomes
                // 100 + 40 × 0.125² = 100.625.
                double resp1 = _inputAbundances[indexApex - 1];
                double resp2 = _inputAbundances[indexApex];
                double resp3 = _inputAbundances[indexApex + 1];
                double m1 = _inputMasses[indexApex];
                double m2 = _inputMasses[indexApex] - _inputMasses[indexApex - 1];
                double denom = resp2 - 0.5 * (resp3 + resp1);
                double par = 0.25 * (resp3 - resp1) / denom;
                centroidMass = m1 + par * m2;
                centroidIntensity = resp2 + denom * par * par;
            }
        }

        /// <summary>
        /// Computes the abundance-weighted mean mass of the samples from start to end, and tracks
        /// where the profile crosses measureAt on each side of the apex at index so
        /// CalculateResolution can turn the width between the crossings into a resolution.
        /// </summary>
        private void CalcMassMat(int start, int index, int end, out double centroidMass, out double resolution)
        {
            double massTimesIntensity = 0.0;
            double totalIntensity = 0.0;
            double intensity = _inputAbundances[index];
            double mass = _inputMasses[index];
            double measureAt = _resolutionHeight * intensity;
            bool resolutionUpPending = true;
            bool resolutionDownPending = true;
            double previousAbundance = 0.0;
            double previousMass = _inputMasses[start];
            double abundance = _inputAbundances[start];
            // When the apex is above the first sample, the line from the apex through that sample
            // is extended down to zero abundance to give a point before the peak: start 99.8 at 20
            // and apex 100.0 at 100 give 99.8 − 0.2 × 0.25 = 99.75.
            if (index > start && intensity > abundance)
            {
                double r = abundance / (intensity - abundance);
                previousMass -= (mass - previousMass) * r;
            }

            double massAtLeft = 0.0;
            double massAtRight = 0.0;
            // The right crossing is searched only after the left one is found, starting with the
            // following sample.
            for (int ii = start; ii <= end; ii++)
            {
                double new1 = _inputAbundances[ii];
                double new2 = _inputMasses[ii];
                if (resolutionUpPending)
                {
                    resolutionUpPending = GetResolutionUpPending(start, previousMass, ii, new1, measureAt,
                        previousAbundance,
                        new2,
                        ref massAtLeft);
                }
                else if (resolutionDownPending)
                    resolutionDownPending = GetResolutionDownPending(previousMass, new1, measureAt,
                        previousAbundance, new2,
                        ref massAtRight);
                massTimesIntensity += new2 * new1;
                totalIntensity += new1;
                previousMass = new2;
                previousAbundance = new1;
            }


            centroidMass = massTimesIntensity / totalIntensity;
            resolution = CalculateResolution(index, end, centroidMass, _inputMasses, _inputAbundances, intensity,
                mass, measureAt,
                resolutionUpPending, resolutionDownPending, massAtLeft, massAtRight);
        }

        /// <summary>
        /// Moment / Area is the area-weighted mean count of samples back from the last summed one,
        /// which counts as 1, so subtracting it from _profilePosition places the centroid. Samples
        /// 2, 4, 2 give Area 8 and Moment 2 + 6 + 8 = 16, so with _profilePosition 13 the Time is
        /// 11. A zero area leaves Time at the position.
        /// </summary>
        private void CalculateCentroid(ref PeakInfo pp)
        {
            if (pp.Area != 0.0)
                pp.Time = _profilePosition - pp.Moment / pp.Area;
            else
                pp.Time = _profilePosition;
        }

        /// <summary>
        /// Streams peaks with FindPeakEndGcq and merges each new peak into the current one while
        /// their centroids lie within mergeThreshold samples; a farther peak gets the current one
        /// recorded and takes its place. The last peak is recorded once data runs out.
        /// </summary>
        private List<CentroidResult> CalculateCentroidGcq(List<CentroidResult> results, double mergeThreshold)
        {
            if (FindPeakEndGcq(ref _peak1))
            {
                CalculateCentroid(ref _peak1);
                while (FindPeakEndGcq(ref _peak2))
                {
                    CalculateCentroid(ref _peak2);
                    double t = _peak2.Time - _peak1.Time;
                    if (t <= mergeThreshold)
                    {
                        // Merging takes the area-weighted mean time: times 10 and 12 with areas
                        // 300 and 100 give 10 + 2 × 100/400 = 10.5 and area 400, with widths added
                        // and flags combined.
                        _peak1.Flag |= _peak2.Flag;
                        _peak1.Flag |= CentroidResult.MergedMask;
                        _peak1.PeakWidth += _peak2.PeakWidth;
                        double scale = t;
                        double peakTotal = _peak1.Area + _peak2.Area;
                        // With zero combined area the whole distance t is added, moving the time
                        // onto the second peak.
                        if (peakTotal.CompareTo(0.0) != 0.0) scale *= _peak2.Area / peakTotal;
                        _peak1.Time += scale;
                        _peak1.Area += _peak2.Area;
                    }
                    else
                    {
                        RecordPeak(results, ref _peak1);
                        // Swapping leaves the finished buffer in _peak2, which the next
                        // FindPeakEndGcq call overwrites.
                        _tempPeak = _peak1;
                        _peak1 = _peak2;
                        _peak2 = _tempPeak;
                    }
                }

                RecordPeak(results, ref _peak1);
            }

            return results;
        }

        /// <summary>
        /// Walks the abundances, smoothed when Smooth is set, marking a start where the profile
        /// begins to rise, an apex at the last sample before it falls, and an end at the bottom of
        /// the strictly falling run that follows; CalcMassMat and CalcIntensityMat then measure
        /// each peak on the unsmoothed data.
        /// </summary>
        private void CalculateCentroidMat(List<CentroidResult> results)
        {
            int i = 0;
            int endIndex = 0;
            var startEndIndex = new int[2] { 0, 0 };
            double previousIntensity = 0;
            double maxIntensity = 0;
            double abundance = 0.0;
            var abundances = _inputAbundances;
            bool lookForwards = false;
            bool lookFor = false;
            // Smoothing works on a copy, so it moves only the peak boundaries; masses and
            // intensities come from _inputAbundances.
            if (Smooth)
            {
                abundances = new double[_inputAbundances.Length];
                _inputAbundances.CopyTo(abundances, 0);
                SmoothData(abundances, _outputPoints, this.SmoothPoints, this.SmoothTimes);
            }

            for (; i < _profileCount; i++)
            {
                abundance = abundances[i];
                // The first sample is compared with itself, so it can neither start nor end a
                // peak; equal neighbours likewise match no branch.
                if (i == 0) previousIntensity = abundance;
                if (abundance < previousIntensity && lookForwards)
                {
                    endIndex = i - 1;
                    lookForwards = false;
                    lookFor = true;
                }
                else if (abundance > previousIntensity && !lookForwards)
                {
                    startEndIndex[0] = i - 1;
                    lookForwards = true;
                }
                else if (abundance < previousIntensity && !lookForwards && lookFor)
                {
                    // Follows the descent while each sample is lower than the one before; the end
                    // is the last sample of that run.
                    int counter = i;
                    while (counter < _profileCount)
                    {
                        abundance = abundances[counter];
                        if (abundance >= previousIntensity) break;
                        previousIntensity = abundance;
                        counter++;
                    }
                    startEndIndex[1] = counter - 1;
                    double centroidMass, resolution;
                    CalcMassMat(startEndIndex[0], endIndex, startEndIndex[1], out centroidMass, out resolution);
                    double ySum = CalcIntensityMat(startEndIndex[0], startEndIndex[1]);
                    if (ySum > maxIntensity)
                        maxIntensity = ySum;
                    var result = new CentroidResult
                    {
                        Mass = centroidMass,
                        Intensity = ySum,
                        Resolution = (float)resolution,
                        Flags = 0
                    };
                    results.Add(result);
                    // Resuming at the end sample lets the loop's increment pass it, with the
                    // comparison value set to its abundance so a rise right after can start the
                    // next peak.
                    i = startEndIndex[1];
                    abundance = abundances[i];
                    lookFor = false;
                }

                previousIntensity = abundance;
            }
        }

        /// <summary>
        /// Scans the raw abundances with the same start, apex and end rules as the InterpolationMat
        /// path, without smoothing, but reports the apex-fitted intensity from
        /// CalculateOrbitrapPeakParameters instead of a sum, and jumps over runs of zeros.
        /// </summary>
        private void CalculateCentroidOrbitrap(List<CentroidResult> results)
        {
            int i = 0;
            int maxIndex = 0;
            int[] startEndIndex = new int[2] { 0, 0 };
            double maxIntensity = 0;
            double intensity = 0.0;
            double[] abundances = _inputAbundances;
            bool lookForwards = false;
            bool lookFor = false;

            long count = _profileCount;
            // Returns no peaks when _profileCount is zero.
            if (count <= 0) return;
            double abundance = abundances[0];
            for (; i < count; i++)
            {
                intensity = abundances[i];
                // Inside a run of zeros, jumps to the last of up to five following zero samples;
                // at least five more samples must remain so the lookahead stays in range, and
                // abundance stays zero, matching the sample landed on.
                if (intensity == 0 && abundance == 0 && i < count - 5)
                {
                    if (abundances[i + 1] == 0)
                    {
                        if (abundances[i + 2] == 0)
                        {
                            if (abundances[i + 3] == 0)
                            {
                                if (abundances[i + 4] == 0)
                                {
                                    if (abundances[i + 5] == 0)
                                        i += 5;
                                    else
                                        i += 4;
                                }
                                else
                                    i += 3;
                            }
                            else
                                i += 2;
                        }
                        else ++i;
                    }

                    continue;
                }

                // Rising again while climbing changes nothing, so the apex is the last sample
                // before the first drop.
                if (lookForwards)
                {
                    if (intensity < abundance)
                    {
                        maxIndex = i - 1;
                        lookForwards = false;
                        lookFor = true;
                    }
                }
                else if (lookFor && intensity < abundance)
                {
                    int counter = i;
                    while (counter < count)
                    {
                        intensity = abundances[counter];
                        if (intensity >= abundance) break;
                        abundance = intensity;
                        counter++;
                    }

                    // end is the last sample of the strictly falling run after the apex.
                    startEndIndex[1] = counter - 1;
                    double centroidMass, centroidIntensity, resolution;
                    CalculateOrbitrapPeakParameters(startEndIndex[0], maxIndex, startEndIndex[1], out centroidMass,
                        out centroidIntensity, out resolution);
                    if (centroidIntensity > maxIntensity)
                        maxIntensity = centroidIntensity;
                    var result = new CentroidResult
                    {
                        Mass = centroidMass,
                        Intensity = centroidIntensity,
                        Resolution = (float)resolution,
                        Flags = 0
                    };
                    results.Add(result);
                    i = startEndIndex[1];
                    intensity = abundances[i];
                    lookFor = false;
                }
                else if (intensity > abundance)
                {
                    startEndIndex[0] = i - 1;
                    lookForwards = true;
                }

                abundance = intensity;
            }
        }

        /// <summary>
        /// Same merging loop as CalculateCentroidGcq, driven by FindPeakEnd; a combined area within
        /// double.Epsilon of zero skips the area weighting.
        /// </summary>
        private List<CentroidResult> CalculateCentroidTsq(List<CentroidResult> results, double mergeThreshold)
        {
            if (FindPeakEnd(ref _peak1))
            {
                CalculateCentroid(ref _peak1);
                while (FindPeakEnd(ref _peak2))
                {
                    CalculateCentroid(ref _peak2);
                    double t = _peak2.Time - _peak1.Time;
                    if (t <= mergeThreshold)
                    {
                        _peak1.Flag |= _peak2.Flag;
                        _peak1.Flag |= CentroidResult.MergedMask;
                        _peak1.PeakWidth += _peak2.PeakWidth;
                        double peakTotal = _peak1.Area + _peak2.Area;
                        double scale = t;
                        if (Math.Abs(peakTotal) > double.Epsilon)
                            scale *= _peak2.Area / (peakTotal);
                        _peak1.Time += scale;
                        _peak1.Area += _peak2.Area;
                    }
                    else
                    {
                        RecordPeak(results, ref _peak1);
                        _tempPeak = _peak1;
                        _peak1 = _peak2;
                        _peak2 = _tempPeak;
                    }
                }

                RecordPeak(results, ref _peak1);
            }

            return results;
        }

        /// <summary>
        /// Finds where the profile crosses measureAt on each side of the apex at index, then takes
        /// mass and intensity from the apex fit and the resolution from the crossings. The crossing
        /// search repeats the steps of GetResolutionUpPending and GetResolutionDownPending inline.
        /// </summary>
        private void CalculateOrbitrapPeakParameters(int start, int index, int end, out double centroidMass,
            out double centroidIntensity, out double resolution)
        {
            double[] abundances = _inputAbundances;
            double[] masses = _inputMasses;
            double intensity = abundances[index];
            double mass = masses[index];
            double measureAt = _resolutionHeight * intensity;
            bool resolutionUpPending = true;
            bool resolutionDownPending = true;
            double previousAbundance = 0.0;
            double previousMass = masses[start];
            double abundance = abundances[start];
            if (index > start && intensity > abundance)
            {
                double r = abundance / (intensity - abundance);
                previousMass -= (mass - previousMass) * r;
            }

            double massAtLeft = 0.0;
            double massAtRight = 0.0;
            for (int ii = start; ii <= end; ii++)
            {
                double new1 = abundances[ii];
                double new2 = masses[ii];
                if (resolutionUpPending)
                {
                    if (new1 > measureAt)
                    {
                        // When the first sample is already above measureAt, a first crossing is
                        // interpolated from the extrapolated zero point, then the search walks
                        // left through earlier samples until index 0, a sample at or below
                        // measureAt, or a mass at or below that estimate; a low sample found
                        // becomes the previous point.
                        if (ii == start)
                        {
                            massAtLeft = previousMass + ((measureAt - previousAbundance) / (new1 - previousAbundance)) *
                                         (new2 - previousMass);
                            int idx = start;
                            while (idx != 0)
                            {
                                if ((abundances[idx] <= measureAt) || (masses[idx] <= massAtLeft)) break;
                                idx--;
                            }
                            if (abundances[idx] <= measureAt)
                            {
                                previousMass = masses[idx];
                                previousAbundance = abundances[idx];
                                double x0 = abundances[idx + 1];
                                double x1 = masses[idx + 1];
                                massAtLeft = previousMass + ((measureAt - previousAbundance) / (x0 - previousAbundance)) *
                                             (x1 - previousMass);
                            }
                        }

                        // The left crossing is interpolated from whichever previous point is now
                        // set (extrapolated zero point, preceding sample, or sample found by the
                        // walk) to this sample.
                        massAtLeft = previousMass;
                        if (new1 != previousAbundance)
                            massAtLeft += ((measureAt - previousAbundance) / (new1 - previousAbundance)) *
                                          (new2 - previousMass);

                        resolutionUpPending = false;
                    }
                }
                else if (resolutionDownPending)
                {
                    // The first sample below measureAt after the left crossing sets the right
                    // crossing by interpolation back to the previous sample.
                    if (new1 < measureAt)
                    {
                        massAtRight = previousMass;
                        if (new1 != previousAbundance)
                            massAtRight += ((previousAbundance - measureAt) / (previousAbundance - new1)) *
                                           (new2 - previousMass);
                        resolutionDownPending = false;
                    }
                }

                previousMass = new2;
                previousAbundance = new1;
            }

            CalcMassIntensityOrbitrap(index, out centroidMass, out centroidIntensity);
            resolution = CalculateResolution(index, end, centroidMass, masses, abundances, intensity, mass,
                measureAt,
                resolutionUpPending, resolutionDownPending, massAtLeft, massAtRight);
        }

        /// <summary>
        /// Returns centroidMass divided by the width between the crossings, or zero when the left
        /// crossing was not found, no right crossing can be set, or the width is not positive;
        /// centroid 500.0 with crossings 499.99 and 500.01 gives 25000.
        /// </summary>
        private double CalculateResolution(int index, int end, double centroidMass, double[] masses,
            double[] abundances, double apexIntensity, double apexMass, double measureAt, bool resolutionUpPending,
            bool resolutionDownPending, double massAtLeft, double massAtRight)
        {
            double resolution = 0.0;
            if (!resolutionUpPending)
            {
                // If the peak's own samples never fell below measureAt, the right crossing is
                // estimated from the end sample, when it is below the apex and above zero: the
                // line from the apex through it is extended to zero abundance and measureAt is
                // interpolated along that line.
                if (resolutionDownPending && end > index)
                {
                    double mass1 = masses[end];
                    double resp1 = abundances[end];
                    if (resp1 < apexIntensity && resp1 > 0)
                    {
                        double d1 = resp1 / (apexIntensity - resp1);
                        double massInterpolated = mass1 + (mass1 - apexMass) * d1;
                        massAtRight = mass1 + ((resp1 - measureAt) / resp1) * (massInterpolated - mass1);
                        resolutionDownPending = false;
                        // The walk then goes right past end until a sample at or below measureAt,
                        // a mass at or past the estimate, or the last point; a low sample replaces
                        // the estimate with interpolation between it and the sample before.
                        int idx = end;
                        while (idx < _profileCount - 1)
                        {
                            if ((abundances[idx] <= measureAt) || (masses[idx] >= massAtRight)) break;
                            idx++;
                        }

                        if (abundances[idx] <= measureAt)
                        {
                            mass1 = masses[idx];
                            double resp0 = abundances[idx];
                            double resp2 = abundances[idx - 1];
                            double mass2 = masses[idx - 1];
                            massAtRight = mass1 + ((resp0 - measureAt) / (resp0 - resp2)) * (mass2 - mass1);
                        }
                    }
                }

                if (!resolutionDownPending)
                {
                    double widthAtMeasuredHeight = massAtRight - massAtLeft;
                    if (widthAtMeasuredHeight > 0) resolution = centroidMass / widthAtMeasuredHeight;
                }
            }

            return resolution;
        }

        /// <summary>
        /// Reads samples until one peak is complete, filling pp with width, area and moment.
        /// Returns true when a peak ended, including one cut short by the end of data, and false
        /// when no further pair reaches the threshold. p1 to p5 form a sliding window in which the
        /// area covers samples through p3 and NextSampleEndsPeak tests the newest, p5.
        /// _profilePosition advances by the net samples consumed, after any rewind.
        /// </summary>
        private bool FindPeakEnd(ref PeakInfo pp)
        {
            double previousSample = 0.0;
            double p1;
            double p2;
            double p4 = p2 = p1 = previousSample;
            var startIndex = _profileIndex;
            var isPeakEnd = false;
            var endOfData = false;
            pp.Flag = 0;
            while (!isPeakEnd && !endOfData)
            {
                if (IsPairExists(ref p1, ref p2, ref endOfData))
                {
                    // A peak starts with two samples; Moment begins as p1 + (p1 + p2), the running
                    // areas after each of them.
                    pp.PeakWidth = 2;
                    pp.Area = p1 + p2;
                    pp.Moment = p1 + pp.Area;
                    if (GetNextSample() == false)
                    {
                        isPeakEnd = endOfData = true;
                    }
                    else
                    {
                        double p3;
                        // A third sample below Threshold ends the peak at two samples.
                        if ((p3 = _rawSample) < Threshold)
                        {
                            isPeakEnd = true;
                        }
                        else
                        {
                            pp.PeakWidth++;
                            pp.Area += p3;
                            pp.Moment += pp.Area;
                            if (!GetNextSample())
                            {
                                isPeakEnd = endOfData = true;
                            }
                            else
                            {
                                // p4 is read but not yet summed; UpdatePeakInfo decides whether it
                                // joins the peak once the peak ends.
                                if ((p4 = _rawSample) < Threshold)
                                {
                                    isPeakEnd = true;
                                }

                                while (!isPeakEnd)
                                {
                                    if (!GetNextSample())
                                    {
                                        isPeakEnd = endOfData = true;
                                        continue;
                                    }

                                    double p5;
                                    isPeakEnd = NextSampleEndsPeak(p1, p2, p4, out p5, pp.PeakWidth, ref pp.Flag);
                                    // Continuing adds p4 and shifts the window one sample, so the
                                    // area always runs through the sample two behind the newest.
                                    if (!isPeakEnd)
                                    {
                                        pp.PeakWidth++;
                                        pp.Area += p4;
                                        pp.Moment += pp.Area;
                                        p1 = p2;
                                        p2 = p3;
                                        p3 = p4;
                                        p4 = p5;
                                    }
                                }
                            }
                        }
                    }
                }


                // Runs after every pass to rewind a fragment or add the pending p4.
                pp = UpdatePeakInfo(pp, p4, isPeakEnd);
            }

            _profilePosition += _profileIndex - startIndex;
            return isPeakEnd;
        }

        /// <summary>
        /// Variant of FindPeakEnd that compares with the integer part of Threshold and applies its
        /// own tests inline: below threshold or too wide, a valley, a dip at p3, a sharp drop and a
        /// sharp rise. The last two adjust which samples belong to the peak instead of flagging a
        /// fragment.
        /// </summary>
        private bool FindPeakEndGcq(ref PeakInfo pp)
        {
            double previousSample = 0.0;
            double p1, p2, p4;
            p4 = p2 = p1 = previousSample;
            int startIndex = _profileIndex;
            var isPeakEnd = false;
            var endOfData = false;
            pp.Flag = 0;
            while (!isPeakEnd && !endOfData)
            {
                if (IsPairExists(ref p1, ref p2, ref endOfData))
                {
                    pp.PeakWidth = 2;
                    pp.Area = p1 + p2;
                    pp.Moment = p1 + pp.Area;
                    // p4 is cleared for each new pair so a peak that ends early does not pass an
                    // earlier p4 to UpdatePeakInfo.
                    p4 = 0;
                    if (GetNextSample() == false)
                    {
                        isPeakEnd = endOfData = true;
                    }
                    else
                    {
                        double p3;
                        if ((p3 = _rawSample) < (long)Threshold)
                        {
                            isPeakEnd = true;
                        }
                        else
                        {
                            pp.PeakWidth++;
                            pp.Area += p3;
                            pp.Moment += pp.Area;
                            if (!GetNextSample())
                            {
                                isPeakEnd = endOfData = true;
                            }
                            else
                            {
                                if ((p4 = _rawSample) < (long)Threshold)
                                {
                                    isPeakEnd = true;
                                }

                                while (!isPeakEnd)
                                {
                                    double p5;
                                    if (!GetNextSample())
                                    {
                                        isPeakEnd = endOfData = true;
                                        continue;
                                    }

                                    if ((p5 = _rawSample) < (long)Threshold ||
                                        pp.PeakWidth >= _maxWidth)
                                    {
                                        isPeakEnd = true;
                                    }
                                    else if (p1 >= p4 && p2 < p5 && pp.PeakWidth >= _minimumFragmentWidth)
                                    {
                                        isPeakEnd = true;
                                        pp.Flag = 1;
                                    }
                                    else if (p3 < p2 && p4 >= p2 && p1 < p3)
                                    {
                                        isPeakEnd = true;
                                        pp.Flag = 1;
                                    }
                                    else if (3 * p2 < p1)
                                    {
                                        if (p4 < p3)
                                        {
                                            pp.PeakWidth++;
                                            pp.Area += p4;
                                            pp.Moment += pp.Area;
                                            _profileCount--;
                                            _profileIndex++;
                                            if (p5 < p4)
                                            {
                                                pp.PeakWidth++;
                                                pp.Area += p5;
                                                pp.Moment += pp.Area;
                                                _profileCount--;
                                                _profileIndex++;
                                            }
                                        }

                                        isPeakEnd = true;
                                    }
                                    else if (3 * p4 < p5)
                                    {
                                        if (p3 < p4)
                                        {
                                            pp.Moment -= pp.Area;
                                            pp.Area -= p3;
                                            pp.PeakWidth--;
                                            _profileCount++;
                                            _profileIndex--;
                                            if (p2 < p3)
                                            {
                                                pp.Moment -= pp.Area;
                                                pp.Area -= p2;
                                                pp.PeakWidth--;
                                                _profileCount++;
                                                _profileIndex--;
                                            }
                                        }

                                        isPeakEnd = true;
                                    }
                                    else
                                    {
                                        pp.PeakWidth++;
                                        pp.Area += p4;
                                        pp.Moment += pp.Area;
                                        p1 = p2;
                                        p2 = p3;
                                        p3 = p4;
                                        p4 = p5;
                                    }
                                }
                            }
                        }
                    }
                }

                pp = UpdatePeakInfo(pp, p4, isPeakEnd);
            }

            _profilePosition += _profileIndex - startIndex;
            return isPeakEnd;
        }

        /// <summary>
        /// _profileIndex and _profileCount move together; once the count reaches zero the method
        /// returns false and leaves _rawSample at 0.
        /// </summary>
        private bool GetNextSample()
        {
            bool hasSample = true;
            if (_profileCount == 0)
            {
                _rawSample = 0.0;
                hasSample = false;
            }
            else
            {
                _rawSample = _inputAbundances[_profileIndex++];
                _profileCount--;
            }

            return hasSample;
        }

        /// <summary>
        /// Reports whether the left crossing of measureAt is still pending: true while abundance is
        /// at or below it. On the first sample above it, massAtLeft is interpolated from the
        /// previous point; previousMass and previousAbundance are local copies, so changes here do
        /// not reach the caller.
        /// </summary>
        private bool GetResolutionUpPending(int start, double previousMass, int ii, double abundance, double measureAt,
            double previousAbundance, double mass, ref double massAtLeft)
        {
            if (abundance <= measureAt)
            {
                return true;
            }

            // When start is already above measureAt, a first crossing from the extrapolated zero
            // point bounds a walk left through earlier samples; a sample at or below measureAt
            // found there becomes the previous point.
            if (ii == start)
            {
                massAtLeft = previousMass + ((measureAt - previousAbundance) / (abundance - previousAbundance)) *
                             (mass - previousMass);
                var idx = start;
                while (idx != 0)
                {
                    if ((_inputAbundances[idx] <= measureAt) ||
                        (_inputMasses[idx] <= massAtLeft))
                        break;
                    idx--;
                }

                if (_inputAbundances[idx] <= measureAt)
                {
                    previousMass = _inputMasses[idx];
                    previousAbundance = _inputAbundances[idx];
                    double x0 = _inputAbundances[idx + 1];
                    double x1 = _inputMasses[idx + 1];
                    massAtLeft = previousMass + ((measureAt - previousAbundance) / (x0 - previousAbundance)) *
                                 (x1 - previousMass);
                }
            }

            // massAtLeft is finally interpolated between the previous point now in effect and this
            // sample; equal abundances leave it at the previous mass.
            massAtLeft = previousMass;
            if (abundance != previousAbundance)
            {
                massAtLeft = massAtLeft + ((measureAt - previousAbundance) / (abundance - previousAbundance)) *
                             (mass - previousMass);
            }

            return false;
        }

        /// <summary>
        /// Sets every default: Tsq algorithm, width measured at half height, zero threshold and
        /// minimum area, smoothing off with five points once, and a 0.1 mass step until a profile
        /// supplies one.
        /// </summary>
        private void Initialize()
        {
            _peak1.Area = 0.0;
            _peak1.Flag = 0;
            _peak1.Moment = 0.0;
            _peak1.PeakWidth = 0;
            _peak1.Time = 0.0;
            _peak2.Area = 0.0;
            _peak2.Flag = 0;
            _peak2.Moment = 0.0;
            _peak2.PeakWidth = 0;
            _peak2.Time = 0.0;
            _profilePosition = 0.0;
            _mergeWidth = 10.0;
            MinArea = 0.0;
            Threshold = 0.0;
            _minimumFragmentWidth = 1.1;
            _maxWidth = 30.0;
            _amuPerSample = 0.1;
            _rawSample = 0.0;
            _outputPoints = 0;
            _inputMasses = null;
            _inputAbundances = null;
            _profileCount = 0;
            _algorithm = CentroidAlgorithm.Tsq;
            _resolutionHeight = 0.5;
            SmoothPoints = 5;
            SmoothTimes = 1;
            Smooth = false;
        }

        /// <summary>
        /// Skips samples until two in a row reach the integer part of Threshold, leaving them in p1
        /// and p2. A passing first sample followed by a failing one discards both, and reading
        /// resumes after them; endOfData is set when samples run out.
        /// </summary>
        private bool IsPairExists(ref double p1, ref double p2, ref bool endOfData)
        {
            var pairFound = false;
            while (!pairFound && !endOfData)
            {
                if (!GetNextSample())
                {
                    endOfData = true;
                }
                else
                {
                    double x;
                    p1 = x = _rawSample;
                    if (!(x < (long)Threshold))
                    {
                        if (!GetNextSample())
                        {
                            endOfData = true;
                        }
                        else if (!((p2 = _rawSample) < (long)Threshold))
                        {
                            pairFound = true;
                        }
                    }
                }
            }

            return pairFound;
        }

        /// <summary>
        /// Reads the newest sample into p5 and tests whether the peak ends before it. Falling below
        /// Threshold or reaching _maxWidth ends it plainly; a valley (p1 ≥ p4 while p5 rises above
        /// p2), p2 under half of p1, or p5 over twice p4 ends it with flag 1 so the caller rewinds
        /// for the next peak.
        /// </summary>
        private bool NextSampleEndsPeak(double p1, double p2, double p4, out double p5, uint peakWidth, ref byte flag)
        {
            if ((p5 = _rawSample) < Threshold || peakWidth >=
                _maxWidth)
            {
                return true;
            }

            if (p1 >= p4 && p2 < p5 && peakWidth >= _minimumFragmentWidth)
            {
                flag = 1;
                return true;
            }

            if (2.0 * p2 < p1)
            {
                flag = 1;
                return true;
            }

            if (2.0 * p4 < p5)
            {
                flag = 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a peak unless its area is below MinArea or its truncated Time leaves no sample
        /// after it. Mass is interpolated between the masses around Time, so Time 11.25 gives m[11]
        /// + 0.25 × (m[12] − m[11]); intensity is the area and resolution stays zero.
        /// </summary>
        private void RecordPeak(List<CentroidResult> results, ref PeakInfo pp)
        {
            if (pp.Area < MinArea) return;
            int element = (int)pp.Time;
            int element2 = element + 1;
            if (element < 0 || element2 >= _outputPoints) return;
            double startMass = _inputMasses[element];
            double massDiff = _inputMasses[element2] - startMass;
            double centroidMass = startMass + (massDiff * (pp.Time - element));
            var result = new CentroidResult
            {
                Mass = centroidMass,
                Intensity = pp.Area,
                Resolution = 0.0f,
                Flags = pp.Flag
            };
            results.Add(result);
        }

        /// <summary>
        /// Keeps the caller's arrays rather than copying them, and resets the read state so the
        /// streaming detectors start from index 0.
        /// </summary>
        private void SetProfile(double[] masses, double[] abundances, int numberOfPoints, double mergeWidth)
        {
            _mergeWidth = 3 * mergeWidth;
            _maxWidth = 30 * mergeWidth;
            _outputPoints = numberOfPoints;
            _inputMasses = masses;
            _inputAbundances = abundances;
            _profileCount = (uint)numberOfPoints;
            _profileIndex = 0;
            if (numberOfPoints >= 2)
            {
                _amuPerSample = masses[1] - masses[0];
            }
        }

        /// <summary>
        /// Finishes a read pass: a flagged fragment steps the read state back two samples so its
        /// last two read samples start the next peak; an unflagged peak that ended takes in p4 when
        /// it reaches Threshold, summed like any other sample.
        /// </summary>
        private PeakInfo UpdatePeakInfo(PeakInfo pp, double p4, bool peakFound)
        {
            if (pp.Flag != 0)
            {
                _profileCount += 2;
                _profileIndex -= 2;
            }
            else if (peakFound && (p4 >= Threshold))
            {
                pp.PeakWidth++;
                pp.Area += p4;
                pp.Moment += pp.Area;
            }

            return pp;
        }
    }
}
