/*
 * A spectrum stored as encoded binary data arrays, tagged with its peak data type.
 */
namespace Welveza.MassSpectrometry
{
    public interface IBinarySpectrum
    {
        PeakDataType PeakDataType { get; }
        ICollection<IBinarySpectrumDataArray> DataArrays { get; }
    }
}
