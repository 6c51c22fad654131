// Stands in for the vendor data library: read-only data interfaces.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.FilterEnums;

namespace BrimerelFisher.CommonCore.Data.Interfaces
{
    /// <summary>A closed range of values.</summary>
    public interface IRangeAccess
    {
        double Low { get; }
        double High { get; }
    }

    /// <summary>Centroid (label) data of a scan.</summary>
    public interface ICentroidStreamAccess
    {
        int Length { get; }
        double[] Masses { get; }
        double[] Intensities { get; }
        double[] Noises { get; }
        double[] Baselines { get; }
        double[] Resolutions { get; }
        double[] Charges { get; }
        PeakOptions[] Flags { get; }
    }

    /// <summary>Annotation of a centroid found by charge state deconvolution.</summary>
    public interface IApdPeakAnnotation
    {
        int? ChargeEnvelopeIndex { get; }
        bool IsClusterTop { get; }
        bool IsIsotopicallyResolved { get; }
        bool IsMonoisotopic { get; }
    }

    /// <summary>A charge envelope of centroids.</summary>
    public interface IChargeEnvelope
    {
        double AverageMass { get; }
        double MonoisotopicMass { get; }
    }

    /// <summary>Centroids with deconvolution annotations.</summary>
    public interface IExtendedCentroids : ICentroidStreamAccess
    {
        IApdPeakAnnotation[] Annotations { get; }
        IChargeEnvelope[] ChargeEnvelopes { get; }
    }

    /// <summary>Profile (segmented) data of a scan.</summary>
    public interface ISegmentedScanAccess
    {
        int SegmentCount { get; }
        ReadOnlyCollection<int> SegmentLengths { get; }
        ReadOnlyCollection<IRangeAccess> MassRanges { get; }
        double[] Positions { get; }
        double[] Intensities { get; }
        PeakOptions[] Flags { get; }
    }

    /// <summary>Summary values of a scan.</summary>
    public interface IScanStatisticsAccess
    {
        int ScanNumber { get; }
        double StartTime { get; }
        double LowMass { get; }
        double HighMass { get; }
        double BasePeakMass { get; }
        double BasePeakIntensity { get; }
        bool IsCentroidScan { get; }
        double ShortWavelength { get; }
        double LongWavelength { get; }
    }

    /// <summary>A scan: profile data, centroids and statistics.</summary>
    public interface IScanAccess
    {
        string ScanType { get; }
        bool HasCentroidStream { get; }
        ICentroidStreamAccess CentroidStreamAccess { get; }
        ISegmentedScanAccess SegmentedScanAccess { get; }
        IScanStatisticsAccess ScanStatisticsAccess { get; }
        double[] PreferredMasses { get; }
        double[] PreferredIntensities { get; }
        double[] PreferredNoises { get; }
    }

    /// <summary>One chromatogram trace as times, intensities, scans and base peak masses.</summary>
    public interface IChromatogramSignalAccess
    {
        IList<double> Times { get; }
        IList<double> Intensities { get; }
        IList<int> Scans { get; }
        IList<double> BasePeakMasses { get; }
    }

    /// <summary>Several chromatogram traces, one array per trace.</summary>
    public interface IChromatogramData
    {
        double[][] PositionsArray { get; }
        int[][] ScanNumbersArray { get; }
        double[][] IntensitiesArray { get; }
    }

    /// <summary>Settings of one chromatogram trace.</summary>
    public interface IChromatogramSettings
    {
        TraceType Trace { get; }
        string Filter { get; }
        Range[] MassRanges { get; }
        double DelayInMin { get; }
    }

    /// <summary>One point of a calibration curve.</summary>
    public interface ICalibrationCurvePointAccess
    {
        double Amount { get; }
        double Response { get; }
        string Key { get; }
        string PeakKey { get; }
    }

    /// <summary>A calibration curve with its points.</summary>
    public interface ICalibrationCurveDataAccess
    {
        string Equation { get; }
        double RSquared { get; }
        bool IsInternalStandard { get; }
        ReadOnlyCollection<ICalibrationCurvePointAccess> FittedLinePoints { get; }
        ReadOnlyCollection<ICalibrationCurvePointAccess> IncludedPoints { get; }
        ReadOnlyCollection<ICalibrationCurvePointAccess> ExcludedPoints { get; }
        ReadOnlyCollection<ICalibrationCurvePointAccess> ExternalIncludedPoints { get; }
        ReadOnlyCollection<ICalibrationCurvePointAccess> ExternalExcludedPoints { get; }
    }

    /// <summary>Signal to noise results of a peak.</summary>
    public interface ISignalToNoiseResultsAccess
    {
        NoiseClassification NoiseClassification { get; }
        double SignalToNoiseRatio { get; }
        double PeakWidthHalfHeight { get; }
    }

    /// <summary>System suitability checks of a peak.</summary>
    public interface ISystemSuitabilityResultsAccess
    {
        ResultStatus BaselineClippedStatus { get; }
        ResultStatus ColumnOverloadStatus { get; }
        ResultStatus ConcaveStatus { get; }
        ResultStatus NoiseStatus { get; }
        ResultStatus PeakWidthStatus { get; }
        ResultStatus ResolutionCheckStatus { get; }
        ResultStatus SaturatedStatus { get; }
        ResultStatus SymmetryCheckStatus { get; }
        ResultStatus TailingStatus { get; }
    }

    /// <summary>Labels and values of a log entry (trailer extra, status log or tune data).</summary>
    public interface ILogEntryAccess
    {
        int Length { get; }
        string[] Labels { get; }
        string[] Values { get; }
    }

    /// <summary>A block of extra data of a scan: a header word and its bytes.</summary>
    public interface IDataSegment
    {
        int Header { get; }
        byte[] Bytes { get; }
    }

    /// <summary>The extra data segments of a scan.</summary>
    public interface IExtendedScanData
    {
        IList<IDataSegment> DataSegments { get; }
    }

    /// <summary>One reaction (precursor and activation) of a scan filter.</summary>
    public interface IReaction
    {
        double PrecursorMass { get; }
        double IsolationWidth { get; }
        double CollisionEnergy { get; }
        ActivationType ActivationType { get; }
    }

    /// <summary>A parsed scan filter.</summary>
    public interface IScanFilter
    {
        MassAnalyzerType MassAnalyzer { get; }
        PolarityType Polarity { get; }
        ScanDataType ScanData { get; }
        IonizationModeType IonizationMode { get; }
        ScanModeType ScanMode { get; }
        MSOrderType MSOrder { get; }
        int MassCount { get; }
        IReaction GetReaction(int index);
        int MassRangeCount { get; }
        IRangeAccess GetMassRange(int index);
        int SourceFragmentationInfoCount { get; }
        double GetSourceFragmentationInfo(int index);
    }

    /// <summary>A scan event: a filter with the mass calibration of the scan.</summary>
    public interface IScanEvent : IScanFilter
    {
        int MassCalibratorCount { get; }
        double GetMassCalibrator(int index);
    }

    /// <summary>First and last scan of the selected device.</summary>
    public interface IRunHeader
    {
        int FirstSpectrum { get; }
        int LastSpectrum { get; }
    }

    /// <summary>Centroids and noise of a scan.</summary>
    public interface IAdvancedPacketData
    {
        CentroidStream CentroidData { get; }
        NoiseAndBaseline[] NoiseData { get; }
    }

    /// <summary>A raw data file: scans, filters, logs and chromatograms.</summary>
    public interface IRawDataPlus : IDisposable
    {
        string FileName { get; }
        bool IsOpen { get; }
        bool HasMsData { get; }
        bool InAcquisition { get; }
        DateTime CreationDate { get; }
        IRunHeader RunHeaderEx { get; }
        SampleInformation SampleInformation { get; }
        int InstrumentCount { get; }
        bool HasInstrumentMethod { get; }
        void SelectMsData();
        void SelectInstrument(Device device, int instrumentIndex);
        int GetInstrumentCountOfType(Device device);
        InstrumentData GetInstrumentData();
        bool RefreshViewOfFile();
        double RetentionTimeFromScanNumber(int scanNumber);
        int ScanNumberFromRetentionTime(double retentionTime);
        IScanFilter GetFilterForScanNumber(int scanNumber);
        IScanEvent GetScanEventForScanNumber(int scanNumber);
        ScanStatistics GetScanStatsForScanNumber(int scanNumber);
        SegmentedScan GetSegmentedScanFromScanNumber(int scanNumber, ScanStatistics stats);
        CentroidStream GetCentroidStream(int scanNumber, bool includeReferenceAndExceptionPeaks);
        IAdvancedPacketData GetAdvancedPacketData(int scanNumber);
        ILogEntryAccess GetTrailerExtraInformation(int scanNumber);
        ILogEntryAccess GetStatusLogForRetentionTime(double retentionTime);
        ILogEntryAccess GetTuneData(int tuneDataIndex);
        IChromatogramData GetChromatogramData(IChromatogramSettings[] settings, int startScan, int endScan);
        IChromatogramData GetChromatogramData(IChromatogramSettings[] settings, int startScan, int endScan, MassOptions toleranceOptions);
        string GetInstrumentMethod(int index);
        bool ExportInstrumentMethod(string methodFilePath, bool forceOverwrite);
        string FormatIonizationMode(IonizationModeType ionizationMode);
    }

    /// <summary>A raw data file with extended (per scan extra) data.</summary>
    public interface IRawDataExtended : IRawDataPlus
    {
        IExtendedScanData GetExtendedScanData(int scanNumber);
        byte[] GetAdditionalScanData(int scanNumber);
    }

    /// <summary>Shares one open raw file among threads.</summary>
    public interface IRawFileThreadManager : IDisposable
    {
        IRawDataExtended CreateThreadAccessor();
    }

    /// <summary>Averages scans of a raw file.</summary>
    public interface IScanAveragePlus
    {
        Scan AverageScans(List<int> scans, MassOptions options, bool alwaysMergeSegments);
    }

    /// <summary>A sequence file open for writing.</summary>
    public interface ISequenceFileWriter : IDisposable
    {
        List<SampleInformation> Samples { get; }
        bool Save();
    }
}
