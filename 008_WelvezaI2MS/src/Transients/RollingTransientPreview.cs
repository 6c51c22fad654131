/*
 * Builds a running summed magnitude spectrum over m/z from a sequence of transient files and
 * raises TransientReadCompleted after each one. The first readable file fixes an m/z axis limited
 * to [minMz, maxMz]. Each file's peak FT sections are mapped onto that axis by bin index, and
 * their noise-subtracted magnitudes are added in. Unreadable files are skipped and reported
 * together after all the others have been processed.
 */
using MathNet.Numerics.IntegralTransforms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using TopDownProteomics;
using TopDownProteomics.MassSpectrometry;
using Welveza.MassSpectrometry;
using Welveza.Tools;

namespace Welveza.I2MS.Transients
{
    public class RollingTransientPreview
    {

        /// <summary>
        /// Raised once per file read, with that file's peak count, the cumulative spectrum and the
        /// highest summed value so far.
        /// </summary>
        public event EventHandler<TransientPreviewEventArgs> TransientReadCompleted;

        public void PreviewTransients(IStoriBytesProvider flatBufferProvider, StoriBytesReader reader, double minMz, double maxMz, CancellationToken token = default, IProgress<double> progress = null)
        {
            double fileCount = flatBufferProvider.GetFileCount();
            if(fileCount == 0) throw new Exception("Couldn't find any stori files to be processed.");

            var totalFiles = 0;

            double[] xValues = Array.Empty<double>(), EnsemblePeaks = Array.Empty<double>();
            int xMinIndexOld = -1;
            double maxPeakIntensity = 0.0;
            List<TopDownException> exceptions = new List<TopDownException>();
            foreach (var item in flatBufferProvider.GetStoriBytes())
            {
                if (token.IsCancellationRequested) return;

                TransientInfo stori;
                try
                {
                    stori = reader.Read(item, false, true);
                }
                catch(Exception e)
                {
                    exceptions.Add(new TopDownException("Failed to read " + item.FileName, e));
                    continue;
                }

                // Only the first readable file sets the axis, and later files are placed on it by
                // bin index alone. Bins are walked from the top index down, stopping at the first
                // m/z above maxMz. EnsemblePeaks holds the m/z values in walk order, and
                // xMinIndexOld is the first bin index found inside the range.
                if (EnsemblePeaks.Length == 0)
                {
                    var deltaFreqKHZ = stori.DeltaFrequencyKhz;
                    var storiSize = stori.TransientSize;
                    EnsemblePeaks = new double[storiSize];
                    var xvalCount = 0;
                    for (int i = storiSize - 1; i >= 0; i--)
                    {
                        var currMz = StoriBytesReader.mz_from_khz((float)(i * deltaFreqKHZ), stori.CalB, stori.CalC);

                        if (currMz > maxMz) break;
                        if (currMz >= minMz)
                        {
                            EnsemblePeaks[xvalCount++] = currMz;
                            if (xMinIndexOld < 0)
                                xMinIndexOld = i;
                        }
                    }
                    Array.Resize(ref EnsemblePeaks, xvalCount);
                    xValues = new double[xvalCount];
                }
                foreach (var peak in stori.Peaks)
                {


                    for (int fti = 0; fti < peak.FTSection.Section.Length; fti++)
                    {
                        // Section position fti is bin FTSectionOffset + fti, and its axis position
                        // is xMinIndexOld minus that bin: with xMinIndexOld 5000, offset 4990 and
                        // fti 3, bin 4993 lands at index 7.
                        var storiIndex = -fti - peak.FTSectionOffset + xMinIndexOld;
                        if (storiIndex >= 0 && storiIndex < EnsemblePeaks.Length)
                        {
                            xValues[storiIndex] += (peak.FTSection.Section[fti].Magnitude - peak.NoiseMed);
                            if (xValues[storiIndex] > maxPeakIntensity)
                            {
                                maxPeakIntensity = xValues[storiIndex];
                            }
                        }
                    }
                }

                TransientReadCompleted?.Invoke(this, new TransientPreviewEventArgs(stori.Peaks.Count, new ProfileSpectrum(EnsemblePeaks, xValues), maxPeakIntensity));
                // The post-increment reports the count before this file, so the reports run 0,
                // 1/n, ... up to (n-1)/n.
                progress?.Report(totalFiles++ / fileCount);
            }

            if(exceptions.Count > 0)
            {
                throw new AggregateException("Unable to read all stori files.", exceptions);
            }
        }
    }

    /// <summary>
    /// MaxIntensity is the running maximum across files, while PeakCount covers only the latest
    /// file.
    /// </summary>
    public class TransientPreviewEventArgs : EventArgs
    {
        public TransientPreviewEventArgs(int peakCount, IProfileSpectrum ensembleSpectrum, double maxIntensity)
        {
            PeakCount = peakCount;
            EnsembleSpectrum = ensembleSpectrum;
            MaxIntensity = maxIntensity;
        }

        public int PeakCount { get; init; }
        public IProfileSpectrum EnsembleSpectrum { get; init; }
        public double MaxIntensity { get; init; }
    }
}
