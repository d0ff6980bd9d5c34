/*
 * A table page exposes a list of CellRange values and a DataTable.
 */
using CalvaTo.FileParsers.Table.Models;
using System.Collections.Generic;
using System.Data;

namespace CalvaTo.FileParsers.Table.Interfaces
{
    public interface ITablePage
    {
        List<CellRange> CellRanges { get; }
        DataTable DataTable { get; }
    }
}
