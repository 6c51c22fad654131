using Welveza.MassSpectrometry;

namespace Welveza.SpectralProcessing
{
    /// <summary>
    /// Defines which chromatograms to extract.
    /// </summary>
    public interface IChromatogramParameters
    {
        /// <summary>
        /// Gets the M/z ranges to extract chromatograms.
        /// </summary>
        Range<double>[] MzRanges { get; }

        /// <summary>
        /// Gets how the scan intensities are being extracted into the xic.
        /// </summary>
        ChromatogramTraceType TraceType { get; }

        /// <summary>
        /// Gets the scan filter used to extract a subset of scans from the data file.
        /// </summary>
        IScanFilterRules? ScanFilter { get; }
    }
}
