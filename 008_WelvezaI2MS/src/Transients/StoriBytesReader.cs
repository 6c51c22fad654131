/*
 * Turns STORI transient payloads into TransientInfo objects that hold one FTPeak per ion. It reads
 * either a FlatBuffer message or a packed binary layout that comes with centroid data. Both paths
 * split the spectrum into per-ion complex sections, find each apex from the ion's frequency and
 * section offset, optionally compute median and MAD noise, and drop ions rejected by the optional
 * MzFilter, reporting counts to the optional aggregator. The FlatBuffer path also records which
 * neighbouring sections contain each ion's apex, while the packed path keeps only ions whose m/z
 * matches a centroid within the configured tolerance. Summary readers return the m/z range and
 * peak counts, and ProcessDirectory reads a whole folder in parallel.
 */
using MathNet.Numerics.Statistics;
using Welveza.I2MS.Transients;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using thermofisher.schema.stori;

namespace Welveza.I2MS.Transients
{
    /// <summary>
    /// All fields are set once in the constructor and then only read by the parsing methods.
    /// </summary>
    public class StoriBytesReader
    {
        private readonly Parameters _parameters;
        private readonly MzFilter _mzFilter;
        private readonly IThresholdAggregator _aggregator;

        /// <summary>
        /// Used only by the embedded-raw path, to match each ion's computed m/z against the
        /// supplied centroid list.
        /// </summary>
        private readonly Tolerance _tolerance;
        private readonly bool _includeMedianMadNoise;

        /// <summary>
        /// Passes null parameters on, so a default Parameters instance supplies the tolerance and
        /// the noise setting.
        /// </summary>
        public StoriBytesReader(MzFilter mzFilter = null, IThresholdAggregator aggregator = null)
            : this(null, mzFilter, aggregator)
        { }

        public StoriBytesReader(Parameters parameters, MzFilter mzFilter = null, IThresholdAggregator aggregator = null)
        {
            _parameters = parameters ?? new Parameters();
            _mzFilter = mzFilter;
            _aggregator = aggregator;
            _tolerance = _parameters.GetTolerance(Parameters.MatchCentroidTolerance);
            // This setting only affects the embedded-raw path; the FlatBuffer path computes noise
            // whenever its needNoise flag is set.
            _includeMedianMadNoise = _parameters.GetParameter<bool>(Parameters.IncludeMedianMadNoise);
        }

        /// <summary>
        /// Processes all .stori files located in a directory.
        /// </summary>
        public ICollection<TransientInfo> ProcessDirectory(DirectoryInfo directoryInfo, ParallelOptions po, 
            CancellationToken token = default, IProgress<double> progress = null)
        {
            // Only the top directory is searched, and only files with the .stori extension are
            // matched.
            var files = directoryInfo.GetFiles("*.stori");
            ConcurrentBag<TransientInfo> result = [];

            int count = 0;
            Parallel.ForEach(files, po, (file, state) => {
                // Cancellation is checked at the start of each iteration and asks the loop to
                // break, but the file for that iteration is still read and added.
                if (token.IsCancellationRequested)
                    state.Break();

                // A ConcurrentBag is used because worker threads add results at the same time;
                // their order is arbitrary until the sort below.
                result.Add(ReadFlatBuffer(file.FullName));

                if (progress != null)
                {
                    // Interlocked keeps the shared counter exact across threads; for example, the
                    // third of 12 finished files reports 0.25.
                    Interlocked.Increment(ref count);
                    progress.Report((double)count / files.Length);
                }
            });

            // the returned list from stori streams come out in different order all the time. Makes reproducing results difficult so sorting here.
            return [.. result.OrderBy(x => x.ScanNumber)];
        }

        /// <summary>
        /// Uses the default flags, so heights and noise are always computed for files read by path.
        /// </summary>
        public TransientInfo ReadFlatBuffer(string filePath)
        {
            var fileContents = File.ReadAllBytes(filePath);
            return ReadFlatBuffer(fileContents);
        }

        public TransientInfo Read(IStoriBytesInfo info, bool needHeights = true, bool needNoise = true)
        {
            if (info.Format == StoriBytesFormat.FlatBuffer)
                return ReadFlatBuffer(info.GetBytes(), needHeights, needNoise);
            else if (info.Format == StoriBytesFormat.EmbeddedRaw)
                return ProcessEmbeddedRaw(info.GetBytes(), info.GetRawAdditionalData(), _tolerance, true, true);
            throw new Exception("Unknown stori byte format.");
        }

        private TransientInfo ReadFlatBuffer(byte[] bytes, bool needHeights = true, bool needNoise = true)
        {
            var st = Stori.GetRootAsStori(new Google.FlatBuffers.ByteBuffer(bytes));
            var frequencies = st.GetFrequenciesKHzArray();
            var spectrum = st.GetSpectrumArray();
            var offsets = st.GetOffsetArray();
            int ionCount = st.FrequenciesKHzLength;
            // Pads the transient length up to the next power of two; for example, 3000 points
            // gives log2 ≈ 11.55, so power is 12 and the padded size is 4096.
            int power = (int)Math.Ceiling(Math.Log(st.NumberTransientDatapoints, 2));
            int paddedTransitentSize = (int)Math.Pow(2, power);
            double acqTime = paddedTransitentSize * st.DeltaFrequencyKHz;
            // This product is stored as DigitizationRate, and TransientInfo derives
            // AcquisitionTime and DigitizationRateRatio from it.
            double _ff = 1000d * acqTime;
            // The m/z for every ion is computed up front; both the MzFilter check and the FTPeak
            // values use it.
            var mzs = mz_from_khz(frequencies, st.B, st.C);
            var snrs = st.GetSignalToNoiseRatioArray();

            // there may be a more efficient way to do this...
            var sections = new Complex[ionCount][];
            // count starts at -1 so that the first chunk boundary, at i == 0, opens section 0.
            int count = -1, childCount = 0;
            // The spectrum holds interleaved real and imaginary floats. With 64 points per peak,
            // floats 0 to 127 form section 0 and float 128 opens section 1. The spectrum length
            // must be a multiple of this chunk size, and the number of chunks must not exceed
            // ionCount.
            var chunks = st.SpectrumChunkPerPeak * 2; // 2 numbers per complex.
            for (int i = 0; i < spectrum.Length; i += 2)
            {
                if (i % chunks == 0)
                {
                    count++;
                    childCount = 0;
                    sections[count] = new Complex[st.SpectrumChunkPerPeak];
                }
                sections[count][childCount++] = new Complex(spectrum[i], spectrum[i + 1]);
            }

            // get apex heights for each ion
            var apexs = new int[ionCount];
            // These arrays stay null when their flag is off, and the peaks get 0 instead. apexs
            // stays all zero in that case, so both the FTSection apex and the neighbour search
            // below use index 0.
            double[] apex_heights = null, noiseMeds = null, noiseMads = null;
            if (needHeights) {
                apex_heights = new double[ionCount];
                // stori frequency estimates can be slightly off. We'll find the apexes ourselves.
                for (int i = 0; i < ionCount; i++) {
                    var frequencyInDigitPos = (double)frequencies[i] / st.DeltaFrequencyKHz;
                    // The frequency divided by the bin width gives the apex bin in the full
                    // spectrum, and subtracting the section's start bin makes it local. For
                    // example, 100 kHz at 0.05 kHz per bin is bin 2000; with an offset of 1980,
                    // the apex index is 20.
                    apexs[i] = (int)Math.Round(frequencyInDigitPos) - offsets[i];
                    apex_heights[i] = Complex.Abs(sections[i][apexs[i]]);
                }
            }

            if (needNoise)
            {
                // Calculate noise statistics.
                noiseMeds = new double[sections.Length];
                double[][] mags = new double[sections.Length][];
                for (int i = 0; i < sections.Length; i++)
                {
                    mags[i] = new double[sections[i].Length];
                    for (int j = 0; j < mags[i].Length; j++)
                        mags[i][j] = Complex.Abs(sections[i][j]);
                    // Noise median over every point of the section, including the peak itself; for
                    // example, magnitudes [1,2,3,10] give 2.5.
                    noiseMeds[i] = Statistics.Median(mags[i]);
                }
                noiseMads = new double[sections.Length];
                for (int i = 0; i < sections.Length; i++)
                {
                    double[] diffs = new double[mags[i].Length];
                    for (int j = 0; j < diffs.Length; j++)
                        diffs[j] = Math.Abs(mags[i][j] - noiseMeds[i]);
                    // MAD is the median of absolute deviations from that median; for the same
                    // example, the deviations [1.5,0.5,0.5,7.5] give 1.0.
                    noiseMads[i] = Statistics.Median(diffs);
                }
            }

            // Every ion is counted here, before any filtering.
            _aggregator?.Increment(ThresholdEvent.IonCreated, ionCount);

            // Maps a section's ion index to the apexes of other ions that fall inside that
            // section, as (local index, that ion's apex height).
            var ionsInSection = new Dictionary<int, List<Tuple<int, double>>>();
            for (int i = 0; i < ionCount; i++)
            {
                // Converts this ion's local apex index back to an absolute bin, so it can be
                // placed in another ion's section.
                var apex = offsets[i] + apexs[i];

                // walk right
                int row = 1;
                while (i + row < ionCount)
                {
                    var leftBorder = offsets[i + row];
                    var rightBorder = leftBorder + sections[i + row].Length;
                    // Both borders are included. The walk stops at the first neighbour that does
                    // not contain the apex, which relies on offsets rising with the ion index.
                    if (apex >= leftBorder && apex <= rightBorder)
                    {
                        // Stores the position in the neighbour's section along with this ion's
                        // height, or 0 when heights were not computed.
                        var indexInSection = apex - leftBorder;
                        if (ionsInSection.ContainsKey(i + row))
                            ionsInSection[i + row].Add(new Tuple<int, double>(indexInSection, apex_heights == null ? 0d : apex_heights[i]));
                        else
                            ionsInSection[i + row] = [new Tuple<int, double>(indexInSection, apex_heights == null ? 0d : apex_heights[i])];
                    }
                    else
                        break;
                    ++row;
                }

                // walk left
                row = 1;
                // Same walk toward lower ion indexes, stopping at the first section that does not
                // contain the apex.
                while (i - row > 0)
                {
                    var leftBorder = offsets[i - row];
                    var rightBorder = leftBorder + sections[i - row].Length;
                    if (apex >= leftBorder && apex <= rightBorder)
                    {
                        var indexInSection = apex - leftBorder;
                        if (ionsInSection.ContainsKey(i - row))
                            ionsInSection[i - row].Add(new Tuple<int, double>(indexInSection, apex_heights == null ? 0d : apex_heights[i]));
                        else
                            ionsInSection[i - row] = [new Tuple<int, double>(indexInSection, apex_heights == null ? 0d : apex_heights[i])];
                    }
                    else
                        break;
                    ++row;
                }
            }

            // construct peaks
            var peaks = new List<FTPeak>(ionCount);
            // Ions removed by the filter below were already recorded as neighbours above, so their
            // apexes can still appear in OtherPeaksInSection of kept peaks.
            for (int i = 0; i < ionCount; i++)
            {
                // check filters
                if (ExcludeMz(mzs[i]))
                {
                    _aggregator?.Increment(ThresholdEvent.MzFilter, 1);
                    continue;
                }
                // IonNumber is 1-based, Hz is kHz times 1000, and OtherPeaksInSection is null when
                // no other apex fell in this section.
                peaks.Add(new FTPeak(i + 1, mzs[i], 1000f * frequencies[i], 
                    new FTSection(sections[i], apexs[i]), 
                    noiseMeds == null? 0d : noiseMeds[i], 
                    noiseMads == null ? 0d : noiseMads[i], 
                    apex_heights == null ? 0d : apex_heights[i],
                    offsets[i], snrs[i],
                    ionsInSection.ContainsKey(i) ? ionsInSection[i] : null));
            }
            
            return new TransientInfo {
                ScanNumber = (int)st.ScanNumber,
                TransientSize = st.NumberTransientDatapoints,
                PaddedTransientSize = paddedTransitentSize,
                DigitizationRate = _ff,
                DeltaFrequencyKhz = st.DeltaFrequencyKHz,
                CalB = st.B,
                CalC = st.C,
                Peaks = peaks,
                UnfilteredPeakCount = ionCount
            };
        }

        public TransientSummary ReadSummary(IStoriBytesInfo info)
        {
            if (info.Format == StoriBytesFormat.FlatBuffer)
                return ReadFlatBufferSummary(info.GetBytes());
            else if (info.Format == StoriBytesFormat.EmbeddedRaw)
                return ReadEmbeddedSummary(info.GetBytes(), info.GetRawAdditionalData(), _tolerance);
            // Unknown formats throw rather than returning an empty summary.
            throw new Exception("Unknown stori byte format.");
        }

        private TransientSummary ReadFlatBufferSummary(byte[] bytes)
        {
            var st = Stori.GetRootAsStori(new Google.FlatBuffers.ByteBuffer(bytes));

            var frequencies = st.GetFrequenciesKHzArray();
            if (frequencies.Length == 0)
                return new TransientSummary(0, 0, frequencies.Length, frequencies.Length);
            // Without a filter, the range comes from only the first and last frequencies, which
            // assumes m/z changes monotonically across the frequency array.
            float min = mz_from_khz(frequencies[0], st.B, st.C);
            float max = mz_from_khz(frequencies[frequencies.Length - 1], st.B, st.C);
            int peakCountAfterFilter = frequencies.Length;

            // With a filter, every ion is converted and scanned, and only kept ions widen the
            // range.
            if (_mzFilter != null)
            {
                var mzs = mz_from_khz(frequencies, st.B, st.C);
                min = float.MaxValue;
                max = float.MinValue;
                peakCountAfterFilter = 0;
                for (int i = 0; i < mzs.Length; i++)
                {
                    var mz = mzs[i];
                    if (!ExcludeMz(mz))
                    {
                        ++peakCountAfterFilter;
                        min = Math.Min(min, mz);
                        max = Math.Max(max, mz);
                    }
                }
                // Replaces the MaxValue/MinValue seeds when no ion passes, so the summary reports
                // 0 to 0.
                if (peakCountAfterFilter == 0)
                {
                    min = 0;
                    max = 0;
                }
            }

            // The ends may come out in either order, because m/z is computed from frequency, so
            // the smaller value is always put first.
            if (min < max)
                return new TransientSummary(min, max, peakCountAfterFilter, frequencies.Length);
            return new TransientSummary(max, min, peakCountAfterFilter, frequencies.Length);
        }

        /// <summary>
        /// Returns false for every value when there is no filter. An include filter drops values
        /// outside all of its ranges, so with no ranges it drops everything. An exclude filter
        /// drops values inside any range.
        /// </summary>
        private bool ExcludeMz(double mz)
        {
            if (_mzFilter != null)
            {
                if (_mzFilter.IsIncludeFilter)
                {
                    // assume all mzs are to be filtered.
                    bool remove = true;
                    foreach (var range in _mzFilter.Ranges)
                    {
                        if (range.IsInRange(mz))
                        {
                            remove = false;
                            break;
                        }
                    }
                    if (remove)
                        return true;
                }
                else
                {
                    // only filter out mzs that are within a filter range.
                    foreach (var range in _mzFilter.Ranges)
                    {
                        if (range.IsInRange(mz))
                            return true;
                    }
                }
            }
            return false;
        }

        private float[] mz_from_khz(float[] centroidskhz, double calB, double calC)
        {
            var mzs = new float[centroidskhz.Length];
            for (int i = 0; i < mzs.Length; i++)
                mzs[i] = mz_from_khz(centroidskhz[i], calB, calC);
            return mzs;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float mz_from_khz(float khz, double calB, double calC)
        {
            // mz = (B + C/f²)/f², with f in kHz; for example, f=2, B=8, C=16 gives f²=4 and
            // (8+4)/4 = 3. A zero frequency divides by zero and yields an infinite or NaN m/z.
            var khzsq = khz * khz;
            return (float)((calB + (calC / khzsq)) / khzsq);
        }

        private TransientInfo ProcessEmbeddedRaw(byte[] input, IStoriRawAdditionalData additionalData, Tolerance tolerance, 
            bool needHeights = true, bool needNoise = true)
        {
            return GetCdmsFromData(input, additionalData, tolerance, needHeights, needNoise);
        }

        private TransientInfo GetCdmsFromData(byte[] cdmsData, IStoriRawAdditionalData additionalData, Tolerance tolerance, bool needHeights = true, bool needNoise = true)
        {
            // The header is 20 bytes: points per section (int32), bin width in kHz (double at 4),
            // transient size (int32 at 12) and ion count (int32 at 16), read in the machine's byte
            // order.
            if (cdmsData.Length < 20)
                throw new Exception("Invalid header.");
            var sectionsLength = BitConverter.ToInt32(cdmsData, 0);
            var _deltaFreq = BitConverter.ToDouble(cdmsData, 4);
            var transientSize = BitConverter.ToInt32(cdmsData, 12);
            var frequenciesLength = BitConverter.ToInt32(cdmsData, 16);
            int power = (int)Math.Ceiling(Math.Log(transientSize, 2));
            int paddedTransitentSize = (int)Math.Pow(2, power);
            double acqTime = paddedTransitentSize * _deltaFreq;
            double _ff = 1000d * acqTime;
            if (frequenciesLength < 0 || sectionsLength < 0)
                throw new Exception("Negative element count or chunks per peak.");
            // Header, then one float frequency per ion, then interleaved float pairs per section,
            // then one int32 offset per ion. For example, 3 ions with 64 points each need 20 + 12
            // + 1536 + 12 = 1580 bytes.
            var expectedMsgSize = 20 + (frequenciesLength * 4) + (frequenciesLength * sectionsLength * 4 * 2) + (frequenciesLength * 4);
            if (expectedMsgSize != cdmsData.Length)
                throw new Exception("Expected size doesn't equal provided data.");
            float[] frequencies = new float[frequenciesLength];
            int offset = 20;
            int count = frequenciesLength * 4;
            // BlockCopy copies raw bytes straight into the float array, so no per-value conversion
            // happens.
            Buffer.BlockCopy(cdmsData, offset, frequencies, 0, count);
            offset += count;
            count = frequenciesLength * sectionsLength * 4 * 2;
            float[] spectrum = new float[frequenciesLength * sectionsLength * 2];
            Buffer.BlockCopy(cdmsData, offset, spectrum, 0, count);
            Complex[][] sections = new Complex[frequenciesLength][];
            int evenOffset = 0;
            for (int i = 0; i < frequenciesLength; i++)
            {
                sections[i] = new Complex[sectionsLength];
                for (int j = 0; j < sectionsLength; j++)
                {
                    // Each complex point uses two adjacent floats, so evenOffset moves by two per
                    // point.
                    sections[i][j] = new Complex(spectrum[evenOffset], spectrum[evenOffset + 1]);
                    ++evenOffset;
                    ++evenOffset;
                }
            }
            int[] offsets = new int[frequenciesLength];
            offset += count;
            count = frequenciesLength * 4;
            Buffer.BlockCopy(cdmsData, offset, offsets, 0, count);
            // A single cursor over the centroid list that only moves forward across ions, so ions
            // and centroids must be ordered in the same m/z direction.
            int centroidIndex = -1;

            _aggregator?.Increment(ThresholdEvent.IonCreated, frequenciesLength);

            List<FTPeak> result = new(frequenciesLength);
            for (int i = 0; i < frequenciesLength; i++)
            {
                // find if mz value exists in supplied centroids
                var mz = mz_from_khz(frequencies[i], additionalData.B, additionalData.C);
                // Once the cursor sits on the last centroid, all remaining ions are skipped
                // without being counted. An empty centroid list (Count - 1 == -1) stops at the
                // first ion, so no peaks are produced.
                if (centroidIndex >= additionalData.CentroidPeaks.Count - 1)
                    break;

                var diff = -1; 
                // A negative result moves on to the next centroid. The loop ends on 0 (a match) or
                // 1 (the centroid has passed this ion).
                while (diff < 0 && centroidIndex < additionalData.CentroidPeaks.Count - 1) 
                    diff = tolerance.IsWithinTolerance(additionalData.CentroidPeaks[++centroidIndex].Item1, mz);

                // No centroid matched before the centroids ran out, so the ion has no match.
                if (diff < 0)
                {
                    _aggregator?.Increment(ThresholdEvent.RawPeakFilter, 1);
                    continue;
                }

                if (diff == 1)
                {
                    // Stepping back lets the next ion be tested against the same centroid that
                    // passed this one.
                    --centroidIndex; // step back a notch. we overshot.
                    _aggregator?.Increment(ThresholdEvent.RawPeakFilter, 1);
                    continue;
                }

                var (raw_mz, z) = additionalData.CentroidPeaks[centroidIndex];

                // check filters
                if (ExcludeMz(raw_mz))
                {
                    // The filter is applied to the matched centroid's m/z, not to the m/z computed
                    // from the frequency.
                    _aggregator?.Increment(ThresholdEvent.MzFilter, 1);
                    continue;
                }

                // Same local apex computation as in the FlatBuffer path: the rounded bin minus the
                // section's start bin.
                var apex_index = (int)Math.Round(frequencies[i] / _deltaFreq) - offsets[i];
                double noiseMed = 0, noiseMad = 0;
                if (needNoise)
                {
                    // Noise needs both the caller's flag and the IncludeMedianMadNoise parameter;
                    // otherwise it stays 0.
                    if (_includeMedianMadNoise)
                    {
                        double[] mags = new double[sections[i].Length];
                        for (int j = 0; j < mags.Length; j++)
                            mags[j] = Complex.Abs(sections[i][j]);
                        noiseMed = Statistics.Median(mags);

                        double[] diffs = new double[mags.Length];
                        for (int j = 0; j < diffs.Length; j++)
                            diffs[j] = Math.Abs(mags[j] - noiseMed);
                        noiseMad = Statistics.Median(diffs);
                    }
                }
                    
                // Mz is the centroid's value, the centroid tuple's second item goes into the SNR
                // slot, and no neighbour apexes are recorded on this path.
                result.Add(new FTPeak(i + 1, (float)raw_mz, (float)(1000d * frequencies[i]),
                    new FTSection(sections[i], apex_index),
                    noiseMed, noiseMad,
                    needHeights ? Complex.Abs(sections[i][apex_index]) : 0d,
                    offsets[i], z,
                    null
                    ));
            }

            return new TransientInfo {
                ScanNumber = additionalData.ScanNumber,
                RetentionTime = additionalData.RetentionTime,
                InjectionTimeInSeconds = additionalData.InjectionTimeSeconds,
                TransientSize = transientSize,
                PaddedTransientSize = paddedTransitentSize,
                DigitizationRate = _ff,
                DeltaFrequencyKhz = _deltaFreq,
                CalB = additionalData.B,
                CalC = additionalData.C,
                Peaks = result,
                UnfilteredPeakCount = frequenciesLength,
                ContainsCorrectedMzValues = true
            };
        }

        private TransientSummary ReadEmbeddedSummary(byte[] input, IStoriRawAdditionalData additionalData, Tolerance tolerance)
        {
            // Parses everything, including heights and noise, just to read the m/z of the first
            // and last kept peaks.
            var info = ProcessEmbeddedRaw(input, additionalData, tolerance);
            // Takes the first and last peak as min and max, which relies on the kept peaks
            // following the centroid order.
            return new TransientSummary(info.Peaks.Count > 0 ? info.Peaks[0].Mz : 0, 
                info.Peaks.Count > 0 ? info.Peaks[^1].Mz : 0, 
                info.Peaks.Count, info.UnfilteredPeakCount);
        }

        public class Parameters : ParametersBase
        {
            [CadmiumParameter(Name = "Match Centroid Tolerance", Description = "The tolerance to use when matching centroids from STORI data and label data.", Type = typeof(string))]
            public static string MatchCentroidTolerance = "MatchCentroidTolerance";

            [CadmiumParameter(Name = "Include Median/MAD Noise", Description = "If true, calculate and include the median and MAD noise values for each peak.", Type = typeof(bool))]
            public static string IncludeMedianMadNoise = "IncludeMedianMadNoise";

            public override void EnsureDefaultValues()
            {
                SetParameter(MatchCentroidTolerance, "10ppm");
                // Default values: a 10 ppm centroid match tolerance, and median/MAD noise turned
                // on.
                SetParameter(IncludeMedianMadNoise, true);
            }
        }
    }

    /// <summary>
    /// PeakCount counts the ions kept after filtering or matching, and UnfilteredPeakCount counts
    /// every ion in the payload.
    /// </summary>
    public record TransientSummary(float MinMz, float MaxMz, int PeakCount, int UnfilteredPeakCount);
}
