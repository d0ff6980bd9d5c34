/*
 * Checks the HTML reader against small pages: rows and their word styles, the header tree with the
 * rows filed under each header, images from data and file URLs, list types, tables and their
 * spans, reading a page over HTTP, and the tag helpers that link headers, font sizes and list
 * types. Read parses a string into a new HTML object. One test also feeds bytes and a stream to
 * the same object, which adds a page per call.
 */
using CalvaTo.FileParsers.Document.Common;
using CalvaTo.FileParsers.Document.Enums;
using CalvaTo.FileParsers.Document.Formats;
using CalvaTo.FileParsers.Document.Models;
using CalvaTo.FileParsers.Table.Models;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace CalvaTo.FileParsers.Tests
{
    public class HtmlTests
    {
        /// <summary>
        /// The page nests two h2 under the first h1 and puts an image and an ordered list under the
        /// second h1, so the header tree, images and lists can be checked on one input.
        /// </summary>
        private const string Page = "<html><body><h1>Title</h1><p>intro</p><h2>Sub</h2><p>body <b>bold</b></p><h2>Sub2</h2><p>b2</p><h1>Next</h1>"
            + "<div><img src='data:image/png;base64,iVBORw0KGgo='/></div><ol type='A'><li>one</li><li>two</li></ol></body></html>";

        private static HTML Read(string text)
        {
            var html = new HTML();
            html.ExecuteData(text);
            return html;
        }

        /// <summary>
        /// Gives the texts of the rows filed directly under a header; the cast fails if any child
        /// is not a DocumentRow.
        /// </summary>
        private static string[] Texts(DocumentHeader header) => header.ChieldElements.Cast<DocumentRow>().Select(r => r.Text).ToArray();

        [Fact]
        public void HtmlReadsRowsHeadersListsImagesAndText()
        {
            var html = Read(Page);

            // Every header and paragraph becomes one row in page order, and inline bold text stays
            // in its paragraph's row with its own word style.
            Assert.Equal(new[] { "Title", "intro", "Sub", "body bold", "Sub2", "b2", "Next" }, html.Rows.Select(r => r.Text));
            var body = html.Rows[3].Words;
            Assert.Equal(new bool?[] { false, true }, body.Select(w => w.IsBold));
            // Only h1 headers lack a parent, and each h2 becomes a child of the h1 before it. A
            // header holds just the rows up to the next header, so "Title" holds "intro" and "Sub"
            // holds "body bold".
            var top = html.Headers.Where(h => h.Parent == null).ToList();
            Assert.Equal(new[] { "Title", "Next" }, top.Select(h => h.Text));
            Assert.Equal(new[] { "Sub", "Sub2" }, top[0].Chields.Select(h => h.Text));
            Assert.Equal(new[] { "intro" }, Texts(top[0]));
            Assert.Equal(new[] { "body bold" }, Texts(top[0].Chields[0]));
            Assert.Equal(new[] { "b2" }, Texts(top[0].Chields[1]));
            // List items are filed as rows under the header above the list, not among the
            // document's rows.
            Assert.Equal(new[] { "one", "two" }, Texts(top[1]));

            // The data URL's media type gives the image format, and its decoded base64 part
            // becomes the buffer.
            var image = Assert.Single(html.Images);
            Assert.Equal(Enums.Format.PNG, image.Format);
            Assert.Equal(Convert.FromBase64String("iVBORw0KGgo="), image.Buffer);
            var list = Assert.Single(html.Lists);
            Assert.Equal((ElementListType.UppercaselLatin, 2), (list.Type, list.Chields.Count));
            // Elements counts 9: seven rows, one image and one list. The page's Rows holds only
            // the seven rows, and Text joins their texts.
            Assert.Equal(9, html.Elements.Count);
            Assert.Equal("Title intro Sub body bold Sub2 b2 Next", html.Text);
            Assert.Equal(html.Text, html.Pages.Single().Text);
            Assert.Equal(7, html.Pages[0].Rows.Count);

            // Each ExecuteData call adds a page to the same object, so two calls give two pages,
            // and Rows ends with the second call's row.
            var fromBytes = new HTML();
            fromBytes.ExecuteData(Encoding.UTF8.GetBytes(Page));
            fromBytes.ExecuteData(new MemoryStream(Encoding.UTF8.GetBytes("<p>H<sub>2</sub>O <i>it</i></p>")));
            Assert.Equal(2, fromBytes.Pages.Count);
            var words = fromBytes.Rows.Last().Words;
            // The sub element becomes a word of its own with SubScript indexing, so "H2O" splits
            // into three words.
            Assert.Equal(new[] { "H", "2", "O", "it" }, words.Select(w => w.Value));
            Assert.Equal(TextIndexing.SubScript, words[1].TextIndexing);
            Assert.True(words[3].IsItalic);

            // A line break starts a row; tabs and non-breaking spaces separate words.
            Assert.Equal(new[] { "alpha", "beta gamma delta" }, Read("<p>alpha\nbeta\tgamma&nbsp;delta</p>").Rows.Select(r => r.Text));
            // A link's row is filed under the header once.
            Assert.Equal(new[] { "link", "see" }, Texts(Assert.Single(Read("<h1>T</h1><p>see <a href='#'>link</a></p>").Headers)));
        }

        [Fact]
        public void TablesKeepTheirCellsAndSpans()
        {
            var table = Assert.Single(Read("<table><tr><th>A</th><th colspan='2'>B</th></tr><tr><td rowspan='2'>x</td><td>1</td><td>2</td></tr><tr><td>3</td><td>4</td></tr></table>").Tables);

            static string[] Rows(DocumentTable t) => t.DataTable.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
            // Tracing the first table: B's colspan leaves the third cell of the header row empty,
            // and x's rowspan leaves the first cell of the last row empty.
            Assert.Equal(new[] { "A|B|", "x|1|2", "|3|4" }, Rows(table));
            // Each span is kept as a CellRange of zero-based indexes: columns 1 to 2 in row 0, and
            // rows 1 to 2 in column 0.
            Assert.Equal(new[] { new CellRange { FromColumn = 1, ToColumn = 2 }, new CellRange { FromRow = 1, ToRow = 2 } }, table.CellRanges);

            // Below a header row, spans are looked up by the table's own row.
            var spanned = Assert.Single(Read("<table><tr><th>Item</th><th>Qty</th><th>Price</th></tr><tr><td colspan='2'>Seed pack</td><td>4</td></tr><tr><td>Trowel</td><td>1</td><td>12</td></tr></table>").Tables);
            // Here the th row is not among the data rows, and the colspan of "Seed pack" empties
            // the Qty cell.
            Assert.Equal(new[] { "Seed pack||4", "Trowel|1|12" }, Rows(spanned));
            var rowSpanned = Assert.Single(Read("<table><tr><th>Day</th><th>Task</th></tr><tr><td rowspan='2'>Mon</td><td>dig</td></tr><tr><td>sow</td></tr></table>").Tables);
            Assert.Equal(new[] { "Mon|dig", "|sow" }, Rows(rowSpanned));
            // A span in a row that starts below a row span begins after the taken column.
            var taken = Assert.Single(Read("<table><tr><th>Key</th><th>X</th><th>Y</th></tr><tr><td rowspan='2'>a</td><td>1</td><td>2</td></tr><tr><td colspan='2'>3</td></tr></table>").Tables);
            // The rowspan of "a" takes column 0 of the last row, so the colspan of "3" covers
            // columns 1 and 2 and leaves the last cell empty.
            Assert.Equal(new[] { "a|1|2", "|3|" }, Rows(taken));
        }

        [Fact]
        public void ListTypesComeFromTheTypeAttribute()
        {
            var html = Read("<ul type='square'><li>a</li></ul><ul type='circle'><li>a</li></ul><ul><li>a</li></ul><ol type='a'><li>a</li></ol><ol type='I'><li>a</li></ol><ol type='i'><li>a</li></ol><ol><li>a</li></ol>");

            // A ul without a type gives Disc and an ol without one gives Numbers; "a", "I" and "i"
            // give lowercase Latin, uppercase Roman and lowercase Roman.
            Assert.Equal(new[] { ElementListType.Square, ElementListType.Circle, ElementListType.Disc, ElementListType.LowcaselLatin, ElementListType.UppercaselRoman, ElementListType.LowcaselRoman, ElementListType.Numbers }, html.Lists.Select(l => l.Type));
        }

        [Fact]
        public void FileImagesAreReadFromDisk()
        {
            // The file URL's path is read relative to the working directory.
            var name = Guid.NewGuid() + ".png";
            File.WriteAllBytes(name, new byte[] { 1, 2, 3 });
            // The finally block deletes the file even when an assertion fails.
            try
            {
                var image = Assert.Single(Read($"<div><img src='file:///{name}'/></div>").Images);
                Assert.Equal(Enums.Format.PNG, image.Format);
                Assert.Equal(new byte[] { 1, 2, 3 }, image.Buffer);
                // A file URL to a missing file yields no image instead of an exception.
                Assert.Empty(Read("<div><img src='file:///missing.png'/></div>").Images);
            }
            finally
            {
                File.Delete(name);
            }
        }

        [Fact]
        public async Task PagesAreReadByAddress()
        {
            // Binding to port 0 makes the system pick a free port, which the probe then releases
            // for HttpListener to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The server answers exactly one request on a background task, so GetDocumentByAddress
            // makes a single request that this task serves.
            var serve = Task.Run(() =>
            {
                var context = listener.GetContext();
                var body = Encoding.UTF8.GetBytes("<html><body><h1>Served</h1><p>over http</p></body></html>");
                context.Response.ContentType = "text/html";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });

            var html = HTML.GetDocumentByAddress($"http://127.0.0.1:{port}/page");

            // The timeout turns a server failure or a hang into a test failure instead of a stuck
            // run.
            await serve.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(new[] { "over http" }, Texts(Assert.Single(html.Headers)));
        }

        [Fact]
        public void TagHelpersMapHeadersAndLists()
        {
            // Tags other than h1 to h6 give Unknown, and the font size of Unknown is DefaultSize.
            Assert.Equal(HtmlHeaderType.H3, HtmlObjectHelper.HtmlHeaderToHeaderType("h3"));
            Assert.Equal(HtmlHeaderType.Unknown, HtmlObjectHelper.HtmlHeaderToHeaderType("p"));
            Assert.Equal(HtmlObjectHelper.H6Size, HtmlObjectHelper.HtmlHeaderToFontSize(HtmlHeaderType.H6));
            Assert.Equal(HtmlObjectHelper.DefaultSize, HtmlObjectHelper.HtmlHeaderToFontSize(HtmlHeaderType.Unknown));

            // Sizes 1.01 beyond H6Size or H1Size are refused, with a null tag.
            Assert.False(HtmlObjectHelper.GetHeaderTag(HtmlObjectHelper.H6Size - 1.01, out var tag));
            Assert.Null(tag);
            Assert.False(HtmlObjectHelper.GetHeaderTag(HtmlObjectHelper.H1Size + 1.01, out _));
            // The boundary value goes to the smaller header: 31 gives h2 but 31.01 gives h1, and
            // 23 gives h3 but 23.01 gives h2.
            var sizes = new[] { 33d, 31.01, 31, 23.01, 23, 17.72, 15, 12.28, 9.72 };
            var tags = sizes.Select(size => HtmlObjectHelper.GetHeaderTag(size, out var t) ? t : null);
            Assert.Equal(new[] { "h1", "h1", "h2", "h2", "h3", "h4", "h5", "h6", "h6" }, tags);

            // Ordered types such as Roman give "ol", while bullet types and Unknown give "ul". The
            // type attribute is "I" or "circle", and Unknown falls back to "ul" there too.
            Assert.Equal("ol", HtmlObjectHelper.GetListTag(ElementListType.LowcaselRoman));
            Assert.Equal("ul", HtmlObjectHelper.GetListTag(ElementListType.Square));
            Assert.Equal("ul", HtmlObjectHelper.GetListTag(ElementListType.Unknown));
            Assert.Equal("I", HtmlObjectHelper.GetListElementTypeTag(ElementListType.UppercaselRoman));
            Assert.Equal("circle", HtmlObjectHelper.GetListElementTypeTag(ElementListType.Circle));
            Assert.Equal("ul", HtmlObjectHelper.GetListElementTypeTag(ElementListType.Unknown));
        }
    }
}
