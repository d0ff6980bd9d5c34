using CalvaTo.FileParsers.Document.Interfaces;
using System.Collections.Generic;
using System.Data;
using CalvaTo.FileParsers.Table.Interfaces;
using CalvaTo.FileParsers.Table.Models;

namespace CalvaTo.FileParsers.Document.Models
{
    /// <summary>
    /// Table element wrapping a DataTable, with merged cell ranges and, where the DataTable changed
    /// the columns, their source indexes.
    /// </summary>
    public class DocumentTable : IDocumentElement, ITablePage
    {
        /// <summary>
        /// Датаблица таблицы.
        /// </summary>
        public DataTable DataTable { get; private set; }

        public List<CellRange> CellRanges { get; private set; }

        /// <summary>
        /// Оригинальные индексы колонок.
        /// Датаблица может делать ряды уникальными и склеивать колонки поэтому необходимо хранить оригинальные индексы колонок слейвов.
        /// </summary>
        public List<int> OriginColumnIndexs { get; private set; }

        /// <summary>
        /// Признак того что колонки оригинальны.
        /// </summary>
        public bool IsOriginColumns { get; private set; }

        /// <summary>
        /// Both lists start empty; isOriginColumns says whether the DataTable columns match the
        /// source columns.
        /// </summary>
        public DocumentTable(DataTable dataTable, bool isOriginColumns = true)
        {
            DataTable = dataTable;
            CellRanges = new List<CellRange> ();
            OriginColumnIndexs = new List<int>();
            IsOriginColumns = isOriginColumns;
        }
    }
}
