// Replacement for the vendor SDK's Excel tools (LORDEVEL.SDK.Tools.OpenXML), written from its callers; real .xlsx work through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace LORDEVEL.SDK.Tools.OpenXML
{
    /// <summary>
    /// One worksheet cell: 1-based row and column, and the cell's text.
    /// </summary>
    public class OpenExcelCell
    {
        public uint RowIndex { get; set; }
        public uint ColumnIndex { get; set; }
        public string CellValue { get; set; }

        public OpenExcelCell(uint rowIndex, uint columnIndex, string cellValue)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            CellValue = cellValue;
        }
    }

    /// <summary>
    /// Reads and writes .xlsx workbooks. Rows and columns are 1-based; a sheet name of "" means the
    /// first sheet. Cell values are handed out as text (numbers as stored, shared strings resolved).
    /// </summary>
    public static class OpenExcelTools
    {
        /// <summary>
        /// Names of the worksheets in workbook order.
        /// </summary>
        public static List<string> GetWorkSheetNames(string fileName)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(fileName, false))
            {
                return doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Select(s => s.Name.Value).ToList();
            }
        }

        /// <summary>
        /// The cells of one column from startRow down to the last row of the sheet. With
        /// includeEmpty false only cells holding text are returned; with true every row is.
        /// </summary>
        public static List<OpenExcelCell> GetCellsValue(string fileName, string sheetName, int column, int startRow, bool includeEmpty)
        {
            List<OpenExcelCell> result = new List<OpenExcelCell>();
            SortedDictionary<uint, Dictionary<uint, string>> rows = ReadSheet(fileName, sheetName);
            if (rows == null || rows.Count == 0)
            {
                return result;
            }
            uint lastRow = rows.Keys.Last();
            for (uint r = (uint)Math.Max(startRow, 1); r <= lastRow; r++)
            {
                string text = GetText(rows, r, (uint)column);
                if (includeEmpty || text != "")
                {
                    result.Add(new OpenExcelCell(r, (uint)column, text));
                }
            }
            return result;
        }

        /// <summary>
        /// Fills CellValue of each given cell from its RowIndex and ColumnIndex ("" when empty).
        /// </summary>
        public static void GetCellsValue(string fileName, string sheetName, ref List<OpenExcelCell> cells)
        {
            SortedDictionary<uint, Dictionary<uint, string>> rows = ReadSheet(fileName, sheetName);
            foreach (OpenExcelCell cell in cells)
            {
                cell.CellValue = rows == null ? "" : GetText(rows, cell.RowIndex, cell.ColumnIndex);
            }
        }

        /// <summary>
        /// The sheet as a table of columnCount text columns; table row i is sheet row i + 1 (or
        /// i + 2 when firstRowIsHeader, whose row 1 then names the columns). Trailing empty rows
        /// are left out; a missing sheet gives an empty table.
        /// </summary>
        public static DataTable LoadExcel(string fileName, string sheetName, int columnCount, bool firstRowIsHeader = false)
        {
            DataTable table = new DataTable();
            SortedDictionary<uint, Dictionary<uint, string>> rows = ReadSheet(fileName, sheetName);
            uint firstRow = 1;
            for (uint c = 1; c <= columnCount; c++)
            {
                string name = firstRowIsHeader && rows != null ? GetText(rows, 1, c) : "";
                if (name == "" || table.Columns.Contains(name))
                {
                    table.Columns.Add();
                }
                else
                {
                    table.Columns.Add(name);
                }
            }
            if (firstRowIsHeader)
            {
                firstRow = 2;
            }
            if (rows == null)
            {
                return table;
            }

            // Last row holding any text in the columns read.
            uint lastRow = 0;
            foreach (KeyValuePair<uint, Dictionary<uint, string>> row in rows)
            {
                if (row.Value.Any(cell => cell.Key <= columnCount && cell.Value != ""))
                {
                    lastRow = row.Key;
                }
            }
            for (uint r = firstRow; r <= lastRow; r++)
            {
                DataRow dataRow = table.NewRow();
                for (uint c = 1; c <= columnCount; c++)
                {
                    dataRow[(int)c - 1] = GetText(rows, r, c);
                }
                table.Rows.Add(dataRow);
            }
            return table;
        }

        /// <summary>
        /// Writes the table as the only sheet of a new workbook at path (an existing file is
        /// replaced). With columnNamesAsHeader row 1 holds the column names and the data follows.
        /// Numeric columns are written as numbers, everything else as text; DBNull leaves the cell out.
        /// </summary>
        public static void SaveToExcel(string path, string sheetName, DataTable table, bool columnNamesAsHeader)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = doc.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData = new SheetData();
                worksheetPart.Worksheet = new Worksheet(sheetData);
                Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
                sheets.Append(new Sheet
                {
                    Id = workbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = string.IsNullOrEmpty(sheetName) ? "Sheet1" : sheetName
                });

                uint rowIndex = 1;
                if (columnNamesAsHeader)
                {
                    Row header = new Row { RowIndex = rowIndex++ };
                    for (int c = 0; c < table.Columns.Count; c++)
                    {
                        header.Append(TextCell(c, header.RowIndex, table.Columns[c].ColumnName));
                    }
                    sheetData.Append(header);
                }
                foreach (DataRow dataRow in table.Rows)
                {
                    Row row = new Row { RowIndex = rowIndex++ };
                    for (int c = 0; c < table.Columns.Count; c++)
                    {
                        object value = dataRow[c];
                        if (value == null || value == DBNull.Value)
                        {
                            continue;
                        }
                        if (IsNumeric(table.Columns[c].DataType))
                        {
                            row.Append(new Cell
                            {
                                CellReference = ColumnName(c + 1) + row.RowIndex.Value,
                                DataType = CellValues.Number,
                                CellValue = new CellValue(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture))
                            });
                        }
                        else
                        {
                            row.Append(TextCell(c, row.RowIndex, Convert.ToString(value, CultureInfo.InvariantCulture)));
                        }
                    }
                    sheetData.Append(row);
                }
                workbookPart.Workbook.Save();
            }
        }

        private static bool IsNumeric(Type type)
        {
            return type == typeof(double) || type == typeof(float) || type == typeof(decimal)
                || type == typeof(int) || type == typeof(long) || type == typeof(short)
                || type == typeof(uint) || type == typeof(ulong) || type == typeof(ushort) || type == typeof(byte);
        }

        private static Cell TextCell(int column, uint rowIndex, string text)
        {
            return new Cell
            {
                CellReference = ColumnName(column + 1) + rowIndex,
                DataType = CellValues.InlineString,
                InlineString = new InlineString(new Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })
            };
        }

        /// <summary>
        /// "A" for 1, "Z" for 26, "AA" for 27.
        /// </summary>
        private static string ColumnName(int column)
        {
            string name = "";
            while (column > 0)
            {
                int rest = (column - 1) % 26;
                name = (char)('A' + rest) + name;
                column = (column - 1) / 26;
            }
            return name;
        }

        private static string GetText(SortedDictionary<uint, Dictionary<uint, string>> rows, uint row, uint column)
        {
            Dictionary<uint, string> cells;
            string text;
            if (rows.TryGetValue(row, out cells) && cells.TryGetValue(column, out text))
            {
                return text;
            }
            return "";
        }

        /// <summary>
        /// All cell texts of a sheet by row and column; null when the sheet does not exist.
        /// </summary>
        private static SortedDictionary<uint, Dictionary<uint, string>> ReadSheet(string fileName, string sheetName)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(fileName, false))
            {
                WorkbookPart workbookPart = doc.WorkbookPart;
                Sheet sheet = workbookPart.Workbook.Sheets.Elements<Sheet>()
                    .FirstOrDefault(s => string.IsNullOrEmpty(sheetName) || s.Name.Value == sheetName);
                if (sheet == null)
                {
                    return null;
                }
                WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id.Value);
                List<SharedStringItem> sharedStrings = workbookPart.SharedStringTablePart == null
                    ? new List<SharedStringItem>()
                    : workbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ToList();

                SortedDictionary<uint, Dictionary<uint, string>> rows = new SortedDictionary<uint, Dictionary<uint, string>>();
                SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
                if (sheetData == null)
                {
                    return rows;
                }
                uint rowIndex = 0;
                foreach (Row row in sheetData.Elements<Row>())
                {
                    // Row and cell references may be left out; they then follow on from the previous one.
                    rowIndex = row.RowIndex != null ? row.RowIndex.Value : rowIndex + 1;
                    Dictionary<uint, string> cells = new Dictionary<uint, string>();
                    uint columnIndex = 0;
                    foreach (Cell cell in row.Elements<Cell>())
                    {
                        columnIndex = cell.CellReference != null ? ColumnIndex(cell.CellReference.Value) : columnIndex + 1;
                        cells[columnIndex] = CellText(cell, sharedStrings);
                    }
                    rows[rowIndex] = cells;
                }
                return rows;
            }
        }

        private static uint ColumnIndex(string reference)
        {
            uint index = 0;
            foreach (char ch in reference.ToUpperInvariant())
            {
                if (ch < 'A' || ch > 'Z')
                {
                    break;
                }
                index = index * 26 + (uint)(ch - 'A' + 1);
            }
            return index;
        }

        private static string CellText(Cell cell, List<SharedStringItem> sharedStrings)
        {
            if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
            {
                return cell.InlineString == null ? "" : cell.InlineString.InnerText;
            }
            string value = cell.CellValue == null ? "" : cell.CellValue.Text;
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString && value != "")
            {
                return sharedStrings[int.Parse(value, CultureInfo.InvariantCulture)].InnerText;
            }
            return value;
        }
    }
}
