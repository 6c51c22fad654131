// Stands in for the vendor data library: business data types (ranges, scans, centroids, settings, enums).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrimerelFisher.CommonCore.Data.ElementalCompositionSearch;
using BrimerelFisher.CommonCore.Data.FilterEnums;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace BrimerelFisher.CommonCore.Data.Business
{
    /// <summary>Centroiding algorithm.</summary>
    public enum CentroidAlgorithm
    {
        Merge = 0,
        LinearInterpolation = 1,
        InterpolationMat = 2,
        Tsq = 3,
        SimpleNoiseThresholding = 4,
        RobustBaselineStepDetection = 5,
        FastHybridLfct = 6,
        CentroidSimulator = InterpolationMat,
    }

    /// <summary>How isotopes of one element are combined in a simulation.</summary>
    public enum IsotopeConsolidation
    {
        Grouped = 0,
        Consolidate = 1,
    }

    /// <summary>How a measured pattern is normalized to the theoretical one.</summary>
    public enum PatternNormalizationMode
    {
        ByIntensityTheory = 1,
        AbundanceIgnoredIfZero = ByIntensityTheory,
        ByIntensityMeasured = 2,
        ByMostAbundantIonTheory = 3,
        LargestPeak = ByMostAbundantIonTheory,
    }

    /// <summary>How a theoretical isotope packet matched the data.</summary>
    public enum PacketMatchMode
    {
        LimitOk = 0,
        Low = 1,
        Outside = 2,
        Penalty = 3,
        Noise = 4,
        NoiseBase = 5,
        NoisePeak = 6,
        Overflow = 7,
        Experimental = 8,
    }

    /// <summary>Shape of a simulated peak.</summary>
    public enum PeakShape
    {
        Gaussian = 0,
        Lorentzian = 1,
        Cosine = 2,
        Triangular = 3,
        InstantaneousUniformInjectionModel = 4,
        ElementSimulatorGaussianV2 = 5,
    }

    /// <summary>Where two overlapping peaks are split.</summary>
    public enum ValleyDefinition
    {
        None = 0,
        ThreeSigma = 1,
        FiftyPercentPeakDefinition = 2,
        TenPercentPeakDefinition = 3,
        CustomPercentPeakDefinition = 4,
    }

    /// <summary>Kind of sample in a sequence.</summary>
    public enum SampleType
    {
        Unknown = 0,
        Blank = 1,
        QC = 2,
        StdClear = 3,
        StdUpdate = 4,
        StdBracket = 5,
        StdBracketStart = 6,
        StdBracketEnd = 7,
        Program = 8,
        SolventBlank = 9,
        MatrixBlank = 10,
        MatrixSpike = 11,
        MatrixSpikeDuplicate = 12,
    }

    /// <summary>State of a sample barcode.</summary>
    public enum BarcodeStatusType
    {
        NotRead = 0,
        Read = 1,
        Unreadable = 2,
        Error = 3,
        Wait = 4,
    }

    /// <summary>Marks a member for the data (de)serializer.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
    public sealed class CoreDataElementAttribute : Attribute
    {
        /// <summary>When true the member is not stored.</summary>
        public bool Ignore { get; set; }
    }

    /// <summary>A list of data items.</summary>
    [Serializable]
    public class ItemCollection<T> : Collection<T>
    {
        public ItemCollection() { }
    }

    /// <summary>A closed range of values.</summary>
    [Serializable]
    public class Range : IRangeAccess
    {
        public Range() { }

        public Range(double low, double high)
        {
            Low = low;
            High = high;
        }

        public double Low { get; set; }

        public double High { get; set; }

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0}-{1}]", Low, High);
    }

    /// <summary>A mass tolerance (value in a unit) that gives mass windows.</summary>
    [Serializable]
    public class Tolerance
    {
        public ToleranceMode Mode { get; set; }

        public double Value { get; set; }

        /// <summary>Half width of the window at a mass, in amu.</summary>
        public double GetToleranceInAmu(double mass)
        {
            switch (Mode)
            {
                case ToleranceMode.Mmu: return Value / 1000.0;
                case ToleranceMode.Ppm: return Math.Abs(mass) * Value / 1000000.0;
                default: return Value;
            }
        }

        /// <summary>Low and high mass of the window around a mass.</summary>
        public void GetMassLimits(double mass, out double low, out double high)
        {
            double delta = GetToleranceInAmu(mass);
            low = mass - delta;
            high = mass + delta;
        }
    }

    /// <summary>Mass tolerance for chromatograms.</summary>
    public class MassOptions
    {
        public MassOptions() : this(0.5, ToleranceUnits.amu, 2) { }

        public MassOptions(double tolerance, ToleranceUnits toleranceUnits, int precision)
        {
            Tolerance = tolerance;
            ToleranceUnits = toleranceUnits;
            Precision = precision;
        }

        public double Tolerance { get; set; }

        public ToleranceUnits ToleranceUnits { get; set; }

        public int Precision { get; set; }

        /// <summary>Half width of the window at a mass, in amu.</summary>
        public double GetToleranceAtMass(double mass)
        {
            switch (ToleranceUnits)
            {
                case ToleranceUnits.mmu: return Tolerance / 1000.0;
                case ToleranceUnits.ppm: return Math.Abs(mass) * Tolerance / 1000000.0;
                default: return Tolerance;
            }
        }
    }

    /// <summary>Noise and baseline at a mass.</summary>
    public struct NoiseAndBaseline
    {
        public NoiseAndBaseline(double mass, double noise, double baseline)
        {
            Mass = mass;
            Noise = noise;
            Baseline = baseline;
        }

        public double Mass { get; set; }

        public double Noise { get; set; }

        public double Baseline { get; set; }
    }

    /// <summary>A mass and its intensity.</summary>
    public struct SpectrumPoint
    {
        public SpectrumPoint(double mass, double intensity)
        {
            Mass = mass;
            Intensity = intensity;
        }

        public double Mass { get; set; }

        public double Intensity { get; set; }
    }

    /// <summary>Summary values of a scan.</summary>
    [Serializable]
    public class ScanStatistics : IScanStatisticsAccess
    {
        public int ScanNumber { get; set; }
        public double StartTime { get; set; }
        public double LowMass { get; set; }
        public double HighMass { get; set; }
        public double BasePeakMass { get; set; }
        public double BasePeakIntensity { get; set; }
        public double TIC { get; set; }
        public bool IsCentroidScan { get; set; }
        public double ShortWavelength { get; set; }
        public double LongWavelength { get; set; }
        public string ScanType { get; set; }
        public int PacketCount { get; set; }
        public int SegmentNumber { get; set; }

        public ScanStatistics Clone() => (ScanStatistics)MemberwiseClone();
    }

    /// <summary>Profile data of a scan, in one or more mass segments.</summary>
    [Serializable]
    public class SegmentedScan : ISegmentedScanAccess
    {
        public SegmentedScan()
        {
            Positions = new double[0];
            Intensities = new double[0];
            Flags = new PeakOptions[0];
            SegmentLengths = new int[0];
            MassRanges = new Range[0];
        }

        public int ScanNumber { get; set; }
        public double[] Positions { get; set; }
        public double[] Intensities { get; set; }
        public PeakOptions[] Flags { get; set; }
        public int[] SegmentLengths { get; set; }
        public Range[] MassRanges { get; set; }
        public int SegmentCount => SegmentLengths?.Length ?? 0;

        ReadOnlyCollection<int> ISegmentedScanAccess.SegmentLengths => new ReadOnlyCollection<int>(SegmentLengths ?? new int[0]);

        ReadOnlyCollection<IRangeAccess> ISegmentedScanAccess.MassRanges =>
            new ReadOnlyCollection<IRangeAccess>((MassRanges ?? new Range[0]).Cast<IRangeAccess>().ToList());

        /// <summary>A single segment over the given points.</summary>
        public static SegmentedScan FromPoints(double[] positions, double[] intensities, double low, double high)
        {
            return new SegmentedScan
            {
                Positions = positions,
                Intensities = intensities,
                Flags = new PeakOptions[positions.Length],
                SegmentLengths = new[] { positions.Length },
                MassRanges = new[] { new Range(low, high) },
            };
        }
    }

    /// <summary>Centroid (label) data of a scan.</summary>
    [Serializable]
    public class CentroidStream : ICentroidStreamAccess
    {
        public CentroidStream()
        {
            Masses = new double[0];
            Intensities = new double[0];
            Noises = new double[0];
            Baselines = new double[0];
            Resolutions = new double[0];
            Charges = new double[0];
            Flags = new PeakOptions[0];
        }

        public int ScanNumber { get; set; }
        public double[] Masses { get; set; }
        public double[] Intensities { get; set; }
        public double[] Noises { get; set; }
        public double[] Baselines { get; set; }
        public double[] Resolutions { get; set; }
        public double[] Charges { get; set; }
        public PeakOptions[] Flags { get; set; }
        public int Length => Masses?.Length ?? 0;

        /// <summary>Intensity of the most intense centroid (0 when empty).</summary>
        public double BasePeakIntensity
        {
            get
            {
                int i = BasePeakIndex();
                return i < 0 ? 0 : Intensities[i];
            }
        }

        private int BasePeakIndex()
        {
            int best = -1;
            if (Intensities == null) return best;
            for (int i = 0; i < Intensities.Length; i++)
            {
                if (best < 0 || Intensities[i] > Intensities[best]) best = i;
            }
            return best;
        }
    }

    /// <summary>Result of an elemental composition search for one formula.</summary>
    public class ElementalCompositionResult
    {
        public ElementalCompositionResult() { }

        public ElementalCompositionResult(double combinedFit, double deltaMass, string formula, double mass, double massDeviation,
            double patternFit, double rdbEquivalents, double spectralDistance, double score, int matchedPeaks,
            int matchedWithNoPenalty, int measuredNonZeroIntensityPackets, int isotopeCount, string composition)
        {
            CombinedFit = combinedFit;
            DeltaMass = deltaMass;
            Formula = formula;
            Mass = mass;
            MassDeviation = massDeviation;
            PatternFit = patternFit;
            RdbEquivalents = rdbEquivalents;
            SpectralDistance = spectralDistance;
            Score = score;
            MatchedPeaks = matchedPeaks;
            MatchedWithNoPenalty = matchedWithNoPenalty;
            MeasuredNonZeroIntensityPackets = measuredNonZeroIntensityPackets;
            IsotopeCount = isotopeCount;
            Composition = composition;
        }

        public double CombinedFit { get; set; }
        public double DeltaMass { get; set; }
        public string Formula { get; set; }
        public string FormulaAsSimulated { get; set; }
        public string Composition { get; set; }
        public double Mass { get; set; }
        public double MassDeviation { get; set; }
        public double PatternFit { get; set; }
        public double RdbEquivalents { get; set; }
        public double SpectralDistance { get; set; }
        public double Score { get; set; }
        public double CombinedScore { get; set; }
        public int Rank { get; set; }
        public int MatchedPeaks { get; set; }
        public int MatchedWithNoPenalty { get; set; }
        public int MeasuredNonZeroIntensityPackets { get; set; }
        public int IsotopeCount { get; set; }
        public double MsCoverage { get; set; }
        public double MsMsCoverage { get; set; }
        public double PatternCoverage { get; set; }
        public double MsMsShiftMeasure { get; set; }
        public int MsMsMatchedPeaks { get; set; }
        public List<MsMsFragment> MsMsMatchedFragments { get; set; }

        /// <summary>Isotope packets compared for this formula.</summary>
        public List<IsotopeMatch> Isotopes { get; } = new List<IsotopeMatch>();

        public void AddIsotope(double intensityMeasured, double intensityTheory, double massMeasured, double massTheory,
            bool matched, PacketMatchMode matchMode, int originalPeakIndex)
        {
            Isotopes.Add(new IsotopeMatch
            {
                IntensityMeasured = intensityMeasured,
                IntensityTheory = intensityTheory,
                MassMeasured = massMeasured,
                MassTheory = massTheory,
                Matched = matched,
                MatchMode = matchMode,
                OriginalPeakIndex = originalPeakIndex,
            });
        }

        /// <summary>One theoretical isotope packet and the data it matched.</summary>
        public class IsotopeMatch
        {
            public double IntensityMeasured { get; set; }
            public double IntensityTheory { get; set; }
            public double MassMeasured { get; set; }
            public double MassTheory { get; set; }
            public bool Matched { get; set; }
            public PacketMatchMode MatchMode { get; set; }
            public int OriginalPeakIndex { get; set; }
        }
    }

    /// <summary>Limits of one element (isotope) in a composition search.</summary>
    public class ElementLimit
    {
        public bool InUse { get; set; } = true;
        public string Sign { get; set; }
        public int NominalMass { get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public bool UseRatio { get; set; }
    }

    /// <summary>Parameters of an elemental composition search.</summary>
    public class ElementalCompositionParameters
    {
        public short Charge { get; set; } = 1;
        public int KeepBest { get; set; } = 10;
        public double AmuValue { get; set; }
        public ToleranceMode MassToleranceMode { get; set; } = ToleranceMode.Ppm;
        public double MassToleranceValue { get; set; } = 5;
        public NitrogenRule NitrogenRule { get; set; } = NitrogenRule.InfoOnly;
        public double MinRdbLimit { get; set; } = -1;
        public double MaxRdbLimit { get; set; } = 100;
        public bool UseRepresentativeElements { get; set; } = true;
        public List<ElementLimit> ElementsSubset { get; set; }
        public bool DoElementalComposition { get; set; } = true;
        public bool UseSpectralFitting { get; set; }
        public bool UseMonoIsotopicMass { get; set; }
        public double MonoIsotopicMassPacketLowLimit { get; set; }
        public double MonoIsotopicMassPacketHighLimit { get; set; }
        public double MonoIsotopicSearchIntensityThreshold { get; set; }
        public double MonoIsotopicSearchMassThreshold { get; set; }
        public int Resolution { get; set; } = 60000;
        public int SamplesPerPeak { get; set; } = 8;
        public double ZeroFitExpectedError { get; set; } = 3;
        public double HundredFitExpectedError { get; set; } = 0.2;
        public bool AbsoluteIntensityError { get; set; }
        public bool WeightIntensityErrorByAbundance { get; set; }
        public bool WeightMassErrorByAbundance { get; set; }
        public bool AutomaticIntensityThreshold { get; set; } = true;
        public bool AutomaticDynamicRange { get; set; }
        public CentroidAlgorithm CentroidAlgorithm { get; set; } = CentroidAlgorithm.Merge;
        public double ExpectedIntensityError { get; set; } = 10;
        public double ExpectedMassError { get; set; } = 2;
        public double IntensityThresholdPercentTheory { get; set; } = 0.1;
        public MissingPacketPenaltyMode MissingPacketPenaltyMode { get; set; } = MissingPacketPenaltyMode.PenaltyDistance;
        public PatternNormalizationMode NormalizationMode { get; set; } = PatternNormalizationMode.AbundanceIgnoredIfZero;
        public bool DynamicA0Recalibration { get; set; }
        public double MsMsSignalToNoiseThreshold { get; set; } = 3;
        public ToleranceMode MsMsMassToleranceMode { get; set; } = ToleranceMode.Ppm;
        public double MsMsMassToleranceValue { get; set; } = 10;
        public IsotopeConsolidation SetIsotopeConsolidation { get; set; } = IsotopeConsolidation.Grouped;
        public double SpectralFitWeight { get; set; } = 1;
        public double MsCoverageWeight { get; set; }
        public double PatternCoverageWeight { get; set; }
        public double MsMsCoverageWeight { get; set; }
        public double MsMsShiftMeasureWeight { get; set; }
        public bool ReRankSpectralDistanceResults { get; set; }
        public int MsMsCharge { get; set; } = 1;
        public double MsMsSFitCutoff { get; set; }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> when a parameter is out of its range: charge 0,
        /// negative result count, non-positive mass tolerance (negative MS/MS tolerance), RDB limits in the wrong order, resolution
        /// or samples per peak not positive, element limits in the wrong order or negative.
        /// </summary>
        public void Validate()
        {
            if (Charge == 0) throw new ArgumentException("Charge must not be 0.", nameof(Charge));
            if (KeepBest < 0) throw new ArgumentException("KeepBest must not be negative.", nameof(KeepBest));
            if (!(MassToleranceValue > 0)) throw new ArgumentException("Mass tolerance must be positive.", nameof(MassToleranceValue));
            if (MsMsMassToleranceValue < 0) throw new ArgumentException("MS/MS mass tolerance must not be negative.", nameof(MsMsMassToleranceValue));
            if (MinRdbLimit > MaxRdbLimit) throw new ArgumentException("MinRdbLimit is above MaxRdbLimit.", nameof(MinRdbLimit));
            if (Resolution <= 0) throw new ArgumentException("Resolution must be positive.", nameof(Resolution));
            if (SamplesPerPeak <= 0) throw new ArgumentException("SamplesPerPeak must be positive.", nameof(SamplesPerPeak));
            if (ElementsSubset != null)
            {
                foreach (var item in ElementsSubset)
                {
                    if (string.IsNullOrEmpty(item.Sign)) throw new ArgumentException("An element has no symbol.", nameof(ElementsSubset));
                    if (item.Minimum < 0 || item.Maximum < item.Minimum)
                        throw new ArgumentException("Limits of " + item.Sign + " are out of order.", nameof(ElementsSubset));
                }
            }
        }
    }

    /// <summary>One expected peak of an isotope pattern, relative to the reference peak.</summary>
    public class MassPattern
    {
        public double MassOffset { get; set; }
        public double Intensity { get; set; }
        public Tolerance MassTolerance { get; set; }
        public double IntensityTolerance { get; set; }
        public double MinimumIntensity { get; set; }
        public bool IsRequired { get; set; } = true;
        public bool IsReference { get; set; }
    }

    /// <summary>Settings of an isotope pattern trace.</summary>
    public class IsotopePatternTraceSettings
    {
        public Tolerance MassTolerance { get; set; } = new MassTolerance(10, ToleranceMode.Ppm);
        public double IntensityTolerance { get; set; } = 0.2;
        public double MinimumIntensity { get; set; }
        public List<MassPattern> MassPatternFilter { get; set; } = new List<MassPattern>();
    }

    /// <summary>Settings of one chromatogram trace.</summary>
    public class ChromatogramTraceSettings : IChromatogramSettings
    {
        public TraceType Trace { get; set; } = TraceType.TIC;
        public string Filter { get; set; }
        public Range[] MassRanges { get; set; }
        public double DelayInMin { get; set; }
    }

    /// <summary>Channel information of the selected device.</summary>
    public class InstrumentData
    {
        public string Name { get; set; }
        public string[] ChannelLabels { get; set; } = new string[0];
    }

    /// <summary>One row of a sequence.</summary>
    public class SampleInformation
    {
        public string Comment { get; set; } = string.Empty;
        public string SampleId { get; set; } = string.Empty;
        public string SampleName { get; set; } = string.Empty;
        public string Vial { get; set; } = string.Empty;
        public double InjectionVolume { get; set; }
        public string Barcode { get; set; } = string.Empty;
        public BarcodeStatusType BarcodeStatus { get; set; }
        public string CalibrationLevel { get; set; } = string.Empty;
        public double DilutionFactor { get; set; } = 1.0;
        public string InstrumentMethodFile { get; set; } = string.Empty;
        public string RawFileName { get; set; } = string.Empty;
        public string CalibrationFile { get; set; } = string.Empty;
        public double IstdAmount { get; set; }
        public int RowNumber { get; set; }
        public string Path { get; set; } = string.Empty;
        public string ProcessingMethodFile { get; set; } = string.Empty;
        public SampleType SampleType { get; set; }
        public double SampleVolume { get; set; }
        public double SampleWeight { get; set; }
        public string[] UserText { get; set; } = Enumerable.Repeat(string.Empty, 20).ToArray();
    }
}
