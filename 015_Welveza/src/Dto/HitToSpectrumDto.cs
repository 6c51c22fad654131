/*
 * Links a hit to a spectrum with one row per pair, so a hit can map to several spectra.
 */
using SQLite;

namespace Welveza.Dto;

[SQLite.Table("HitToSpectrum")]
internal class HitToSpectrumDto
{
    public static HitToSpectrumDto Wrap(int hitId, int spectrumId)
    {
        return new HitToSpectrumDto
        {
            HitId = hitId,
            SpectrumId = spectrumId
        };
    }

    [SQLite.Indexed]
    public int HitId { get; set; }


    public int SpectrumId { get; set; }
}
