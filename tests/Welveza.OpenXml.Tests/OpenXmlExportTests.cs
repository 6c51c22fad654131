/*
 * Writes .xlsx files to fresh temp paths and opens them with the Open XML SDK to check sheet
 * order, cell types, styles, column widths and how special values are stored. A helper finds a
 * sheet by name and maps its cells by reference, so assertions can read cells like "B2" directly.
 * The first test uses the multi-sheet overload with per-column number formats and widths; the
 * second uses the headers-and-rows overload, whose sheet is named Sheet1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace Welveza.OpenXml.Tests
{
    public class OpenXmlExportTests
    {
        /// <summary>
        /// Follows the sheet's relationship id to its WorksheetPart. Cells that were never written
        /// are absent from the dictionary, and ToDictionary throws on a repeated reference.
        /// </summary>
        private static Dictionary<string, Cell> ReadCells(SpreadsheetDocument document, string sheetName, out WorksheetPart part)
        {
            Sheet sheet = document.WorkbookPart!.Workbook.Sheets!.Elements<Sheet>().Single(x => x.Name == sheetName);
            part = (WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id!);
            return part.Worksheet.Descendants<Cell>().ToDictionary(x => x.CellReference!.Value!);
        }

        [Fact]
        public void TwoSheetWorkbookReadsBackWithTypesFormatsAndWidths()
        {
            // The Mass column has number format "0.000" and width 20. Its second row holds the int
            // 7.
            var masses = new ExportSheet(
                "Masses",
                [new ExportColumn("Name"), new ExportColumn("Mass", "0.000", 20)],
                [new object[] { "b2", 1234.5678 }, new object[] { "y3", 7 }]);
            var counts = new ExportSheet("Counts", [new ExportColumn("Count")], [new object[] { 42 }]);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            new OpenXmlExport().CreatePackage(path, [masses, counts]);

            // Opened read-only (false) so the checks cannot change the file.
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(path, false))
            {
                Sheet[] sheets = document.WorkbookPart!.Workbook.Sheets!.Elements<Sheet>().ToArray();
                Assert.Equal(["Masses", "Counts"], sheets.Select(x => x.Name!.Value));
                // Sheet ids run from 1 in the order the sheets were passed.
                Assert.Equal([1U, 2U], sheets.Select(x => x.SheetId!.Value));

                var cells = ReadCells(document, "Masses", out WorksheetPart part);
                // Row 1 holds the headers as strings, and data starts at row 2.
                Assert.Equal(CellValues.String, cells["A1"].DataType!.Value);
                Assert.Equal("Mass", cells["B1"].CellValue!.Text);
                Assert.Equal(CellValues.String, cells["A2"].DataType!.Value);
                Assert.Equal("b2", cells["A2"].CellValue!.Text);
                Assert.Equal(CellValues.Number, cells["B2"].DataType!.Value);
                // The number is written with a dot, so it is parsed with the invariant culture.
                Assert.Equal(1234.5678, double.Parse(cells["B2"].CellValue!.Text, System.Globalization.CultureInfo.InvariantCulture));
                // The int is written as "7", with no decimal part.
                Assert.Equal("7", cells["B3"].CellValue!.Text);

                // Column B (index 1) takes cell format 1 + 2, whose number format is the custom id 1 + 6.
                Stylesheet styles = document.WorkbookPart.WorkbookStylesPart!.Stylesheet;
                CellFormat format = styles.CellFormats!.Elements<CellFormat>().ElementAt((int)cells["B2"].StyleIndex!.Value);
                Assert.Equal(7U, format.NumberFormatId!.Value);
                Assert.Equal("0.000", styles.NumberingFormats!.Elements<NumberingFormat>().Single(x => x.NumberFormatId!.Value == 7U).FormatCode!.Value);
                // The header format uses the bold font.
                CellFormat header = styles.CellFormats.Elements<CellFormat>().ElementAt((int)cells["A1"].StyleIndex!.Value);
                Assert.NotNull(styles.Fonts!.Elements<Font>().ElementAt((int)header.FontId!.Value).Bold);

                // The Name column gets width 12 because no width was given for it; Mass keeps its
                // 20.
                Assert.Equal([12D, 20D], part.Worksheet.Descendants<Column>().Select(x => x.Width!.Value));

                var countCells = ReadCells(document, "Counts", out _);
                Assert.Equal(CellValues.Number, countCells["A2"].DataType!.Value);
                Assert.Equal("42", countCells["A2"].CellValue!.Text);
            }

            File.Delete(path);
        }

        [Fact]
        public void SpecialValuesFormulasNullsAndWideColumnsAreWrittenByTheirRules()
        {
            // Twenty-eight headers take the columns past Z into two-letter names.
            var headers = Enumerable.Range(0, 28).Select(x => new ExportColumn("H" + x)).ToList();
            // The row is shorter than the headers; only its six values are written.
            var row = new object[] { double.NaN, double.PositiveInfinity, double.NegativeInfinity, "=A2*2", null, "after null" };
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            new OpenXmlExport().CreatePackage(path, headers, new List<IList<object>> { row });

            using (SpreadsheetDocument document = SpreadsheetDocument.Open(path, false))
            {
                var cells = ReadCells(document, "Sheet1", out WorksheetPart part);
                Assert.Equal(CellValues.Error, cells["A2"].DataType!.Value);
                // NaN becomes an error cell holding #NUM!.
                Assert.Equal("#NUM!", cells["A2"].CellValue!.Text);
                // Positive and negative infinity are written as the largest finite value with that
                // sign.
                Assert.Equal("9.99999999999999E+307", cells["B2"].CellValue!.Text);
                Assert.Equal("-9.99999999999999E+307", cells["C2"].CellValue!.Text);
                // A string starting with "=" becomes a formula without the "=", stored as a number
                // cell with cached value 0.
                Assert.Equal("A2*2", cells["D2"].CellFormula!.Text);
                Assert.Equal(CellValues.Number, cells["D2"].DataType!.Value);
                Assert.Equal("0", cells["D2"].CellValue!.Text);
                // A null value writes no cell, and the next value still lands in its own column F.
                Assert.False(cells.ContainsKey("E2"));
                Assert.Equal("after null", cells["F2"].CellValue!.Text);
                // Zero-based column 27 is "AB"; the dimension spans the 28 headers and one data row.
                Assert.Equal("H27", cells["AB1"].CellValue!.Text);
                Assert.Equal("A1:AB2", part.Worksheet.GetFirstChild<SheetDimension>()!.Reference!.Value);
            }

            File.Delete(path);
        }
    }
}
