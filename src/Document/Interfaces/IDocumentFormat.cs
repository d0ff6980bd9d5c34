/*
 * Document formats add parsed pages of a chosen page type and a settable full text.
 */
using CalvaTo.FileParsers.Interfaces;
using System.Collections.Generic;

namespace CalvaTo.FileParsers.Document.Interfaces
{
    public interface IDocumentFormat<TDocumentPage> : IFormat where TDocumentPage : IDocumentPage
    {
        List<TDocumentPage> Pages { get; }
        string Text { get; set; }
    }
}
