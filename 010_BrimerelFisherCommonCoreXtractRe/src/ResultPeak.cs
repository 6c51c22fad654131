/*
 * A mass and intensity pair of the deconvoluted spectrum, as listed in
 * ResultData.DeconvolutedPeaks.
 */
using System;

namespace BrimerelFisher.CommonCore.XtractResult
{
    /// <summary>
    /// A peak of the deconvoluted spectrum.
    /// </summary>
    [Serializable]
    public class ResultPeak
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to read peaks back.
        /// </summary>
        public ResultPeak()
        {
        }

        public ResultPeak(double mass, double intensity)
        {
            Mass = mass;
            Intensity = intensity;
        }

        public double Mass { get; set; }

        public double Intensity { get; set; }

        /// <summary>
        /// Neither constructor sets ReferenceMass, so it stays 0 until assigned.
        /// </summary>
        public double ReferenceMass { get; set; }
    }
}
