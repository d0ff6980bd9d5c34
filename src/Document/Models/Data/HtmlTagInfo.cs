/*
 * Pairs a TextStyle with int-keyed AngleSharp elements; struct copies share one dictionary, and a
 * default instance has none.
 */
using AngleSharp.Dom;
using System.Collections.Generic;

namespace CalvaTo.FileParsers.Document.Models.Data
{
    internal struct HtmlTagInfo
    {
        internal Dictionary<int, IElement> Elements { get; private set; }
        internal TextStyle Style { get; private set; }

        public HtmlTagInfo(TextStyle style)
        {
            Elements = new Dictionary<int, IElement>();
            Style = style;
        }
    }
}
