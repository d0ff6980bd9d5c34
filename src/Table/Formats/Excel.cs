/*
 * Reads Excel workbooks through ExcelDataReader in one of two ways: as a list of per-sheet pages
 * with their merged-cell ranges, or, through the static BufferToDataTable path, as one DataTable
 * built from the first sheet. The static path picks as header row the row with the most non-empty
 * text cells. GetDataTable then copies each later row's cells under those headers, joining cells
 * that sit under a one-row merged header into one value. ContainsData decides for each header
 * column whether such a merge is accepted. GetValuesPattern and GetColumnDataFromPattern record
 * the width each header spans and use it to lay another table's column positions over the merges
 * of a reference row. The instance methods edit pages in place by index, removing rows or columns
 * and renaming columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using CalvaTo.FileParsers.Interfaces;
using CalvaTo.FileParsers.Table.Interfaces;
using CalvaTo.FileParsers.Table.Models;
using ExcelDataReader;
using CellRange = CalvaTo.FileParsers.Table.Models.CellRange;

namespace CalvaTo.FileParsers.Table.Formats
{
    /// <summary>
    /// Предоставляет функции для обработки Xls файлов
    /// </summary>
    public class Excel : ITableFormat<ExcelTablePage>, CalvaTo.FileParsers.Interfaces.IFormat
    {
        /// <summary>
        /// Список таблиц Xls файла
        /// </summary>
        public List<ExcelTablePage> TablePages { get; } = new List<ExcelTablePage>();

        /// <summary>
        /// Reader from the latest ExecuteData call. Each call replaces it, and the page loop reads
        /// its MergeCells while advancing it with NextResult.
        /// </summary>
        private IExcelDataReader excelDataReader = null;

        public Excel() { }

        /// <see cref="IFormat.ExecuteData"/>
        public void ExecuteData(byte[] buffer)
        {
            // Plain form: each page gets its DataTable and merged ranges only, and the extra
            // per-page fill steps are skipped.
            this.ExecuteData(buffer, false);
        }

        /// <see cref="IFormat.ExecuteData"/>
        public void ExecuteData(Stream stream)
        {
            this.ExecuteData(stream, false);
        }

        /// <summary>
        /// Обработка данных
        /// </summary>
        /// <param name="buffer">Буффер</param>
        /// <param name="extractInfoFromAllRowsAndColumns">Требуется извлечение информации из всех строк и колонок</param>
        public void ExecuteData(byte[] buffer, bool extractInfoFromAllRowsAndColumns)
        {
            // Pages are appended to TablePages, which is not cleared here, so a second call adds
            // its sheets after those of the first.
            this.excelDataReader = GetExcelDataReader(buffer);

            // AsDataSet builds one DataTable per sheet. The loop below pairs table number index
            // with the sheet the reader currently points at, and advances both together.
            var dataSet = this.excelDataReader.AsDataSet();
            int index = 0;
            do
            {
                var page = new ExcelTablePage(dataSet.Tables[index]);
                this.TablePages.Add(page);

                // A null MergeCells is treated as no merges. Each merge is converted into the
                // page's own CellRange type.
                if (this.excelDataReader.MergeCells != null)
                {
                    for (int i = 0; i < this.excelDataReader.MergeCells.Length; i++)
                    {
                        page.CellRanges.Add(CellRange.FromCellRange(this.excelDataReader.MergeCells[i]));
                    }
                }

                // Извлечение информации из всех строк и колонок
                if (extractInfoFromAllRowsAndColumns)
                {
                    // Both fill steps run only when requested, in this order, after the page's
                    // merged ranges have been added.
                    page.FillInfoFromAllRowsAndColumns();
                    page.FillCellRangeInfo();
                }

                index++;
            }
            while (this.excelDataReader.NextResult());
        }

        /// <summary>
        /// Обработка данных
        /// </summary>
        /// <param name="stream">Поток</param>
        /// <param name="extractInfoFromAllRowsAndColumns">Требуется извлечение информации из всех строк и колонок</param>
        public void ExecuteData(Stream stream, bool extractInfoFromAllRowsAndColumns)
        {
            // Same walk as the buffer overload, but the reader reads the caller's stream directly
            // rather than a MemoryStream over a buffer.
            this.excelDataReader = GetExcelDataReader(stream);

            var dataSet = this.excelDataReader.AsDataSet();
            int index = 0;
            do
            {
                var page = new ExcelTablePage(dataSet.Tables[index]);
                this.TablePages.Add(page);

                if (this.excelDataReader.MergeCells != null)
                {
                    for (int i = 0; i < this.excelDataReader.MergeCells.Length; i++)
                    {
                        page.CellRanges.Add(CellRange.FromCellRange(this.excelDataReader.MergeCells[i]));
                    }
                }

                // Извлечение информации из всех строк и колонок
                if (extractInfoFromAllRowsAndColumns)
                {
                    page.FillInfoFromAllRowsAndColumns();
                    page.FillCellRangeInfo();
                }

                index++;
            }
            while (this.excelDataReader.NextResult());
        }

        /// <summary>
        /// Инициализировать DataRow для заполнения значениями из всех строк и колонок
        /// </summary>
        /// <param name="tablePageIndex">Индекс таблицы</param>
        public void FillInfoFromAllRowsAndColumns(int tablePageIndex)
        {
            // Only the upper bound is checked, so an index at or beyond the page count does
            // nothing. The two methods below follow the same rule.
            if (tablePageIndex < this.TablePages.Count)
            {
                this.TablePages[tablePageIndex].FillInfoFromAllRowsAndColumns();
            }
        }

        /// <summary>
        /// Заполнить информацию о группе колонок из DataRow
        /// </summary>
        /// <param name="tablePageIndex">Индекс таблицы</param>
        public void FillCellRangeInfo(int tablePageIndex)
        {
            if (tablePageIndex < this.TablePages.Count)
            {
                this.TablePages[tablePageIndex].FillCellRangeInfo();
            }
        }

        /// <summary>
        /// Удалить все строки из DataRow из группы колонок 
        /// </summary>
        /// <param name="tablePageIndex">Индекс таблицы</param>
        public void RemoveAllCellRangeRows(int tablePageIndex)
        {
            if (tablePageIndex < this.TablePages.Count)
            {
                this.TablePages[tablePageIndex].RemoveAllCellRangeRows();
            }
        }

        /// <summary>
        /// Removes rows by position from one page's DataTable. An out-of-range page, or a null or
        /// empty list, does nothing.
        /// </summary>
        public void RemoveRows(int tablePageIndex, List<int> rowIndexs)
        {
            if (tablePageIndex >= 0 && rowIndexs != null && rowIndexs.Count > 0 && tablePageIndex < TablePages.Count)
            {
                // Sorts the caller's list in place. The loop then walks it from the end, so higher
                // rows go first and the lower positions still to be removed keep their meaning.
                // Example: [3, 1, 3] sorts to [1, 3, 3]; row 3 is removed, the second 3 is skipped
                // as already removed, then row 1 is removed.
                rowIndexs.Sort();
                var removedRowIndexs = new List<int>();
                var dataTable = this.TablePages[tablePageIndex].DataTable;
                for (int i = rowIndexs.Count - 1; i >= 0; i--)
                {
                    // Indexes outside the current row range, or already removed, are ignored.
                    if (rowIndexs[i] >= 0 && rowIndexs[i] < dataTable.Rows.Count && !removedRowIndexs.Contains(rowIndexs[i]))
                    {
                        dataTable.Rows.RemoveAt(rowIndexs[i]);
                        removedRowIndexs.Add(rowIndexs[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Removes columns by position from one page. Duplicate and out-of-range indexes are
        /// dropped without any report.
        /// </summary>
        public void RemoveColumns(int tablePageIndex, params int[] columnIndexs)
        {
            if (tablePageIndex >= 0 && columnIndexs != null && columnIndexs.Length > 0 && tablePageIndex < TablePages.Count)
            {
                var dataTable = this.TablePages[tablePageIndex].DataTable;
                // Removal runs from the highest index down, so each RemoveAt leaves the lower
                // indexes still to be removed where they were. DataTable drops the cells itself.
                foreach (var columnIndex in columnIndexs.Distinct().OrderByDescending(x => x))
                {
                    if (columnIndex >= 0 && columnIndex < dataTable.Columns.Count)
                    {
                        dataTable.Columns.RemoveAt(columnIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Renames columns from the cells of row indexRow, and that row itself stays among the data
        /// rows.
        /// </summary>
        public void SetColumns(int tablePageIndex, int indexRow, int? count = null)
        {
            if (tablePageIndex >= 0 && tablePageIndex < TablePages.Count && indexRow >= 0 && indexRow < TablePages[tablePageIndex].DataTable.Rows.Count)
            {
                // Count is clamped to the row's cell count. Example: a row of 5 cells with count 8
                // renames columns 0 to 4, and a null count does the same.
                if (count == null || count > TablePages[tablePageIndex].DataTable.Rows[indexRow].ItemArray.Length)
                {
                    count = TablePages[tablePageIndex].DataTable.Rows[indexRow].ItemArray.Length;
                }

                for (int i = 0; i < count; i++)
                {
                    // The header cell text becomes the column name. An empty or DBNull cell keeps
                    // the column's name, since a table rejects an empty one.
                    var columnName = TablePages[tablePageIndex].DataTable.Rows[indexRow].ItemArray[i].ToString();
                    // A name already used by another column of the table makes this assignment
                    // throw, because a DataTable keeps column names unique.
                    if (!string.IsNullOrEmpty(columnName))
                        TablePages[tablePageIndex].DataTable.Columns[i].ColumnName = columnName;
                }
            }
        }

        /// <summary>
        /// Renames the first columnNames.Length columns in order. An empty list, or one longer than
        /// the column count, renames nothing. Example: 3 names on a 5-column table rename columns 0
        /// to 2 and leave 3 and 4 as they are.
        /// </summary>
        public void SetColumns(int tablePageIndex, params string[] columnNames)
        {
            if (tablePageIndex >= 0 && tablePageIndex < TablePages.Count && columnNames != null && columnNames.Length > 0 && columnNames.Length <= TablePages[tablePageIndex].DataTable.Columns.Count)
            {
                for (int i = 0; i < columnNames.Length; i++)
                {
                    TablePages[tablePageIndex].DataTable.Columns[i].ColumnName = columnNames[i];
                }
            }
        }

        /// <summary>
        /// Reads only the first sheet. GetColumnsData chooses the header row, data is taken from
        /// the row after it, and a sheet with no rows gives an empty DataTable.
        /// </summary>
        public static DataTable BufferToDataTable(byte[] buffer)
        {
            var result = new DataTable();

            // The reader owns its memory stream, so it is disposed with it.
            using var excelDataReader = GetExcelDataReader(buffer);
            var dataSet = excelDataReader.AsDataSet();
            var dataTable = dataSet.Tables[0];
            if (dataTable.Rows.Count > 0)
            {
                var columnsData = GetColumnsData(dataTable);
                // Merged ranges are converted to CellRange. When the reader reports none they are
                // passed as null, which makes ContainsData accept every column as it stands.
                return GetDataTable((excelDataReader.MergeCells != null) ? excelDataReader.MergeCells.Select(x => CellRange.FromCellRange(x)).ToArray() : null, dataTable, columnsData.Item1, columnsData.Item2, columnsData.Item1 + 1);
            }
            return result;
        }

        /// <summary>
        /// Same as the buffer overload, but it reads the caller's stream directly.
        /// </summary>
        public static DataTable BufferToDataTable(Stream stream)
        {
            var result = new DataTable();

            var excelDataReader = GetExcelDataReader(stream);
            var dataSet = excelDataReader.AsDataSet();
            var dataTable = dataSet.Tables[0];
            if (dataTable.Rows.Count > 0)
            {
                var columnsData = GetColumnsData(dataTable);
                return GetDataTable((excelDataReader.MergeCells != null) ? excelDataReader.MergeCells.Select(x => CellRange.FromCellRange(x)).ToArray() : null, dataTable, columnsData.Item1, columnsData.Item2, columnsData.Item1 + 1);
            }
            return result;
        }

        /// <summary>
        /// Получить ридер данных из буфера
        /// </summary>
        /// <param name="buffer">Буфер</param>
        /// <returns></returns>
        public static IExcelDataReader GetExcelDataReader(byte[] buffer)
        {
            // Registering the code-pages provider makes windows-1251 available through
            // Encoding.GetEncoding on .NET Core and later, where that encoding is not built in.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // CreateReader chooses the reader for the file's format from the stream's content. The
            // fallback encoding applies to text that carries no encoding of its own.
            return ExcelReaderFactory.CreateReader(new MemoryStream(buffer), new ExcelReaderConfiguration()
            {
                FallbackEncoding = Encoding.GetEncoding("windows-1251")
            });
        }

        /// <summary>
        /// Получить ридер данных из потока
        /// </summary>
        /// <param name="stream">Поток</param>
        /// <returns></returns>
        public static IExcelDataReader GetExcelDataReader(Stream stream)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            return ExcelReaderFactory.CreateReader(stream, new ExcelReaderConfiguration()
            {
                FallbackEncoding = Encoding.GetEncoding("windows-1251")
            });
        }

        /// <summary>
        /// Получает данные о колонках
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public static (int indexRow, IEnumerable<(int, string)> columns) GetColumnsData(DataTable dataTable)
        {
            // The header row is the row with the most non-empty text cells. When no row has any,
            // the result is -1 with no columns.
            var firstRowIndex = GetFirstRowIndexMaxNoEmptyCells(dataTable);
            if (firstRowIndex < 0)
            {
                return (-1, new List<(int, string)>());
            }

            IEnumerable<(int, string)> columnsData = null;
            var j = firstRowIndex;
            while (columnsData == null || !columnsData.Any())
            {
                // ItemArray is read at once, so the query stays bound to that row even though j
                // moves on. The filter uses ToString, so numbers and dates count as header text
                // here, although they did not count when the row was chosen.
                columnsData = dataTable.Rows[j++].ItemArray.Select((x, index) => (index, x)).Where(x => !string.IsNullOrEmpty(x.Item2.ToString())).Select(x => (x.Item1, x.Item2.ToString()));

                if (j >= dataTable.Rows.Count)
                {
                    break;
                }
            }

            if (columnsData == null)
            {
                return (-1, new List<(int, string)>());
            }
            // j has already moved past the row used, so j - 1 is that row. Example: rows
            // ["Report", "", ""], ["Name", "Age", "City"] and ["Bob", 30, ""] hold 1, 3 and 1 text
            // cells, so the result is row 1 with (0, Name), (1, Age), (2, City).
            return (j - 1, columnsData);
        }

        /// <summary>
        /// Получить диапазоны ячеек из паттерна
        /// </summary>
        /// <param name="originCellRange">Оригинальные диапазоны ячеек</param>
        /// <param name="columnsData">Строка из данных колонок для шаблона данных</param>
        /// <param name="valuesPattern">Шаблон данных относительно колонок</param>
        /// <param name="index">Индекс строки из шаблона данных</param>
        /// <returns></returns>
        public static CellRange[] GetCellRangesFromPattern(CellRange[] originCellRange, IEnumerable<(int, string)> columnsData, IEnumerable<(int, int)> valuesPattern, int index)
        {
            // Keeps every original range and adds one single-row range on row index for each
            // pattern entry wider than one column.
            var list = originCellRange.ToList();
            list.AddRange(valuesPattern.Select((x, tindex) => (x, tindex)).Where(x => x.x.Item2 > 1).Select(x =>
            {
                var indexCellRange = x.x.Item1;
                // The pattern entry at position n is placed at the column of the nth header, or at
                // the entry's own column when there are fewer headers. Example: entry (2, 3) at
                // position 1, with headers (0, A) and (4, B) and index 5, gives columns 4 to 6 on
                // row 5.
                var headerColumns = columnsData.Where((t, kindex) => kindex == x.tindex).ToList();
                if (headerColumns.Count > 0)
                {
                    indexCellRange = headerColumns[0].Item1;
                }
                return new CellRange()
                {
                    FromColumn = indexCellRange,
                    ToColumn = indexCellRange + x.x.Item2 - 1,
                    FromRow = index,
                    ToRow = index
                };
            }));
            return list.ToArray();
        }

        /// <summary>
        /// Получить данные для определённой колонки. Учитывается строка - шаблон данных, где подсчитываются объединённые колонки
        /// </summary>
        /// <param name="originCellRange">Базовые диапазоны колонок для шаблона данных</param>
        /// <param name="originMaxNoEmptyCellRow">Базовая строка, по которой создавался шаблон данных</param>
        /// <param name="otherCellRange">Новые диапазоны колонок для анализа</param>
        /// <param name="columnRowIndex">Индекс строки колонок в новой таблице для анализа</param>
        /// <param name="otherColumnData">Новые данные колонок для анализа</param>
        /// <param name="otherValuesPattern">Новый шаблон данных для анализа</param>
        /// <returns></returns>
        public static IEnumerable<(int index, string value)> GetColumnDataFromPattern(CellRange[] originCellRange, int originMaxNoEmptyCellRow, CellRange[] otherCellRange, int columnRowIndex, IEnumerable<(int index, string value)> otherColumnData, IEnumerable<(int, int)> otherValuesPattern)
        {
            IEnumerable<CellRange> maxCellRangeEnumerable;
            // maxCellRangeEnumerable holds the origin ranges that cover the reference row. It is
            // assigned only when originCellRange is not null, and only the paths below read it.
            if (originCellRange == null || !(maxCellRangeEnumerable = originCellRange.Where(x => originMaxNoEmptyCellRow >= x.FromRow && originMaxNoEmptyCellRow <= x.ToRow)).Any())
            {
                // With no such ranges, positions restart at the first column's index and each
                // value advances by the width the pattern gives its column, or 1 if the column is
                // not listed. Example: columns (2, A), (3, B), (5, C) with pattern [(3, 2)] land
                // at 2, 3 and 5. This needs at least one column, because First is called on the
                // list.
                int index = otherColumnData.First().index;
                // ToList runs the walk once. Enumerating the lazy Select a second time would keep
                // advancing the shared counter index.
                return otherColumnData.Select(value =>
                {
                    int diff = 1;
                    var enumerable = otherValuesPattern.Where(x => x.Item1 == value.index);
                    if (enumerable.Any())
                    {
                        diff = enumerable.First().Item2;
                    }
                    int savedIndex = index;
                    index += diff;

                    return (savedIndex, value.value);
                }).ToList();
            }

            if (otherCellRange != null)
            {
                // These are the other table's ranges that cover its header row. When each of them
                // matches an origin range column for column, including when there are none, the
                // data is taken as already aligned and returned unchanged.
                var otherCellRangeEnumerable = otherCellRange.Where(x => columnRowIndex >= x.FromRow && columnRowIndex <= x.ToRow);
                if (!otherCellRangeEnumerable.Select(cX => maxCellRangeEnumerable.Where(maxX => cX.FromColumn == maxX.FromColumn && cX.ToColumn == maxX.ToColumn).Any()).Where(x => !x).Any())
                {
                    return otherColumnData;
                }
                else if (otherCellRangeEnumerable.Any() && maxCellRangeEnumerable.Any())
                {
                    // Reached whenever otherCellRange is given and some merge differs. Each value
                    // takes the pattern width at its position, 1 by default, but an origin range
                    // covering the current column overrides it with that range's width.
                    int nextColumnIndex = otherColumnData.First().index;
                    return otherColumnData.Select((value, index) =>
                    {
                        int diff = 1;
                        var enumerable = otherValuesPattern.Where((x, tindex) => index == tindex);
                        if (enumerable.Any())
                        {
                            diff = enumerable.First().Item2;
                        }
                        int columnIndex = nextColumnIndex;
                        var savedMaxCellRange = maxCellRangeEnumerable.Where(x => columnIndex >= x.FromColumn && columnIndex <= x.ToColumn);
                        if (savedMaxCellRange.Any())
                        {
                            diff = savedMaxCellRange.Select(x => x.ToColumn - x.FromColumn + 1).First();
                        }
                        nextColumnIndex += diff;

                        return (columnIndex, diff, value.value);
                    }).Select(x => (x.Item1, x.value)).ToList();
                }
            }

            // Reached only when otherCellRange is null. Positions are laid over the origin merges,
            // jumping a range's full width where one covers the current column and 1 otherwise.
            // Example: an origin range over columns 1 to 3 and columns (1, A), (2, B), (3, C) give
            // positions 1, 4 and 5.
            int nextIndex = otherColumnData.First().index;
            return otherColumnData.Select(value =>
            {
                int columnIndex = nextIndex;
                var savedMaxCellRange = maxCellRangeEnumerable.Where(x => nextIndex >= x.FromColumn && nextIndex <= x.ToColumn);
                if (savedMaxCellRange.Any())
                {
                    nextIndex += (savedMaxCellRange.Select(x => x.ToColumn - x.FromColumn + 1).First());
                }
                else
                {
                    nextIndex++;
                }

                return (columnIndex, value.value);
            }).ToList();
        }

        /// <summary>
        /// Получает индекст строки, который содержит наибольшее число не пустых колонок для заголовков
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public static int GetFirstRowIndexMaxNoEmptyCells(DataTable dataTable)
        {
            // Counts only string cells, so a row of numbers scores 0. The strict comparison keeps
            // the earliest row on a tie, and -1 means no row has any text.
            int rowResultIndex = -1;
            int oldCount = 0;
            for (int index = 0; index < dataTable.Rows.Count; index++)
            {
                int newCount = dataTable.Rows[index].ItemArray.Where(x => !string.IsNullOrEmpty(x as string)).Count();
                if (oldCount < newCount)
                {
                    rowResultIndex = index;
                    oldCount = newCount;
                }
            }
            return rowResultIndex;
        }

        public static int GetFirstRowIndexColumnPattern(DataTable dataTable, CellRange[] cellRanges, IEnumerable<int> columnIndexs)
        {
            // Finds the first row in which enough cells fit the wanted columns. With no ranges at
            // all the answer is row 0, and -1 means no row fits.
            int result = -1;
            if (cellRanges != null)
            {
                for (int indexRow = 0; indexRow < dataTable.Rows.Count; indexRow++)
                {
                    var fittingCellCount = dataTable.Rows[indexRow].ItemArray.Select((value, indexColumn) =>
                    {
                        // Only single-row ranges are considered. A cell under exactly one such
                        // range scores the number of wanted columns inside it, a cell under
                        // several scores -1, and a free cell scores 1. Only cells scoring exactly
                        // 1 are counted.
                        var coveringRanges = cellRanges.Where(range => range.ToRow - range.FromRow == 0 && indexRow >= range.FromRow && indexRow <= range.ToRow && indexColumn >= range.FromColumn && indexColumn <= range.ToColumn);

                        if (coveringRanges.Count() == 1)
                        {
                            var range = coveringRanges.First();
                            return columnIndexs.Where(columnIndex => columnIndex >= range.FromColumn && columnIndex <= range.ToColumn).Count();
                        }
                        else if (coveringRanges.Count() > 1)
                        {
                            return -1;
                        }

                        return 1;
                    }).Where(x => x == 1 && x >= 0).Count();
                    // Example: wanted columns 0 and 2, and a row of three cells with a one-row
                    // merge over columns 0 to 1. Cells 0 and 1 each score 1 and cell 2 scores 1,
                    // so the count is 3, which is at least 2, and that row is returned.
                    if (fittingCellCount >= columnIndexs.Count())
                    {
                        return indexRow;
                    }
                }
            }
            else
            {
                return 0;
            }
            return result;
        }

        public static DataTable GetDataTable(CellRange[] cellRanges, DataTable originDataTable, int indexRowColumns, IEnumerable<(int, string)> columnsData, int firstRowIndex)
        {
            IEnumerable<(int, int)> valuesPattern = null;
            // Convenience overload that discards the pattern recorded for the first added row.
            return GetDataTable(cellRanges, originDataTable, indexRowColumns, columnsData, firstRowIndex, ref valuesPattern);
        }

        public static DataTable GetDataTable(CellRange[] cellRanges, DataTable originDataTable, int indexRowColumns, IEnumerable<(int, string)> columnsData, int firstRowIndex, ref IEnumerable<(int, int)> valuesPattern)
        {
            var dataTable = new DataTable();
            // A negative header row index gives an empty table with no columns.
            if (indexRowColumns >= 0)
            {
                // Records, for each column position across all rows, whether any row holds a
                // non-empty string there. The loop below uses it to count which merged columns
                // actually carry data.
                var mergedColumns = AsEnumerable(originDataTable.Rows).Select(x => x.ItemArray.Select((value, index) => (index, string.IsNullOrEmpty(value as string))).ToList()).SelectMany(x => x).GroupBy(x => x.Item1).Select(x => (x.Key, x.Where(xt => !xt.Item2).Any()));
                // One string column is created per header, named by its text. Two headers with the
                // same text make AddRange throw, because column names must be unique.
                dataTable.Columns.AddRange(columnsData.Select(x => new DataColumn(x.Item2, typeof(string))).ToArray());
                var columnIndexEnumerable = columnsData.Select(c => c.Item1);
                var cachedContainsData = new Dictionary<int, (bool, List<int>)>();
                for (int i = firstRowIndex; i < originDataTable.Rows.Count; i++)
                {
                    // These are the current row's cells at the header column positions, in column
                    // order. Rows with no text in any of them are skipped.
                    var headerCells = originDataTable.Rows[i].ItemArray.Select((x, index) => (index, x)).Where(x => columnIndexEnumerable.Contains(x.Item1));
                    if (headerCells.Where(x => !string.IsNullOrEmpty(x.Item2 as string)).Any())
                    {
                        var columnValues = headerCells.Select(x => x.Item2).ToArray();

                        var isAdded = true;
                        var savedValuesPattern = new List<(int, int)>();
                        if (valuesPattern == null)
                        {
                            savedValuesPattern = new List<(int, int)>();
                        }
                        for (int j = 0; j < columnValues.Length; j++)
                        {
                            var columnIndex = headerCells.ElementAt(j).Item1;
                            var pattern = (columnIndex, 1);
                            //Если колонка была объединенной во всех строках

                            if (!cachedContainsData.TryGetValue(columnIndex, out (bool, List<int>) containsData))
                            {
                                // ContainsData depends only on the column and the header row, not
                                // on row i. A column it rejects therefore rejects every row, and
                                // the table is left with no rows.
                                containsData = ContainsData(cellRanges, columnIndex, indexRowColumns, columnIndexEnumerable);
                            }

                            if (!containsData.Item1)
                            {
                                isAdded = false;
                                break;
                            }
                            else if (containsData.Item2.Count > 0)
                            {
                                var newValue = "";
                                for (int k = 0; k < containsData.Item2.Count; k++)
                                {
                                    // Cells under a one-row header merge are joined with single
                                    // spaces in column order, and ToString turns DBNull into empty
                                    // text. Example: a header merged over columns 0 to 1 with
                                    // cells "12" and "B" gives "12 B".
                                    newValue += ((k > 0) ? " " : "") + originDataTable.Rows[i].ItemArray[containsData.Item2[k]].ToString();
                                    // The width starts at 1 and grows by one for each merged
                                    // column that holds text in some row, so two such columns give
                                    // 3.
                                    if (mergedColumns.Where(x => x.Item1 == containsData.Item2[k]).First().Item2)
                                    {
                                        pattern.Item2 += 1;
                                    }
                                }
                                // After a join, every value of the row becomes its ToString text,
                                // not only the joined value.
                                var columnValuesList = columnValues.Select(x => x.ToString()).ToList();
                                columnValuesList[j] = newValue;
                                columnValues = columnValuesList.ToArray();
                            }
                            if (valuesPattern == null)
                            {
                                savedValuesPattern.Add(pattern);
                            }
                        }

                        if (isAdded)
                        {
                            // Rows are added in sheet order, starting at firstRowIndex. The first
                            // added row's pattern is kept.
                            valuesPattern = valuesPattern ?? savedValuesPattern.AsEnumerable();
                            var newRow = dataTable.NewRow();
                            newRow.ItemArray = columnValues;
                            dataTable.Rows.Add(newRow);
                        }
                    }
                }
            }
            return dataTable;
        }

        public static IEnumerable<(int, int)> GetValuesPattern(CellRange[] cellRanges, DataTable originDataTable, int indexRowColumns, IEnumerable<(int, string)> columnsData, int firstRowIndex)
        {
            // Returns the (column, width) pattern of the first row that GetDataTable would add.
            // The list is empty when no row qualifies or the header row index is negative.
            IEnumerable<(int, int)> result = new List<(int, int)>();
            if (indexRowColumns >= 0)
            {
                var mergedColumns = AsEnumerable(originDataTable.Rows).Select(x => x.ItemArray.Select((value, index) => (index, string.IsNullOrEmpty(value as string))).ToList()).SelectMany(x => x).GroupBy(x => x.Item1).Select(x => (x.Key, x.Where(xt => !xt.Item2).Any()));
                var columnIndexEnumerable = columnsData.Select(c => c.Item1);
                var cachedContainsData = new Dictionary<int, (bool, List<int>)>();
                for (int i = firstRowIndex; i < originDataTable.Rows.Count; i++)
                {
                    var headerCells = originDataTable.Rows[i].ItemArray.Select((x, index) => (index, x)).Where(x => columnIndexEnumerable.Contains(x.Item1));
                    if (headerCells.Where(x => !string.IsNullOrEmpty(x.Item2 as string)).Any())
                    {
                        var columnValues = headerCells.Select(x => x.Item2).ToArray();

                        var isAdded = true;
                        var savedValuesPattern = new List<(int, int)>();
                        for (int j = 0; j < columnValues.Length; j++)
                        {
                            var columnIndex = headerCells.ElementAt(j).Item1;
                            var pattern = (columnIndex, 1);
                            //Если колонка была объединенной во всех строках

                            if (!cachedContainsData.TryGetValue(columnIndex, out (bool, List<int>) containsData))
                            {
                                containsData = ContainsData(cellRanges, columnIndex, indexRowColumns, columnIndexEnumerable);
                            }

                            if (!containsData.Item1)
                            {
                                isAdded = false;
                                break;
                            }
                            else if (containsData.Item2.Count > 0)
                            {
                                // The width restarts at 0 here and counts only merged columns that
                                // hold text in some row. Example: a header merged over columns 0
                                // to 1, both holding text somewhere, gives (0, 2), while an
                                // unmerged column stays at (c, 1).
                                pattern.Item2 = 0;
                                var newValue = "";
                                for (int k = 0; k < containsData.Item2.Count; k++)
                                {
                                    newValue += ((k > 0) ? " " : "") + (originDataTable.Rows[i].ItemArray[containsData.Item2[k]] as string);
                                    if (mergedColumns.Where(x => x.Item1 == containsData.Item2[k]).First().Item2)
                                    {
                                        pattern.Item2 += 1;
                                    }
                                }
                                var columnValuesList = columnValues.Select(x => x.ToString()).ToList();
                                columnValuesList[j] = newValue;
                                columnValues = columnValuesList.ToArray();
                            }
                            savedValuesPattern.Add(pattern);
                        }

                        if (isAdded)
                        {
                            // The loop stops at the first accepted row.
                            result = savedValuesPattern.AsEnumerable();
                            break;
                        }
                    }
                }
            }
            return result;
        }

        public static (bool, List<int>) ContainsData(CellRange[] cellRanges, int columnIndex, int indexRowColumns, IEnumerable<int> columnIndexs)
        {
            // Without ranges, every column is accepted as it stands. The result is (accepted,
            // columns to join), and an empty list means the cell is used alone.
            if (cellRanges == null)
            {
                return (true, new List<int>());
            }
            // These are the ranges covering this column on the header row. Only the first of them
            // is examined.
            var result = cellRanges.Where(x => columnIndex >= x.FromColumn && columnIndex <= x.ToColumn && indexRowColumns >= x.FromRow && indexRowColumns <= x.ToRow);
            if (result.Any())
            {
                var cellRange = result.First();
                // A merge spanning several rows rejects the column.
                if (cellRange.ToRow - cellRange.FromRow > 0)
                {
                    return (false, null);
                }

                var columns = columnIndexs.Select(x => (x, x >= cellRange.FromColumn && x <= cellRange.ToColumn)).Where(x => x.Item2);

                if (columns.Any())
                {
                    // The column is accepted only when the merge contains exactly one header and
                    // that header is this column, and then the result lists every column of the
                    // merge. Example: a merge on the header row over columns 0 to 2 with headers 0
                    // and 2 is rejected; with header 0 alone it gives [0, 1, 2].
                    if (columns.Count() == 1 && columns.First().x == columnIndex)
                    {
                        var resultList = Enumerable.Range(cellRange.FromColumn, cellRange.ToColumn - cellRange.FromColumn + 1).ToList();
                        return (true, resultList);
                    }
                    return (false, null);
                }
                else
                {
                    return (false, null);
                }
            }
            // No merge covers the column on the header row, so the column is accepted alone.
            return (true, new List<int>());
        }

        /// <summary>
        /// Copies the rows into a new list so that LINQ can be used on the non-generic
        /// DataRowCollection. Rows added or removed later do not change the copy.
        /// </summary>
        public static IEnumerable<DataRow> AsEnumerable(DataRowCollection obj)
        {
            List<DataRow> list = new List<DataRow>();
            for (int i = 0; i < obj.Count; i++)
            {
                list.Add(obj[i]);
            }
            return list.AsEnumerable();
        }

        /// <summary>
        /// Column counterpart of the row helper above, with the same snapshot behaviour.
        /// </summary>
        public static IEnumerable<DataColumn> AsEnumerable(DataColumnCollection obj)
        {
            List<DataColumn> list = new List<DataColumn>();
            for (int i = 0; i < obj.Count; i++)
            {
                list.Add(obj[i]);
            }
            return list.AsEnumerable();
        }
    }
}
