using System;

namespace BrimerelFisher.CommonCore.XtractResult
{
    /// <summary>
    /// One charge state of a deconvoluted mass: the isotope cluster matched to the averagine pattern.
    /// </summary>
    [Serializable]
    public class ResultMatch
    {
        public int ChargeState { get; set; }
        public double DeviationFactor { get; set; }
        public double ScalingFactor { get; set; }
        public double AveragedMonoisotopicMass { get; set; }
        public double CalcMonoisotopicMtoz { get; set; }
        public double MonoisotopicMass { get; set; }
        public double MonoisotopicMtoz { get; set; }
        public double MostAbundantIntensity { get; set; }
        public double MostAbundantMtoz { get; set; }
        public double SumIntensity { get; set; }
        public double DeviationLeft { get; set; }
        public double DeviationRight { get; set; }
    }
}
