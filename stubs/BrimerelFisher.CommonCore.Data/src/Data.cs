// Stands in for the vendor data library: root data namespace (tolerances, peaks, enums).
using System;
using System.Collections.Generic;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Data
{
    /// <summary>Unit of a mass tolerance.</summary>
    public enum ToleranceMode
    {
        None = 0,
        Amu = 1,
        Mmu = 2,
        Ppm = 3,
    }

    /// <summary>How the nitrogen rule filters candidate formulas.</summary>
    public enum NitrogenRule
    {
        InfoOnly = 0,
        HardRule = 1,
        EvenElectron = 2,
        OddEven = 3,
        EvenValence = 4,
    }

    /// <summary>Regression method of a calibration curve.</summary>
    public enum RegressionMethod
    {
        FirstOrder = 0,
        SecondOrder = 1,
        AverageResponseFactor = 2,
        PointToPoint = 3,
        CubicSpline = 4,
    }

    /// <summary>Weighting of a calibration curve fit.</summary>
    public enum Weighting
    {
        Equal = 0,
        OneOverX = 1,
        OneOverXSquared = 2,
        OneOverY = 3,
        OneOverYSquared = 4,
        OneOverS2 = 5,
    }

    /// <summary>How a peak edge was found.</summary>
    public enum EdgeType
    {
        NotKnown = 0,
        BaselineEdge = 1,
        ValleyEdge = 2,
        ManuallyDrawnEdge = 3,
    }

    /// <summary>Kind of signal to noise result of a peak.</summary>
    public enum NoiseClassification
    {
        NotApplicable = 0,
        CalculatedRatio = 1,
        Infinite = 2,
    }

    /// <summary>Outcome of a suitability check.</summary>
    public enum ResultStatus
    {
        NotTested = 0,
        GoodResult = 1,
        BadResult = 2,
    }

    /// <summary>Readable texts of the data enums.</summary>
    public static class EnumFormat
    {
        /// <summary>Text of a weighting, as shown in a calibration heading.</summary>
        public static string ToString(Weighting weighting)
        {
            switch (weighting)
            {
                case Weighting.Equal: return "Equal";
                case Weighting.OneOverX: return "1/X";
                case Weighting.OneOverXSquared: return "1/X^2";
                case Weighting.OneOverY: return "1/Y";
                case Weighting.OneOverYSquared: return "1/Y^2";
                case Weighting.OneOverS2: return "1/s^2";
                default: return weighting.ToString();
            }
        }
    }

    /// <summary>A mass tolerance: a value in a unit.</summary>
    public class MassTolerance : BrimerelFisher.CommonCore.Data.Business.Tolerance
    {
        public MassTolerance()
        {
            Mode = ToleranceMode.Amu;
            Value = 0.5;
        }

        public MassTolerance(MassTolerance from)
        {
            Mode = from.Mode;
            Value = from.Value;
        }

        public MassTolerance(double value, ToleranceMode mode)
        {
            Value = value;
            Mode = mode;
        }

    }

    /// <summary>A point of a peak: time, scan and heights.</summary>
    public class PeakPoint
    {
        public PeakPoint() { }

        public PeakPoint(double retentionTime, int scan, double heightAboveBaseline, double baselineHeight)
        {
            RetentionTime = retentionTime;
            Scan = scan;
            HeightAboveBaseline = heightAboveBaseline;
            BaselineHeight = baselineHeight;
        }

        public double RetentionTime { get; set; }

        public int Scan { get; set; }

        public double HeightAboveBaseline { get; set; }

        public double BaselineHeight { get; set; }
    }

    /// <summary>Read-only view of a chromatogram peak.</summary>
    public interface IPeakAccess
    {
        PeakPoint Apex { get; }
        PeakPoint Left { get; }
        PeakPoint Right { get; }
        EdgeType LeftEdge { get; }
        EdgeType RightEdge { get; }
        double Area { get; }
        double BasePeakMass { get; }
        double MassToCharge { get; }
        string Name { get; }
        int ScanAtApex { get; }
        double SignalToNoise { get; }
        NoiseClassification NoiseResult { get; }
        bool RmsNoise { get; }
        int FittedFunction { get; }
        int FittedPoints { get; }
        double FittedIntensity { get; }
        double FittedRT { get; }
        double FittedWidth { get; }
    }
}

namespace BrimerelFisher.CommonCore.Data
{
    /// <summary>Flags of a data point of a scan.</summary>
    [Flags]
    public enum PeakOptions
    {
        None = 0,
        Saturated = 1,
        Fragmented = 2,
        Merged = 4,
        Exception = 8,
        Reference = 16,
        Modified = 32,
        Locked = 64,
        /// <summary>Alias of <see cref="Locked"/> (both names are used).</summary>
        Lock = Locked,
    }
}

namespace BrimerelFisher.CommonCore.Data
{
    /// <summary>Ion polarity.</summary>
    public enum Polarity
    {
        Negative = 0,
        Positive = 1,
    }

    /// <summary>Penalty given for an expected isotope packet that is missing in the data.</summary>
    public enum MissingPacketPenaltyMode
    {
        NoPenaltyForMissingPackets = 0,
        PenaltyDistance = 1,
        Penalty1 = 2,
        Penalty2 = 3,
        Penalty3 = 4,
        PenaltyOne = 5,
        PenaltyIonStatistic = 6,
        /// <summary>Alias of <see cref="PenaltyIonStatistic"/> (both names are used).</summary>
        IonStatistic = PenaltyIonStatistic,
    }
}
