using CalvaTo.FileParsers.Enums;
using CalvaTo.FileParsers.Table.Formats;
using CalvaTo.FileParsers.Interfaces;
using System.Data;

namespace CalvaTo.FileParsers.Table
{
    using Format = CalvaTo.FileParsers.Enums.Format;

    /// <summary>
    /// Selects a reader by file format and converts raw file bytes into a DataTable.
    /// </summary>
    public class Parser
    {
        public IFormat GetFormat(Format format)
        {
            switch (format)
            {
                case CalvaTo.FileParsers.Enums.Format.CSV:
                    return new CSV();

                case CalvaTo.FileParsers.Enums.Format.XLS:
                case CalvaTo.FileParsers.Enums.Format.XLSX:
                    return new Excel();

                default:
                    // Unsupported formats yield null, so callers must check before use.
                    return null;
            }
        }

        public static DataTable BufferToDataTable(byte[] buffer, Format format)
        {
            // Unsupported formats return this empty table instead of null.
            var _data = new DataTable();

            switch (format)
            {
                case Format.CSV:
                    _data = CSV.BufferToDataTable(buffer, System.Globalization.CultureInfo.CurrentCulture, System.Text.Encoding.UTF8);
                    break;

                case Format.XLS:
                // XLS and XLSX share one reader.
                case Format.XLSX:
                    _data = Excel.BufferToDataTable(buffer);
                    break;
            }

            return _data;
        }
    }
}
