/*
 * Maps a Format value to a parser, either as an object from GetFormat or as a DataTable built
 * straight from a byte buffer. Both switches treat XLS and XLSX alike.
 */
using CalvaTo.FileParsers.Enums;
using CalvaTo.FileParsers.Table.Formats;
using CalvaTo.FileParsers.Interfaces;
using System.Data;

namespace CalvaTo.FileParsers.Table
{
    using Format = CalvaTo.FileParsers.Enums.Format;

    public class Parser
    {
        public IFormat GetFormat(Format format)
        {
            switch (format)
            {
                case Format.CSV:
                    return new CSV();

                case Format.XLS:
                case Format.XLSX:
                    return new Excel();

                default:
                    // Callers must check for null, since any Format other than CSV, XLS or XLSX
                    // gets no parser.
                    return null;
            }
        }

        public static DataTable BufferToDataTable(byte[] buffer, Format format)
        {
            // Unsupported formats fall through the switch and get this empty table instead of
            // null.
            var data = new DataTable();

            switch (format)
            {
                case Format.CSV:
                    data = CSV.BufferToDataTable(buffer, System.Globalization.CultureInfo.CurrentCulture, System.Text.Encoding.UTF8);
                    break;

                case Format.XLS:
                case Format.XLSX:
                    data = Excel.BufferToDataTable(buffer);
                    break;
            }

            return data;
        }
    }
}
