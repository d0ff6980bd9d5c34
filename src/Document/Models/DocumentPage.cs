/*
 * Represents one page as its text plus an ordered element list, with Rows, Images and Tables kept
 * as typed views of the same elements. Constructors that take elements sort them into those views
 * once, and AddElement keeps the views in step for later additions. Elements of any other type
 * appear only in Elements. Words and Headers are either new empty lists or the caller's lists.
 */
using CalvaTo.FileParsers.Document.Interfaces;
using System.Collections.Generic;

namespace CalvaTo.FileParsers.Document.Models
{
    public class DocumentPage : IDocumentPage
    {
        public string Text { get; private set; }
        /// <summary>
        /// Elements has a public setter, and assigning a new list does not refresh Rows, Images or
        /// Tables.
        /// </summary>
        public List<IDocumentElement> Elements { get; set; }
        public List<DocumentWord> Words { get; private set; }
        public List<DocumentRow> Rows { get; private set; }
        public List<DocumentImage> Images { get; private set; }
        public List<DocumentTable> Tables { get; private set; }
        public List<DocumentHeader> Headers { get; private set; }
        public double MaxFontSize { get; private set; }
        public double MinFontSize { get; private set; }


        public DocumentPage(string text)
        {
            Text = text;
            Elements = new List<IDocumentElement>();
            Rows = new List<DocumentRow>();
            Images = new List<DocumentImage>();
            Tables = new List<DocumentTable>();
            Words = new List<DocumentWord>();
            Headers = new List<DocumentHeader>();
        }

        /// <summary>
        /// The given list is stored as passed and may be null, in which case the typed lists stay
        /// empty; Words and Headers start empty.
        /// </summary>
        public DocumentPage(string text, List<IDocumentElement> elements)
        {
            Text = text;
            Elements = elements;
            Rows = new List<DocumentRow>();
            Images = new List<DocumentImage>();
            Tables = new List<DocumentTable>();
            if (Elements != null)
            {
                foreach (IDocumentElement element in Elements)
                {
                    if (element is DocumentRow row)
                    {
                        Rows.Add(row);
                    }
                    else if (element is DocumentImage image)
                    {
                        Images.Add(image);
                    }
                    else if (element is DocumentTable table)
                    {
                        Tables.Add(table);
                    }
                }
            }
            Words = new List<DocumentWord>();
            Headers = new List<DocumentHeader>();
        }

        /// <summary>
        /// Sorts elements the same way as the two-argument constructor, but Words and Headers are
        /// the caller's lists and may be null.
        /// </summary>
        public DocumentPage(string text, List<IDocumentElement> elements, List<DocumentWord> words, List<DocumentHeader> headers)
        {
            Text = text;
            Elements = elements;
            Rows = new List<DocumentRow>();
            Images = new List<DocumentImage>();
            Tables = new List<DocumentTable>();
            if (Elements != null)
            {
                foreach (IDocumentElement element in Elements)
                {
                    if (element is DocumentRow row)
                    {
                        Rows.Add(row);
                    }
                    else if (element is DocumentImage image)
                    {
                        Images.Add(image);
                    }
                    else if (element is DocumentTable table)
                    {
                        Tables.Add(table);
                    }
                }
            }
            Words = words;
            Headers = headers;
        }

        /// <summary>
        /// Elements must be non-null. The element goes into Elements and into at most one typed
        /// list chosen by its runtime type; for example, a DocumentTable lands in both Elements and
        /// Tables.
        /// </summary>
        public void AddElement(IDocumentElement element)
        {
            Elements.Add(element);
            if(element is DocumentRow row)
            {
                Rows.Add(row);
            }
            else if (element is DocumentImage image)
            {
                Images.Add(image);
            }
            else if (element is DocumentTable table)
            {
                Tables.Add(table);
            }
        }

        public override string ToString()
        {
            return $"Text: {Text} RowCount: {Rows.Count}";
        }
    }
}
