/*
 * Holds the file count, summed peak count and m/z bounds from validation.
 */
namespace Welveza.I2MS.Transients;

public record TransientValidationResult(
    int ScanCount,
    long TotalPeakCount,
    double MinimumMz,
    double MaximumMz
    );
