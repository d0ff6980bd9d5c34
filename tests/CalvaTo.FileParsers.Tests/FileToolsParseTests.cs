/*
 * Checks that FileTools.TryGetFormat returns a working parser for CSV, XLSX, PDF and HTML. Each
 * parser gets small generated content, and one value is read back from it. ZIP gives false and
 * leaves the parser null.
 */
using CalvaTo.FileParsers.Document.Formats;
using CalvaTo.FileParsers.Interfaces;
using CalvaTo.FileParsers.Table.Formats;
using NPOI.XSSF.UserModel;
using System.Linq;
using System.Text;
using Xunit;

namespace CalvaTo.FileParsers.Tests
{
    public class FileToolsParseTests
    {
        [Fact]
        public void TryGetFormatGivesAParserForEachReadableFormat()
        {
            var tools = new FileTools();

            Assert.True(tools.TryGetFormat(Enums.Format.CSV, out IFormat csv));
            csv.ExecuteData(Encoding.UTF8.GetBytes("name,qty\napple,3\n"));
            // The CSV's first line supplies the column names and the cells stay strings, so qty
            // reads "3".
            Assert.Equal("3", ((CSV)csv).TablePages[0].DataTable.Rows[0]["qty"]);

            Assert.True(tools.TryGetFormat(Enums.Format.XLSX, out IFormat xlsx));
            xlsx.ExecuteData(new XSSFWorkbook().Sheet(new[] { new object[] { "name", "qty" }, new object[] { "apple", 3d } }).Bytes());
            // The first sheet row stays a data row, so the apple row is at index 1, and its number
            // stays a double.
            Assert.Equal(new object[] { "apple", 3d }, ((Excel)xlsx).TablePages[0].DataTable.Rows[1].ItemArray);

            Assert.True(tools.TryGetFormat(Enums.Format.PDF, out IFormat pdf));
            pdf.ExecuteData(Make.Pdf(new[] { "12 Hello PDF" }));
            Assert.Equal("Hello PDF", ((PDF)pdf).Rows.Single().Text);

            Assert.True(tools.TryGetFormat(Enums.Format.HTML, out IFormat html));
            html.ExecuteData(Encoding.UTF8.GetBytes("<h1>Hello</h1><p>HTML</p>"));
            // The header row and the paragraph row join into one text separated by a space.
            Assert.Equal("Hello HTML", ((HTML)html).Text);

            Assert.False(tools.TryGetFormat(Enums.Format.ZIP, out IFormat zip));
            Assert.Null(zip);
        }
    }
}
