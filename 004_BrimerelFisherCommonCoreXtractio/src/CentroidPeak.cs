/*
 * Holds one centroided peak as a mutable record: its mass, intensity, half-height width and that
 * width's ratio to the modelled width, flags, noise and baseline. It can also carry reference
 * peaks that are attached when intensity is subtracted from it.
 */
using System;
using System.Collections.Generic;

namespace BrimerelFisher.CommonCore.Xtraction
{
    internal class CentroidPeak
    {
        internal double HalfHeightPeakWidthRelation { get; set; }
        internal double HalfHeightPeakWidth { get; set; }
        public double Mass { get; set; }
        internal byte Flags { get; set; }
        public double Intensity { get; set; }
        /// <summary>
        /// This is normally used as charge.
        /// </summary>
        public double Noise { get; private set; }
        /// <summary>
        /// Charge shares storage with Noise. Setting Charge overwrites Noise, and reading it
        /// truncates Noise toward zero.
        /// </summary>
        public int Charge { get { return (int)Noise; } set { Noise = value; } }
        public double Base { get; set; }
        public List<CentroidPeak> ReferenceList { get; set; }

        /// <summary>
        /// Uses a default half-height width of 0.0005 and a relation of 1. Noise, Base and Flags
        /// stay 0.
        /// </summary>
        public CentroidPeak(double mass, double intensity)
        {
            Mass = mass;
            Intensity = intensity;
            HalfHeightPeakWidth = 0.0005;
            HalfHeightPeakWidthRelation = 1.0;
        }

        public CentroidPeak(double mass, double intensity, double halfHeightPeakWidth, double halfHeightPeakRelative, double noise, double baseline, byte flags)
        {
            Mass = mass;
            Intensity = intensity;
            HalfHeightPeakWidth = halfHeightPeakWidth;
            HalfHeightPeakWidthRelation = halfHeightPeakRelative;
            Base = baseline;
            Noise = noise;
            Flags = flags;
        }

    }
}
