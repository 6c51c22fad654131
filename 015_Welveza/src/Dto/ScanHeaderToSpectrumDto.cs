/*
 * Link row between a scan header and a spectrum by their ids. Each id is indexed, so lookups work
 * from either side.
 */
namespace Welveza.Dto;

[Table("ScanHeaderToSpectrum")]
class ScanHeaderToSpectrumDto
{
    public static ScanHeaderToSpectrumDto Wrap(int scanHeaderId, int spectrumId) => new()
    {
        ScanHeaderId = scanHeaderId,
        SpectrumId = spectrumId
    };
    [Indexed]
    public int ScanHeaderId { get; set; }
    [Indexed]
    public int SpectrumId { get; set; }
}
