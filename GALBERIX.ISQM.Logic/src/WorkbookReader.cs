/*
 * Turns the bytes of an .xlsx workbook into a DataSet of string tables. ReadWorkbook opens the
 * package read-only and loads the shared strings and stylesheet once, then walks each worksheet
 * row by row. GetColumnIndex places each cell by its reference. GetCellText resolves the cell's
 * text through inline text, the shared strings or a date conversion decided by IsDateFormat.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Reads an uploaded workbook for ImportFileService: one DataTable per worksheet, named after its tab, row 1 giving
    /// the column names and every later row with a value one DataRow. Values are text; empty cells are empty strings,
    /// date-formatted cells are written as dates (yyyy-MM-dd).
    /// </summary>
    internal static class WorkbookReader
    {
        // The built-in number formats that show a date.
        private static readonly uint[] _dateFormatIDs = { 14, 15, 16, 17, 18, 19, 20, 21, 22, 45, 46, 47 };

        /// <summary>
        /// The DataSet holds only strings, so it stays usable after the stream and document are
        /// disposed.
        /// </summary>
        internal static DataSet ReadWorkbook(byte[] data)
        {
            DataSet workbook = new DataSet();
            using (MemoryStream stream = new MemoryStream(data))
            using (SpreadsheetDocument spreadsheet = SpreadsheetDocument.Open(stream, false))
            {
                WorkbookPart workbookPart = spreadsheet.WorkbookPart;
                // SharedString cells hold an index into this list, and a workbook without the part
                // gets an empty list.
                List<string> sharedStrings = workbookPart.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().Select(item => item.InnerText).ToList() ?? new List<string>();
                Stylesheet stylesheet = workbookPart.WorkbookStylesPart?.Stylesheet;

                foreach (Sheet sheet in workbookPart.Workbook.Sheets.Elements<Sheet>())
                {
                    // Chart sheets hold no rows.
                    if (!(workbookPart.GetPartById(sheet.Id) is WorksheetPart worksheetPart))
                        continue;

                    DataTable table = new DataTable(sheet.Name);
                    // Maps a header cell's zero-based column index to its trimmed name. Cells in
                    // columns absent here are dropped, including those under blank or repeated
                    // headers.
                    Dictionary<int, string> columnNames = new Dictionary<int, string>();
                    foreach (Row row in worksheetPart.Worksheet.Descendants<Row>())
                    {
                        Dictionary<int, string> values = new Dictionary<int, string>();
                        // Starts at -1 so a first cell without a reference lands in column 0.
                        int columnIndex = -1;
                        foreach (Cell cell in row.Elements<Cell>())
                        {
                            // The reference is optional (the exports write none); a cell without one follows the previous cell.
                            columnIndex = cell.CellReference?.Value == null ? columnIndex + 1 : GetColumnIndex(cell.CellReference.Value);
                            values[columnIndex] = GetCellText(cell, sharedStrings, stylesheet);
                        }

                        // Rows with no cells or only blank text are skipped both before and after
                        // the header, so the header is the first non-blank row.
                        if (values.Values.All(string.IsNullOrWhiteSpace))
                            continue;

                        if (table.Columns.Count.Equals(0))
                        {
                            // For example, header cells Name, blank, " Name " and Owner in columns
                            // 0 to 3 give the columns Name (column 0) and Owner (column 3). Column
                            // 2 trims to an existing name and is skipped.
                            foreach (KeyValuePair<int, string> header in values.Where(value => !string.IsNullOrWhiteSpace(value.Value) && !table.Columns.Contains(value.Value.Trim())))
                            {
                                table.Columns.Add(new DataColumn(header.Value.Trim()) { DefaultValue = string.Empty });
                                columnNames.Add(header.Key, header.Value.Trim());
                            }

                            continue;
                        }

                        // New rows start every column at its empty-string default, so cells
                        // missing from a row read as empty.
                        DataRow dataRow = table.NewRow();
                        foreach (KeyValuePair<int, string> value in values.Where(value => columnNames.ContainsKey(value.Key)))
                            dataRow[columnNames[value.Key]] = value.Value;
                        table.Rows.Add(dataRow);
                    }

                    // A sheet with only blank rows still adds a table, one without columns.
                    workbook.Tables.Add(table);
                }
            }

            return workbook;
        }

        /// <summary>
        /// The zero-based column of a cell reference ("C7" gives 2).
        /// </summary>
        private static int GetColumnIndex(string cellReference)
        {
            int columnIndex = 0;
            // Letters are read in base 26 up to the first digit. For example, "AB12" gives A=1,
            // then 1*26+2=28, returned as 27.
            foreach (char letter in cellReference.TakeWhile(char.IsLetter))
                columnIndex = columnIndex * 26 + char.ToUpperInvariant(letter) - 'A' + 1;

            return columnIndex - 1;
        }

        private static string GetCellText(Cell cell, List<string> sharedStrings, Stylesheet stylesheet)
        {
            if (cell.DataType?.Value == CellValues.InlineString)
                return cell.InlineString?.InnerText ?? string.Empty;

            string value = cell.CellValue?.Text ?? string.Empty;
            // The stored value is the list index written as invariant-culture digits.
            if (cell.DataType?.Value == CellValues.SharedString)
                return sharedStrings[int.Parse(value, CultureInfo.InvariantCulture)];

            // Only cells without a data type are date-checked. Their value is an OLE Automation
            // serial number, and the format drops the time of day.
            if (cell.DataType == null && IsDateFormat(cell, stylesheet) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double serialDate))
                return DateTime.FromOADate(serialDate).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            return value;
        }

        private static bool IsDateFormat(Cell cell, Stylesheet stylesheet)
        {
            if (cell.StyleIndex == null || stylesheet?.CellFormats == null)
                return false;

            // StyleIndex picks an entry of CellFormats. A missing entry or number format gives 0,
            // which is not in the built-in list.
            uint numberFormatID = stylesheet.CellFormats.Elements<CellFormat>().ElementAtOrDefault((int)cell.StyleIndex.Value)?.NumberFormatId?.Value ?? 0;
            if (_dateFormatIDs.Contains(numberFormatID))
                return true;

            // A custom format shows a date when, outside its [colour]/"literal" parts, it has a day or year.
            string formatCode = stylesheet.NumberingFormats?.Elements<NumberingFormat>().FirstOrDefault(format => format.NumberFormatId?.Value == numberFormatID)?.FormatCode?.Value;
            // For example, "[Red]dd-mm-yy" becomes "dd-mm-yy" and counts as a date, while 0.0"d"
            // becomes 0.0 and does not.
            return formatCode != null && Regex.Replace(formatCode, "\\[[^\\]]*\\]|\"[^\"]*\"", string.Empty).ToLowerInvariant().IndexOfAny(new[] { 'd', 'y' }) >= 0;
        }
    }
}
