using System;
using System.Collections.Generic;
using System.Linq;

namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// Scan filter
    /// </summary>
    public class ScanFilterRules : IScanFilterRules
    {
        #region Constructors
        private ScanFilterRules(ITolerance precursorTolerance, ITolerance otherTolerances)
        {
            // Without a tolerance, precursor m/z values match within 10 ppm; for example, 500 m/z
            // gives a window of 0.005.
            _precursorTolerance = precursorTolerance ?? Tolerance.Create(10, MassUnit.PartsPerMillion);
            // Without a tolerance, m/z range bounds, source fragmentation energy and compensation
            // voltage match within 0.1 on the same scale.
            _otherTolerances = otherTolerances ?? Tolerance.Create(0.1, MassUnit.DaltonOrThomson);
        }

        /// <summary>
        /// Create scan filter based on the given scan
        /// </summary>
        /// <param name="scanInfo"></param>
        /// <param name="includePrecursors"></param>
        /// <param name="precursorTolerance"></param>
        /// <param name="otherTolerances"></param>
        public ScanFilterRules(IScanInfo scanInfo, bool includePrecursors = true, ITolerance precursorTolerance = null, ITolerance otherTolerances = null)
            : this(precursorTolerance, otherTolerances)
        {
            Level = scanInfo.Level;
            DetectionType = scanInfo.DetectionType;
            ScanMode = scanInfo.ScanMode;
            // An m/z range is set only when both the start and end are known; a half-open range
            // leaves the filter without a range rule.
            _mzRange = scanInfo.StartMz.HasValue && scanInfo.EndMz.HasValue ? new Range(scanInfo.StartMz.Value, scanInfo.EndMz.Value) : null;
            CompensationVoltage = scanInfo.CompensationVoltage;
            SourceFragmentationEnergy = scanInfo.SourceFragmentationEnergy;
            // With precursors excluded, the filter accepts a scan whatever its precursors are,
            // since an empty rule is never checked.
            if (includePrecursors)
            {
                // A null precursor collection on the scan leaves Precursors null rather than
                // empty.
                Precursors = scanInfo.Precursors?.Select(x => new ScanFilterPrecursor(x)).ToList<IScanFilterPrecursor>();
            }
            PeakDataType = scanInfo.PeakDataType;
            IsNegativeMode = scanInfo.IsNegativeMode;
            IonizationMode = scanInfo.IonizationMode;
        }

        /// <summary>
        /// Create scan filter with defined rules
        /// </summary>
        /// <param name="level"></param>
        /// <param name="detectionType"></param>
        /// <param name="scanMode"></param>
        /// <param name="mzRange"></param>
        /// <param name="compensationVoltage"></param>
        /// <param name="precursors"></param>
        /// <param name="sourceFragmentationEnergy"></param>
        /// <param name="precursorTolerance"></param>
        /// <param name="otherTolerances"></param>
        /// <param name="isNegativeMode"></param>
        /// <param name="ionizationMode"></param>
        /// <param name="peakDataType"></param>
        public ScanFilterRules(int level, DetectionType? detectionType = null, ScanMode? scanMode = null, Range? mzRange = null, double? compensationVoltage = null, IList<IScanFilterPrecursor> precursors = null, double? sourceFragmentationEnergy = null, ITolerance precursorTolerance = null, ITolerance otherTolerances = null, bool? isNegativeMode = null, string ionizationMode = null, PeakDataType? peakDataType = null) 
            : this(precursorTolerance, otherTolerances)
        {
            Level = level;
            DetectionType = detectionType;
            ScanMode = scanMode;
            _mzRange = mzRange;
            CompensationVoltage = compensationVoltage;
            Precursors = precursors;
            SourceFragmentationEnergy = sourceFragmentationEnergy;
            IsNegativeMode = isNegativeMode;
            PeakDataType = peakDataType;
            IonizationMode = ionizationMode;
        }
        #endregion
        #region Read-only Properties
        /// <summary>
        /// Detection type filter, i.e., FTMS, ITMS, TOF etc.
        /// </summary>
        public DetectionType? DetectionType { get; }

        /// <summary>
        /// Peak data type filter, centroid or profile
        /// </summary>
        public PeakDataType? PeakDataType { get; }

        /// <summary>
        /// Scan mode filter, i.e., full, zoom, SIM, SRM etc.
        /// </summary>
        public ScanMode? ScanMode { get; }

        /// <summary>
        /// Level (MS level) 
        /// </summary>
        public int Level { get; }

        private readonly Range? _mzRange;

        /// <summary>
        /// Mass range filter
        /// </summary>
        public Range? MzRange => _mzRange;

        /// <summary>
        /// Compensation voltage filter, i.e., FAIMS.
        /// </summary>
        public double? CompensationVoltage { get; }

        /// <summary>
        /// Precursor filters
        /// </summary>
        public IList<IScanFilterPrecursor> Precursors { get; }

        /// <summary>
        /// Source fragmentation energy filter
        /// </summary>
        public double? SourceFragmentationEnergy { get; }

        /// <summary>
        /// Negative ion mode filter
        /// </summary>
        public bool? IsNegativeMode { get; }

        /// <summary>
        /// Ionization mode
        /// </summary>
        public string IonizationMode { get; }

        #endregion
        #region IScanInfo Implementations

        /// <summary>
        /// Compare scans to each other. Used for determining emergence order of spectra.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>Positive value if this filter is greater than the other scan, 0 if equal, negative if it is less, respectively.</returns>
        public int CompareTo(IScanInfo other)
        {
            if (other == null)
            {
                return 1;
            }
            return CompareTo(other.Level, other.Precursors?.Select(x => x.TargetMz) ?? Array.Empty<double>());
        }

        /// <summary>
        /// Compare filter to target 
        /// </summary>
        /// <param name="level"></param>
        /// <param name="precursorTargetMzs"></param>
        /// <returns></returns>
        private int CompareTo(int? level, IEnumerable<double> precursorTargetMzs)
        {
            if (level < Level)
            {
                return 1;
            }
            if (level > Level)
            {
                return -1;
            }
            // The level is equal here, so the first precursor target m/z decides the order; later
            // precursors are never compared.
            if (precursorTargetMzs.Any())
            {
                if (Precursors == null || Precursors.Count == 0)
                {
                    // The other side has precursors but this filter has none, so this filter sorts
                    // after it.
                    return 1; // more specified.
                }
                if (precursorTargetMzs.First() < Precursors?.First().TargetMz)
                {
                    return 1;
                }
                if (precursorTargetMzs.First() > Precursors?.First().TargetMz)
                {
                    return -1;
                }
                return 0;
            }
            // With no precursors on the other side the result is 1 even at an equal level, so no
            // two such filters ever compare as 0.
            return 1;
        }

        /// <summary>
        /// Check if a scan passes the filter rules.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="startMz"></param>
        /// <param name="endMz"></param>
        /// <param name="precursorTargets"></param>
        /// <param name="detectionType"></param>
        /// <param name="scanMode"></param>
        /// <param name="sourceFragmentationEnergy"></param>
        /// <param name="compensationVoltage"></param>
        /// <param name="isNegativeMode"></param>
        /// <param name="peakDataType"></param>
        /// <returns></returns>
        private bool Equals<T>(int? level, double? startMz, double? endMz, ICollection<T> precursorTargets, DetectionType? detectionType, ScanMode? scanMode, double? sourceFragmentationEnergy, double? compensationVoltage, bool? isNegativeMode, PeakDataType? peakDataType) where T : IScanFilterPrecursor
        {
            // Each rule that is null on the filter accepts any value; a rule that is set needs an
            // equal value, and a null scan value fails it.
            if (PeakDataType != null && PeakDataType != peakDataType)
            {
                return false;
            }
            if (IsNegativeMode != null && isNegativeMode != IsNegativeMode.Value)
            {
                return false;
            }
            // The level is always checked, and a null level on the scan never passes.
            if (level != Level)
            {
                return false;
            }
            // Both bounds must fall within the other tolerance of the filter range, so a scan
            // whose range lacks one bound skips the range rule.
            if (MzRange.HasValue && startMz.HasValue && endMz.HasValue &&
                (_otherTolerances.IsWithinTolerance(startMz.Value, MzRange.Value.Min) != 0 ||
                 _otherTolerances.IsWithinTolerance(endMz.Value, MzRange.Value.Max) != 0))
            {
                return false;
            }
            // An empty precursor list counts as no precursor rule.
            if (Precursors?.Any() == true)
            {
                if (precursorTargets == null || !precursorTargets.Any())
                {
                    return false;
                }
                // To match the filter, scan must have exactly the precursors defined in the filter.
                if (precursorTargets.Count != Precursors.Count ||
                    !PrecursorsMatch(precursorTargets))
                {
                    return false;
                }
            }
            if (DetectionType != null && detectionType != DetectionType)
            {
                return false;
            }
            if (ScanMode != null && scanMode != ScanMode)
            {
                return false;
            }
            if (SourceFragmentationEnergy.HasValue)
            {
                if (!sourceFragmentationEnergy.HasValue)
                {
                    return false;
                }
                if (_otherTolerances.IsWithinTolerance(sourceFragmentationEnergy.Value, SourceFragmentationEnergy.Value) != 0)
                {
                    return false;
                }
            }
            if (CompensationVoltage.HasValue)
            {
                if (!compensationVoltage.HasValue)
                {
                    return false;
                }
                if (_otherTolerances.IsWithinTolerance(compensationVoltage.Value, CompensationVoltage.Value) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Check if precursors match
        /// </summary>
        /// <param name="precursorTargets"></param>
        /// <returns></returns>
        private bool PrecursorsMatch<T>(ICollection<T> precursorTargets) where T : IScanFilterPrecursor
        {
            // Filter precursors are copied into a working list so each one can be consumed once
            // during matching.
            var filterTargets = Precursors.ToList();
            foreach (var precursorTarget in precursorTargets)
            {
                var index = filterTargets.FindIndex(precursor => PrecursorMatches(precursor, precursorTarget));
                // If no match, it doesn't pass.
                if (index < 0)
                {
                    return false;
                }
                // Remove the precursor from the list so other precursors in the list can't match the same ion.
                filterTargets.RemoveAt(index);
            }
            // Count equality is checked by the caller first, so a list left non-empty here can
            // only arise if that check is bypassed.
            return filterTargets.Count == 0;
        }

        /// <summary>
        /// Check for a single precursor match
        /// </summary>
        /// <param name="filterPrecursor"></param>
        /// <param name="precursorTarget"></param>
        /// <returns></returns>
        private bool PrecursorMatches(IScanFilterPrecursor filterPrecursor, IScanFilterPrecursor precursorTarget)
        {
            // The target m/z uses the precursor tolerance, the method id must match exactly
            // (case-sensitive), and the optional energies must match exactly.
            return _precursorTolerance.IsWithinTolerance(filterPrecursor.TargetMz, precursorTarget.TargetMz) == 0 &&
                   filterPrecursor.FragmentationMethodId == precursorTarget.FragmentationMethodId &&
                   NullableDoubleMatches(filterPrecursor.CollisionEnergy, precursorTarget.CollisionEnergy) &&
                   NullableDoubleMatches(filterPrecursor.ReactionTime, precursorTarget.ReactionTime) &&
                   NullableDoubleMatches(filterPrecursor.LaserPower, precursorTarget.LaserPower);
        }

        /// <summary>
        /// Check if a nullable double matches another nullable double
        /// </summary>
        /// <param name="filterValue"></param>
        /// <param name="targetValue"></param>
        /// <returns></returns>
        private static bool NullableDoubleMatches(double? filterValue, double? targetValue)
        {
            // A missing filter value matches anything; a missing scan value fails only a set
            // filter value.
            if (!filterValue.HasValue) return true;
            if (!targetValue.HasValue) return false;
            // Double.Epsilon is the smallest positive double, so this needs the two values to be
            // exactly equal.
            return Math.Abs(filterValue.Value - targetValue.Value) < double.Epsilon;
        }

        private readonly ITolerance _precursorTolerance;
        private readonly ITolerance _otherTolerances;

        /// <summary>
        /// Check if a target scan matches any of the rules in the filter file.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>True if scan passes all filter rules, False otherwise.</returns>
        public bool Equals(IScanInfo other)
        {
            if (other == null)
            {
                return false;
            }
            return Equals(other.Level,
                other.StartMz,
                other.EndMz,
                other.Precursors,
                other.DetectionType,
                other.ScanMode,
                other.SourceFragmentationEnergy,
                other.CompensationVoltage,
                other.IsNegativeMode,
                other.PeakDataType);
        }

        /// <summary>
        /// Determine if the given ScanInfo passes all filter rules
        /// </summary>
        /// <param name="scanInfo"></param>
        /// <returns></returns>
        public bool PassesFilter(IScanInfo scanInfo)
        {
            return Equals(scanInfo);
        }

        /// <summary>
        /// Perform a scan filter operation of the filter on the given scans
        /// </summary>
        /// <param name="scans"></param>
        /// <returns></returns>
        public ICollection<IScanInfo> FilterScans(ICollection<IScanInfo> scans)
        {
            ICollection<IScanInfo> filteredScans = new List<IScanInfo>();
            foreach (var scan in scans)
            {
                if (PassesFilter(scan))
                {
                    filteredScans.Add(scan);
                }
            }
            return filteredScans;
        }

        /// <inheritdoc cref="ScanFilterUtility.WriteString"/>
        public override string ToString()
        {
            return this.WriteString();
        }

        /// <summary>
        /// Compare a <see cref="IScanFilterRules"/> instance to another <see cref="IScanFilterRules"/> instance.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(IScanFilterRules other)
        {
            if (other == null)
            {
                return 1;
            }
            // Rules are ordered by level, then by their first precursor target m/z, using the same
            // logic as scan comparison.
            return CompareTo(other.Level, other.Precursors?.Select(x => x.TargetMz) ?? Array.Empty<double>());
        }

        /// <summary>
        /// Compare a <see cref="IScanFilterRules"/> instance to another <see cref="IScanFilterRules"/> instance.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(IScanFilterRules other)
        {
            if (other == null)
            {
                return false;
            }
            // Rule equality reuses scan matching with the other rule seen as a scan, so it applies
            // tolerances and can be asymmetric when only one side sets a rule.
            return Equals(other.Level,
                other.MzRange?.Min,
                other.MzRange?.Max,
                other.Precursors,
                other.DetectionType,
                other.ScanMode,
                other.SourceFragmentationEnergy,
                other.CompensationVoltage,
                other.IsNegativeMode,
                other.PeakDataType);
        }

        /// <inheritdoc />
        public int CompareTo(object obj)
        {
            if (obj is IScanFilterRules scanFilter)
            {
                return CompareTo(scanFilter);
            }
            if (obj is IScanInfo scanInfo)
            {
                return CompareTo(scanInfo);
            }
            // Any argument that is neither a rule nor a scan, including null, throws here.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // This hash uses the tolerance-matched fields exactly, so rules that Equals treats as
            // matching may still hash differently.
            int hashCode = HashCode.Combine(
                DetectionType,
                ScanMode,
                Level,
                MzRange?.Min,
                MzRange?.Max,
                CompensationVoltage,
                SourceFragmentationEnergy);

            if (Precursors?.Any() == true)
            {
                // Precursors are combined in list order, so the same precursors listed in another
                // order give another hash.
                foreach (var precursor in Precursors)
                {
                    var precursorHash = HashCode.Combine(
                        precursor.TargetMz,
                        precursor.CollisionEnergy,
                        precursor.FragmentationMethodId,
                        precursor.ReactionTime,
                        precursor.LaserPower);

                    hashCode = HashCode.Combine(hashCode, precursorHash);
                }
            }
            return hashCode;
        }
        #endregion
    }
}
