// Stands in for the vendor data library: a detected chromatogram peak.
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Data.Business
{
    /// <summary>A chromatogram peak: edges, apex, area, noise and a Gaussian fit.</summary>
    public class Peak : IPeakAccess, ISignalToNoiseResultsAccess
    {
        public PeakPoint Apex { get; set; } = new PeakPoint();
        public PeakPoint Left { get; set; } = new PeakPoint();
        public PeakPoint Right { get; set; } = new PeakPoint();
        public EdgeType LeftEdge { get; set; }
        public EdgeType RightEdge { get; set; }
        public double Area { get; set; }
        public double BasePeakMass { get; set; }
        public double MassToCharge { get; set; }
        public string Name { get; set; }
        public int ScanAtApex { get; set; }
        public double Noise { get; set; }
        public double SignalToNoise { get; set; }
        public NoiseClassification NoiseResult { get; set; }
        public bool RmsNoise { get; set; }

        /// <summary>Kind of fitted curve: 0 none, 1 Gaussian.</summary>
        public int FittedFunction { get; set; }
        public int FittedPoints { get; set; }
        public double FittedIntensity { get; set; }
        public double FittedRT { get; set; }

        /// <summary>Standard deviation (minutes) of the fitted Gaussian.</summary>
        public double FittedWidth { get; set; }

        /// <summary>Full width at half height, in minutes.</summary>
        public double PeakWidthHalfHeight { get; set; }

        NoiseClassification ISignalToNoiseResultsAccess.NoiseClassification => NoiseResult;

        double ISignalToNoiseResultsAccess.SignalToNoiseRatio => SignalToNoise;
    }
}
