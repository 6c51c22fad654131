/*
 * Adapts an integrator to the IPeakFinder interface. Chromatogram times, intensities and optional
 * scan numbers are packed into a Signal, the integrator detects peaks, and each peak becomes an
 * IInferredChromatogamPeak. Subclasses only choose which integrator to pass in. For every detected
 * peak, area and height are recomputed from the slice of the original chromatogram between the
 * peak's left and right retention times, while signal-to-noise is taken from the integrator's
 * peak.
 */
using Welveza.SpectralProcessing.PeakPicking;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.PeakDetect;
using System.Collections.Generic;
using System.Linq;
using Welveza.SpectralProcessing;

namespace Welveza.Brimerel
{
    public abstract class BrimerelPeakPickerBase : IPeakFinder
    {
        /// <summary>
        /// Held for the picker's lifetime and reused by every GetPeaks call.
        /// </summary>
        private readonly Integrator _integrator;

        public BrimerelPeakPickerBase(Integrator integrator)
        {
            _integrator = integrator;
        }

        public IList<IInferredChromatogamPeak> GetPeaks(ITimeScanIntensityData chromatogram)
        {
            var rt = chromatogram.GetTimes();
            var intensity = chromatogram.GetIntensities();
            var scans = chromatogram.GetScanNumbers();
            // Scan numbers are optional; without them the signal is built from time and intensity
            // alone.
            var signal = scans != null ? Signal.FromTimeIntensityScan(rt, intensity, scans) : Signal.FromTimeAndIntensity(rt, intensity);

            var peaks = _integrator.DetectPeaks(signal);
            // Peaks keep the order the integrator produced them in, and each is paired with the
            // full chromatogram so it can be sliced.
            return peaks.Select(x => BrimerelInferredChromatogramPeak.Create(x, chromatogram)).ToList<IInferredChromatogamPeak>();
        }

        private class BrimerelInferredChromatogramPeak : IInferredChromatogamPeak
        {
            /// <summary>
            /// Area and height come from the chromatogram slice rather than from the integrator, so
            /// they reflect the raw points between the peak's edge times.
            /// </summary>
            public static BrimerelInferredChromatogramPeak Create(Peak peak, ITimeScanIntensityData fullChromatogram)
            {
                var retentionTimeStart = peak.Left.RetentionTime;
                var retentionTimeEnd = peak.Right.RetentionTime;
                var peakChromatogram = fullChromatogram.GetSlice(retentionTimeStart, retentionTimeEnd);

                var area = peakChromatogram.GetTrapezoidArea();
                var height = peakChromatogram.GetApexHeight();
                var signalToNoise = peak.SignalToNoise;

                return new BrimerelInferredChromatogramPeak(
                    peakChromatogram,
                    retentionTimeStart,
                    retentionTimeEnd,
                    area,
                    height,
                    signalToNoise);
            }

            private BrimerelInferredChromatogramPeak(
                ITimeScanIntensityData peakChromatogram,
                double retentionTimeStart,
                double retentionTimeEnd,
                double area,
                double height,
                double signalToNoise)
            {
                // A null slice throws ArgumentNullException, so every constructed peak carries its
                // chromatogram.
                PeakChromatogram = peakChromatogram ?? throw new System.ArgumentNullException(nameof(peakChromatogram));
                RetentionTimeStart = retentionTimeStart;
                RetentionTimeEnd = retentionTimeEnd;
                Area = area;
                Height = height;
                SignalToNoise = signalToNoise;
            }

            public ITimeScanIntensityData PeakChromatogram { get; }

            public double RetentionTimeStart { get; }

            public double RetentionTimeEnd { get; }

            public double Area { get; }

            public double Height { get; }

            public double SignalToNoise { get; }
        }
    }
}
