using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Text;
using CalvaTo.FileParsers.Table.Interfaces;
using CsvHelper;
using CalvaTo.FileParsers.Table.Models;
using System.Globalization;
using CsvHelper.Configuration;

namespace CalvaTo.FileParsers.Table.Formats
{
    public class CSV : ITableFormat<TablePage>
    {
        #region implementation ITableFormat<TablePage>

        /// <summary>
        /// Each call appends another page. Earlier pages are kept.
        /// </summary>
        public void ExecuteData(byte[] buffer)
        {
            var table = BufferToDataTable(buffer, DefaultCulture, DefaultEncoding);
            TablePages.Add(new TablePage(table));
        }

        /// <summary>
        /// Execute stream
        /// </summary>
        /// <param name="stream"></param>
        public void ExecuteData(Stream stream)
        {
            var table = StreamToDataTable(stream, DefaultCulture, DefaultEncoding);
            TablePages.Add(new TablePage(table));
        }

        /// <summary>
        /// Parse buffer to data table
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="culture"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static DataTable BufferToDataTable(byte[] buffer, CultureInfo culture, Encoding encoding)
        {
            // Create new datatable
            DataTable dt = new DataTable();

            // Get content file as string
            string content = encoding.GetString(buffer, 0, buffer.Length);

            // Create stream writer and add string to memory stream
            var memoryStream = new MemoryStream();
            // The text is written back as UTF-8, whatever encoding was used to decode the buffer.
            var streamWriter = new StreamWriter(memoryStream);
            streamWriter.Write(content);
            streamWriter.Flush();

            // Create stream reader with memory stream
            var streamReader = new StreamReader(memoryStream);
            foreach (var delimiter in Delimiters)
            {
                // The first delimiter fills the table created above. Each later delimiter starts a
                // fresh table so columns from a failed attempt do not remain.
                dt = Delimiters.IndexOf(delimiter) == 0 ? dt : new DataTable();
                // Rewinds so every delimiter attempt reads from the start.
                memoryStream.Position = 0;
                CsvReader csv = new CsvReader(streamReader, new CsvConfiguration(culture)
                {
                    BadDataFound = null,
                    Delimiter = delimiter
                });
                // The first record is taken as the header row.
                csv.Read();
                csv.ReadHeader();

                // Add all column names
                dt.Columns.AddRange(csv.Context.HeaderRecord.Select(x => new DataColumn(x, typeof(string))).ToArray());

                while (csv.Read())
                {
                    DataRow newRow = dt.NewRow();
                    newRow.ItemArray = new List<KeyValuePair<string, object>>(csv.GetRecord<dynamic>()).Select(x => x.Value?.ToString()).ToArray();
                    // Rows whose field count differs from the header's column count are dropped.
                    if (csv.Context.Record.Length == dt.Columns.Count)
                    {
                        dt.Rows.Add(newRow);
                    }
                }
                // Stops at the first delimiter giving more than one column and at least one row.
                // If none does, the table from the last delimiter is returned, even with a single
                // column.
                if (dt.Columns.Count > 1 && dt.Rows.Count > 0)
                {
                    break;
                }
            }

            return dt;
        }

        /// <summary>
        /// Parse stream to data table
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="culture"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static DataTable StreamToDataTable(Stream stream, CultureInfo culture, Encoding encoding)
        {
            // Copy to memory stream
            using (var memoryStream = new MemoryStream())
            {
                // The whole stream is buffered in memory before parsing.
                stream.CopyTo(memoryStream);
                return BufferToDataTable(memoryStream.ToArray(), culture, encoding);
            }
        }
        #endregion

        /// <summary>
        /// Available file format table pages
        /// </summary>
        public List<TablePage> TablePages { get; } = new List<TablePage>();

        /// <summary>
        /// Delimiters tried in order
        /// </summary>
        public static List<string> Delimiters { get; } = new List<string> { ",", ";", "\t", "|" };

        /// <summary>
        /// Default culture info
        /// </summary>
        public CultureInfo DefaultCulture { get; set; } = CultureInfo.InvariantCulture;

        /// <summary>
        /// Default encoding
        /// </summary>
        public Encoding DefaultEncoding { get; set; } = Encoding.UTF8;
    }
}
