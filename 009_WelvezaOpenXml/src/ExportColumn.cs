namespace Welveza.OpenXml
{
    /// <summary>
    /// Column of an exported sheet.
    /// </summary>
    /// <param name="Header">Header text written in the first row.</param>
    /// <param name="DataFormat">Excel number format code for the column's numbers (null or empty for none).</param>
    /// <param name="Width">Column width in characters (0 or less for the default width).</param>
    public record ExportColumn(string Header, string DataFormat = null, double Width = 0);
}
