namespace Welveza.SpectralProcessing;

/// <summary>
/// Null properties match any scan; comparison and equality work against both scans and other
/// filters, so filters can be sorted and grouped.
/// </summary>
public interface IScanFilterRules : IComparable<IScanInfo>, IEquatable<IScanInfo>, IComparable<IScanFilterRules>, IEquatable<IScanFilterRules>, IComparable
{
    DetectionType? DetectionType { get; }
    Range? MzRange { get; }
    int Level { get; }
    /// <summary>
    /// Each precursor entry describes one fragmentation step for the scan level.
    /// </summary>
    IList<IScanFilterPrecursor> Precursors { get; }
    ScanMode? ScanMode { get; }
    PeakDataType? PeakDataType { get; }
    double? CompensationVoltage { get; }
    double? SourceFragmentationEnergy { get; }
    bool? IsNegativeMode { get; }
    string? IonizationMode { get; }
    
    /// <summary>
    /// Determines if the specified scan passes this filter.
    /// </summary>
    bool PassesFilter(IScanInfo scanInfo);
    
    /// <summary>
    /// Filters a collection of scans, returning only those that pass.
    /// </summary>
    ICollection<IScanInfo> FilterScans(ICollection<IScanInfo> scans);
}
