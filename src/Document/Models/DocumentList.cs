/*
 * A list element of a document: its entries start empty and are filled by the caller, and its list
 * type is fixed at construction.
 */
using CalvaTo.FileParsers.Document.Enums;
using CalvaTo.FileParsers.Document.Interfaces;
using System.Collections.Generic;

namespace CalvaTo.FileParsers.Document.Models
{
    public class DocumentList : IDocumentElement
    {
        public List<DocumentListElement> Chields { get; private set; }

        public ElementListType Type { get; private set; }

        public DocumentList(ElementListType type)
        {
            Chields = new List<DocumentListElement>();
            Type = type;
        }
    }
}
