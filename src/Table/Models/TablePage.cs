using System.Collections.Generic;
using System.Data;
using CalvaTo.FileParsers.Table.Interfaces;

namespace CalvaTo.FileParsers.Table.Models
{
    /// <summary>
    /// A page read from delimited text. It never fills CellRanges itself.
    /// </summary>
    public class TablePage : ITablePage
    {
        public TablePage(DataTable dataTable, bool isOriginColumns = true)
        {
            DataTable = dataTable;
            CellRanges = new List<CellRange>();
            IsOriginColumns = isOriginColumns;
        }

        /// <summary>
        /// <para>TRUE - If a original first row is column names</para>
        /// <para>FALSE - If first row will adding as a new row in table</para>
        /// </summary>
        public bool IsOriginColumns { get; private set; }

        public DataTable DataTable { get; private set; }
        public List<CellRange> CellRanges { get; private set; }
    }
}
