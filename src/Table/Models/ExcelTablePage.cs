/*
 * Wraps one DataTable plus a list of CellRange objects and builds lookup structures over them.
 * FillInfoFromAllRowsAndColumns scans the table for non-empty cells, and FillCellRangeInfo indexes
 * CellRanges by start and end row, start and end column, span size and covered cell.
 * GetRowsWhereCellRangeRow reads ColumnsMap, so FillCellRangeInfo must run first.
 * RemoveAllCellRangeRows deletes every row covered by a range and empties CellRanges, so maps
 * built earlier still describe the removed ranges until FillCellRangeInfo runs again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CalvaTo.FileParsers.Table.Interfaces;

namespace CalvaTo.FileParsers.Table.Models
{
    public class ExcelTablePage : ITablePage
    {
        /// <summary>
        /// CellRanges starts empty; the row statistics and all six maps stay null until their fill
        /// methods run.
        /// </summary>
        public ExcelTablePage(DataTable dataTable)
        {
            DataTable = dataTable;
            CellRanges = new List<CellRange>();
        }
        public List<CellRange> CellRanges { get; private set; }
        public DataTable DataTable { get; private set; }

        /// <summary>
        /// One list per row visited, holding the column indexes whose text is not empty; set by
        /// FillInfoFromAllRowsAndColumns.
        /// </summary>
        public List<List<int>> NoEmptyRowCells { get; private set; }

        public int MaxNoEmptyCellInRowsCount { get; private set; }

        /// <summary>
        /// Row indexes whose non-empty cell count equals MaxNoEmptyCellInRowsCount.
        /// </summary>
        public List<int> RowsMaxNoEmptyCellCount { get; private set; }

        /// <summary>
        /// Key - Row Index Start, value - <Row Index End, list of Ranges>
        /// </summary>
        public Dictionary<int, Dictionary<int, List<CellRange>>> RowsMap { get; private set; }

        /// <summary>
        /// Key - Column Index Start, value - <Column Index End, list of Ranges>
        /// </summary>
        public Dictionary<int, Dictionary<int, List<CellRange>>> ColumnsMap { get; private set; }

        /// <summary>
        /// Key - range row count, value - list of ranges
        /// </summary>
        public Dictionary<int, List<CellRange>> RowCellRangeSizeMap { get; private set; }

        /// <summary>
        /// Key - range column count, value - list of ranges
        /// </summary>
        public Dictionary<int, List<CellRange>> ColumnCellRangeSizeMap { get; private set; }

        /// <summary>
        /// Key - Row Index, value - <Cell Index, Cell Range Map>
        /// </summary>
        public Dictionary<int, Dictionary<int, CellRange>> MapCellRangesForCells_Rows { get; private set; }

        /// <summary>
        /// Key - Cell Index, value - <Row Index, Cell Range Map>
        /// </summary>
        public Dictionary<int, Dictionary<int, CellRange>> MapCellRangesForCells_Columns { get; private set; }

        /// <summary>
        /// Set cell range in order fromRow - ascending ( Support BinarySearch )
        /// </summary>
        /// <param name="cellRanges"></param>
        public static List<CellRange> SortCellRangeWithRows(List<CellRange> cellRanges)
        {
            // A null or empty list is returned as the same instance; otherwise a new list is built
            // and the input is left unchanged.
            if (cellRanges != null && cellRanges.Count > 0)
            {
                // Groups input positions by FromRow, keeping input order inside each group, so
                // ranges with equal FromRow keep their relative order. Example: FromRow values [5,
                // 2, 5] give groups {5: [0, 2], 2: [1]}, sorted keys [2, 5], result [item1, item0,
                // item2].
                var indexCellRangesByRows = new Dictionary<int, List<int>>();
                for (var i = 0; i < cellRanges.Count; i++)
                {
                    if (!indexCellRangesByRows.TryGetValue(cellRanges[i].FromRow, out var indexCellRanges))
                    {
                        indexCellRangesByRows.Add(cellRanges[i].FromRow, indexCellRanges = new List<int>());
                    }
                    indexCellRanges.Add(i);
                }
                var cellRangesRowKeys = indexCellRangesByRows.Keys.ToList();
                cellRangesRowKeys.Sort();
                var sortedCellRanges = new List<CellRange>();
                for (var i = 0; i < cellRangesRowKeys.Count; i++)
                {
                    foreach (var cellRangePos in indexCellRangesByRows[cellRangesRowKeys[i]])
                    {
                        sortedCellRanges.Add(cellRanges[cellRangePos]);
                    }
                }
                return sortedCellRanges;
            }
            return cellRanges;
        }

        /// <summary>
        /// Fill list of max number of no empty cells in rows
        /// </summary>
        public void FillInfoFromAllRowsAndColumns()
        {
            // Every call replaces the previous results instead of appending to them.
            NoEmptyRowCells = new List<List<int>>();
            int maxNoEmptyCellsInRows = 0;
            List<int> maxRowAllCellNoEmptyIndexes = new List<int>();
            int rowI = 0;
            // rowI advances for every row, so the indexes stored in RowsMaxNoEmptyCellCount are
            // positions in DataTable.Rows.
            foreach (DataRow row in DataTable.Rows)
            {
                if (row != null)
                {
                    List<int> noEmptyCellIndexes = new List<int>();
                    NoEmptyRowCells.Add(noEmptyCellIndexes);
                    for (int celli = 0; celli < row.ItemArray.Length; celli++)
                    {
                        // DBNull.Value converts to an empty string, so null database values count
                        // as empty cells.
                        string cellValue = row.ItemArray[celli].ToString();
                        if (!string.IsNullOrEmpty(cellValue))
                        {
                            noEmptyCellIndexes.Add(celli);
                        }
                    }

                    // A strictly higher count restarts the list and an equal count extends it.
                    // Example: counts [2, 3, 3, 1] give max 3 with rows [1, 2]. If every row is
                    // empty, max stays 0 and every row index is listed; an empty table gives 0 and
                    // an empty list.
                    if (maxNoEmptyCellsInRows < noEmptyCellIndexes.Count)
                    {
                        maxNoEmptyCellsInRows = noEmptyCellIndexes.Count;
                        maxRowAllCellNoEmptyIndexes = new List<int> { rowI };
                    }
                    else if (maxNoEmptyCellsInRows == noEmptyCellIndexes.Count)
                    {
                        maxRowAllCellNoEmptyIndexes.Add(rowI);
                    }
                }
                rowI++;
            }
            RowsMaxNoEmptyCellCount = maxRowAllCellNoEmptyIndexes;
            MaxNoEmptyCellInRowsCount = maxNoEmptyCellsInRows;
        }

        /// <summary>
        /// Remove all cell range rows
        /// </summary>
        public void RemoveAllCellRangeRows()
        {
            // Collects each row index covered by any range once, from FromRow to ToRow inclusive,
            // so overlapping ranges do not remove a row twice.
            var rowIndexes = new List<int>();

            foreach (var cellRange in CellRanges)
            {
                // The count is ToRow - FromRow + 1; a ToRow lower than FromRow - 1 makes it
                // negative and Enumerable.Range throws.
                foreach (var row in Enumerable.Range(cellRange.FromRow, cellRange.ToRow - cellRange.FromRow + 1))
                {
                    if (!rowIndexes.Contains(row))
                    {
                        rowIndexes.Add(row);
                    }
                }
            }
            rowIndexes.Sort();
            // Removes from the highest index down so each removal does not shift rows still
            // waiting to be removed. Example: for [1, 3], removing 1 first would move the original
            // row 4 to index 3 and delete it instead.
            for (int i = rowIndexes.Count - 1; i >= 0; i--)
            {
                // Indexes beyond the current row count are skipped.
                if(rowIndexes[i] < DataTable.Rows.Count)
                {
                    DataTable.Rows.RemoveAt(rowIndexes[i]);
                }
            }
            // Clearing the ranges matters because their row indexes no longer match the shortened
            // table.
            CellRanges.Clear();
        }

        /// <summary>
        /// Fill cell range info
        /// </summary>
        public void FillCellRangeInfo()
        {
            // All maps are rebuilt from scratch, so this must be called again after CellRanges
            // changes.
            RowsMap = new Dictionary<int, Dictionary<int, List<CellRange>>>();
            ColumnsMap = new Dictionary<int, Dictionary<int, List<CellRange>>>();
            RowCellRangeSizeMap = new Dictionary<int, List<CellRange>>();
            ColumnCellRangeSizeMap = new Dictionary<int, List<CellRange>>();
            MapCellRangesForCells_Rows = new Dictionary<int, Dictionary<int, CellRange>>();
            MapCellRangesForCells_Columns = new Dictionary<int, Dictionary<int, CellRange>>();
            foreach (var cellRange in CellRanges)
            {
                // Example: a range over rows 2..4 and columns 1..3 goes into RowsMap[2][4],
                // RowCellRangeSizeMap[3], ColumnsMap[1][3] and ColumnCellRangeSizeMap[3].
                if (!RowsMap.TryGetValue(cellRange.FromRow, out var rowIndexes))
                {
                    RowsMap.Add(cellRange.FromRow, rowIndexes = new Dictionary<int, List<CellRange>>());
                }

                if (!rowIndexes.TryGetValue(cellRange.ToRow, out var rowCellRanges))
                {
                    rowIndexes.Add(cellRange.ToRow, rowCellRanges = new List<CellRange>());
                }
                rowCellRanges.Add(cellRange);
                var newRowCellRangeSize = cellRange.ToRow - cellRange.FromRow + 1;
                if (!RowCellRangeSizeMap.TryGetValue(newRowCellRangeSize, out var rowCellRangeSizeCellRanges))
                {
                    RowCellRangeSizeMap.Add(newRowCellRangeSize, rowCellRangeSizeCellRanges = new List<CellRange>());
                }
                rowCellRangeSizeCellRanges.Add(cellRange);


                if (!ColumnsMap.TryGetValue(cellRange.FromColumn, out var columnIndexes))
                {
                    ColumnsMap.Add(cellRange.FromColumn, columnIndexes = new Dictionary<int, List<CellRange>>());
                }
                if (!columnIndexes.TryGetValue(cellRange.ToColumn, out var columnCellRanges))
                {
                    columnIndexes.Add(cellRange.ToColumn, columnCellRanges = new List<CellRange>());
                }
                columnCellRanges.Add(cellRange);
                var newColumnCellRangeSize = cellRange.ToColumn - cellRange.FromColumn + 1;
                if (!ColumnCellRangeSizeMap.TryGetValue(newColumnCellRangeSize, out var columnCellRangeSizeCellRanges))
                {
                    ColumnCellRangeSizeMap.Add(newColumnCellRangeSize, columnCellRangeSizeCellRanges = new List<CellRange>());
                }
                columnCellRangeSizeCellRanges.Add(cellRange);


                // Both sequences are inclusive, so the loops below visit every cell of the range;
                // a 3-row by 3-column range adds 9 entries to each per-cell map.
                var rowIndexItems = Enumerable.Range(cellRange.FromRow, cellRange.ToRow - cellRange.FromRow + 1);
                var columnIndexItems = Enumerable.Range(cellRange.FromColumn, cellRange.ToColumn - cellRange.FromColumn + 1);

                foreach (var rowIndex in rowIndexItems)
                {
                    if (!MapCellRangesForCells_Rows.TryGetValue(rowIndex, out var rowCellMap))
                    {
                        MapCellRangesForCells_Rows.Add(rowIndex, rowCellMap = new Dictionary<int, CellRange>());
                    }

                    foreach (var columnIndex in columnIndexItems)
                    {
                        // Dictionary.Add throws if another range already claimed this cell, so
                        // CellRanges must not overlap for this method to finish.
                        rowCellMap.Add(columnIndex, cellRange);
                        if (!MapCellRangesForCells_Columns.TryGetValue(columnIndex, out var columnCellMap))
                        {
                            MapCellRangesForCells_Columns.Add(columnIndex, columnCellMap = new Dictionary<int, CellRange>());
                        }
                        columnCellMap.Add(rowIndex, cellRange);
                    }
                }
            }
        }

        /// <summary>
        /// Get list of celll ranges for points (Row, Column)
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public List<List<CellRange>> GetCellRangesForPoints(List<(int, int)> points)
        {
            // One result list per point, created lazily inside the range loop; with no CellRanges
            // the result is an empty list rather than one empty list per point.
            var result = new List<List<CellRange>>();
            foreach (var cellRange in CellRanges)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    if (result.Count <= i)
                    {
                        result.Add(new List<CellRange>());
                    }
                    // A range matches when the point's row lies in its row span or the point's
                    // column lies in its column span, not only when it contains the point.
                    // Example: point (5, 1) matches a range over rows 2..4 and columns 1..3
                    // because column 1 falls in 1..3.
                    if ((points[i].Item1 >= cellRange.FromRow && points[i].Item1 <= cellRange.ToRow) ||
                        (points[i].Item2 >= cellRange.FromColumn && points[i].Item2 <= cellRange.ToColumn))
                    {
                        result[i].Add(cellRange);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get all rows whare a single-row cell range goes from column, to column
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="indexRow"></param>
        /// <returns></returns>
        public List<DataRow> GetRowsWhereCellRangeRow(int from, int to, out List<int> indexRow)
        {
            // ColumnsMap is only set by FillCellRangeInfo.
            if (ColumnsMap == null)
            {
                throw new NullReferenceException($"{nameof(ExcelTablePage)}.ColumnMap is null!");
            }
            indexRow = new List<int>();
            // Only ranges whose column span is exactly from..to are considered.
            if (ColumnsMap.TryGetValue(from, out var columnIndexes) && columnIndexes.TryGetValue(to, out var columnCellRanges))
            {
                foreach (var cellRange in columnCellRanges)
                {
                    // A zero row difference means the range covers a single row.
                    if(cellRange.ToRow - cellRange.FromRow == 0)
                    {
                        indexRow.Add(cellRange.FromRow);
                    }
                }
            }
            // Rows are returned in ascending table order regardless of range order, and indexRow
            // gives the caller the matching positions.
            indexRow.Sort();
            var result = new List<DataRow>();
            foreach (var index in indexRow)
            {
                // Indexes go straight into DataTable.Rows, so the map must have been built against
                // the table's current rows.
                result.Add(DataTable.Rows[index]);
            }
            return result;
        }
    }
}
