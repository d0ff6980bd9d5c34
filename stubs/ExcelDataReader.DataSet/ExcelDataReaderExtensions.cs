// Stand-in for the package ExcelDataReader.DataSet, which no registry here serves: only the
// AsDataSet extension that the library calls, written from its callers in src/Table/Formats/Excel.cs.
using System;
using System.Data;

namespace ExcelDataReader
{
    /// <summary>
    /// Reads a whole workbook into a DataSet.
    /// </summary>
    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// Reads every sheet into a DataTable named after it: object columns, one row per sheet row
        /// (empty rows kept) and DBNull for empty cells. The reader is then back on its first sheet.
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader self)
        {
            var result = new DataSet();
            do
            {
                var table = new DataTable(self.Name);
                while (self.Read())
                {
                    while (table.Columns.Count < self.FieldCount)
                        table.Columns.Add(null, typeof(object));
                    var values = new object[table.Columns.Count];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = i < self.FieldCount ? self.GetValue(i) ?? DBNull.Value : DBNull.Value;
                    table.Rows.Add(values);
                }
                result.Tables.Add(table);
            }
            while (self.NextResult());
            self.Reset();
            return result;
        }
    }
}
