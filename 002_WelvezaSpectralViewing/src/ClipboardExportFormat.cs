/*
 * Names the two image formats, PNG and SVG, for clipboard export.
 */
namespace Welveza.SpectralViewing
{
    public enum ClipboardExportFormat
    {
        Png,
        Svg,
    }
}
