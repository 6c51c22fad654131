// Stands in for the vendor data library: averaging scans of a raw file.
using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Data.Business
{
    /// <summary>Makes scan averagers.</summary>
    public static class ScanAveragerPlus
    {
        public static IScanAveragePlus FromFile(IRawDataPlus rawData)
        {
            return new ScanAverager(rawData ?? throw new ArgumentNullException(nameof(rawData)));
        }
    }

    /// <summary>
    /// Averages scans. Profile points of all scans are put on the union of their mass positions;
    /// each scan adds its intensity linearly interpolated at a position inside its data (0 outside
    /// it), and the sums are divided by the number of scans. Centroids of all scans are pooled,
    /// sorted by mass and grouped while neighbours lie within the tolerance (the given one, else
    /// 5 ppm); a group gives one centroid at its intensity weighted mass with summed intensity
    /// divided by the number of scans and mean noise, baseline, resolution and charge.
    /// </summary>
    internal sealed class ScanAverager : IScanAveragePlus
    {
        private readonly IRawDataPlus _rawData;

        public ScanAverager(IRawDataPlus rawData)
        {
            _rawData = rawData;
        }

        public Scan AverageScans(List<int> scans, MassOptions options, bool alwaysMergeSegments)
        {
            if (scans == null || scans.Count == 0) return null;
            var read = scans.Select(n => Scan.FromFile(_rawData, n)).Where(s => s != null).ToList();
            if (read.Count == 0) return null;
            if (read.Count == 1) return read[0];

            var first = read[0];
            var averaged = new Scan
            {
                ScanType = first.ScanType,
                PreferCentroids = first.PreferCentroids,
                SegmentedScan = AverageProfiles(read),
            };

            if (read.All(s => s.HasCentroidStream))
            {
                averaged.CentroidScan = AverageCentroids(read, options ?? new MassOptions(5, FilterEnums.ToleranceUnits.ppm, 5));
            }

            var positions = averaged.SegmentedScan.Positions;
            var intensities = averaged.SegmentedScan.Intensities;
            int top = -1;
            for (int i = 0; i < intensities.Length; i++) if (top < 0 || intensities[i] > intensities[top]) top = i;
            averaged.ScanStatistics = new ScanStatistics
            {
                ScanNumber = first.ScanStatistics.ScanNumber,
                StartTime = read.Average(s => s.ScanStatistics.StartTime),
                LowMass = read.Min(s => s.ScanStatistics.LowMass),
                HighMass = read.Max(s => s.ScanStatistics.HighMass),
                IsCentroidScan = first.ScanStatistics.IsCentroidScan,
                ScanType = first.ScanType,
                TIC = intensities.Sum(),
                BasePeakMass = top < 0 ? 0 : positions[top],
                BasePeakIntensity = top < 0 ? 0 : intensities[top],
                PacketCount = positions.Length,
                SegmentNumber = 1,
            };
            return averaged;
        }

        private static SegmentedScan AverageProfiles(List<Scan> scans)
        {
            var grid = scans.SelectMany(s => s.SegmentedScan.Positions).Distinct().OrderBy(m => m).ToArray();
            var sum = new double[grid.Length];
            foreach (var scan in scans)
            {
                var x = scan.SegmentedScan.Positions;
                var y = scan.SegmentedScan.Intensities;
                if (x.Length == 0) continue;
                var order = Enumerable.Range(0, x.Length).OrderBy(i => x[i]).ToArray();
                int k = 0;
                for (int g = 0; g < grid.Length; g++)
                {
                    double m = grid[g];
                    if (m < x[order[0]] || m > x[order[order.Length - 1]]) continue;
                    while (k < order.Length - 1 && x[order[k + 1]] < m) k++;
                    int a = order[k];
                    if (x[a] == m || k == order.Length - 1)
                    {
                        sum[g] += x[a] == m ? y[a] : 0;
                        continue;
                    }
                    int b = order[k + 1];
                    sum[g] += x[b] == x[a] ? y[a] : y[a] + (y[b] - y[a]) * (m - x[a]) / (x[b] - x[a]);
                }
            }
            for (int g = 0; g < sum.Length; g++) sum[g] /= scans.Count;
            double low = scans.Min(s => s.ScanStatistics.LowMass), high = scans.Max(s => s.ScanStatistics.HighMass);
            return SegmentedScan.FromPoints(grid, sum, low, high);
        }

        private static CentroidStream AverageCentroids(List<Scan> scans, MassOptions options)
        {
            var all = scans.SelectMany(s => Enumerable.Range(0, s.CentroidScan.Length).Select(i => (s.CentroidScan, i)))
                           .OrderBy(p => p.CentroidScan.Masses[p.i]).ToList();
            var masses = new List<double>();
            var intensities = new List<double>();
            var noises = new List<double>();
            var baselines = new List<double>();
            var resolutions = new List<double>();
            var charges = new List<double>();
            int start = 0;
            while (start < all.Count)
            {
                int end = start + 1;
                while (end < all.Count)
                {
                    double previous = all[end - 1].CentroidScan.Masses[all[end - 1].i];
                    double current = all[end].CentroidScan.Masses[all[end].i];
                    if (current - previous > options.GetToleranceAtMass(previous)) break;
                    end++;
                }
                var group = all.Skip(start).Take(end - start).ToList();
                double total = group.Sum(p => p.CentroidScan.Intensities[p.i]);
                double mass = total > 0 ? group.Sum(p => p.CentroidScan.Masses[p.i] * p.CentroidScan.Intensities[p.i]) / total
                                        : group.Average(p => p.CentroidScan.Masses[p.i]);
                masses.Add(mass);
                intensities.Add(total / scans.Count);
                noises.Add(group.Average(p => Value(p.CentroidScan.Noises, p.i)));
                baselines.Add(group.Average(p => Value(p.CentroidScan.Baselines, p.i)));
                resolutions.Add(group.Average(p => Value(p.CentroidScan.Resolutions, p.i)));
                charges.Add(Math.Round(group.Average(p => Value(p.CentroidScan.Charges, p.i))));
                start = end;
            }
            return new CentroidStream
            {
                ScanNumber = scans[0].ScanStatistics.ScanNumber,
                Masses = masses.ToArray(),
                Intensities = intensities.ToArray(),
                Noises = noises.ToArray(),
                Baselines = baselines.ToArray(),
                Resolutions = resolutions.ToArray(),
                Charges = charges.ToArray(),
                Flags = new PeakOptions[masses.Count],
            };
        }

        private static double Value(double[] values, int index) => values != null && index < values.Length ? values[index] : 0;
    }
}
