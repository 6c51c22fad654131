/*
 * Builds a mass-ordered list of centroid peaks from a raw spectrum, given as an ArrayList of
 * double arrays. It also keeps a list of every in-range input mass and a list of remainder peaks.
 * PrepareSpectrumData must run first: it stores the input and settings, estimates resolution at
 * 400, turns each in-range item that passes the noise and intensity limits into a CentroidPeak,
 * and then moves isolated peaks to the remainder. Callers then look up peaks within a ppm or
 * peak-width window and subtract fitted intensities. Subtraction shrinks, shifts or removes peaks
 * and keeps the mass list in step. When _addRemainderAfterwards is set, leftover intensity is
 * collected in the remainder list with references to its charge and base mass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BrimerelFisher.CommonCore.Xtraction
{
    internal class SpectrumData
    {
        /// <summary>
        /// Relative window: multiplied by a mass it gives an absolute tolerance, e.g. 1000 * 6.5e-6
        /// = 0.0065.
        /// </summary>
        public const double PPM_WIN = 6.5e-6;

        bool _isPrepared;
        /// <summary>
        /// Each element is a double[] whose layout follows _contentType: [0] mass, [1] intensity,
        /// then resolution and/or noise and baseline. The loops break at _endMass, so they assume
        /// ascending mass.
        /// </summary>
        ArrayList _spectrum;
        XtractAttribute m_xtractAttribute = new XtractAttribute();
        /// <summary>
        /// Holds the mass of every in-range input item, whether or not it became a centroid.
        /// MassByMassList binary-searches it, so it must stay in ascending order.
        /// </summary>
        List<double> _referenceMasses;
        /// <summary>
        /// Kept in ascending mass order, both by the preparation loop and by InsertByMass. Lookups,
        /// range scans and CleanoutSinglePeaks rely on this order.
        /// </summary>
        List<CentroidPeak> _centroidPeaks;
        /// <summary>
        /// Ascending by mass. AddMassToRemainder merges entries that fall within PPM_WIN of each
        /// other.
        /// </summary>
        List<CentroidPeak> _remainderPeakList;
        SpectrumContentType _contentType;
        int _lowestIntensityThreshold;
        double _startMass;
        double _endMass;
        double _thresholdSN;
        /// <summary>
        /// A percentage: a peak whose remaining height is at most this share of its original height
        /// is removed during subtraction.
        /// </summary>
        int _remainder;
        int _resolutionAt400;
        ResolutionDistribution _resDistribution;
        int _estimatedResAt400;
        bool _withResolution;
        bool _isPositivePolarity;
        int _numberSticks;
        /// <summary>
        /// When true, SubtractIntensityByMass routes leftover or unmatched intensity into the
        /// remainder list and attaches reference peaks.
        /// </summary>
        internal bool _addRemainderAfterwards;
        /// <summary>
        /// Selects the binary-search path in PeakByMass instead of the linear scan.
        /// </summary>
        private readonly bool _isInputSpectrum;

        public bool IsPrepared => _isPrepared;
        public int LowestIntensityThreshold => _lowestIntensityThreshold;
        public List<CentroidPeak> RemainderPeakList => _remainderPeakList;
        public XtractAttribute XtractAttributes { get { return m_xtractAttribute; } set { m_xtractAttribute = value; } }
        public bool IsPositivePolarity
        {
            get { return _isPositivePolarity; }
            set { _isPositivePolarity = value; }
        }
        public int NumberSticks => _numberSticks;
        public int EstimatedResolutionAt400 => _estimatedResAt400;
        public int Count => _centroidPeaks.Count;

        public SpectrumData(bool isInputSpectrum = false)
        {
            _lowestIntensityThreshold = 1;
            _numberSticks = 8;
            _centroidPeaks = new List<CentroidPeak>();
            _referenceMasses = new List<double>();
            _remainderPeakList = new List<CentroidPeak>();
            _isPositivePolarity = true;
            _isInputSpectrum = isInputSpectrum;
        }

        /// <summary>
        /// Clears IsPrepared and empties every list, releasing its capacity. _spectrum is the same
        /// ArrayList that was passed to PrepareSpectrumData, so clearing it also empties the
        /// caller's list. The numeric settings are left untouched.
        /// </summary>
        public void CleanUp()
        {
            _isPrepared = false;
            if (_remainderPeakList != null)
            {
                _remainderPeakList.Clear();
                _remainderPeakList.Capacity = 0;
            }
            if (_centroidPeaks != null)
            {
                _centroidPeaks.Clear();
                _centroidPeaks.Capacity = 0;
            }
            if (_spectrum != null)
            {
                _spectrum.Clear();
                _spectrum.Capacity = 0;
            }
            if (_referenceMasses != null)
            {
                _referenceMasses.Clear();
                _referenceMasses.Capacity = 0;
            }
        }

        /// <summary>
        /// Sets Flags to 0 (enabled) or 1 (disabled) for peaks from startMass up to endMass. An
        /// endMass of 0 or less means there is no upper bound. The ascending order lets the loop
        /// stop at the first peak above endMass.
        /// </summary>
        public void EnableMassRange(bool isEnabled, double startMass, double endMass)
        {
            for (int index = 0; index < _centroidPeaks.Count; index++)
            {
                CentroidPeak centroidPeak = _centroidPeaks[index];
                if (centroidPeak.Mass < startMass)
                    continue;
                if (endMass > 0 && centroidPeak.Mass > endMass)
                    break;
                centroidPeak.Flags = (byte)(isEnabled ? 0 : 1);
            }
        }

        /// <summary>
        /// Finds the first peak at or above mass, then walks down through the lower peaks while
        /// they stay within tolerance, and reports whether any of them is flagged. The peak at or
        /// above mass is itself never checked. Example: peaks 99.9 (flag 1) and 100.2, mass 100.0,
        /// tolerance 0.2: the start index is 1, and 99.9 ≥ 99.8 is flagged, so the result is true.
        /// If no peak lies at or above mass, or the first peak already does, the start index stays
        /// 0 and the result is false.
        /// </summary>
        internal bool CheckDisabledMass(double mass, double tolerance)
        {
            int startIndex = 0;
            //1. Jump to first mass.
            for (int index = 0; index < _centroidPeaks.Count; index++)
            {
                CentroidPeak centroidPeak = _centroidPeaks[index];
                if (centroidPeak.Mass >= mass)
                {
                    startIndex = index;
                    break;
                }
            }
            if (startIndex <= 0)
                return false;
            //2. Go backwards until too low
            for (int index = startIndex - 1; index >= 0; index--)
            {
                CentroidPeak centroidPeak = _centroidPeaks[index];
                if (centroidPeak.Mass < mass - tolerance)
                    break;
                if (centroidPeak.Flags > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Copies every current peak into the remainder list. It passes baseMass 0, so
        /// AddMassToRemainder attaches the peak's existing reference list instead of creating a new
        /// reference.
        /// </summary>
        internal void AddDisabledInputToRemainder()
        {
            foreach (CentroidPeak p in _centroidPeaks)
            {
                AddMassToRemainder(p.Mass, p.Intensity, 0, 0, 0, p.ReferenceList);
            }
        }

        /// <summary>
        /// Returns null for an out-of-range index instead of throwing.
        /// </summary>
        public CentroidPeak GetAt(int index)
        {
            if (index >= 0 && index < _centroidPeaks.Count)
            {
                return _centroidPeaks[index];
            }
            return null;
        }

        /// <summary>
        /// Matches peaks by Base, not by Mass, within 0.005 and rewrites every match. Returns
        /// whether at least one was changed.
        /// </summary>
        internal bool UpdateReferenceMass(double oldMass, double newMass)
        {
            bool updated = false;
            double tolerance = 0.005;
            foreach (CentroidPeak p in _centroidPeaks)
            {
                if (Math.Abs(p.Base - oldMass) < tolerance)
                {
                    updated = true;
                    p.Base = newMass;
                }
            }
            return updated;
        }
        /// <summary>
        /// Looks for the nearest peak within 0.05, or within 20% of its width if that is larger.
        /// Intensity is added to that peak only when its Base agrees with baseMass within 0.05 and
        /// appendNew is false. Otherwise a new peak is inserted at mass with the default width and
        /// the given base. Always returns true.
        /// </summary>
        public bool AddIntensityToMass(double intensity, double mass, double baseMass, bool appendNew)
        {
            int index = 0;
            double tolerance = 0.05;
            CentroidPeak centroidPeak = PeakByMass(mass, true, tolerance, ref index);
            if (centroidPeak == null || Math.Abs(centroidPeak.Base - baseMass) > tolerance || appendNew)
            {
                centroidPeak = InsertByMass(mass, intensity);
                centroidPeak.Base = baseMass;
            }
            else
            {
                _centroidPeaks[index].Intensity += intensity;
            }
            return true;
        }

        /// <summary>
        /// The order matters: the input and settings are stored before the build reads them, and
        /// single peaks are cleaned out only after a successful build. The build appends to the
        /// peak and mass lists without clearing them, so reusing an instance needs CleanUp first.
        /// </summary>
        public bool PrepareSpectrumData(ArrayList spectrumList, SpectrumContentType contentType, double startMass, double endMass, double thresholdSN, int lowestIntensity, int remainder, int resolution400, bool ignorePeakResolution, ResolutionDistribution resolutionDistribution)
        {
            _isPrepared = false;
            SetSpectrum(spectrumList, contentType);
            SetAttributes(startMass, endMass, thresholdSN, lowestIntensity, remainder, resolution400, resolutionDistribution);
            _isPrepared = PrepareSpectrumData(ignorePeakResolution);
            if (_isPrepared)
            {
                CleanoutSinglePeaks();
            }
            return _isPrepared;
        }

        /// <summary>
        /// Subtracts a fitted intensity from the nearest peak and returns that peak's mass before
        /// any shift (or the remainder mass, or 0). Height is Intensity ×
        /// HalfHeightPeakWidthRelation minus the subtracted amount. If the height falls below 1,
        /// below the intensity floor, or to or below noise × S/N, the peak is removed and
        /// subtractedIntensity is capped at what was available. If it falls to or below _remainder%
        /// of the original, the peak is removed and its leftover goes to the remainder. Otherwise
        /// the peak is reshaped.
        /// </summary>
        internal double SubtractIntensityByMass(double mass, double intensity, int charge, int remainderThreshold, double baseMass, bool noReference, int optionalFlags, ref double subtractedIntensity)
        {
            bool topPeakChanged = false;
            double targetIntensity = 0;
            double subtMass = 0;
            int index = 0;
            CentroidPeak subtPeak = PeakByMass(mass, true, ref index);
            if (subtPeak != null)
            {
                subtMass = subtPeak.Mass;

                //Correct peak mass if it is not the top intensity peak (wide side peaks).
                var deltaM = subtPeak.Mass - mass;
                var originalIntensity = subtPeak.Intensity;
                var ratio = subtPeak.HalfHeightPeakWidthRelation;
                var widthRatioFactor = subtPeak.HalfHeightPeakWidth / subtPeak.HalfHeightPeakWidthRelation;
                var heightTotal = subtPeak.Intensity * subtPeak.HalfHeightPeakWidthRelation;
                var height = subtPeak.Intensity * subtPeak.HalfHeightPeakWidthRelation - intensity;
                // If height is negative, intensity + height is the part the peak could actually
                // supply.
                if (height < 1 || height < _lowestIntensityThreshold || height <= subtPeak.Noise * _thresholdSN)
                { // if the centroid maxima will be lower than 1 OR lower then Threshold OR lower then stn (noise in last position)
                    subtractedIntensity = height < 0 ? intensity + height : intensity;
                    _centroidPeaks.RemoveAt(index);
                    RemoveMassInMassList(subtMass, 0);
                }
                else if (height <= heightTotal * _remainder / 100)
                {
                    targetIntensity = subtPeak.Intensity - intensity;
                    subtractedIntensity = intensity;
                    _centroidPeaks.RemoveAt(index);
                    RemoveMassInMassList(subtMass, 0);
                }
                else
                {
                    subtractedIntensity = intensity;
                    var oldHeightTotal = heightTotal - intensity;
                    // Width shrinks in proportion to the removed share, but never below
                    // widthRatioFactor, the width at relation 1. Example: Intensity 100, relation
                    // 2, width 0.004 gives factor 0.002 and total 200. Subtracting 50 gives width
                    // 0.003, relation 1.5 and Intensity 150 / 1.5 = 100.
                    var width = subtPeak.HalfHeightPeakWidth - subtPeak.HalfHeightPeakWidth * intensity / heightTotal;
                    if (width < widthRatioFactor)
                    {
                        subtPeak.HalfHeightPeakWidth = widthRatioFactor;
                        subtPeak.HalfHeightPeakWidthRelation = 1;
                    }
                    else
                    {
                        subtPeak.HalfHeightPeakWidth = width;
                        subtPeak.HalfHeightPeakWidthRelation = width / widthRatioFactor;
                    }
                    // The intensity is rescaled so that Intensity × relation equals the remaining
                    // total height.
                    subtPeak.Intensity = oldHeightTotal / subtPeak.HalfHeightPeakWidthRelation;
                    // When bit 4 of optionalFlags is set and the peak was wide (ratio > 1.2), the
                    // centroid is shifted by deltaM × old/new intensity. Example: deltaM 0.001
                    // with equal intensities shifts it by 0.001. The matching entry in the mass
                    // list is moved with it.
                    if ((optionalFlags & 4) > 0 && ratio > 1.2 && originalIntensity > subtPeak.Intensity * 0.3)
                    {
                        var deltaMDash = (deltaM * originalIntensity / subtPeak.Intensity);
                        if (Math.Abs(deltaMDash) > PPM_WIN * 1.5 * mass)
                        { // we don't want to adjust more than 9.75ppm of the original peak position
                            if (deltaMDash < 0)
                                deltaMDash = (-PPM_WIN * 1.5 * mass);
                            else
                                deltaMDash = PPM_WIN * 1.5 * mass;
                        }
                        subtPeak.Mass += deltaMDash;
                        topPeakChanged = true;
                        ReplaceMassInMassList(subtMass, subtPeak.Mass, 0);
                    }

                    // This check uses the height computed before reshaping. A peak below
                    // remainderThreshold% is dropped, and its new Intensity becomes the leftover
                    // sent to the remainder.
                    if (height < heightTotal * (remainderThreshold / 100.0))
                    {
                        targetIntensity = subtPeak.Intensity;
                        _centroidPeaks.RemoveAt(index);
                        RemoveMassInMassList(subtMass, 0);
                    }
                    else if (_addRemainderAfterwards && !topPeakChanged && !noReference)
                    {
                        if (subtPeak.ReferenceList == null)
                            subtPeak.ReferenceList = new List<CentroidPeak>();
                        var polarityCorrection = _isPositivePolarity ? 1 : -1;
                        // The reference stores the query m/z converted to a mass using the
                        // polarity-signed charge, plus the amount actually subtracted.
                        var refPeak = new CentroidPeak(Xtractor.MtozToMass(mass, charge * polarityCorrection, m_xtractAttribute), subtractedIntensity)
                        {
                            Base = baseMass,
                            Charge = charge
                        };
                        subtPeak.ReferenceList.Add(refPeak);
                    }
                }
            }
            // With no matching peak, the subtraction is tried against the remainder list when that
            // list is enabled; otherwise nothing was subtracted. The leftover from a matched peak
            // is recorded at the query mass, not the peak's mass, and only when the peak was not
            // shifted.
            if (_addRemainderAfterwards && subtMass <= 0)
                subtMass = SubtractRemainder(mass, intensity, ref subtractedIntensity);
            else if (subtMass > 0)
            {
                if (_addRemainderAfterwards && !topPeakChanged && targetIntensity > 0)
                    AddMassToRemainder(mass, targetIntensity, charge, intensity, baseMass, null);
            }
            else
                subtractedIntensity = 0;
            return subtMass;
        }

        /// <summary>
        /// Scans the ascending remainder list and stops at the first entry within ±PPM_WIN × mass
        /// (merge) or the first entry clearly above it (insert position). Example: at mass 500 the
        /// window is 0.00325, so an entry at 500.002 absorbs the intensity. A positive baseMass
        /// adds a new reference with the charge and referenceIntensity. Otherwise the entries of
        /// copyReferences are appended, and these are the same peak objects, not copies.
        /// </summary>
        private void AddMassToRemainder(double mass, double intensity, int charge, double referenceIntensity, double baseMass, List<CentroidPeak> copyReferences)
        {
            int insertIndex = -1;
            int foundIndex = -1;
            CentroidPeak remainderPeak = null;
            for (int index = 0; index < _remainderPeakList.Count; index++)
            {
                remainderPeak = _remainderPeakList[index];
                if (mass < remainderPeak.Mass - PPM_WIN * mass)
                {
                    insertIndex = index;
                    break;
                }
                else if (remainderPeak.Mass >= mass - PPM_WIN * mass && remainderPeak.Mass <= mass + PPM_WIN * mass)
                {
                    foundIndex = index;
                    break;
                }
            }
            if (foundIndex < 0)
            {
                remainderPeak = new CentroidPeak(mass, intensity);
                if (insertIndex >= 0) _remainderPeakList.Insert(insertIndex, remainderPeak);
                else _remainderPeakList.Add(remainderPeak);
            }
            else if (remainderPeak != null) remainderPeak.Intensity += intensity;

            if (remainderPeak != null && baseMass > 0)
            {
                if (remainderPeak.ReferenceList == null)
                    remainderPeak.ReferenceList = new List<CentroidPeak>();
                var polarityCorrection = _isPositivePolarity ? 1 : -1;
                var refPeak = new CentroidPeak(Xtractor.MtozToMass(mass, charge * polarityCorrection, m_xtractAttribute), referenceIntensity)
                {
                    Base = baseMass,
                    Charge = charge
                };
                remainderPeak.ReferenceList.Add(refPeak);
            }
            else if (remainderPeak != null && copyReferences != null)
            {
                if (remainderPeak.ReferenceList == null)
                    remainderPeak.ReferenceList = new List<CentroidPeak>();
                remainderPeak.ReferenceList.AddRange(copyReferences);
            }
        }

        /// <summary>
        /// Reduces the first remainder entry within the ppm window and clamps it at zero. When
        /// clamping, subtractedIntensity is set to the amount the entry actually held. When the
        /// entry covers the full amount, subtractedIntensity is left as the caller set it. Returns
        /// the entry's mass, or 0 with subtractedIntensity 0 if none matches.
        /// </summary>
        private double SubtractRemainder(double mass, double intensity, ref double subtractedIntensity)
        {
            double subtractedMass = 0;
            for (int index = 0; index < _remainderPeakList.Count; index++)
            {
                var p = _remainderPeakList[index];
                if (p.Mass >= mass - PPM_WIN * mass && p.Mass <= mass + PPM_WIN * mass)
                {
                    subtractedMass = p.Mass;
                    p.Intensity -= intensity;
                    if (p.Intensity < 0)
                    {
                        subtractedIntensity = intensity + p.Intensity;
                        p.Intensity = 0;
                    }
                    break;
                }
            }
            if (subtractedMass <= 0)
                subtractedIntensity = 0;
            return subtractedMass;
        }

        /// <summary>
        /// Considers only enabled peaks (Flags 0). Because the comparison is strict, a tie keeps
        /// the lower mass. Returns 0 when no enabled peak has a positive intensity.
        /// </summary>
        internal double MassByMaxIntensity()
        {
            double maxIntensity = 0;
            double theMass = 0;
            for (int index = 0; index < _centroidPeaks.Count; index++)
            {
                CentroidPeak centroid = _centroidPeaks[index];
                if (centroid.Flags == 0 && centroid.Intensity > maxIntensity)
                {
                    maxIntensity = centroid.Intensity;
                    theMass = centroid.Mass;
                }
            }
            return theMass;
        }
        /// <summary>
        /// The tolerance is PPM_WIN × mass, the nearest neighbour is allowed, and the index is
        /// discarded.
        /// </summary>
        internal CentroidPeak PeakByMass(double mass)
        {
            int tmp = 0;
            return PeakByMass(mass, true, PPM_WIN * mass, ref tmp);
        }

        internal CentroidPeak PeakByMass(double mass, bool takeNearest, ref int index)
        {
            var tolerance = PPM_WIN * mass;
            return PeakByMass(mass, takeNearest, tolerance, ref index);
        }

        /// <summary>
        /// Both search paths yield result, the first peak at or above mass, and nextPeak, the peak
        /// just below it. The nearer of the two is then chosen. A match is kept only if it lies
        /// within max(tolerance, 20% of its half-height width). Example: mass 1000, tolerance
        /// 0.0065, width 0.05 gives a window of 0.01. A tolerance of 0 or less disables the window.
        /// When a candidate is rejected, index still points at it.
        /// </summary>
        internal CentroidPeak PeakByMass(double mass, bool takeNearest, double tolerance, ref int index)
        {
            index = 0;
            CentroidPeak result = null;
            CentroidPeak nextPeak = null;
            int nextIndex = 0;
            //If the spectrum has its source from input spectrum we can use a faster binary search algorithm.
            if (!_isInputSpectrum)
            {
                for (int i = 0; i < _centroidPeaks.Count; i++)
                {
                    CentroidPeak peak = _centroidPeaks[i];
                    if (peak.Mass >= mass)
                    {
                        index = i;
                        result = peak;
                        break;
                    }

                    nextPeak = peak;
                    nextIndex = i;
                }
            }
            else
            {
                if (_centroidPeaks.Count > 0)
                {
                    if (mass <= _centroidPeaks[0].Mass)
                    {
                        index = 0;
                        result = _centroidPeaks[0];
                        nextPeak = null;
                        nextIndex = 0;
                    }
                    else if (mass > _centroidPeaks[_centroidPeaks.Count - 1].Mass)
                    {
                        index = 0;
                        result = null;
                        nextIndex = _centroidPeaks.Count - 1;
                        nextPeak = _centroidPeaks[nextIndex];
                    }
                    else
                    {
                        // This branch is reached only when the first mass < mass ≤ the last mass.
                        // That makes binIndex at least 1, so nextIndex is never negative.
                        var binIndex = BinarySearch(_centroidPeaks, mass);
                        if (binIndex < 0)
                            binIndex = ~binIndex;
                        index = binIndex;
                        nextIndex = binIndex - 1;
                        result = _centroidPeaks[index];
                        nextPeak = _centroidPeaks[nextIndex];
                    }
                }
            }

            // Take the lower neighbour if it is nearer to the mass.
            if (takeNearest && nextPeak != null && (result == null || Math.Abs(mass - nextPeak.Mass) < Math.Abs(result.Mass - mass)))
            {
                index = nextIndex;
                result = nextPeak;
            }
            //The default ppm tolerance is too static. Correct peak width and use auto-correction.
            if (result != null && tolerance > 0)
            {
                var width = result.HalfHeightPeakWidth * 0.2;

                if (width < tolerance)
                    width = tolerance;
                if (Math.Abs(mass - result.Mass) > width)
                    result = null;
            }

            return result;
        }

        /// <summary>
        /// Returns the index of an exact match, or the bitwise complement of the insertion point,
        /// using the same convention as List&lt;T&gt;.BinarySearch. Computing the midpoint as lo +
        /// (hi − lo)/2 avoids integer overflow.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int BinarySearch(List<CentroidPeak> array, double mass)
        {
            var lo = 0;
            var hi = array.Count - 1;

            while (lo <= hi)
            {
                var mid = lo + ((hi - lo) >> 1);
                var comp = array[mid].Mass.CompareTo(mass);

                if (comp == 0)
                    return mid;

                if (comp < 0)
                    lo = mid + 1;
                else
                    hi = mid - 1;
            }
            return ~lo;
        }

        /// <summary>
        /// Returns the first peak at or above startMass, or null with index 0 when there is none.
        /// </summary>
        internal CentroidPeak FirstPeakByMass(double startMass, out int index)
        {
            index = 0;
            for (int i = 0; i < _centroidPeaks.Count; i++)
            {
                CentroidPeak peak = _centroidPeaks[i];
                if (peak.Mass >= startMass)
                {
                    index = i;
                    return peak;
                }
            }
            return null;
        }
        /// <summary>
        /// Inserts after any peaks of equal mass, since the test is strictly greater, so ascending
        /// order is kept. The new peak has relation 1 and no base.
        /// </summary>
        internal CentroidPeak InsertByMass(double mass, double intensity)
        {
            int index = _centroidPeaks.Count;
            for (int i = 0; i < _centroidPeaks.Count; i++)
            {
                CentroidPeak peak = _centroidPeaks[i];
                if (peak.Mass > mass)
                {
                    index = i;
                    break;
                }
            }
            CentroidPeak centroidPeak = new CentroidPeak(mass, intensity) { HalfHeightPeakWidth = 0.0005 };
            _centroidPeaks.Insert(index, centroidPeak);
            return centroidPeak;
        }
        internal double MassByMassList(double mass)
        {
            var tolerance = PPM_WIN * mass;
            return MassByMassList(mass, tolerance);
        }
        /// <summary>
        /// Starts one position before the binary-search insertion point and scans upward until it
        /// passes mass + tolerance. Returns the closest list mass strictly inside the tolerance, or
        /// 0 if there is none.
        /// </summary>
        internal double MassByMassList(double mass, double tolerance)
        {
            int tmp = _referenceMasses.BinarySearch(mass);
            if (tmp < 0) tmp = ~tmp;
            tmp = Math.Max(0, tmp - 1);
            double result = 0;
            for (int index = tmp; index < _referenceMasses.Count; index++)
            {
                double refMass = _referenceMasses[index];
                if (Math.Abs(refMass - mass) < tolerance)
                {
                    if (result <= 0 || Math.Abs(refMass - mass) < Math.Abs(result - mass))
                        result = refMass;
                }
                if (refMass > mass + tolerance)
                    break;
            }
            return result;
        }
        /// <summary>
        /// A tolerance of 0 or less falls back to PPM_WIN × mass. Removes the single closest entry
        /// within tolerance and returns its value, or returns 0 and leaves the list unchanged.
        /// </summary>
        internal double RemoveMassInMassList(double mass, double tolerance)
        {
            if (tolerance <= 0)
                tolerance = PPM_WIN * mass;
            int index = -1;
            double result = 0;
            for (int i = 0; i < _referenceMasses.Count; i++)
            {
                double refMass = _referenceMasses[i];
                if (Math.Abs(refMass - mass) < tolerance)
                {
                    if (result <= 0 || Math.Abs(refMass - mass) < Math.Abs(result - mass))
                    {
                        result = refMass;
                        index = i;
                    }
                }
                if (refMass > mass + tolerance)
                    break;
            }
            if (index >= 0)
                _referenceMasses.RemoveAt(index);
            return result;
        }
        /// <summary>
        /// Uses the same search as RemoveMassInMassList. The closest entry is overwritten with
        /// newMass in place, without reordering.
        /// </summary>
        internal double ReplaceMassInMassList(double mass, double newMass, double tolerance)
        {
            if (tolerance <= 0)
                tolerance = PPM_WIN * mass;
            int index = -1;
            double result = 0;
            for (int i = 0; i < _referenceMasses.Count; i++)
            {
                double refMass = _referenceMasses[i];
                if (Math.Abs(refMass - mass) < tolerance)
                {
                    if (result <= 0 || Math.Abs(refMass - mass) < Math.Abs(result - mass))
                    {
                        result = refMass;
                        index = i;
                    }
                }
                if (refMass > mass + tolerance)
                    break;
            }
            if (index >= 0 && index < _referenceMasses.Count)
            {
                if (index + 1 < _referenceMasses.Count && _referenceMasses[index + 1] < newMass)
                    _referenceMasses[index] = newMass;
                else
                    _referenceMasses[index] = newMass;
            }
            return result;
        }
        /// <summary>
        /// Counts the in-range items, raises maxIntensity to the largest intensity found, and
        /// records the first and last resolution values. Resolution data is switched off when it
        /// changes by less than 1 across a span wider than 300 mass units. Returns 0 when there is
        /// no spectrum.
        /// </summary>
        private int ExtractSpectrumAttributes(ref double maxIntensity)
        {
            _withResolution = false;
            if (_contentType == SpectrumContentType.PositionIntensityResolution || _contentType == SpectrumContentType.PositionIntensityResolutionNoiseBaseline)
                _withResolution = true;
            if (_spectrum == null) return 0;
            int spectrumLength = 0;
            double lastResolution = 0, firstResolution = 0, firstMass = 0, lastMass = 0;
            foreach (double[] item in _spectrum)
            {
                double itemMass = item[0];
                double itemIntensity = item[1];
                if (itemMass < _startMass) continue;
                if (itemMass > _endMass) break;
                if (firstMass <= 0)
                    firstMass = itemMass;
                if (_withResolution)
                {
                    if (firstResolution <= 0)
                        firstResolution = item[2];
                    lastResolution = item[2];
                }
                if (maxIntensity < itemIntensity)
                    maxIntensity = itemIntensity;
                lastMass = itemMass;
                spectrumLength++;
            }
            if (Math.Abs(lastResolution - firstResolution) < 1 && firstMass + 300 < lastMass)
                _withResolution = false;
            return spectrumLength;
        }
        /// <summary>
        /// The estimate starts at the configured value, and the method returns false when there is
        /// no usable resolution data. The scan considers items above the intensity threshold with a
        /// positive resolution and tracks the smallest mass/resolution. The counter counts
        /// improvements, not items, and stops the scan at 100. The ret values keep the best entry
        /// from before the last improvement, or the first entry if nothing improved on it.
        /// </summary>
        private bool CalculateResolutionAt400(double intensityThreshold)
        {
            _estimatedResAt400 = _resolutionAt400;
            if (_spectrum == null || !_withResolution || _contentType != SpectrumContentType.PositionIntensityResolution && _contentType != SpectrumContentType.PositionIntensityResolutionNoiseBaseline)
                return false;
            double maxResolution = 0, retRes = 0, retMass = 0;
            double maxMass = 0;
            double maxIntensity = 0;
            int analyzedPeaksCount = 0;
            foreach (double[] item in _spectrum)
            {
                double itemMass = item[0];
                double itemIntensity = item[1];
                double itemResolution = item[2];
                if (itemMass < _startMass) continue;
                if (itemMass > _endMass) break;
                if (analyzedPeaksCount >= 100)
                    break;
                if (itemIntensity <= intensityThreshold || itemResolution <= 0) continue;
                if (!(maxResolution > 0) || !(maxResolution <= itemMass / itemResolution))
                {
                    double tmp = maxResolution;
                    retMass = maxMass;
                    retRes = maxIntensity;
                    maxResolution = itemMass / itemResolution;
                    maxIntensity = itemResolution;
                    maxMass = itemMass;
                    analyzedPeaksCount++;
                    if (tmp <= 0)
                    {
                        retMass = maxMass;
                        retRes = maxIntensity;
                    }
                }
            }
            if (retRes <= 0 || retMass <= 0)
                return false;
            _estimatedResAt400 = (int)retRes;
            // The measured resolution is converted to a value at 400. Example: retMass 800, retRes
            // 60000 with MassRatio gives 400 / 800 × 60000 = 30000. Other distributions keep
            // retRes unchanged.
            switch (_resDistribution)
            {
                case ResolutionDistribution.MassRatio:
                    _estimatedResAt400 = (int)(400.0 / retMass * retRes);
                    break;
                case ResolutionDistribution.ReverseMassRatio:
                    _estimatedResAt400 = (int)(retMass / 400.0 * retRes);
                    break;
                case ResolutionDistribution.SquareRootReverseMassRatio:
                    _estimatedResAt400 = (int)(Math.Sqrt(retMass / 400.0) * retRes);
                    break;
            }
            return true;
        }

        #region Initialization

        private void SetSpectrum(ArrayList spectrumList, SpectrumContentType contentType)
        {
            _contentType = contentType;
            _spectrum = spectrumList;
        }
        private void SetAttributes(double startMass, double endMass, double thresholdSN, int lowestIntensity, int remainder, int resolution400, ResolutionDistribution resolutionDistribution)
        {
            _startMass = startMass;
            _endMass = endMass;
            _thresholdSN = thresholdSN;
            _resolutionAt400 = resolution400;
            _resDistribution = resolutionDistribution;
            _remainder = remainder;
            _lowestIntensityThreshold = lowestIntensity;
        }
        /// <summary>
        /// Scales the estimate at 400 back to the given mass; this is the inverse of the conversion
        /// in CalculateResolutionAt400. Example: MassRatio at mass 800 with 30000 at 400 gives
        /// 60000. Other distributions return the estimate unchanged.
        /// </summary>
        public double CalculateResolution(double mass)
        {
            double result = EstimatedResolutionAt400;
            switch (_resDistribution)
            {
                case ResolutionDistribution.MassRatio:
                    result = mass / 400.0 * EstimatedResolutionAt400;
                    break;
                case ResolutionDistribution.ReverseMassRatio:
                    result = 400.0 / mass * EstimatedResolutionAt400;
                    break;
                case ResolutionDistribution.SquareRootReverseMassRatio:
                    result = Math.Sqrt(400.0 / mass) * EstimatedResolutionAt400;
                    break;
            }
            return result;
        }
        /// <summary>
        /// LimitValue is a utility method to keep additional sanity checks out of main methods!
        /// </summary>
        private static void LimitValue(double low, double high, ref double value)
        {
            if (value < low) value = low; //Perform simple sanity check.
            if (high > 0 && value > high) value = high; //Perform simple sanity check.
        }

        /// <summary>
        /// Fails when no item falls in range or the content type is unknown or noise-only.
        /// Resolution is estimated from items above 30% of the maximum intensity. Every in-range
        /// item adds its mass to the reference list, but only those that pass the limits become
        /// centroid peaks.
        /// </summary>
        private bool PrepareSpectrumData(bool ignorePeakResolution)
        {
            double maxIntensity = 0;
            if (ExtractSpectrumAttributes(ref maxIntensity) <= 0 || _contentType == SpectrumContentType.UnkownContentType || _contentType == SpectrumContentType.PositionNoiseBaseline)
                return false;

            if (_spectrum == null)
                return false;

            var hasEstimatedRes = CalculateResolutionAt400(0.3 * maxIntensity);
            foreach (double[] item in _spectrum)
            {
                double itemMass = item[0];
                if (itemMass < _startMass) continue;
                if (itemMass > _endMass) break;
                double itemResolution;
                // hasEstimatedRes can only be true for content types with resolution, so item[2]
                // is read as a resolution only when it holds one.
                if (hasEstimatedRes && item[2] > 0)
                    itemResolution = item[2]; //Use a known value.
                else
                    itemResolution = CalculateResolution(itemMass);
                double itemPeakWidth;
                double itemResolutionRelative;
                if (ignorePeakResolution)
                {
                    itemResolutionRelative = 1;
                    itemPeakWidth = itemMass / CalculateResolution(itemMass);
                }
                else
                {
                    // Relation is the modelled resolution divided by the measured one, clamped to
                    // [1, 3]. Example: at mass 400, a model of 60000 and a measurement of 30000
                    // give relation 2 and width 400 / 30000 ≈ 0.0133.
                    itemResolutionRelative = CalculateResolution(itemMass) / itemResolution;
                    itemPeakWidth = itemMass / itemResolution;
                    LimitValue(1, 3, ref itemResolutionRelative);
                }
                var useSpectrumData = false;
                double itemNoise = 0, itemBaseline = 0;
                switch (_contentType)
                {
                    case SpectrumContentType.PositionIntensityNoiseBaseline:
                        useSpectrumData = true;
                        itemBaseline = item[3];
                        itemNoise = item[2];
                        break;
                    case SpectrumContentType.PositionIntensityResolutionNoiseBaseline:
                        useSpectrumData = true;
                        itemBaseline = item[4];
                        itemNoise = item[3];
                        break;
                    case SpectrumContentType.PositionIntensity:
                    case SpectrumContentType.PositionIntensityResolution:
                        useSpectrumData = true;
                        break;
                }
                LimitValue(0, -1, ref itemNoise);
                // The limit is S/N × (noise − baseline), but at least max(1, lowest intensity).
                // Example: S/N 3, noise 50, baseline 20 gives 90. Types without noise use only the
                // floor. Intensity is taken after subtracting the baseline.
                var itemLimits = _thresholdSN * (itemNoise - itemBaseline);
                LimitValue((_lowestIntensityThreshold < 1 ? 1 : _lowestIntensityThreshold), -1, ref itemLimits);
                var itemIntensity = (item[1] - itemBaseline);
                if (itemIntensity < itemLimits)
                {
                    useSpectrumData = false;
                    //Keep a weak signal if an already added centroid lies about one isotope spacing below it.
                    for (int c = _centroidPeaks.Count - 1; c >= 0; c--)
                    {
                        var p = _centroidPeaks[c];
                        if (p.Mass >= itemMass - 1.002)
                            continue;
                        if (p.Mass <= itemMass - 1.00275) //If we are far enough away stop.
                            break;
                        // A kept weak signal is raised to the limit value.
                        itemIntensity = itemLimits;
                        useSpectrumData = true;
                        break;
                    }
                }
                if (useSpectrumData)
                {
                    var y = new CentroidPeak(itemMass, itemIntensity, itemPeakWidth, itemResolutionRelative, itemNoise, itemBaseline, 0);
                    _centroidPeaks.Add(y);
                }
                _referenceMasses.Add(itemMass);
            }
            return true;
        }
        #endregion
        #region Export

        /// <summary>
        /// Returns null for unsupported layouts. Exports the current peaks, so intensities are
        /// baseline-corrected and reflect any subtractions. Resolution is exported as Mass /
        /// HalfHeightPeakWidth.
        /// </summary>
        internal ArrayList SpectrumDataToArray(SpectrumContentType contentType)
        {
            if (contentType != SpectrumContentType.PositionIntensityNoiseBaseline
                && contentType != SpectrumContentType.PositionIntensityResolutionNoiseBaseline
                && contentType != SpectrumContentType.PositionIntensity
                && contentType != SpectrumContentType.PositionIntensityResolution)
                return null;
            var result = new ArrayList();
            foreach (CentroidPeak p in _centroidPeaks)
            {
                double[] item = null;
                switch (contentType)
                {
                    case SpectrumContentType.PositionIntensityNoiseBaseline:
                        item = new double[4];
                        item[0] = p.Mass;
                        item[1] = p.Intensity;
                        item[2] = p.Noise;
                        item[3] = p.Base;
                        break;
                    case SpectrumContentType.PositionIntensityResolutionNoiseBaseline:
                        item = new double[5];
                        item[0] = p.Mass;
                        item[1] = p.Intensity;
                        item[2] = p.HalfHeightPeakWidth > 0 ? p.Mass / p.HalfHeightPeakWidth : p.Mass / CalculateResolution(p.Mass);
                        item[3] = p.Noise;
                        item[4] = p.Base;
                        break;
                    case SpectrumContentType.PositionIntensity:
                        item = new double[2];
                        item[0] = p.Mass;
                        item[1] = p.Intensity;
                        break;
                    case SpectrumContentType.PositionIntensityResolution:
                        item = new double[3];
                        item[0] = p.Mass;
                        item[1] = p.Intensity;
                        item[2] = p.HalfHeightPeakWidth > 0 ? p.Mass / p.HalfHeightPeakWidth : p.Mass / CalculateResolution(p.Mass);
                        break;
                }
                if (item != null)
                    result.Add(item);
            }
            return result;
        }
        #endregion
        #region Clean Out

        /// <summary>
        /// Moves a peak to the remainder when both its gap from the previous peak (or the list
        /// start) and its gap to the next peak exceed 1.5. After RemoveAt(i − 1), i already points
        /// past the current peak, so it is not incremented. Example: 100, 103, 104, 110: 100 is
        /// removed, and 103 and 104 stay. The last peak is never tested, because removal needs a
        /// following peak.
        /// </summary>
        public void CleanoutSinglePeaks()
        {
            double minSpacing = 1.5;
            var hasDelta = true;
            CentroidPeak prev = null;
            int i = 0;
            while (i < _centroidPeaks.Count)
            {
                CentroidPeak peak = _centroidPeaks[i];
                if (prev == null)
                {
                    prev = peak;
                    i++;
                    continue;
                }
                if (peak.Mass > prev.Mass + minSpacing)
                {
                    if (hasDelta)
                    {
                        //Remove this outlayer and put it into remainder.
                        AddMassToRemainder(prev.Mass, prev.Intensity, 0, 0, 0, prev.ReferenceList);
                        _centroidPeaks.RemoveAt(i - 1);
                    }
                    else
                    {
                        hasDelta = true;
                        i++;
                    }
                }
                else
                {
                    hasDelta = false;
                    i++;
                }
                prev = peak;
            }
        }
        #endregion
    }
}
