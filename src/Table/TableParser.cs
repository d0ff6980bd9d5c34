using ExcelDataReader;
using System.Data;
using System.Text;

using CalvaTo.FileParsers.Enums;
using CalvaTo.FileParsers.Table.Formats;
using System.IO;

namespace CalvaTo.FileParsers.Table
{
  /// <summary>
  /// Parses tabular files such as CSV and Excel into data tables
  /// </summary>
  public class TableParser
  {
    /// <summary>
    /// Takes a file as a buffer of bytes and returns a data table
    /// </summary>
    /// <param name="buffer">A file as buffer of bytes</param>
    /// <param name="format">The format of the buffer</param>
    public static DataTable BufferToDataTable(byte[] buffer, Enums.Format format)
    {
      // For a format other than CSV, XLS or XLSX this empty table is returned instead of throwing,
      // so callers cannot tell an unsupported format from an empty file.
      DataTable result = new DataTable();

      switch (format)
      {
        case Enums.Format.CSV:
          result = CSV.BufferToDataTable(
            buffer,
            System.Globalization.CultureInfo.CurrentCulture,
            System.Text.Encoding.UTF8
          );
          break;
        case Enums.Format.XLS:
        case Enums.Format.XLSX:
          result = Excel.BufferToDataTable(buffer);
          break;
      }

      return result;
    }

    /// <summary>
    /// Takes a file as a stream and returns a data table
    /// </summary>
    /// <param name="stream">A file as a stream</param>
    /// <param name="format">The format of the file.</param>
    public static DataTable BufferToDataTable(Stream stream, Enums.Format format)
    {
      var result = new DataTable();

      switch (format)
      {
        case Enums.Format.CSV:
          result = CSV.StreamToDataTable(
            stream,
            System.Globalization.CultureInfo.CurrentCulture,
            System.Text.Encoding.UTF8
          );
          break;
        case Enums.Format.XLS:
        case Enums.Format.XLSX:
          // The stream overload hands the stream straight to Excel.BufferToDataTable.
          result = Excel.BufferToDataTable(stream);
          break;
      }

      return result;
    }
  }
}
