/*
 * Plain holder of settable match values: charge, peak count, subtracted and averagine intensity
 * sums, scaling, deviation and fit factors, and monoisotopic and most-abundant masses. It has no
 * logic of its own.
 */
namespace BrimerelFisher.CommonCore.Xtraction
{
    internal class MatchResult
    {
        public int Charge { get; set; }
        public int PeakCount { get; set; }
        public double SubtractedIntensity { get; set; }
        public double AveraginePeakSum { get; set; }
        public double AvgNormFactor { get; set; }
        public double DeviationFactor { get; set; }
        public double DeviationLeft { get; set; }
        public double DeviationRight { get; set; }
        public double ScalingFactor { get; set; }
        public double NormalizedMostIntensity { get; set; }
        public double Mass { get; set; }
        public double FitWeights { get; set; }
        public double RealMonoisotopicMZ { get; set; }
        public double AvgMonoisotopicMass { get; set; }
        public double RealMostAbundantMZ { get; set; }
    }
}
