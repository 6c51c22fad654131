/*
 * Writes rows of objects to an .xlsx spreadsheet file through the Open XML SDK. The first
 * CreatePackage overload streams a single unstyled sheet with OpenXmlWriter. The other two build
 * the document in memory: a workbook with an empty sheet list, then a stylesheet whose per-column
 * number formats come from the headers, then one worksheet part per sheet, and finally the package
 * properties. Style slots are shared by position: cell format 0 is the default, 1 is the bold
 * header, and i + 2 is data column i, whose custom number format id is i + 6. Worksheet generation
 * appends its Sheet entry to the workbook's sheet list, so the workbook skeleton must exist before
 * any worksheet is added.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office2010.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Color = DocumentFormat.OpenXml.Spreadsheet.Color;
using DifferentialFormats = DocumentFormat.OpenXml.Spreadsheet.DifferentialFormats;
using WorkbookProperties = DocumentFormat.OpenXml.Spreadsheet.WorkbookProperties;
using Welveza.OpenXml;
using Welveza.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Welveza.OpenXml;

/// <summary>
/// Holds no state, so one instance can write any number of files. Each call creates or overwrites
/// the file at the given path.
/// </summary>
public class OpenXmlExport
{
    /// <summary>
    /// Creates the package.
    /// </summary>
    /// <param name="filePath">The filePath you want to create.</param>
    /// <param name="headers">The headers row.</param>
    /// <param name="data">The Excel data you want to write.</param>
    public void CreatePackage(string filePath, IList<ExportColumn> headers, IEnumerable<IList<object>> data)
    {
        // see examples: http://msdn.microsoft.com/en-us/library/bb521492.aspx

        using var document = SpreadsheetDocument.Create(
            filePath,
            SpreadsheetDocumentType.Workbook);

        // The worksheet part is added before any content is written, because the workbook's Sheet
        // entry needs its relationship id further down.
        WorkbookPart workbookPart = document.AddWorkbookPart();
        WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();

        // Use OpenXMLWriter to increase performance & minimize resource usage
        using (var oxmlWriter = OpenXmlWriter.Create(worksheetPart))
        {
            Worksheet worksheet = new Worksheet();
            // Every WriteStartElement must be closed by a matching WriteEndElement in reverse
            // order, or the streamed XML is malformed.
            oxmlWriter.WriteStartElement(worksheet);

            SheetData sheetData = new SheetData();
            oxmlWriter.WriteStartElement(sheetData);

            // Only rows get an explicit "r" index. Cells carry no reference, so readers place them
            // left to right in the order written.
            oxmlWriter.WriteStartElement(new Row(), new[]
            {
                new OpenXmlAttribute("r", null, "1"),
            });

            foreach (var header in headers)
            {
                // Headers are written as "str" cells holding their text inline, so no shared
                // string table is needed.
                oxmlWriter.WriteStartElement(new Cell(), new []
                {
                    new OpenXmlAttribute("t", null, "str"),
                });
                oxmlWriter.WriteElement(new CellValue(header.Header));

                oxmlWriter.WriteEndElement();
            }
            oxmlWriter.WriteEndElement();

            // Data starts at row 2 because the header uses row 1. The post-increment writes 2 for
            // the first data row, then 3, and so on.
            int rowIndex = 2;
            foreach (var row in data)
            {
                oxmlWriter.WriteStartElement(new Row(), new[]
                {
                    new OpenXmlAttribute("r", null, rowIndex++.ToString(CultureInfo.InvariantCulture)),
                });

                foreach (var cell in row)
                {
                    // Null entries produce an empty cell, so the following values keep their columns.
                    if (cell == null)
                    {
                        // A bare Cell has no value and no type.
                        oxmlWriter.WriteElement(new Cell());
                        continue;
                    }

                    // A ToString override may return null, so the result is coalesced to an empty
                    // string before parsing.
                    var text = cell.ToString() ?? string.Empty;

                    // Text that parses as a finite double is written as a number in invariant form.
                    // Anything else is written as an inline formula-string cell ("str").
                    if (double.TryParse(text, out double number) && double.IsFinite(number))
                    {
                        // TryParse reads the text with the current culture, but the value is
                        // written with the invariant culture. Under a German culture "1,5" is
                        // stored as "1.5". "NaN" and "Infinity" parse but fail IsFinite, so they
                        // become text cells.
                        oxmlWriter.WriteStartElement(new Cell { DataType = CellValues.Number });
                        text = number.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        oxmlWriter.WriteStartElement(new Cell(), new[]
                        {
                            new OpenXmlAttribute("t", null, "str"),
                        });
                    }

                    oxmlWriter.WriteElement(new CellValue(text));
                    oxmlWriter.WriteEndElement();
                }

                // End Row
                oxmlWriter.WriteEndElement();
            }

            // End SheetData
            oxmlWriter.WriteEndElement();

            // End Worksheet
            oxmlWriter.WriteEndElement();
            // Close flushes the worksheet part before a second writer opens the workbook part.
            oxmlWriter.Close();
        }

        // The workbook is written after the worksheet so it can reference the finished part. This
        // overload writes no stylesheet, so every cell uses the default formatting.
        using (OpenXmlWriter writer = OpenXmlWriter.Create(workbookPart))
        {
            writer.WriteStartElement(new Workbook());
            writer.WriteStartElement(new Sheets());

            // Links the single sheet to the worksheet part through its relationship id. The name
            // and id are fixed.
            writer.WriteElement(new Sheet
            {
                Name = "Sheet1",
                SheetId = 1,
                Id = workbookPart.GetIdOfPart(worksheetPart),
            });

            // Closes Sheets and then Workbook, in reverse order of opening.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Close();
        }
    }

    /// <summary>
    /// Creates the package.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <param name="headers">The export headers.</param>
    /// <param name="data">The data rows.</param>
    public void CreatePackage(string filePath, IList<ExportColumn> headers, IList<IList<object>> data)
    {
        using SpreadsheetDocument document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook);
        WorkbookPart workbookPart = document.AddWorkbookPart();
        // Must run first: it creates the empty Sheets list that GenerateWorksheetPart1Content
        // appends to. Without it the null-conditional append would leave the sheet unlisted.
        GenerateWorkbookPart1Content(workbookPart);

        var workbookStylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
        // Builds the number formats from these same headers, so data cell style i + 2 in the
        // worksheet matches column i here.
        GenerateWorkbookStylesPart1Content(workbookStylesPart, headers);

        GenerateWorksheetPart1Content(workbookPart, headers, data, "Sheet1");

        // Creation and modification times are both set to the same UTC moment, with a fixed author
        // name.
        SetPackageProperties(document, "User", DateTime.UtcNow);
    }

    /// <summary>
    /// Creates the package. With worksheet per sheet.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <param name="sheets">The list of sheets.</param>
    public void CreatePackage(string filePath, IEnumerable<ExportSheet> sheets)
    {
        using SpreadsheetDocument document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook);
        WorkbookPart workbookPart = document.AddWorkbookPart();
        GenerateWorkbookPart1Content(workbookPart);

        var workbookStylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
        // One stylesheet serves every sheet. It is built from the headers of the sheet that
        // MathUtility.FirstWithMax picks by header count, so formats are shared by column position
        // across all sheets.
        GenerateWorkbookStylesPart1Content(workbookStylesPart, MathUtility.FirstWithMax(sheets, x => x.Headers.Count).Headers);

        foreach (var sheet in sheets)
        {
            // Each call adds a new worksheet part and a Sheet entry. Sheet ids follow the last
            // listed sheet: 1, 2, 3 and so on.
            GenerateWorksheetPart1Content(workbookPart, sheet.Headers, sheet.DataRows, sheet.SheetName);
        }

        SetPackageProperties(document, "User", DateTime.UtcNow);
    }

    /// <summary>
    /// Builds the workbook root with fixed version, view and calculation settings, and an empty
    /// Sheets element that the worksheet generation fills later.
    /// </summary>
    private void GenerateWorkbookPart1Content(WorkbookPart workbookPart1)
    {
        Workbook workbook = new Workbook();
        workbook.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
        FileVersion fileVersion = new FileVersion
        {
            ApplicationName = "xl",
            LastEdited = "5",
            LowestEdited = "4",
            BuildVersion = "9302",
        };
        WorkbookProperties workbookProperties = new WorkbookProperties { DefaultThemeVersion = 124226U };

        BookViews bookViews = new BookViews();
        WorkbookView workbookView = new WorkbookView
        {
            XWindow = 120,
            YWindow = 45,
            WindowWidth = 15180U,
            WindowHeight = 8580U,
        };

        bookViews.Append(workbookView);
        Sheets sheets = new Sheets();
        CalculationProperties calculationProperties = new CalculationProperties { CalculationId = 125725U };

        // The append order follows the schema sequence for workbook children. Reordering these
        // calls produces a file that readers may reject.
        workbook.Append(fileVersion);
        workbook.Append(workbookProperties);
        workbook.Append(bookViews);
        workbook.Append(sheets);
        workbook.Append(calculationProperties);

        workbookPart1.Workbook = workbook;
    }

    private void GenerateWorkbookStylesPart1Content(WorkbookStylesPart workbookStylesPart1, IList<ExportColumn> headers)
    {
        var stylesheet = new Stylesheet
        {
            MCAttributes = new MarkupCompatibilityAttributes
            {
                Ignorable = "x14ac",
            },
        };
        stylesheet.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
        stylesheet.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");

        // Count starts at 0 and is raised once for each format appended, so it always equals the
        // number of entries.
        var numberingFormats = new NumberingFormats { Count = 0U };

        for (int i = 0; i < headers.Count; i++)
        {
            ExportColumn header = headers[i];

            if (!string.IsNullOrEmpty(header.DataFormat))
            {
                // The id is the column position plus 6. For headers [Name, Price with "0.00"],
                // Price is at index 1 and gets id 7.
                var numberingFormat = new NumberingFormat
                {
                    NumberFormatId = (uint)(i + 6),
                    FormatCode = header.DataFormat,
                };

                numberingFormats.Append(numberingFormat);
                numberingFormats.Count++;
            }
        }

        Fonts fonts = CreateFonts();

        Fills fills = CreateFills();

        Borders borders = CreateBorders();

        // Now we have a table of CellStyles and each table entry has a set number of CellFormats.
        // The cell format is has a number format and other styles - font, fill, border, n.-format.
        var cellStyleFormats = CreateCellStyleFormats();

        // Count starts at 2 for the default and header entries and is raised once per column, so
        // with n headers it ends at n + 2.
        var cellFormats = new CellFormats { Count = 2U };
        var defaultStyle = new CellFormat
        {
            NumberFormatId = 0U,
            FontId = 0U,
            FillId = 0U,
            BorderId = 0U,
            FormatId = 0U,
        };

        var headerStyle = new CellFormat
        {
            NumberFormatId = 0U,
            FontId = 1U,
            FillId = 0U,
            BorderId = 0U,
            FormatId = 1U,
        };

        cellFormats.Append(defaultStyle);
        cellFormats.Append(headerStyle);

        // Every column gets an entry, even without a format, so the entry for column i always sits
        // at index i + 2. In the Price example, index 3 points to number format 7.
        for (int i = 0; i < headers.Count; i++)
        {
            ExportColumn header = headers[i];

            var dataStyle = new CellFormat
            {
                NumberFormatId = 0U,
                FontId = 0U,
                FillId = 0U,
                BorderId = 0U,
                FormatId = 0U,
            };

            if (!string.IsNullOrEmpty(header.DataFormat))
            {
                dataStyle.NumberFormatId = (uint)(i + 6);
                // Without ApplyNumberFormat the number format id may be ignored by readers.
                dataStyle.ApplyNumberFormat = true;
            }

            cellFormats.Append(dataStyle);
            cellFormats.Count++;
        }

        CellStyles cellStyles = CreateCellStyles();

        // An empty differential format list and a table style list with zero entries only name the
        // default table and pivot styles.
        var differentialFormats = new DifferentialFormats { Count = 0U };

        var tableStyles = new TableStyles
        {
            Count = 0U,
            DefaultTableStyle = "TableStyleMedium9",
            DefaultPivotStyle = "PivotStyleLight16",
        };

        var stylesheetExtensionList1 = CreateStylesheetExtensionList();

        // The children are appended in the order the stylesheet schema requires.
        stylesheet.Append(numberingFormats);
        stylesheet.Append(fonts);
        stylesheet.Append(fills);
        stylesheet.Append(borders);
        stylesheet.Append(cellStyleFormats);
        stylesheet.Append(cellFormats);
        stylesheet.Append(cellStyles);
        stylesheet.Append(differentialFormats);
        stylesheet.Append(tableStyles);
        stylesheet.Append(stylesheetExtensionList1);
        workbookStylesPart1.Stylesheet = stylesheet;
    }

    /// <summary>
    /// Maps named styles onto cell style formats. "Normal" is built-in style 0 on format 0, and
    /// "wsHeader" uses format 1, the bold font.
    /// </summary>
    private static CellStyles CreateCellStyles()
    {
        var cellStyle = new CellStyles { Count = 2U };

        var defaultStyle = new CellStyle
        {
            Name = "Normal",
            FormatId = 0U,
            BuiltinId = 0U,
        };

        var headerStyle = new CellStyle
        {
            Name = "wsHeader",
            FormatId = 1U,
        };

        cellStyle.Append(defaultStyle);
        cellStyle.Append(headerStyle);

        return cellStyle;
    }

    private static StylesheetExtensionList CreateStylesheetExtensionList()
    {
        // Adds one x14 extension that only sets the default slicer style, with the extension URI
        // written as-is.
        StylesheetExtensionList stylesheetExtensionList1 = new StylesheetExtensionList();

        StylesheetExtension stylesheetExtension1 = new StylesheetExtension { Uri = "{EB79DEF2-80B8-43e5-95BD-54CBDDF9020C}" };
        stylesheetExtension1.AddNamespaceDeclaration("x14", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");
        SlicerStyles slicerStyles1 = new SlicerStyles { DefaultSlicerStyle = "SlicerStyleLight1" };

        stylesheetExtension1.Append(slicerStyles1);

        stylesheetExtensionList1.Append(stylesheetExtension1);
        return stylesheetExtensionList1;
    }

    /// <summary>
    /// Master formats referenced by FormatId in the cell formats. Entry 0 uses the data font and
    /// entry 1 the header font.
    /// </summary>
    private static CellStyleFormats CreateCellStyleFormats()
    {
        var result = new CellStyleFormats { Count = 2U };

        var defaultStyle = new CellFormat
        {
            NumberFormatId = 0U,
            FontId = 0U,
            FillId = 0U,
            BorderId = 0U,
        };

        var headerStyle = new CellFormat
        {
            NumberFormatId = 0U,
            FontId = 1U,
            FillId = 0U,
            BorderId = 0U,
        };

        result.Append(defaultStyle);
        result.Append(headerStyle);

        return result;
    }

    /// <summary>
    /// One border with all sides empty, so BorderId 0 in every format means no border.
    /// </summary>
    private static Borders CreateBorders()
    {
        var result = new Borders { Count = 1U };

        var border = new Border();
        var leftBorder = new LeftBorder();
        var rightBorder = new RightBorder();
        var topBorder = new TopBorder();
        var bottomBorder = new BottomBorder();
        var diagonalBorder = new DiagonalBorder();

        border.Append(leftBorder);
        border.Append(rightBorder);
        border.Append(topBorder);
        border.Append(bottomBorder);
        border.Append(diagonalBorder);

        result.Append(border);

        return result;
    }

    /// <summary>
    /// A single fill with no pattern. Every format uses FillId 0.
    /// </summary>
    private static Fills CreateFills()
    {
        var result = new Fills { Count = 1U };
        var fill = new Fill();

        var patternFill = new PatternFill
        {
            PatternType = PatternValues.None,
        };

        fill.Append(patternFill);
        result.Append(fill);

        return result;
    }

    /// <summary>
    /// The order sets the FontId values: 0 is the regular data font and 1 the bold header font.
    /// Both are otherwise identical.
    /// </summary>
    private static Fonts CreateFonts()
    {
        var result = new Fonts { Count = 2U, KnownFonts = true };

        var dataFont = new Font();
        var dataFontSize = new FontSize { Val = 11D };
        var dataColor = new Color { Theme = 1U };
        var dataFontName = new FontName { Val = "Calibri" };
        var dataFontFamilyNumbering = new FontFamilyNumbering { Val = 2 };
        var dataFontScheme = new FontScheme { Val = FontSchemeValues.Minor };

        dataFont.Append(dataFontSize);
        dataFont.Append(dataColor);
        dataFont.Append(dataFontName);
        dataFont.Append(dataFontFamilyNumbering);
        dataFont.Append(dataFontScheme);

        var headerFont = new Font();
        var headerBold = new Bold();
        var headerSize = new FontSize { Val = 11D };
        var headerColor = new Color { Theme = 1U };
        var headerName = new FontName { Val = "Calibri" };
        var headerFamily = new FontFamilyNumbering { Val = 2 };
        var headerScheme = new FontScheme { Val = FontSchemeValues.Minor };

        headerFont.Append(headerBold);
        headerFont.Append(headerSize);
        headerFont.Append(headerColor);
        headerFont.Append(headerName);
        headerFont.Append(headerFamily);
        headerFont.Append(headerScheme);

        result.Append(dataFont);
        result.Append(headerFont);

        return result;
    }

    /// <summary>
    /// Builds one worksheet in memory: column widths, a bold header row, and data rows whose cells
    /// carry explicit A1 references and types.
    /// </summary>
    private void GenerateWorksheetPart1Content(
        WorkbookPart workbookPart,
        IList<ExportColumn> headers,
        IList<IList<object>> data,
        string sheetName)
    {
        var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
        var worksheet1 = new Worksheet
        {
            MCAttributes = new MarkupCompatibilityAttributes { Ignorable = "x14ac" },
        };

        worksheet1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
        worksheet1.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
        worksheet1.AddNamespaceDeclaration("x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");

        string fileStartCell = GetCellFromIndexes(0, 0);
        // The used range runs from A1 to the last header column on the last data row. With 3
        // headers and 10 rows it is "A1:C11".
        string finishStartCell = GetCellFromIndexes(headers.Count - 1, data.Count);

        var sheetDimension = new SheetDimension
        {
            Reference = string.Format("{0}:{1}", fileStartCell, finishStartCell),
        };
        var sheetViews = new SheetViews();

        var sheetView = new SheetView { TabSelected = true, WorkbookViewId = 0U };

        sheetViews.Append(sheetView);

        var sheetFormatProperties = new SheetFormatProperties { DefaultRowHeight = 15D, DyDescent = 0.25D };

        var newSheetId = 1U;
        // The new id is one more than the last listed sheet's id, or 1 when the list is empty.
        // After ids 1 and 2, the next is 3.
        if (workbookPart.Workbook?.Sheets?.LastChild is Sheet sheet)
        {
            newSheetId = (sheet.SheetId?.Value ?? 0U) + 1U;
        }

        var sheetsEntry = new Sheet
        {
            Id = workbookPart.GetIdOfPart(worksheetPart),
            Name = sheetName,
            SheetId = newSheetId,
        };

        // If the workbook or its Sheets list is missing, the append is skipped and the part stays
        // unlisted.
        workbookPart.Workbook?.Sheets?.Append(sheetsEntry);

        var sheetData = new SheetData();
        string range = $"1:{headers.Count}";
        // The header row itself carries style 1 with CustomFormat. Its spans value "1:n" covers
        // the n header columns.
        var headerRow = new Row
        {
            RowIndex = 1U,
            Spans = new ListValue<StringValue> { InnerText = range },
            StyleIndex = 1U,
            CustomFormat = true,
            DyDescent = 0.25D,
        };

        var cols = new Columns();
        for (int i = 0; i < headers.Count; i++)
        {
            ExportColumn head = headers[i];
            // Each Column entry covers exactly one column. A width of zero or less falls back to
            // 12.
            cols.Append(new Column
            {
                Min = (uint)(i + 1),
                Max = (uint)(i + 1),
                Width = head.Width > 0 ? head.Width : 12D,
                BestFit = true,
                CustomWidth = true,
            });

            // Header cells are typed String with style 1, and their text is stored inline.
            string cellRef = GetCellFromIndexes(i, 0);
            var headerCell = new Cell
            {
                CellReference = cellRef,
                StyleIndex = 1U,
                DataType = CellValues.String,
            };

            var headerCellValue = new CellValue { Text = headers[i].Header };

            headerCell.Append(headerCellValue);
            headerRow.Append(headerCell);
        }

        sheetData.Append(headerRow);

        for (int j = 0; j < data.Count; j++)
        {
            int cellRowIndex = j + 2;
            // The row index is j + 2, because row 1 holds the headers.
            var row = new Row { RowIndex = Convert.ToUInt32(cellRowIndex) };

            for (int i = 0; i < data[j].Count; i++)
            {
                if (data[j][i] == null)
                {
                    // A null is skipped with no cell written. Later cells still carry their own
                    // references, so they keep their columns.
                    continue;
                }

                string text = data[j][i].ToString() ?? string.Empty;

                string columnReference = GetCellFromIndexes(i, j + 1);
                var cell = new Cell
                {
                    CellReference = columnReference,
                    DataType = CellValues.String,
                };

                // Text starting with "=" becomes a formula without the sign, with a cached value
                // of "0". For "=SUM(A2:A3)" the formula is "SUM(A2:A3)". The "0" then parses
                // below, so the cell is typed Number with the column style.
                if (text.StartsWith("=", StringComparison.Ordinal))
                {
                    var cellFormula = new CellFormula
                    {
                        Text = text.Substring(1),
                    };

                    text = "0";

                    cell.Append(cellFormula);
                }

                // Parsing uses the current culture. Text that does not parse stays a String cell
                // with no style index, so it takes format 0 and no column number format.
                if (double.TryParse(text, out double number))
                {
                    if (double.IsNaN(number))
                    {
                        // NaN becomes an error cell showing "#NUM!" rather than a number.
                        cell.DataType = CellValues.Error;
                        text = "#NUM!";
                    }
                    else
                    {
                        // Only numeric cells get the column's format at index i + 2, matching the
                        // entries built in the stylesheet.
                        cell.StyleIndex = (uint)(i + 2);
                        cell.DataType = CellValues.Number;

                        if (double.IsPositiveInfinity(number))
                        {
                            // Infinities are replaced with a large finite value of the same sign,
                            // so a numeric cell is still written.
                            number = 9.99999999999999e+307;
                        }
                        else if (double.IsNegativeInfinity(number))
                        {
                            number = -9.99999999999999e+307;
                        }

                        text = number.ToString(CultureInfo.InvariantCulture);
                    }
                }

                var cellValue = new CellValue { Text = text };

                cell.Append(cellValue);
                row.Append(cell);
            }

            sheetData.Append(row);
        }

        // Children are appended in schema order: dimension, views, format properties, columns,
        // then sheet data.
        worksheet1.Append(sheetDimension);
        worksheet1.Append(sheetViews);
        worksheet1.Append(sheetFormatProperties);
        worksheet1.Append(cols);
        worksheet1.Append(sheetData);
        worksheetPart.Worksheet = worksheet1;
    }

    /// <summary>
    /// Sets the core document properties. Both names and both times take the same value.
    /// </summary>
    private void SetPackageProperties(OpenXmlPackage document, string authorName, DateTime created)
    {
        document.PackageProperties.Creator = authorName;
        document.PackageProperties.Created = created;
        document.PackageProperties.Modified = created;
        document.PackageProperties.LastModifiedBy = authorName;
    }

    /// <summary>
    /// Turns zero-based column and row indexes into an A1 reference. The arithmetic covers one or
    /// two letters, column indexes 0 to 701 (A to ZZ).
    /// </summary>
    private string GetCellFromIndexes(int columnIndex, int rowIndex)
    {
        int div = columnIndex / 26;
        int rem = columnIndex % 26;

        if (div == 0)
        {
            // A single letter for indexes 0 to 25: (0, 0) gives "A1" and (2, 10) gives "C11".
            return ((char)(rem + 65)).ToString() + (rowIndex + 1);
        }

        // The quotient picks the first letter and the remainder the second: (27, 4) gives div 1
        // and rem 1, so "AB5".
        return ((char)((div - 1) + 65)).ToString() + ((char)(rem + 65)) + (rowIndex + 1);
    }
}
