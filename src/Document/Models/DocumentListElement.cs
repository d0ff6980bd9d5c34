/*
 * One entry of a document list, holding any document elements in order; the collection starts
 * empty.
 */
using CalvaTo.FileParsers.Document.Interfaces;
using System.Collections.Generic;

namespace CalvaTo.FileParsers.Document.Models
{
    public class DocumentListElement
    {
        public List<IDocumentElement> Elements { get; private set; }

        public DocumentListElement()
        {
            Elements = new List<IDocumentElement>();
        }
    }
}
