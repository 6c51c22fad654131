// Stands in for the vendor data library: a scan (profile, centroids, statistics) and scan reading.
using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Data.Business
{
    /// <summary>A scan: profile (segmented) data, optional centroid stream and statistics.</summary>
    [Serializable]
    public class Scan : IScanAccess
    {
        public Scan()
        {
            SegmentedScan = new SegmentedScan();
            ScanStatistics = new ScanStatistics();
            PreferCentroids = true;
            MassResolution = 0.5;
            ToleranceUnit = ToleranceUnits.amu;
        }

        public SegmentedScan SegmentedScan { get; set; }

        public CentroidStream CentroidScan { get; set; }

        public ScanStatistics ScanStatistics { get; set; }

        /// <summary>Filter text of the scan.</summary>
        public string ScanType { get; set; }

        /// <summary>When true and a centroid stream exists, the preferred arrays are the centroids.</summary>
        public bool PreferCentroids { get; set; }

        public bool IsUserTolerance { get; set; }

        public double MassResolution { get; set; }

        public ToleranceUnits ToleranceUnit { get; set; }

        public bool HasCentroidStream => CentroidScan != null && CentroidScan.Length > 0;

        private bool UseCentroids => PreferCentroids && HasCentroidStream;

        public double[] PreferredMasses => UseCentroids ? CentroidScan.Masses : SegmentedScan?.Positions ?? new double[0];

        public double[] PreferredIntensities => UseCentroids ? CentroidScan.Intensities : SegmentedScan?.Intensities ?? new double[0];

        /// <summary>Centroid noises, or for profile data the noise table interpolated at each position.</summary>
        public double[] PreferredNoises
        {
            get
            {
                if (UseCentroids && CentroidScan.Noises != null && CentroidScan.Noises.Length == CentroidScan.Length)
                {
                    return CentroidScan.Noises;
                }

                var masses = PreferredMasses;
                var table = GenerateNoiseTable();
                var noises = new double[masses.Length];
                for (int i = 0; i < masses.Length; i++)
                {
                    noises[i] = Interpolate(table, masses[i], n => n.Noise);
                }
                return noises;
            }
        }

        /// <summary>Centroid resolutions; profile points carry no resolution (0).</summary>
        public double[] PreferredResolutions
        {
            get
            {
                if (UseCentroids && CentroidScan.Resolutions != null && CentroidScan.Resolutions.Length == CentroidScan.Length)
                {
                    return CentroidScan.Resolutions;
                }
                return new double[PreferredMasses.Length];
            }
        }

        public double PreferredBasePeakMass
        {
            get
            {
                int i = IndexOfMax(PreferredIntensities);
                return i < 0 ? 0 : PreferredMasses[i];
            }
        }

        public double PreferredBasePeakIntensity
        {
            get
            {
                int i = IndexOfMax(PreferredIntensities);
                return i < 0 ? 0 : PreferredIntensities[i];
            }
        }

        ICentroidStreamAccess IScanAccess.CentroidStreamAccess => CentroidScan;

        ISegmentedScanAccess IScanAccess.SegmentedScanAccess => SegmentedScan;

        IScanStatisticsAccess IScanAccess.ScanStatisticsAccess => ScanStatistics;

        /// <summary>Reads a scan (statistics, profile data, centroids, filter text) from a raw file.</summary>
        public static Scan FromFile(IRawDataPlus rawData, int scanNumber)
        {
            if (rawData == null) throw new ArgumentNullException(nameof(rawData));
            var stats = rawData.GetScanStatsForScanNumber(scanNumber);
            if (stats == null) return null;
            return new Scan
            {
                ScanStatistics = stats,
                SegmentedScan = rawData.GetSegmentedScanFromScanNumber(scanNumber, stats),
                CentroidScan = rawData.GetCentroidStream(scanNumber, false),
                ScanType = stats.ScanType,
            };
        }

        /// <summary>
        /// Noise and baseline along the mass axis. Taken from the centroid stream when it carries
        /// noise values; otherwise estimated from the profile in windows of 64 points: baseline is
        /// the 10th percentile of the window, noise the RMS of the points below the window median
        /// about that baseline.
        /// </summary>
        public NoiseAndBaseline[] GenerateNoiseTable()
        {
            if (HasCentroidStream && CentroidScan.Noises != null && CentroidScan.Noises.Length == CentroidScan.Length)
            {
                var list = new List<NoiseAndBaseline>(CentroidScan.Length);
                for (int i = 0; i < CentroidScan.Length; i++)
                {
                    double baseline = CentroidScan.Baselines != null && i < CentroidScan.Baselines.Length ? CentroidScan.Baselines[i] : 0;
                    list.Add(new NoiseAndBaseline(CentroidScan.Masses[i], CentroidScan.Noises[i], baseline));
                }
                return list.OrderBy(n => n.Mass).ToArray();
            }

            var positions = SegmentedScan?.Positions ?? new double[0];
            var intensities = SegmentedScan?.Intensities ?? new double[0];
            const int window = 64;
            var result = new List<NoiseAndBaseline>();
            for (int start = 0; start < positions.Length; start += window)
            {
                int count = Math.Min(window, positions.Length - start);
                var values = new double[count];
                Array.Copy(intensities, start, values, 0, count);
                Array.Sort(values);
                double baseline = values[(int)(0.1 * (count - 1))];
                double median = values[(count - 1) / 2];
                double sum = 0;
                int n = 0;
                foreach (var v in values)
                {
                    if (v > median) break;
                    sum += (v - baseline) * (v - baseline);
                    n++;
                }
                double noise = n > 0 ? Math.Sqrt(sum / n) : 0;
                result.Add(new NoiseAndBaseline(positions[start + count / 2], noise, baseline));
            }
            return result.ToArray();
        }

        private static double Interpolate(NoiseAndBaseline[] table, double mass, Func<NoiseAndBaseline, double> value)
        {
            if (table.Length == 0) return 0;
            if (mass <= table[0].Mass) return value(table[0]);
            if (mass >= table[table.Length - 1].Mass) return value(table[table.Length - 1]);
            int hi = 1;
            while (table[hi].Mass < mass) hi++;
            var a = table[hi - 1];
            var b = table[hi];
            double f = b.Mass > a.Mass ? (mass - a.Mass) / (b.Mass - a.Mass) : 0;
            return value(a) + f * (value(b) - value(a));
        }

        private static int IndexOfMax(double[] values)
        {
            int best = -1;
            for (int i = 0; i < values.Length; i++)
            {
                if (best < 0 || values[i] > values[best]) best = i;
            }
            return best;
        }
    }
}
