/*
 * Writes RawFileContent to uniquely named temp files through RawFileFormat.Write, keeps every path
 * it hands out, and deletes those files in Dispose. Sample and Ms1 build the scans, trailers and
 * centroids whose exact numbers the reader and sequence tests assert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.RawFileReader;

namespace Welveza.Brimerel.Tests
{
    /// <summary>Writes small raw files in the stand-in's format and deletes them afterwards.</summary>
    public sealed class RawFiles : IDisposable
    {
        /// <summary>
        /// Holds every path from NewPath, including paths that callers write themselves, such as
        /// the .sld file.
        /// </summary>
        private readonly List<string> _paths = new List<string>();

        public string Write(RawFileContent content)
        {
            var path = NewPath(".raw");
            RawFileFormat.Write(path, content);
            return path;
        }

        public string NewPath(string extension)
        {
            // The "N" format gives 32 hex digits without hyphens, so each name is unique.
            var path = Path.Combine(Path.GetTempPath(), "brimerel-" + Guid.NewGuid().ToString("N") + extension);
            // The path is recorded before any file exists, so Dispose also covers a write that
            // fails partway.
            _paths.Add(path);
            return path;
        }

        /// <summary>
        /// Scans 1 and 3: FTMS MS1 over 400-600 with two profile peaks (500, 510) and their centroids,
        /// scan 3 at three times scan 1's intensity; scan 2: an EThcD MS2 of 500 between them.
        /// </summary>
        public static RawFileContent Sample()
        {
            var content = new RawFileContent();
            content.Scans.Add(Ms1(1, 1.0, 1));
            // Scan 2 gets centroids and trailer entries but no profile segment, so it has no
            // profile spectrum.
            var ms2 = new RawScan { ScanNumber = 2, RetentionTime = 2.0, Filter = "FTMS + c NSI d Full ms2 500.0000@etd10.00@hcd25.00 [100.0000-1000.0000]" };
            ms2.Centroids = new CentroidStream { Masses = new[] { 300.0, 700.0 }, Intensities = new[] { 5.0, 7.0 }, Noises = new[] { 1.0, 1.0 }, Baselines = new[] { 0.0, 0.0 }, Resolutions = new[] { 6e4, 6e4 } };
            // These three trailer entries supply the charge, monoisotopic m/z and isolation width
            // that the precursor tests expect.
            ms2.Trailer.Add(new LogValue("Charge State:", "2"));
            ms2.Trailer.Add(new LogValue("Monoisotopic M/Z:", "499.75"));
            ms2.Trailer.Add(new LogValue("MS2 Isolation Width:", "3.0"));
            content.Scans.Add(ms2);
            content.Scans.Add(Ms1(3, 3.0, 3));
            return content;
        }

        /// <summary>
        /// Scale multiplies every intensity. It also moves the first centroid by (scale − 1) ×
        /// 0.0005, so scale 1 gives 500.000 and scale 3 gives 500.001, 2 ppm apart.
        /// </summary>
        public static RawScan Ms1(int number, double time, double scale)
        {
            var scan = new RawScan { ScanNumber = number, RetentionTime = time, Filter = "FTMS + p NSI Full ms [400.0000-600.0000]" };
            var segment = new ProfileSegment { Low = 400, High = 600 };
            // Two triplets centred on 500 and 510, each with its centre twice the height of its
            // sides.
            double[] mz = { 499.99, 500.00, 500.01, 509.99, 510.00, 510.01 };
            double[] intensity = { 50, 100, 50, 10, 20, 10 };
            for (int i = 0; i < mz.Length; i++)
            {
                segment.Masses.Add(mz[i]);
                segment.Intensities.Add(intensity[i] * scale);
            }
            scan.Segments.Add(segment);
            scan.Centroids = new CentroidStream
            {
                Masses = new[] { 500.0 + (scale - 1) * 0.0005, 510.0 },
                Intensities = new[] { 100 * scale, 20 * scale },
                Noises = new[] { 2.0, 2.0 },
                Baselines = new[] { 1.0, 1.0 },
                Resolutions = new[] { 120000.0, 120000.0 },
            };
            // Noise table rows at both ends of the range carry noise 2 and baseline 1, matching
            // the centroids' Noises and Baselines.
            scan.NoiseTable.Add(new NoiseAndBaseline(400, 2, 1));
            scan.NoiseTable.Add(new NoiseAndBaseline(600, 2, 1));
            scan.Trailer.Add(new LogValue("FT Resolution:", "120000"));
            scan.Trailer.Add(new LogValue("FAIMS CV:", "-40"));
            return scan;
        }

        public void Dispose()
        {
            foreach (var path in _paths)
            {
                // A path from NewPath may never have been written, so existence is checked before
                // deleting.
                if (File.Exists(path)) File.Delete(path);
            }
        }
    }
}
