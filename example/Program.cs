/*
 * Reads the file named by the first command-line argument with the parser that the name's format
 * selects, then prints what that parser produced. Main first maps the name to a format and then
 * asks FileTools for a parser. A missing file, an unknown name or a format without a parser ends
 * with exit code 1. After the parser has read the whole stream, its concrete type picks the
 * printer: CSV and Excel print their table pages, while PDF and HTML print their headers indented
 * by depth, their rows and their element counts.
 */
using CalvaTo.FileParsers;
using CalvaTo.FileParsers.Document.Formats;
using CalvaTo.FileParsers.Document.Models;
using CalvaTo.FileParsers.Table.Formats;
using CalvaTo.FileParsers.Table.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Example
{
    /// <summary>
    /// Prints what the library reads from the file given on the command line.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // With no argument the path is empty, File.Exists is false for it, and the "No such
            // file" message is printed.
            var path = args.Length > 0 ? args[0] : "";
            var format = FileTools.FileNameToFileFormat(path);
            if (!File.Exists(path) || format == null || !new FileTools().TryGetFormat(format.Value, out var parser))
            {
                // The message tells a missing file apart from a present file whose format is
                // unknown or has no parser.
                Console.WriteLine(File.Exists(path) ? $"No known format for \"{path}\"." : $"No such file: \"{path}\".");
                return 1;
            }
            // The stream is disposed as soon as parsing ends; the printers use only the parser's
            // results.
            using (var stream = File.OpenRead(path))
                parser.ExecuteData(stream);
            // A parser of any other type prints nothing, and Main still returns 0.
            if (parser is CSV csv) PrintTables(csv.TablePages);
            else if (parser is Excel excel) PrintTables(excel.TablePages);
            else if (parser is PDF pdf) PrintDocument(pdf.Headers, pdf.Rows, $"{pdf.Tables.Count} tables, 0 lists, {pdf.Images.Count} images");
            else if (parser is HTML html) PrintDocument(html.Headers, html.Rows, $"{html.Tables.Count} tables, {html.Lists.Count} lists, {html.Images.Count} images");
            return 0;
        }

        private static void PrintTables(IEnumerable<ITablePage> pages)
        {
            foreach (var page in pages)
            {
                // Each page prints its column names as one line, then one line per row with cells
                // joined by " | "; DBNull cells print as empty text.
                Console.WriteLine(string.Join(" | ", page.DataTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in page.DataTable.Rows)
                    Console.WriteLine(string.Join(" | ", row.ItemArray));
            }
        }

        /// <summary>
        /// Counts the steps up the Parent chain: a top-level header has depth 0, its child 1, its
        /// grandchild 2.
        /// </summary>
        private static int Depth(DocumentHeader header) => header.Parent == null ? 0 : 1 + Depth(header.Parent);

        private static void PrintDocument(List<DocumentHeader> headers, List<DocumentRow> rows, string counts)
        {
            // Headers are indented two spaces per level, so a grandchild gets four; rows print
            // unindented after all headers.
            headers.ForEach(header => Console.WriteLine(new string(' ', 2 * Depth(header)) + header.Text));
            rows.ForEach(row => Console.WriteLine(row.Text));
            Console.WriteLine(counts);
        }
    }
}
