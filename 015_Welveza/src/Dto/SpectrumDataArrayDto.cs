/*
 * Persists one binary data array of a spectrum as a SQLite row keyed to the spectrum by
 * SpectrumId; Wrap copies the byte array reference and its type, compression and length fields
 * unchanged, so Data keeps the source's encoding.
 */
using Welveza.MassSpectrometry;

using SQLite;

namespace Welveza.Dto;

[Table("SpectrumDataArray")]
internal class SpectrumDataArrayDto : IBinarySpectrumDataArray
{
    public static SpectrumDataArrayDto Wrap(int spectrumId, IBinarySpectrumDataArray array) =>
        new()
        {
            SpectrumId = spectrumId,
            Data = array.Data,
            BinaryDataType = array.BinaryDataType,
            DataArrayType = array.DataArrayType,
            CompressionType = array.CompressionType,
            ArrayLength = array.ArrayLength,
        };

    // Properties.
    public int SpectrumId { get; set; }

    public byte[] Data { get; set; }
    public BinaryDataType BinaryDataType { get; set; }
    public DataArrayType DataArrayType { get; set; }

    /// <summary>
    /// The CompressionType property is stored under the column name Compression.
    /// </summary>
    [Column("Compression")]
    public BinaryDataCompressionType CompressionType { get; set; }

    public int ArrayLength { get; set; }
}
