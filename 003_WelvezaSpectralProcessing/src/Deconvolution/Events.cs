/*
 * Three event-argument types each carry a message plus result values: one for removed peaks, one
 * for a moved window and one for a found match. Each is a plain holder filled once by its
 * constructor. Only the peaks-removed type keeps raw arrays, and it turns them into a spectrum
 * when asked.
 */
using System;
using Welveza.MassSpectrometry;

namespace Welveza.SpectralProcessing.Deconvolution
{
    public class PeaksRemovedEventArgs : EventArgs
    {
        /// <summary>
        /// Held as references to the caller's arrays, so changes made to them before NewSpectrum is
        /// read are visible in the spectrum it builds.
        /// </summary>
        private double[] spectrum_mz;
        private double[] spectrum_intensities;

        /// <summary>
        /// The two spectrum arrays are kept as given and exposed only through NewSpectrum. The
        /// scalar values and the distribution array become settable properties.
        /// </summary>
        public PeaksRemovedEventArgs(string message,
                                     double[] spectrum_mz,
                                     double[] spectrum_intensities,
                                     double monoMz,
                                     int charge,
                                     double[] avergaineDist,
                                     double scalingFactor,
                                     double fom,
                                     double rl)
        {
            Message = message;
            this.spectrum_mz = spectrum_mz;
            this.spectrum_intensities = spectrum_intensities;
            MonoMz = monoMz;
            Charge = charge;
            AveragineDist = avergaineDist;
            ScalingFactor = scalingFactor;
            FOM = fom;
            RL = rl;
        }

        public double RL { get; set; }

        public double[] AveragineDist { get; set; }

        public double ScalingFactor { get; set; }

        public double FOM { get; set; }
        public double MonoMz { get; set; }
        public int Charge { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Builds a new CentroidSpectrum on every read from the stored m/z and intensity arrays,
        /// passing null for the two remaining arguments, so two reads give two distinct objects.
        /// </summary>
        public ICentroidSpectrum NewSpectrum => new Welveza.MassSpectrometry.CentroidSpectrum(spectrum_mz, spectrum_intensities, null, null);
    }

    /// <summary>
    /// Reports the left and right bounds of a window with a message; the bounds are stored without
    /// checking that left is below right.
    /// </summary>
    public class WindowMovedEventArgs : EventArgs
    {
        public WindowMovedEventArgs(string message,
                                    double window_left,
                                    double window_right)
        {
            Message = message;
            WindowLeft = window_left;
            WindowRight = window_right;
        }

        public string Message { get; set; }
        public double WindowLeft { get; set; }
        public double WindowRight { get; set; }
    }

    /// <summary>
    /// Unlike PeaksRemovedEventArgs, this type holds no spectrum arrays and adds the integer
    /// MatchingPeak; its distribution property is named AvergineDist.
    /// </summary>
    public class MatchFoundEventArgs : EventArgs
    {
        public MatchFoundEventArgs(string message,
                                   double fom,
                                   double monoMz,
                                   int charge,
                                   int matchingPeak,
                                   double scalingFactor,
                                   double[] avergineDist)
        {
            Message = message;
            FOM = fom;
            MonoMz = monoMz;
            MatchingPeak = matchingPeak;
            ScalingFactor = scalingFactor;
            AvergineDist = avergineDist;
            Charge = charge;
        }

        public int Charge { get; set; }
        public double FOM { get; set; }
        public double MonoMz { get; set; }
        public double[] AvergineDist { get; set; }
        public int MatchingPeak { get; set; }
        public double ScalingFactor { get; set; }

        public string Message { get; set; }
    }

}
