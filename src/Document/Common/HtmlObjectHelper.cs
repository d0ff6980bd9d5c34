/*
 * Turns an AngleSharp HTML element tree into the document model of an HTML object: rows of styled
 * words, a header tree, lists, images and tables. ExtractFromElement dispatches on the element
 * kind and recurses through div and body children. For text-bearing tags, GetInfo first locates
 * the child tags, then GetDocumentElements cuts the tag's inner markup into plain runs and
 * child-tag runs, sending each child run back into ExtractFromElement. All calls share the HTML
 * object, whose Text grows and whose Headers list is filled as elements are met, and the
 * lastHeaders list, whose index 0 is the most recent heading followed by its ancestors, so the
 * header tree follows the order in which elements are passed in. Tables are rebuilt separately by
 * GetTable into a DataTable plus merged-cell ranges.
 */
namespace CalvaTo.FileParsers.Document.Common
{
    using AngleSharp.Dom;
    using AngleSharp.Html.Dom;
    using CalvaTo.FileParsers.Common;
    using CalvaTo.FileParsers.Document.Enums;
    using CalvaTo.FileParsers.Document.Formats;
    using CalvaTo.FileParsers.Document.Interfaces;
    using CalvaTo.FileParsers.Document.Models;
    using CalvaTo.FileParsers.Document.Models.Data;
    using CalvaTo.FileParsers.Enums;
    using CalvaTo.FileParsers.Table.Models;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    public static class HtmlObjectHelper
    {
        /// <summary>
        /// Matches the first colon of an image source, which TryGetImageData uses to split the
        /// scheme, such as file or data, from the rest.
        /// </summary>
        private static readonly Regex FindImageElementType = new Regex(":");
        /// <summary>
        /// Matches the first semicolon of a data source, separating the media type from the
        /// encoding marker and payload.
        /// </summary>
        private static readonly Regex FindDataType = new Regex(";");

        /// <summary>
        /// Font sizes given to parsed headings and used by GetHeaderTag as band edges; DefaultSize
        /// is what an unknown heading type gets.
        /// </summary>
        public const double H1Size = 32.0;
        public const double H2Size = 24.0;
        public const double H3Size = 18.72;
        public const double H4Size = 16.00;
        public const double H5Size = 13.28;
        public const double H6Size = 10.72;
        public const double DefaultSize = 12.0;

        /// <summary>
        /// Compared case-sensitively against element local names, so only these exact strings map
        /// to a heading level.
        /// </summary>
        public const string H1Name = "h1";
        public const string H2Name = "h2";
        public const string H3Name = "h3";
        public const string H4Name = "h4";
        public const string H5Name = "h5";
        public const string H6Name = "h6";
        /// <summary>
        /// Font name given to every heading built in ExtractFromElement; other text keeps the null
        /// font from GetTextStyle.
        /// </summary>
        private const string DefaultFontName = "Helvetica (sans-serif)";

        #region Header
        /// <summary>
        /// Any other name, including null, gives Unknown, which HtmlHeaderToFontSize turns into
        /// DefaultSize.
        /// </summary>
        public static HtmlHeaderType HtmlHeaderToHeaderType(string headerType)
        {
            switch (headerType)
            {
                case H1Name:
                    return HtmlHeaderType.H1;
                case H2Name:
                    return HtmlHeaderType.H2;
                case H3Name:
                    return HtmlHeaderType.H3;
                case H4Name:
                    return HtmlHeaderType.H4;
                case H5Name:
                    return HtmlHeaderType.H5;
                case H6Name:
                    return HtmlHeaderType.H6;
                default:
                    return HtmlHeaderType.Unknown;
            }
        }

        /// <summary>
        /// Unknown and any value not listed fall through to DefaultSize, 12.0.
        /// </summary>
        public static double HtmlHeaderToFontSize(HtmlHeaderType headerType)
        {
            switch (headerType)
            {
                case HtmlHeaderType.H1:
                    return H1Size;
                case HtmlHeaderType.H2:
                    return H2Size;
                case HtmlHeaderType.H3:
                    return H3Size;
                case HtmlHeaderType.H4:
                    return H4Size;
                case HtmlHeaderType.H5:
                    return H5Size;
                case HtmlHeaderType.H6:
                    return H6Size;
                default:
                case HtmlHeaderType.Unknown:
                    return DefaultSize;
            }
        }

        /// <summary>
        /// Sizes outside 9.72 to 33.0 (H6Size minus 1 through H1Size plus 1, both ends included)
        /// are rejected with tag left null. Inside that range, each level claims sizes strictly
        /// above its own size minus 1, tested from h1 down: 23.5 is above 23.0 and gives h2, while
        /// 23.0 exactly is not above 23.0 but is above 17.72, so it gives h3. Anything not above
        /// 12.28, such as DefaultSize 12.0, ends as h6.
        /// </summary>
        public static bool GetHeaderTag(double size, out string tag)
        {
            tag = null;
            if (size < H6Size - 1.0 || size > H1Size + 1.0)
                return false;
            if (size > H1Size - 1.0)
            {
                tag = H1Name;
            }
            else if (size > H2Size - 1.0)
            {
                tag = H2Name;
            }
            else if (size > H3Size - 1.0)
            {
                tag = H3Name;
            }
            else if (size > H4Size - 1.0)
            {
                tag = H4Name;
            }
            else if (size > H5Size - 1.0)
            {
                tag = H5Name;
            }
            else
            {
                tag = H6Name;
            }

            return true;
        }

        #endregion

        #region List
        /// <summary>
        /// Maps the list style to an element name: numbered and lettered styles give an ordered
        /// list, and bullet styles and Unknown give an unordered one.
        /// </summary>
        public static string GetListTag(ElementListType type)
        {
            switch (type)
            {
                case ElementListType.Numbers:
                case ElementListType.UppercaselLatin:
                case ElementListType.LowcaselLatin:
                case ElementListType.UppercaselRoman:
                case ElementListType.LowcaselRoman:
                    return "ol";
                case ElementListType.Disc:
                case ElementListType.Circle:
                case ElementListType.Square:
                    return "ul";
                case ElementListType.Unknown:
                default:
                    return "ul";
            }
        }

        /// <summary>
        /// Gives the marker value for a list's type attribute, the reverse of what
        /// GetListElementType reads.
        /// </summary>
        public static string GetListElementTypeTag(ElementListType type)
        {
            switch (type)
            {
                case ElementListType.Numbers:
                    return "1";
                case ElementListType.UppercaselLatin:
                    return "A";
                case ElementListType.LowcaselLatin:
                    return "a";
                case ElementListType.UppercaselRoman:
                    return "I";
                case ElementListType.LowcaselRoman:
                    return "i";
                case ElementListType.Disc:
                    return "disc";
                case ElementListType.Circle:
                    return "circle";
                case ElementListType.Square:
                    return "square";
                case ElementListType.Unknown:
                default:
                    return "ul";
            }
        }

        #endregion

        /// <summary>
        /// Reads only the element's own tag name, not its ancestors or CSS. A size of 0.0 and a
        /// null font leave those parts unset, so they can be merged with a parent style later in
        /// GetDocumentElements. Tags not listed give a style with every flag off, and a tag sets at
        /// most one of bold, italic or indexing.
        /// </summary>
        public static TextStyle GetTextStyle(this IElement element)
        {
            bool isBold = false;
            bool isItalic = false;
            TextIndexing indexing = TextIndexing.Unknown;

            switch (element.LocalName)
            {
                case "b":
                case "strong":
                    isBold = true;
                    break;
                case "i":
                case "em":
                    isItalic = true;
                    break;
                case "sub":
                    indexing = TextIndexing.SubScript;
                    break;
                case "sup":
                    indexing = TextIndexing.SupertScript;
                    break;
            }

            return new TextStyle(0.0, null, isBold, isItalic, indexing);
        }

        /// <summary>
        /// Keys are the attribute names as the DOM reports them; Dictionary.Add throws if the same
        /// name appears twice.
        /// </summary>
        internal static Dictionary<string, string> GetAttributes(this IElement element)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            foreach (var att in element.Attributes)
            {
                attributes.Add(att.Name, att.Value);
            }
            return attributes;
        }

        /// <summary>
        /// The type value is compared case-sensitively, so "A" and "a" differ. For an ordered list,
        /// a null or unrecognised value gives Numbers; for an unordered list it gives Disc; an
        /// element that is neither also gives Disc.
        /// </summary>
        internal static ElementListType GetListElementType(string type, IElement element)
        {
            if (element is IHtmlOrderedListElement)
            {
                //MARKER	STYLE	EXAMPLE
                //1 (Number)	Decimal numbers.	1. 2. 3. 4.
                //A (Upper-alpha)	Alphabetically-ordered uppercase letters.	A. B. C. D.
                //a (Lower-alpha)	Alphabetically-ordered lowercase letters.	a. b. c. d.
                //I (Upper-roman)	Uppercase roman numerals.	I. II. III. IV.
                //i (Lower-roman)	Lowercase roman numerals.	i. ii. iii. iv.
                switch (type)
                {
                    case "A":
                        return ElementListType.UppercaselLatin;
                    case "a":
                        return ElementListType.LowcaselLatin;
                    case "I":
                        return ElementListType.UppercaselRoman;
                    case "i":
                        return ElementListType.LowcaselRoman;
                    default:
                    case "1":
                        return ElementListType.Numbers;
                }
            }
            else if (element is IHtmlUnorderedListElement)
            {
                //MARKER	STYLE	EXAMPLE
                //disc	Sets the list item marker to a bullet (default).	* Text item
                //circle	Sets the list item marker to a circle.
                //square	Sets the list item marker to a square.
                switch (type)
                {
                    case "circle":
                        return ElementListType.Circle;
                    case "square":
                        return ElementListType.Square;
                    default:
                    case "disc":
                        return ElementListType.Disc;
                }
            }
            return ElementListType.Disc;
        }

        /// <summary>
        /// Returns the document elements built from one DOM element, or null when the element is of
        /// an unhandled kind and has no child tags with text; callers skip null. Paragraphs, spans,
        /// links, anchors and list items append their markup to obj.Text, and headings append their
        /// text content. Headings also update obj.Headers and the lastHeaders stack shared across
        /// the whole walk.
        /// </summary>
        internal static List<IDocumentElement> ExtractFromElement(this HTML obj, IElement element, List<(DocumentHeader, HtmlHeaderType)> lastHeaders)
        {
            if (element is IHtmlHeadingElement h)
            {
                // Heading text is taken from TextContent with no child-tag info, so inline tags
                // inside a heading are flattened into plain bold text at the heading's size.
                List<IDocumentElement> result = new List<IDocumentElement>();
                var headerType = HtmlHeaderToHeaderType(h.LocalName);
                double size = HtmlHeaderToFontSize(headerType);
                obj.Text += h.TextContent;
                var elements = GetDocumentElements(obj, h.TextContent, lastHeaders, null, new TextStyle(size, DefaultFontName, true, false, TextIndexing.Unknown));
                // An empty heading yields no rows, creates no DocumentHeader and leaves the stack
                // untouched.
                if (elements.Count > 0)
                {
                    List<DocumentRow> rows = new List<DocumentRow>();
                    result.AddRange(elements);

                    foreach (var item in elements)
                        if (item is DocumentRow row)
                            rows.Add(row);
                    DocumentHeader header = new DocumentHeader(rows, size, DefaultFontName);
                    obj.Headers.Add(header);
                    // Drops stack entries from the front until one compares lower than the new
                    // heading's type under the enum's ordering; that entry, if any, becomes the
                    // new heading's parent. An entry of the same type is always dropped, so two h2
                    // headings in a row end up under the same parent rather than nested.
                    while (lastHeaders.Count > 0)
                    {
                        if (lastHeaders[0].Item2 < headerType)
                            break;
                        lastHeaders.RemoveAt(0);
                    }
                    // With nothing left, the heading starts a new top-level branch with no parent.
                    // Otherwise it is linked both ways to the front entry and pushed in front of
                    // it, so later text attaches to it.
                    if (lastHeaders.Count == 0)
                        lastHeaders.Add((header, headerType));
                    else
                    {
                        lastHeaders[0].Item1.Chields.Add(header);
                        header.Parent = lastHeaders[0].Item1;
                        lastHeaders.Insert(0, (header, headerType));
                    }
                }

                return result;
            }
            else if (element is IHtmlParagraphElement p)
            {
                // Child tags are recorded with their offsets in the paragraph's InnerHtml, the
                // same string ExtractDataFromTextTag later splits, so the offsets line up.
                Dictionary<string, HtmlTagInfo> infos = new Dictionary<string, HtmlTagInfo>();
                if (p.ChildElementCount > 0)
                {
                    foreach (var child in p.Children)
                    {
                        child.GetInfo(p.InnerHtml, infos);
                    }
                }
                return obj.ExtractDataFromTextTag(p, lastHeaders, infos);
            }
            else if (element is IHtmlLinkElement link)
            {
                // Links and anchors get no child-tag info, so their whole InnerHtml, markup
                // included, is split into words as plain text.
                return obj.ExtractDataFromTextTag(link, lastHeaders, null);
            }
            else if (element is IHtmlAnchorElement a)
            {
                return obj.ExtractDataFromTextTag(a, lastHeaders, null);
            }
            else if (element is IHtmlTableElement table)
            {
                // A table is rebuilt from its cells alone; it is neither added to obj.Text nor
                // attached to a header here.
                DocumentTable tableFinal = GetTable(table);
                return new List<IDocumentElement>() { tableFinal };
            }
            else if (element is IHtmlUnorderedListElement ul)
            {
                return obj.ExtractList(ul, lastHeaders);
            }
            else if (element is IHtmlOrderedListElement ol)
            {
                return obj.ExtractList(ol, lastHeaders);
            }
            else if (element is IHtmlDivElement || element is IHtmlBodyElement)
            {
                // Children are walked in order with the same stack, so headings inside nested
                // containers still form one tree.
                List<IDocumentElement> result = new List<IDocumentElement>();
                foreach (var child in element.Children)
                {
                    var newList = obj.ExtractFromElement(child, lastHeaders);
                    if (newList?.Count > 0)
                        result.AddRange(newList);
                }
                return result;
            }
            else if (element is IHtmlImageElement imageElement)
            {
                // A source that cannot be read as a file or data image falls back to text
                // handling. An img has no inner markup, so its outer markup is appended to
                // obj.Text and the returned elements are built from the empty InnerHtml.
                if (TryGetImageData(imageElement, out var fileData))
                {
                    var image = new DocumentImage(fileData);
                    return new List<IDocumentElement>() { image };
                }
                return obj.ExtractDataFromTextTag(imageElement, lastHeaders, null);
            }
            else if (element is IHtmlSpanElement span)
            {
                // Handled like a paragraph: the offsets of child tags in the span's InnerHtml
                // guide the split.
                Dictionary<string, HtmlTagInfo> infos = new Dictionary<string, HtmlTagInfo>();
                if (span.ChildElementCount > 0)
                {
                    foreach (var child in span.Children)
                    {
                        child.GetInfo(span.InnerHtml, infos);
                    }
                }
                return obj.ExtractDataFromTextTag(span, lastHeaders, infos);
            }

            else
            {
                // Any other element, such as b or td, is handled here only when it has at least
                // one child tag with visible text. A tag holding only text returns null, and
                // GetDocumentElements then falls back to using its text with its own style.
                Dictionary<string, HtmlTagInfo> infos = new Dictionary<string, HtmlTagInfo>();
                if (element.ChildElementCount > 0)
                {
                    foreach (var child in element.Children)
                    {
                        child.GetInfo(element.InnerHtml, infos);
                    }
                }

                if (infos.Count > 0)
                {
                    return obj.ExtractDataFromTextTag(element, lastHeaders, infos);
                }
            }

            return null;
        }

        private static bool TryGetImageData(IHtmlImageElement element, out FileData fileData)
        {
            fileData = null;
            byte[] data = null;
            Format? extension = null;
            if (string.IsNullOrEmpty(element.Source))
                return false;
            var source = element.Source;
            var res = FindImageElementType.Match(source);
            if (!res.Success)
                return false;
            var imageTypeString = source.Substring(0, res.Index);
            var dataString = source.Substring(res.Index + 1, source.Length - res.Index - 1);
            switch (imageTypeString)
            {
                case "file":
                    // Every "///" in the rest is removed, not only a leading one.
                    dataString = dataString.Replace("///", "");
                    try
                    {
                        // A missing file returns false quietly; an IO failure is written to the
                        // console and also returns false.
                        if (File.Exists(dataString))
                        {
                            data = File.ReadAllBytes(dataString);
                            // The format comes from the file name's extension; an unrecognised one
                            // gives null, and the method returns false even though the bytes were
                            // read.
                            extension = FileTools.FileNameToFileFormat(Path.GetFileName(dataString));
                            if (extension != null)
                            {
                                fileData = new FileData()
                                {
                                    Buffer = data,
                                    Extension = extension.Value
                                };
                                return true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    break;
                case "data":
                    // For "image/png;base64,..." the part before the first semicolon, "image/png",
                    // must split on "/" into exactly two pieces, the first being image. Other
                    // media types, or a missing semicolon, return false.
                    res = FindDataType.Match(dataString);
                    if (res.Success)
                    {
                        var type = dataString.Substring(0, res.Index).Split('/');
                        if (type.Length == 2 && type[0] == "image")  //image/jpeg;base64...
                        {
                            // The file name serves only to let FileTools derive the format from
                            // the subtype as if it were an extension.
                            var fileName = "imageFile." + type[1];
                            dataString = dataString.Substring(res.Index + 1, dataString.Length - res.Index - 1);
                            // Removes the encoding marker both with and without its comma, leaving
                            // the payload for decoding.
                            dataString = dataString.Replace("base64,", "");
                            dataString = dataString.Replace("base64", "");
                            try
                            {
                                // Convert.FromBase64String throws FormatException on text that is
                                // not valid Base64, such as a percent-encoded payload; the
                                // exception is logged and the method returns false.
                                data = Convert.FromBase64String(dataString);
                                extension = FileTools.FileNameToFileFormat(fileName);
                                if (extension != null)
                                {
                                    fileData = new FileData()
                                    {
                                        Buffer = data,
                                        Extension = extension.Value
                                    };
                                    return true;
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Records one child tag and every position where its exact markup occurs in the parent's
        /// InnerHtml. Entries are keyed by the child's OuterHtml, so identical children such as two
        /// "&lt;b&gt;x&lt;/b&gt;" share one HtmlTagInfo whose Elements map each position to an
        /// element. Children whose content is blank or only a non-breaking space are skipped, and
        /// their markup stays in the surrounding text.
        /// </summary>
        private static void GetInfo(this IElement element, string parentInnerHtml, Dictionary<string, HtmlTagInfo> infos)
        {
            if (string.IsNullOrWhiteSpace(element.InnerHtml) ||
                string.IsNullOrWhiteSpace(element.TextContent) ||
                element.InnerHtml == "&nbsp;" ||
                element.InnerHtml == "&nbsp" ||
                element.TextContent == "&nbsp;" ||
                element.TextContent == "&nbsp")
                return;
            List<int> indexs = new List<int>();

            // The child's markup is part of the parent's markup, so the length ratio is normally
            // at least 1. In practice, any child longer than 1024 characters takes this branch:
            // only its first occurrence is found, with a plain IndexOf instead of a regex scan.
            if (element.OuterHtml.Length > 1024 && (parentInnerHtml.Length / (double)element.OuterHtml.Length) > 0.5)
            {
                indexs.Add(parentInnerHtml.IndexOf(element.OuterHtml));
            }
            else
            {
                // Escaping makes the markup match literally; Regex.Matches returns non-overlapping
                // occurrences from left to right.
                var outerHtml = Regex.Escape(element.OuterHtml);
                var matches = Regex.Matches(parentInnerHtml, outerHtml);
                if (matches.Count == 0)
                    return;
                foreach (var m in matches.Cast<Match>())
                {
                    indexs.Add(m.Index);
                }
            }

            if (indexs.Count == 0)
                return;

            // An identical sibling met earlier has already recorded every occurrence of this
            // markup, so a second call adds nothing.
            if (infos.TryGetValue(element.OuterHtml, out HtmlTagInfo info))
                return;
            var style = GetTextStyle(element);
            info = new HtmlTagInfo(style);
            infos.Add(element.OuterHtml, info);

            foreach (var i in indexs)
            {
                // The same element is stored under each offset; GetDocumentElements later uses the
                // first entry for all of them.
                info.Elements.Add(i, element);
            }
        }

        /// <summary>
        /// Builds one DocumentList from the direct li children of a ul or ol; other direct children
        /// are ignored. The type attribute is missing from the dictionary when absent, so type is
        /// null and GetListElementType picks the default style. An item whose text yields no
        /// elements is left out, and the list is returned even when it ends up empty.
        /// </summary>
        private static List<IDocumentElement> ExtractList(this HTML obj, IElement element, List<(DocumentHeader, HtmlHeaderType)> lastHeaders)
        {
            var attributes = element.GetAttributes();
            attributes.TryGetValue("type", out string type);
            ElementListType listElementType = GetListElementType(type, element);
            List<DocumentListElement> list = new List<DocumentListElement>();
            foreach (var item in element.Children)
            {
                if (item is IHtmlListItemElement)
                {
                    Dictionary<string, HtmlTagInfo> infos = new Dictionary<string, HtmlTagInfo>();
                    if (item.ChildElementCount > 0)
                    {
                        foreach (var child in item.Children)
                        {
                            // Offsets are taken against item.InnerHtml, which
                            // ExtractDataFromTextTag splits next, so nested tags such as an inner
                            // list are routed back through ExtractFromElement.
                            child.GetInfo(item.InnerHtml, infos);
                        }
                    }
                    var newElements = obj.ExtractDataFromTextTag(item, lastHeaders, infos);
                    if (newElements != null && newElements.Count > 0)
                    {
                        var listElement = new DocumentListElement();
                        listElement.Elements.AddRange(newElements);
                        list.Add(listElement);
                    }
                }
            }
            var docList = new DocumentList(listElementType);
            docList.Chields.AddRange(list);
            return new List<IDocumentElement>() { docList };
        }

        /// <summary>
        /// obj.Text receives the raw markup, InnerHtml or, when that is empty, OuterHtml, while the
        /// elements are always built from InnerHtml. The method returns null only when both are
        /// empty. The element's own tag style, such as bold for b, is the base style of every word
        /// it yields.
        /// </summary>
        private static List<IDocumentElement> ExtractDataFromTextTag(this HTML obj, IElement element, List<(DocumentHeader, HtmlHeaderType)> lastHeaders, Dictionary<string, HtmlTagInfo> chieldInfos)
        {
            var style = element.GetTextStyle();
            string text = element.InnerHtml;
            if (string.IsNullOrEmpty(text))
                text = element.OuterHtml;
            if (string.IsNullOrEmpty(text))
                return null;

            obj.Text += text;
            // The chieldInfos offsets were computed against this same InnerHtml string; passing
            // any other text would misplace the cuts.
            var elements = GetDocumentElements(obj, element.InnerHtml, lastHeaders, chieldInfos, style);
            // Elements of a child tag were already added to the header by the child's own
            // extraction, so they are added once.
            if (elements.Count > 0 && lastHeaders.Count > 0)
                lastHeaders[0].Item1.ChieldElements.AddRange(elements.Where(e => !lastHeaders[0].Item1.ChieldElements.Contains(e)).ToList());
            return elements;
        }

        /// <summary>
        /// Works in two passes. First it cuts text into a list of runs: each recorded child
        /// position splits the run containing it into the part before, the child's OuterHtml, and
        /// the part after, which keeps the runs' concatenation equal to the original text so later
        /// offsets stay valid. Then each run is either handed back to ExtractFromElement, when it
        /// is a child's markup, or split into words, with line breaks starting new DocumentRows.
        /// Pending words carry over between runs, so inline text on one line joins a single row.
        /// </summary>
        private static List<IDocumentElement> GetDocumentElements(this HTML obj, string text, List<(DocumentHeader, HtmlHeaderType)> lastHeaders, Dictionary<string, HtmlTagInfo> chieldInfos, TextStyle style = default(TextStyle))
        {
            List<IDocumentElement> result = new List<IDocumentElement>();
            List<DocumentWord> words = new List<DocumentWord>();
            List<string> texts = new List<string>() { text };
            // Appends when the index is at the end of the list and inserts otherwise, keeping the
            // pieces of a split run in order.
            void InsertValue(int insertedIndex, string value)
            {
                if (texts.Count == insertedIndex)
                    texts.Add(value);
                else
                    texts.Insert(insertedIndex, value);
            }
            //Берем разделенные тэгами строки для последующих привязкой к ним базового стиля
            //https://www.w3schools.com/tags/tag_b.asp
            List<(int, int)> textIndexes = new List<(int, int)>();
            if (chieldInfos != null)
            {
                foreach (var chieldInfo in chieldInfos)
                {
                    var info = chieldInfo.Value;
                    foreach (var i in info.Elements.Keys)
                    {
                        var len = info.Elements[i].OuterHtml.Length;
                        bool inIntList = false;
                        foreach (var item in textIndexes)
                        {
                            if (i >= item.Item1 && i < (item.Item1 + len))
                            {
                                inIntList = true;
                            }
                        }
                        if (!inIntList)
                        {
                            // offset is the start, in the original text, of run j; the run that
                            // contains position i is the first one whose end passes i.
                            int offset = 0;
                            var c = texts.Count;
                            for (int j = 0; j < c; j++)
                            {
                                if (offset + texts[j].Length > i)
                                {
                                    // For "Hello <b>big</b> world", with the bold tag at 6 and a
                                    // length of 10, the run becomes "Hello ", "<b>big</b>" and "
                                    // world", the last piece taken from offset 16 to the run's end
                                    // at 22.
                                    string t = texts[j];
                                    texts.RemoveAt(j);
                                    int b = 0;
                                    // No empty piece is inserted when the child starts the run.
                                    if (i - offset > 0)
                                    {
                                        InsertValue(j + (b++), t.Substring(0, i - offset));
                                    }

                                    InsertValue(j + (b++), chieldInfo.Key);

                                    // Likewise, no trailing piece is inserted when the child ends
                                    // the run.
                                    if ((i + len) < (offset + t.Length))
                                    {
                                        InsertValue(j + (b++), t.Substring((i + len) - offset, (offset + t.Length) - (i + len)));
                                    }

                                    offset += t.Length;
                                    // The list has just changed under the loop, so scanning stops
                                    // after one split per position.
                                    break;
                                }
                                offset += texts[j].Length;
                            }
                        }
                    }
                }
            }

            // allText and words hold the row being built; they persist across runs and are flushed
            // on line breaks and at the end.
            var allText = string.Empty;
            foreach (var item in texts)
            {
                var itemStyle = style;
                var itemText = item;
                // A run counts as a child tag when it equals one of the recorded OuterHtml keys.
                if (chieldInfos != null && chieldInfos.TryGetValue(item, out HtmlTagInfo elementValue))//элемент выделенный тэгом
                {
                    // All occurrences of identical markup share the first recorded element.
                    var childElement = elementValue.Elements.First().Value;
                    // The child's own style is merged with the parent's through TextStyle's
                    // addition operator; the merged style is used for the words when the child
                    // yields no elements of its own.
                    itemStyle = elementValue.Style + style;
                    // Recursion handles nested paragraphs, spans, lists, tables and images inside
                    // the run. Their elements go to result at once, while words gathered before
                    // them are still pending, so a row holding preceding text on the same line is
                    // added after the child's elements.
                    var elements = ExtractFromElement(obj, childElement, lastHeaders);
                    if (elements?.Count > 0)
                    {
                        result.AddRange(elements);
                        continue;
                    }
                    else
                        itemText = elementValue.Style == default(TextStyle) ? childElement.InnerHtml : childElement.TextContent;
                }
                var itemWords = GetWordsSplitedTextByWhiteSpace(itemText, itemStyle);
                foreach (var word in itemWords)
                {
                    // Each "\n" inside a word is a possible row boundary.
                    var lines = word.Value.Split('\n');
                    for (int i = 0; i < lines.Length; i++)
                    {
                        bool content = !string.IsNullOrWhiteSpace(lines[i]);

                        // A row is closed at a break only when words are pending and the piece
                        // after the break either has text or is not the last piece. For
                        // "end\nnext" the row ends after "end" and "next" opens the next row. For
                        // "end\n" the empty last piece closes nothing, so the following word stays
                        // on the same row. For "a\n\nb" the empty middle piece closes the row of
                        // "a", and no empty row is made.
                        if (i > 0 && words.Count > 0 && (i < lines.Length - 1 || content))
                        {
                            result.Add(new DocumentRow(allText, words));
                            words = new List<DocumentWord>();
                            allText = string.Empty;
                        }
                        if (content)
                        {
                            words.Add(new DocumentWord(lines[i], itemStyle));
                            // Row text joins the words with single spaces, whatever whitespace
                            // separated them in the markup.
                            if (allText.Length > 0)
                                allText += " ";
                            allText += lines[i];
                        }
                    }
                }
            }
            // Whatever remains after the last run becomes the final row.
            if (words.Count > 0)
            {
                result.Add(new DocumentRow(allText, words));
            }
            return result;
        }

        /// <summary>
        /// Normalises whitespace and non-breaking-space entities before splitting, drops
        /// whitespace-only pieces, and gives each word the given style.
        /// </summary>
        private static List<DocumentWord> GetWordsSplitedTextByWhiteSpace(string text, TextStyle style)
        {
            text = text.Trim();
            // A line break followed by a tab becomes a space before tabs are handled, so that
            // break does not start a new row.
            text = text.Replace("\n\t", " ");

            // Tabs and non-breaking spaces separate words. A line break stays in its word, so
            // GetDocumentElements starts a new row there.
            text = text.Replace("\t", " ");
            text = text.Replace("&nbsp;", " ");
            text = text.Replace("&nbsp", " ");

            List<DocumentWord> words = new List<DocumentWord>();
            List<string> stringWords = WordExtracterCommon.ExtractWordsByWhiteSpace(text);

            for (int i = 0; i < stringWords.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(stringWords[i]))
                    words.Add(new DocumentWord(stringWords[i], style));
            }

            return words;
        }

        /// <summary>
        /// Rebuilds an HTML table as a DataTable plus merged-cell ranges, in two passes. The first
        /// pass collects the trimmed cell texts per row and records, for every grid cell a row or
        /// column span covers, its CellRange in spans[row][column]. The second pass chooses column
        /// names, either from the first row or generic ones, and lines later rows up with the grid,
        /// filling cells covered by a span with empty strings.
        /// </summary>
        private static DocumentTable GetTable(IHtmlTableElement tableElement)
        {
            // maxColumnLength counts cells as written in the markup, not grid columns, so a row
            // with one cell spanning three columns counts as 1.
            int maxColumnLength = -1;
            bool hasHeaders = false;
            List<List<string>> rows = new List<List<string>>();
            Dictionary<int, Dictionary<int, CellRange>> spans = new Dictionary<int, Dictionary<int, CellRange>>();
            int rowIndex = 0;
            foreach (var row in tableElement.Rows)
            {
                List<string> rowText = new List<string>();
                int cellIndex = 0;
                foreach (var cell in row.Cells)
                {
                    // Columns taken by a span from an earlier row are skipped.
                    while (spans.TryGetValue(rowIndex, out var taken) && taken.ContainsKey(cellIndex))
                        cellIndex++;
                    string text = cell.TextContent.Trim();
                    // DataTable column names must be unique, so a repeated text in the first row,
                    // including two empty cells, rules out using that row as names.
                    if (rowIndex == 0 && rowText.Contains(text))
                    {
                        hasHeaders = true;
                    }
                    rowText.Add(text);
                    CellRange range = default(CellRange);
                    // For a cell at row 0, column 1, with rowspan 2 and colspan 2, the range is
                    // columns 1 to 2 and rows 0 to 1. It is stored under spans[0][1], spans[0][2],
                    // spans[1][1] and spans[1][2], so the next row skips columns 1 and 2.
                    if (cell.RowSpan > 1 || cell.ColumnSpan > 1)
                    {
                        range = new CellRange()
                        {
                            FromColumn = cellIndex,
                            ToColumn = cellIndex,
                            FromRow = rowIndex,
                            ToRow = rowIndex
                        };
                        if (cell.RowSpan > 1)
                        {
                            range.FromRow = rowIndex;
                            range.ToRow = rowIndex + cell.RowSpan - 1;
                        }
                        if (cell.ColumnSpan > 1)
                        {
                            range.FromColumn = cellIndex;
                            range.ToColumn = cellIndex + cell.ColumnSpan - 1;
                        }
                        for (int i = rowIndex; i < (rowIndex + cell.RowSpan); i++)
                        {
                            if (!spans.TryGetValue(i, out Dictionary<int, CellRange> ranges))
                            {
                                spans.Add(i, ranges = new Dictionary<int, CellRange>());
                            }
                            for (int j = cellIndex; j < (cellIndex + cell.ColumnSpan); j++)
                            {
                                // Overlapping spans would store a second range under the same
                                // cell, and Dictionary.Add throws on that.
                                ranges.Add(j, range);
                            }
                        }
                    }
                    // Advancing by the span keeps cellIndex on grid columns rather than on cells
                    // in the markup.
                    cellIndex += cell.ColumnSpan;
                }
                rowIndex++;
                if (maxColumnLength < rowText.Count)
                    maxColumnLength = rowText.Count;

                // Rows with no cells are not kept, yet they still advanced rowIndex above.
                if (rowText.Count > 0)
                    rows.Add(rowText);
            }

            var data = new DataTable();
            List<int> originLinks = new List<int>();
            bool hasMultiHeaderCells = true;
            for (int i = 0; i < rows.Count; i++)
            {
                if (i == 0)
                {
                    // Generic names Columnt0, Columnt1 and so on are used when the first row has
                    // repeated texts or fewer cells than the widest row. That row is then padded,
                    // kept as data, and hasMultiHeaderCells is set to false.
                    if (hasHeaders || rows[i].Count < maxColumnLength)
                    {
                        foreach (var c in Enumerable.Range(0, maxColumnLength).Select(x => "Columnt" + x))
                        {
                            data.Columns.Add(c);
                        }
                        for (int j = rows[i].Count; j < maxColumnLength; j++)
                        {
                            rows[i].Add("");
                        }
                        hasMultiHeaderCells = false;
                        data.Rows.Add(rows[i].ToArray());
                    }
                    else
                    {
                        int clIndex = 0;
                        // Once the first row becomes the column names, every span moves up one
                        // row: keys, FromRow and ToRow all drop by 1, and ranges of the header row
                        // land under key -1. Ascending key order empties each key before the next
                        // key's ranges are moved into it, so no Add collides with stale entries.
                        List<int> keys = spans.Keys.ToList();
                        keys.Sort();
                        foreach (var key in keys)
                        {
                            var rowSpans = spans[key];
                            spans.Remove(key);
                            foreach (var item in rowSpans)
                            {
                                if (!spans.TryGetValue(key - 1, out Dictionary<int, CellRange> ranges))
                                {
                                    spans.Add(key - 1, ranges = new Dictionary<int, CellRange>());
                                }
                                ranges.Add(item.Key, new CellRange()
                                {
                                    FromColumn = item.Value.FromColumn,
                                    ToColumn = item.Value.ToColumn,
                                    FromRow = item.Value.FromRow - 1,
                                    ToRow = item.Value.ToRow - 1
                                });
                            }
                        }
                        // Blank header texts get generic names from their own counter; originLinks
                        // records the column index of each name taken from the markup.
                        foreach (var r in rows[i])
                        {
                            if (string.IsNullOrWhiteSpace(r))
                            {
                                data.Columns.Add("Columnt" + (clIndex++));
                            }
                            else
                            {
                                data.Columns.Add(r);
                                originLinks.Add(data.Columns.Count - 1);
                            }
                        }
                    }
                    continue;
                }

                var len = rows[i].Count;
                // data.Rows.Count is the index of the data row being added, matching the span keys
                // after the shift. A short row that has spans is rebuilt to full width: a covered
                // cell that is not the top-left of its range gets an empty string, and every other
                // column takes the next source text. With header A B C, a row "x y z" where x has
                // rowspan 2, and a next row "p q", that next row becomes "", "p", "q".
                if (spans.TryGetValue(data.Rows.Count, out Dictionary<int, CellRange> dataRowSpans) && len < maxColumnLength)
                {
                    List<string> newRow = new List<string>();
                    int sourceIndex = 0;
                    for (int j = 0; j < maxColumnLength; j++)
                    {
                        if (dataRowSpans.TryGetValue(j, out var range))
                        {
                            if (range.FromColumn != j || range.FromRow != data.Rows.Count)
                            {
                                newRow.Add("");
                                continue;
                            }
                        }
                        newRow.Add(rows[i][sourceIndex]);
                        sourceIndex++;
                    }
                    if (newRow.Count == maxColumnLength)
                        rows[i] = newRow;
                }
                else
                {
                    // Rows without spans, or rows that are already full width, are padded with
                    // empty strings on the right.
                    for (int j = len; j < maxColumnLength; j++)
                    {
                        rows[i].Add("");
                    }
                }

                data.Rows.Add(rows[i].ToArray());
            }

            // hasMultiHeaderCells is true only when the first row's texts became the column names.
            DocumentTable table = new DocumentTable(data, hasMultiHeaderCells);
            table.OriginColumnIndexs.AddRange(originLinks);
            // Each range is stored under every cell it covers, so Contains keeps equal ranges from
            // being listed more than once; header-row ranges under key -1 are included.
            foreach (var r in spans)
            {
                foreach (var l in r.Value)
                {
                    if (!table.CellRanges.Contains(l.Value))
                    {
                        table.CellRanges.Add(l.Value);
                    }
                }
            }
            return table;
        }
    }
}
