using NPOI.SS.UserModel;
using NPOI.SS.Util;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace CalvaTo.FileParsers.Tests
{
    /// <summary>
    /// Builds the test inputs in code.
    /// </summary>
    internal static class Make
    {
        /// <summary>
        /// A 1x1 PNG image.
        /// </summary>
        internal const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

        /// <summary>
        /// Adds a sheet of string, double or null cells, with its merged ranges.
        /// </summary>
        internal static IWorkbook Sheet(this IWorkbook workbook, object[][] rows, params CellRangeAddress[] merges)
        {
            var sheet = workbook.CreateSheet("Sheet" + workbook.NumberOfSheets);
            for (int i = 0; i < rows.Length; i++)
            {
                var row = sheet.CreateRow(i);
                for (int j = 0; j < rows[i].Length; j++)
                {
                    if (rows[i][j] is string text)
                        row.CreateCell(j).SetCellValue(text);
                    else if (rows[i][j] is double number)
                        row.CreateCell(j).SetCellValue(number);
                }
            }
            foreach (var merge in merges)
                sheet.AddMergedRegion(merge);
            return workbook;
        }

        /// <summary>
        /// The workbook's file bytes.
        /// </summary>
        internal static byte[] Bytes(this IWorkbook workbook)
        {
            using var stream = new MemoryStream();
            workbook.Write(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// A PDF with one array of lines per page, from the top. A line is runs split by '|', each
        /// "size text" in Helvetica, or "*size text" in Helvetica-Bold.
        /// </summary>
        internal static byte[] Pdf(params string[][] pages)
        {
            var builder = new PdfDocumentBuilder();
            var regular = builder.AddStandard14Font(Standard14Font.Helvetica);
            var bold = builder.AddStandard14Font(Standard14Font.HelveticaBold);
            foreach (var lines in pages)
            {
                var page = builder.AddPage(PageSize.A4);
                for (int i = 0; i < lines.Length; i++)
                {
                    double x = 50;
                    foreach (var run in lines[i].Split('|'))
                    {
                        var space = run.IndexOf(' ');
                        var size = double.Parse(run.Substring(0, space).TrimStart('*'));
                        var letters = page.AddText(run.Substring(space + 1), size, new PdfPoint(x, 800 - 30 * i), run[0] == '*' ? bold : regular);
                        x = letters.Last().EndBaseLine.X + size / 2;
                    }
                }
            }
            return builder.Build();
        }

        /// <summary>
        /// A PDF page holding a PNG image and a 2x2 JPEG image.
        /// </summary>
        internal static byte[] PdfWithImage()
        {
            var jpeg = new MemoryStream();
            using (var image = new Image<Rgb24>(2, 2))
                image.SaveAsJpeg(jpeg);
            var builder = new PdfDocumentBuilder();
            var page = builder.AddPage(PageSize.A4);
            page.AddPng(Convert.FromBase64String(Png), new PdfRectangle(100, 100, 150, 150));
            page.AddJpeg(jpeg.ToArray(), new PdfRectangle(200, 100, 250, 150));
            return builder.Build();
        }
    }
}
