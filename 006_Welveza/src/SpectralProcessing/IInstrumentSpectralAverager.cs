/*
 * Averages the scans within an integer scan range that pass a filter into one centroid or profile
 * spectrum, with cancellation and optional progress reported as a double.
 */
namespace Welveza.SpectralProcessing;

public interface IInstrumentSpectralAverager
{
    Task<MassSpectrometry.ICentroidSpectrum> AverageCentroid(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default, IProgress<double>? progress = null);
    Task<MassSpectrometry.IProfileSpectrum> AverageProfile(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default, IProgress<double>? progress = null);
}
