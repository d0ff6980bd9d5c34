/*
 * Represents a document heading made of one or more rows in one font, and serves as a node of a
 * heading tree. Parent and Chields link headings, while ChieldElements and HeaderItems collect
 * content filed under it.
 */
using CalvaTo.FileParsers.Document.Interfaces;
using System.Collections.Generic;

namespace CalvaTo.FileParsers.Document.Models
{
    public class DocumentHeader
    {
        /// <summary>
        /// Rebuilt on every read by joining the rows' texts with single spaces, so rows "Chapter"
        /// and "One" give "Chapter One"; no rows give an empty string.
        /// </summary>
        public string Text
        {
            get
            {
                string text = string.Empty;
                for (int i = 0; i < Rows.Count; i++)
                {
                    if (i > 0) text += " ";
                    text += Rows[i].Text;
                }
                return text;
            }
        }
        public double FontSize { get; private set; }
        public string FontName { get; private set; }
        public List<DocumentRow> Rows { get; private set; }
        public DocumentPage Page { get; set; }
        public DocumentHeader Parent { get; set; }
        public List<DocumentHeader> Chields { get; private set; }
        public List<IDocumentElement> ChieldElements { get; private set; }
        public List<DocumentHeaderItem> HeaderItems { get; private set; }

        public DocumentHeader(List<DocumentRow> rows, double fontSize, string fontName)
        {
            ChieldElements = new List<IDocumentElement>();
            Chields = new List<DocumentHeader>();
            HeaderItems = new List<DocumentHeaderItem>();
            Rows = rows;
            FontSize = fontSize;
            FontName = fontName;
        }

        public DocumentHeader(List<DocumentRow> rows, double fontSize, string fontName, DocumentPage page) : this(rows, fontSize, fontName)
        {
            Page = page;
        }

        /// <summary>
        /// Compares only font name and exact font size, not text or rows, so two different headings
        /// set in the same font count as equal.
        /// </summary>
        public bool IsEqual(DocumentHeader header)
        {
            return FontName == header.FontName && FontSize == header.FontSize;
        }

        public override string ToString()
        {
            return $"Text: {Text}, RowCount: {this.Rows.Count}";
        }
    }
}
