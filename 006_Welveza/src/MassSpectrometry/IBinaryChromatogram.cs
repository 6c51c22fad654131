/*
 * A chromatogram trace stored as a collection of encoded binary data arrays.
 */
namespace Welveza.MassSpectrometry
{
    public interface IBinaryChromatogram
    {
        ChromatogramTraceType TraceType { get; }
        ICollection<IBinarySpectrumDataArray> DataArrays { get; }
    }
}
