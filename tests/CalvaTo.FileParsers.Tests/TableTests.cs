/*
 * Writes XLSX and XLS workbooks with NPOI (through Make), along with CSV text, and checks how the
 * table parsers read them. CSV and Excel add one TablePage per table or sheet on each ExecuteData
 * call, whether given bytes or a stream. Each page holds a DataTable and, for Excel, the merged
 * CellRanges and index maps derived from them. Excel's page edits take a page index first, then
 * row or column indexes, and ignore indexes out of range. The static BufferToDataTable paths on
 * Excel, TableParser and Parser turn a titled sheet into a table with real column names, and the
 * Excel pattern helpers derive column layouts under a merged header.
 */
using CalvaTo.FileParsers.Table;
using CalvaTo.FileParsers.Table.Formats;
using CalvaTo.FileParsers.Table.Models;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace CalvaTo.FileParsers.Tests
{
    public class TableTests
    {
        /// <summary>
        /// Numbers are stored as doubles, so Make.Sheet writes them as numeric cells rather than
        /// text.
        /// </summary>
        private static readonly object[][] Prices = { new object[] { "Name", "Qty", "Price" }, new object[] { "apple", 3d, 1.5 } };

        /// <summary>
        /// A title row merged over the table, then a header whose "Size" is merged over two columns.
        /// </summary>
        private static IWorkbook Titled(IWorkbook workbook) => workbook.Sheet(new[]
        {
            new object[] { "Report" },
            new object[] { "Name", "Size", null, "Price" },
            new object[] { "a", 10d, "cm", 1.5 },
            new object[] { "b", "20", "mm", 2d },
        }, new CellRangeAddress(0, 0, 0, 3), new CellRangeAddress(1, 1, 1, 2));

        private static string[] Names(DataTable table) => table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();

        /// <summary>
        /// Passing extractInfo as true fills the page's index maps; with the default false they
        /// stay null.
        /// </summary>
        private static Excel Read(byte[] bytes, bool extractInfo = false)
        {
            var excel = new Excel();
            excel.ExecuteData(bytes, extractInfo);
            return excel;
        }

        [Fact]
        public void CsvReadsTablesFromBytesAndStreams()
        {
            var bytes = Encoding.UTF8.GetBytes("name,qty\napple,3\npear,5\n");
            var csv = new CSV();
            // Each ExecuteData call appends a page, so the byte and stream calls give two pages on
            // one CSV object.
            csv.ExecuteData(bytes);
            csv.ExecuteData(new MemoryStream(bytes));

            var tables = csv.TablePages.Select(p => p.DataTable).Append(CSV.BufferToDataTable(bytes, CultureInfo.InvariantCulture, Encoding.UTF8));
            Assert.Equal(3, tables.Count());
            foreach (var table in tables)
            {
                Assert.Equal(new[] { "name", "qty" }, Names(table));
                // ItemArray is joined as text, so the check holds whatever type "3" is stored as.
                Assert.Equal(new[] { "apple|3", "pear|5" }, table.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
            }
        }

        [Fact]
        public void CsvTriesTheNextDelimiterAndDropsRowsOfAnotherWidth()
        {
            // Rows split on ';' here. The header is three wide, so "4;5" (two fields) and
            // "6;7;8;9" (four) are dropped, and the kept row's values stay strings.
            var table = CSV.BufferToDataTable(Encoding.UTF8.GetBytes("a;b;c\n1;2;3\n4;5\n6;7;8;9\n"), CultureInfo.InvariantCulture, Encoding.UTF8);

            Assert.Equal(new[] { "a", "b", "c" }, Names(table));
            Assert.Equal(new object[] { "1", "2", "3" }, Assert.Single(table.Rows.Cast<DataRow>()).ItemArray);
        }

        [Fact]
        public void ExcelReadsEachSheetWithItsMergesAndMaps()
        {
            foreach (var workbook in new IWorkbook[] { new XSSFWorkbook(), new HSSFWorkbook() })
            {
                // Two sheets (Prices, then Titled) read twice, once with extractInfo and once from
                // a stream, give four pages: 0 and 2 are Prices, 1 and 3 are Titled.
                var bytes = Titled(workbook.Sheet(Prices)).Bytes();
                var excel = Read(bytes, true);
                excel.ExecuteData(new MemoryStream(bytes));

                Assert.Equal(4, excel.TablePages.Count);
                // The header row stays as row 0 of the DataTable, and numeric cells keep their
                // double values.
                Assert.Equal(new object[] { "apple", 3d, 1.5 }, excel.TablePages[0].DataTable.Rows[1].ItemArray);
                Assert.Empty(excel.TablePages[0].CellRanges);
                var page = excel.TablePages[1];
                // The empty cell under the "Size" merge becomes DBNull.
                Assert.Equal(DBNull.Value, page.DataTable.Rows[0][1]);
                // The title range leaves its rows at the default 0, since it covers row 0 only.
                var title = new CellRange { FromColumn = 0, ToColumn = 3 };
                var size = new CellRange { FromColumn = 1, ToColumn = 2, FromRow = 1, ToRow = 1 };
                Assert.Equal(new[] { title, size }, page.CellRanges);
                Assert.Equal(page.CellRanges, excel.TablePages[3].CellRanges);
                // The page read from a stream has the same ranges but no maps, as extractInfo was
                // not passed.
                Assert.Null(excel.TablePages[3].RowsMap);

                // Rows 2 and 3 each have four filled cells, the widest, so both are listed.
                Assert.Equal(4, page.MaxNoEmptyCellInRowsCount);
                Assert.Equal(new[] { 2, 3 }, page.RowsMaxNoEmptyCellCount);
                // Only rows 0 and 1 hold merges.
                Assert.Equal(new[] { 0, 1 }, page.RowsMap.Keys);
                Assert.Equal(new[] { size }, page.ColumnCellRangeSizeMap[2]);
                // Column 3 is covered only by the title range (columns 0–3).
                Assert.Equal(title, page.MapCellRangesForCells_Columns[3][0]);

                Assert.Equal("Size", Assert.Single(page.GetRowsWhereCellRangeRow(1, 2, out var rowIndexes))[1]);
                Assert.Equal(new[] { 1 }, rowIndexes);
                var points = page.GetCellRangesForPoints(new List<(int, int)> { (1, 0), (3, 3), (5, 9) });
                // The counts 2, 1 and 0 equal the number of ranges covering columns 1, 3 and 5:
                // the title spans 0–3 and Size spans 1–2.
                Assert.Equal(new[] { 2, 1, 0 }, points.Select(p => p.Count));
                // Sorting by row puts the title (row 0) before Size (row 1).
                Assert.Equal(new[] { title, size }, ExcelTablePage.SortCellRangeWithRows(new List<CellRange> { size, title }));
            }
        }

        [Fact]
        public void PageEditsRemoveAndRenameRowsAndColumns()
        {
            // Sheets Prices, Prices and Titled become pages 0, 1 and 2.
            var excel = Read(Titled(new XSSFWorkbook().Sheet(Prices).Sheet(Prices)).Bytes());
            var first = excel.TablePages[0].DataTable;
            var second = excel.TablePages[1].DataTable;

            // Removing column 0 shifts the remaining values left in every row, header row
            // included.
            excel.RemoveColumns(0, 0);
            Assert.Equal(new object[] { "Qty", "Price" }, first.Rows[0].ItemArray);
            Assert.Equal(new object[] { 3d, 1.5 }, first.Rows[1].ItemArray);
            // Naming columns from row 0 leaves that row in the table, so it is removed next.
            excel.SetColumns(0, 0);
            Assert.Equal(new[] { "Qty", "Price" }, Names(first));
            excel.RemoveRows(0, new List<int> { 0 });
            Assert.Equal(new object[] { 3d, 1.5 }, Assert.Single(first.Rows.Cast<DataRow>()).ItemArray);

            // Three names for three columns are applied as given.
            excel.SetColumns(1, "A", "B", "C");
            Assert.Equal(new[] { "A", "B", "C" }, Names(second));
            excel.RemoveColumns(1, 0, 1);
            Assert.Equal(new[] { "C" }, Names(second));
            Assert.Equal(new object[] { 1.5 }, second.Rows[1].ItemArray);

            // An empty header cell keeps its column's name.
            excel.SetColumns(2, 1);
            Assert.Equal(new[] { "Name", "Size", "Column3", "Price" }, Names(excel.TablePages[2].DataTable));
            // Rows 0 and 1 hold merges, so only the data rows "a" and "b" remain, and the ranges
            // are cleared with them.
            excel.RemoveAllCellRangeRows(2);
            Assert.Equal(new[] { "a", "b" }, excel.TablePages[2].DataTable.Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Empty(excel.TablePages[2].CellRanges);
        }

        [Fact]
        public void OutOfRangePageAndRowIndexesAreIgnored()
        {
            // One sheet only, so every later call that uses page 1 targets a missing page.
            var excel = Read(new XSSFWorkbook().Sheet(Prices).Bytes());
            excel.RemoveRows(1, new List<int> { 0 });
            // Index -1 and index 2 fall outside the two rows.
            excel.RemoveRows(0, new List<int> { -1, 2 });
            excel.RemoveColumns(1, 0);
            excel.RemoveColumns(0, -1, 3);
            // Row 2 does not exist, and one or four names do not match three columns, so none of
            // these calls rename anything.
            excel.SetColumns(0, 2);
            excel.SetColumns(1, "A");
            excel.SetColumns(0, "A", "B", "C", "D");
            excel.FillInfoFromAllRowsAndColumns(1);
            excel.RemoveAllCellRangeRows(1);

            var table = excel.TablePages[0].DataTable;
            Assert.Equal(new[] { "Column1", "Column2", "Column3" }, Names(table));
            Assert.Equal(2, table.Rows.Count);
            Assert.Null(excel.TablePages[0].NoEmptyRowCells);
            // Without extractInfo the maps stay null, and this query throws rather than returning
            // empty.
            Assert.Throws<NullReferenceException>(() => excel.TablePages[0].GetRowsWhereCellRangeRow(0, 1, out _));
        }

        [Fact]
        public void SheetsBecomeCleanTablesBelowATitleRow()
        {
            // The same expectations hold for both workbook formats.
            foreach (var (format, workbook) in new[] { (Enums.Format.XLSX, (IWorkbook)new XSSFWorkbook()), (Enums.Format.XLS, new HSSFWorkbook()) })
            {
                var bytes = Titled(workbook).Bytes();
                var tables = new[]
                {
                    Excel.BufferToDataTable(bytes),
                    Excel.BufferToDataTable(new MemoryStream(bytes)),
                    TableParser.BufferToDataTable(bytes, format),
                    TableParser.BufferToDataTable(new MemoryStream(bytes), format),
                    Parser.BufferToDataTable(bytes, format),
                };
                foreach (var table in tables)
                {
                    // The title row is skipped, the header comes from row 1, and the two columns
                    // merged under "Size" become one.
                    Assert.Equal(new[] { "Name", "Size", "Price" }, Names(table));
                    // Merged cells are joined with a space, as in "10 cm", and numbers become
                    // text, so 2d gives "2".
                    Assert.Equal(new object[] { "a", "10 cm", "1.5" }, table.Rows[0].ItemArray);
                    Assert.Equal(new object[] { "b", "20 mm", "2" }, table.Rows[1].ItemArray);
                }
                Assert.IsType<Excel>(new Parser().GetFormat(format));
            }

            // The '|' delimiter is detected, and the space inside "10 cm" survives.
            var csv = Encoding.UTF8.GetBytes("Name|Size\na|10 cm\n");
            foreach (var table in new[] { Parser.BufferToDataTable(csv, Enums.Format.CSV), TableParser.BufferToDataTable(new MemoryStream(csv), Enums.Format.CSV) })
                Assert.Equal("10 cm", table.Rows[0]["Size"]);
            Assert.IsType<CSV>(new Parser().GetFormat(Enums.Format.CSV));
        }

        [Fact]
        public void OtherFormatsGiveAnEmptyTable()
        {
            var bytes = Encoding.UTF8.GetBytes("a,b\n1,2\n");
            var tables = new[]
            {
                TableParser.BufferToDataTable(bytes, Enums.Format.PDF),
                TableParser.BufferToDataTable(new MemoryStream(bytes), Enums.Format.JSON),
                Parser.BufferToDataTable(bytes, Enums.Format.ZIP),
            };

            // Summing the counts checks for no columns and no rows in one assertion.
            Assert.All(tables, table => Assert.Equal(0, table.Columns.Count + table.Rows.Count));
            Assert.Null(new Parser().GetFormat(Enums.Format.PDF));
        }

        [Fact]
        public void ColumnPatternsFollowTheMergedHeader()
        {
            var page = Read(Titled(new XSSFWorkbook()).Bytes()).TablePages[0];
            var ranges = page.CellRanges.ToArray();
            // The header row is 1. Column 2 is left out because it lies under the "Size" merge.
            var (row, columns) = Excel.GetColumnsData(page.DataTable);
            Assert.Equal(1, row);
            Assert.Equal(new[] { (0, "Name"), (1, "Size"), (3, "Price") }, columns);

            // Both merged columns hold data: GetValuesPattern counts them, GetDataTable adds them to 1.
            var pattern = Excel.GetValuesPattern(ranges, page.DataTable, row, columns, row + 1);
            // Each pair is a start column and a width: Size spans two columns.
            Assert.Equal(new[] { (0, 1), (1, 2), (3, 1) }, pattern);
            IEnumerable<(int, int)> tablePattern = null;
            var table = Excel.GetDataTable(ranges, page.DataTable, row, columns, row + 1, ref tablePattern);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(new[] { (0, 1), (1, 3), (3, 1) }, tablePattern);

            // Only the entry wider than one column yields a range, rebuilt at the given row 5.
            Assert.Equal(new CellRange { FromColumn = 1, ToColumn = 2, FromRow = 5, ToRow = 5 }, Excel.GetCellRangesFromPattern(ranges, columns, pattern, 5).Last());
            Assert.Equal(columns, Excel.GetColumnDataFromPattern(ranges, row, ranges, row, columns, pattern));
            // Without ranges, start columns follow the widths: Name at 0 (width 1), Size at 1
            // (width 3), so Price starts at 1 + 3 = 4.
            Assert.Equal(new[] { (0, "Name"), (1, "Size"), (4, "Price") }, Excel.GetColumnDataFromPattern(null, row, null, row, columns, tablePattern));
            Assert.Equal(1, Excel.GetFirstRowIndexColumnPattern(page.DataTable, ranges, columns.Select(c => c.Item1)));
            // With ranges the first row is the header row 1; without them it is 0.
            Assert.Equal(0, Excel.GetFirstRowIndexColumnPattern(page.DataTable, null, columns.Select(c => c.Item1)));
        }
    }
}
