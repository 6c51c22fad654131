/*
 * Holds a spectrum's level, fragmentation method and detection type as a SQLite row; PeakDataType
 * may be stored null.
 */
using SQLite;

namespace Welveza.Dto;

[Table("Spectrum")]
internal class SpectrumDto
{
    // Properties.
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public int Level { get; set; }
    public string FragmentationMethodId { get; set; }
    public DetectionType DetectionType { get; set; }
    public PeakDataType? PeakDataType { get; set; }
}
