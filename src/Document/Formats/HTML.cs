/*
 * Turns HTML into the shared document model: byte, stream, string or address input is brought to
 * an AngleSharp IDocument, and the IDocument overload does the work. That overload hands the body
 * to HtmlObjectHelper.ExtractFromElement, sorts the returned elements into typed lists by their
 * runtime type, and builds one DocumentPage whose text and words come from the rows. The lists
 * live on the instance and are only appended to. Calling ExecuteData again on the same object adds
 * another page and more elements, while Text holds only the latest page's text.
 */
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using CalvaTo.FileParsers.Document.Common;
using CalvaTo.FileParsers.Document.Enums;
using CalvaTo.FileParsers.Document.Interfaces;
using CalvaTo.FileParsers.Document.Models;
using CalvaTo.FileParsers.Document.Models.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CalvaTo.FileParsers.Document.Formats
{
    /// <summary>
    /// HTML Document parser which is have members as pages, images, tables, words
    /// </summary>
    public class HTML : IDocumentFormat<DocumentPage>
    {
        /// <summary>
        /// Grows by one page for each ExecuteData(IDocument) call; nothing here clears it.
        /// </summary>
        public List<DocumentPage> Pages { get; private set; }
        /// <summary>
        /// Every extracted element in extraction order, including kinds that fit none of the typed
        /// lists below.
        /// </summary>
        public List<IDocumentElement> Elements { get; private set; }

        public List<DocumentRow> Rows { get; private set; }
        public List<DocumentTable> Tables { get; private set; }
        public List<DocumentImage> Images { get; private set; }
        public List<DocumentList> Lists { get; private set; }

        /// <summary>
        /// Overwritten by each ExecuteData(IDocument) call with that call's page text, not
        /// accumulated.
        /// </summary>
        public string Text { get; set; }

        public List<DocumentHeader> Headers { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        public HTML()
        {
            Pages = new List<DocumentPage>();
            Elements = new List<IDocumentElement>();

            Rows = new List<DocumentRow>();
            Tables = new List<DocumentTable>();
            Images = new List<DocumentImage>();
            Lists = new List<DocumentList>();

            Headers = new List<DocumentHeader>();
        }

        /// <summary>
        /// Execute HTML data from byte array
        /// </summary>
        /// <param name="buffer"></param>
        public void ExecuteData(byte[] buffer)
        {
            // Decodes with Encoding.Default, which is not chosen from the bytes or from any
            // charset the HTML declares.
            string htmlText = System.Text.Encoding.Default.GetString(buffer, 0, buffer.Length);
            ExecuteData(htmlText);
        }

        /// <summary>
        /// Execute HTML data from stream
        /// </summary>
        /// <param name="stream"></param>
        public void ExecuteData(Stream stream)
        {
            string htmlText = new StreamReader(stream).ReadToEnd();
            ExecuteData(htmlText);
        }

        /// <summary>
        /// Execute HTML data from raw html text
        /// </summary>
        /// <param name="htmlText"></param>
        public void ExecuteData(string htmlText)
        {
            IBrowsingContext context = BrowsingContext.New(Configuration.Default);
            // Task.Run moves the async open onto the thread pool before blocking, so its
            // continuations do not need the caller's synchronization context.
            var htmlDoc = Task.Run(async () =>
                await context.OpenAsync(req => req.Content(htmlText))).GetAwaiter().GetResult();

            ExecuteData(htmlDoc);
        }

        /// <summary>
        /// Execute HTML data from angle sharp document
        /// </summary>
        /// <param name="htmlDocument"></param>
        public void ExecuteData(IDocument htmlDocument)
        {
            // The page text is the text of its rows, joined with spaces.
            string text = string.Empty;
            List<(DocumentHeader, HtmlHeaderType)> headers = new List<(DocumentHeader, HtmlHeaderType)>();
            List<IDocumentElement> elements = HtmlObjectHelper.ExtractFromElement(this, htmlDocument.Body, headers);
            List<DocumentWord> words = new List<DocumentWord>();

            // Elements that are none of the four checked types are kept only in Elements and in
            // the page's element list.
            foreach (IDocumentElement item in elements)
            {
                Elements.Add(item);
                if (item is DocumentRow row)
                {
                    words.AddRange(row.Words);
                    // For rows "Hello" and "World", text goes "" to "Hello" to "Hello World"; the
                    // length check stops a space from leading.
                    text += (text.Length > 0 ? " " : "") + row.Text;
                    Rows.Add(row);
                }
                else if (item is DocumentTable table)
                {
                    Tables.Add(table);
                }
                else if (item is DocumentImage image)
                {
                    Images.Add(image);
                }
                else if (item is DocumentList list)
                {
                    Lists.Add(list);
                }
            }

            DocumentPage page = new DocumentPage(
                    text: text,
                    elements: elements,
                    words: words,
                    headers: Headers);


            Text = text;

            this.Pages.Add(page);
        }

        /// <summary>
        /// Get document from address
        /// </summary>
        /// <param name="address">Url address to access document</param>
        /// <returns></returns>
        public static HTML GetDocumentByAddress(string address)
        {
            // WithDefaultLoader lets OpenAsync fetch the address itself; the string overload needs
            // no loader because it supplies the content directly.
            IBrowsingContext context = BrowsingContext.New(Configuration.Default.WithDefaultLoader());
            IDocument document = Task.Run(async () => await context.OpenAsync(address)).GetAwaiter().GetResult();

            HTML html = new HTML();
            html.ExecuteData(document);

            return html;
        }
    }
}
