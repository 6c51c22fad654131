/*
 * Groups scan headers under one spectrum id, level, fragmentation method and detection type.
 */
namespace Welveza.SpectralProcessing;

public interface ISpectrumSummary
{
    int Id { get; }
    int Level { get; }
    string FragmentationMethodId { get; }
    DetectionType DetectionType { get; }
    ICollection<IScanInfo> ScanHeaders { get; }
}
