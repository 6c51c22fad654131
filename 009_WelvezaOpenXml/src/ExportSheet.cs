using System.Collections.Generic;

namespace Welveza.OpenXml
{
    /// <summary>
    /// Sheet data.
    /// </summary>
    /// <param name="SheetName">Sheet name (must conform rules).</param>
    /// <param name="Headers">List of headers for all rows.</param>
    /// <param name="DataRows">Data to export organized by rows, then columns, consistent with header row count and column ordering.</param>
    public record ExportSheet(string SheetName, IList<ExportColumn> Headers, IList<IList<object>> DataRows);
}
