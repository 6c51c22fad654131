/*
 * Describes one scan's header, including its number, MS level, data types, m/z bounds, retention
 * time, precursors and ionization.
 */
namespace Welveza.SpectralProcessing;

public interface IScanInfo
{
    DetectionType DetectionType { get; }
    PeakDataType PeakDataType { get; }
    double? EndMz { get; }
    int Level { get; }
    ICollection<IScanPrecursor> Precursors { get; }
    double Resolution { get; }
    double? RetentionTime { get; }
    int ScanNumber { get; }
    ScanMode ScanMode { get; }
    double? StartMz { get; }
    /// <summary>
    /// The only settable member, so callers can replace a scan's m/z ranges.
    /// </summary>
    ICollection<Range> MzRanges { get; set; }
    double CompensationVoltage { get; }
    double? SourceFragmentationEnergy { get; }
    bool IsNegativeMode { get; }
    string IonizationMode { get; }
}
