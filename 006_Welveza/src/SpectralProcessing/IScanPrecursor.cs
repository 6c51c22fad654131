/*
 * Adds charge, isolation window offsets and monoisotopic m/z to the precursor filter fields.
 */
namespace Welveza.SpectralProcessing;

public interface IScanPrecursor : IScanFilterPrecursor
{
    int Charge { get; }
    double IsolationWindowLowerOffset { get; }
    double IsolationWindowUpperOffset { get; }
    double MonoisotopicMz { get; }
}
