/*
 * Holds the settings an Xtract run used, as plain settable properties. ResultData.Save writes this
 * header with the rest of the result through XmlSerializer, which needs the public parameterless
 * constructor and public setters kept here.
 */
using System;
using BrimerelFisher.CommonCore.Basics;

namespace BrimerelFisher.CommonCore.XtractResult
{
    /// <summary>
    /// The settings an Xtract result was made with.
    /// </summary>
    [Serializable]
    public class ResultHeader
    {
        /// <summary>
        /// File names are stored as given; nothing in this class checks them or opens them.
        /// </summary>
        public string AveragineFileName { get; set; }
        public double StartMass { get; set; }
        public double EndMass { get; set; }
        public int StartCharge { get; set; }
        public int EndCharge { get; set; }
        public int MaxDeviation { get; set; }
        public Formula.AdductElement AdductElement { get; set; }
        /// <summary>
        /// The class does not check whether this flag, CustomAdductMass and AdductElement agree
        /// with each other.
        /// </summary>
        public bool UseCustomAdductMass { get; set; }
        public double CustomAdductMass { get; set; }
        public int RemainingIntensity { get; set; }
        public int ResolutionAt400 { get; set; }
        public bool IsNegativeIon { get; set; }
        public double SNThreshold { get; set; }
        public string SpectrumFileName { get; set; }
        public string Comment { get; set; }
        public int ResolutionDistribution { get; set; }
        public int ThresholdLowestIntensity { get; set; }
    }
}
