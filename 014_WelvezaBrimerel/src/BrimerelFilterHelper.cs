/*
 * Turns a scan filter string into the Welveza filter-rules or scan-info models, and back into a
 * parsed filter. Both conversions start the same way. They parse the string with a fresh parser
 * from FilterParserFactory and throw TopDownException when parsing returns null. They then reduce
 * the filter's mass ranges to one overall low and high bound and keep only the first source
 * fragmentation value. Analyzer, scan mode, polarity and centroid/profile data are mapped through
 * RawFileReader helpers. The TryGetBrimerelFilter overloads expose the parsed filter directly. The
 * rules overload first writes the rules back to a string with ScanFilterUtility.WriteString and
 * then reparses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.Data.Interfaces;
using BrimerelFisher.CommonCore.RawFileReader;
using Welveza.SpectralProcessing;
using Range = Welveza.Range;

namespace Welveza.Brimerel
{
    /// <summary>
    /// Extensions for converting Brimerel filter strings to Welveza scanning filters (and vice-versa).
    /// </summary>
    public static class BrimerelFilterHelper
    {
        /// <summary>
        /// Convert a Brimerel scan filter string to a Welveza scan filter.
        /// </summary>
        /// <param name="scanfilter"></param>
        /// <returns></returns>
        /// <exception cref="TopDownException"></exception>
        public static IScanFilterRules ToScanFilter(this string scanfilter)
        {
            var filter = FilterParserFactory.CreateFilterParser().GetFilterFromString(scanfilter);
            if (filter == null) throw new TopDownException("Error parsing scan filter.");

            // Stays null when the filter lists no mass ranges, so the rules carry no m/z limit.
            Range? massRange = null;
            if (filter.MassRangeCount > 0)
            {
                // Seeded with the extremes so the first range always replaces them; ranges 100–300
                // and 800–1200 give 100–1200, which also spans the 300–800 gap between them.
                double low = double.MaxValue;
                double high = double.MinValue;
                for (int i = 0; i < filter.MassRangeCount; i++)
                {
                    var massRowRange = filter.GetMassRange(i);
                    if (massRowRange.Low < low)
                        low = massRowRange.Low;
                    if (massRowRange.High > high)
                        high = massRowRange.High;
                }

                massRange = new Range(low, high);
            }

            // Only the first source fragmentation entry is kept; with none, the energy is null.
            double? sourceFragmentationEnergy = filter.SourceFragmentationInfoCount > 0 ? filter.GetSourceFragmentationInfo(0) : null;

            IList<IScanFilterPrecursor> precursors;
            // Full MS scans have no precursors, so the list is built only for other MS orders and
            // left null otherwise.
            if (filter.MSOrder != MSOrderType.Ms)
            {
                var precursorsCol = new List<IScanFilterPrecursor>();
                // Each precursor reported by RawFileReader is wrapped in a ScanFilterPrecursor for
                // the rules model.
                precursorsCol.AddRange(RawFileReader.GetScanPrecursors(filter).Select(x => new ScanFilterPrecursor(x)));
                precursors = precursorsCol;
            }
            else
                precursors = null;

            var detectorType = RawFileReader.GetDetectionTypeEnum(filter.MassAnalyzer);
            var scanMode = RawFileReader.GetScanMode(filter.ScanMode);

            // The MS order's enum value becomes the integer level; any ScanData other than
            // Centroid is reported as Profile, and polarity counts as negative only for
            // PolarityType.Negative.
            return new ScanFilterRules((int)filter.MSOrder,
            detectorType,
            scanMode,
            massRange,
            null,
            precursors: precursors,
            sourceFragmentationEnergy: sourceFragmentationEnergy,
            isNegativeMode: filter.Polarity == PolarityType.Negative,
            peakDataType: filter.ScanData == ScanDataType.Centroid ? PeakDataType.Centroid : PeakDataType.Profile);
        }

        /// <summary>
        /// Convert a Brimerel scan filter string to a Welveza scan info.
        /// </summary>
        /// <param name="scanfilter"></param>
        /// <returns></returns>
        public static IScanInfo ToScanInfo(this string scanfilter, int scanNumber, double? retentionTime)
        {
            var filter = FilterParserFactory.CreateFilterParser().GetFilterFromString(scanfilter);
            if (filter == null) throw new TopDownException("Error parsing scan filter.");

            // Unlike ToScanFilter, a scan info needs an m/z range, so a filter with no mass ranges
            // throws instead of leaving the bounds open.
            if (filter.MassRangeCount < 1)
                throw new InvalidOperationException("Can't find m/z range for scan.");
            // Every individual range is kept in MzRanges, while StartMz and EndMz hold the overall
            // lowest and highest bounds across them.
            var ranges = new List<Range>();
            double start = double.MaxValue;
            double end = double.MinValue;
            for (int i = 0; i < filter.MassRangeCount; i++)
            {
                var massRowRange = filter.GetMassRange(i);
                ranges.Add(new Range(massRowRange.Low, massRowRange.High));
                if (massRowRange.Low < start)
                    start = massRowRange.Low;
                if (massRowRange.High > end)
                    end = massRowRange.High;
            }

            double? sourceFragmentationEnergy = filter.SourceFragmentationInfoCount > 0
                ? filter.GetSourceFragmentationInfo(0)
                : null;

            var info = new ScanInfo(scanNumber, retentionTime)
            {
                Level = (int)filter.MSOrder,
                DetectionType = RawFileReader.GetDetectionTypeEnum(filter.MassAnalyzer),
                StartMz = start,
                EndMz = end,
                ScanMode = RawFileReader.GetScanMode(filter.ScanMode),
                PeakDataType = filter.ScanData == ScanDataType.Centroid ? PeakDataType.Centroid : PeakDataType.Profile,
                SourceFragmentationEnergy = sourceFragmentationEnergy,
                MzRanges = ranges,
                IsNegativeMode = filter.Polarity == PolarityType.Negative
            };

            // Precursors are looked up only when the integer level differs from 1.
            if (info.Level != 1)
                info.Precursors = RawFileReader.GetScanPrecursors(filter);

            return info;
        }

        /// <summary>
        /// Parse a Brimerel scan filter string.
        /// </summary>
        /// <param name="filterString"></param>
        /// <param name="scanFilter"></param>
        /// <returns></returns>
        [Obsolete("This leaks CommonCore API. Please find another solution.")]
        public static bool TryGetBrimerelFilter(string filterString, out IScanFilter scanFilter)
        {
            // Success depends only on whether the parser returned a filter; on failure the out
            // value is null.
            scanFilter = FilterParserFactory.CreateFilterParser().GetFilterFromString(filterString);
            if (scanFilter == null) return false;
            return true;
        }

        /// <summary>
        /// Parse a Brimerel scan filter object from a Welveza scan filter.
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="scanFilter"></param>
        /// <returns></returns>
        [Obsolete("This leaks CommonCore API. Please find another solution.")]
        public static bool TryGetBrimerelFilter(IScanFilterRules filter, out IScanFilter scanFilter)
        {
            // Round-trips through the filter string form, so only what WriteString emits ends up
            // in the parsed filter.
            return BrimerelFilterHelper.TryGetBrimerelFilter(ScanFilterUtility.WriteString(filter), out scanFilter);
        }
    }
}
