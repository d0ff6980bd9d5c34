/*
 * Reads a PDF with PdfPig, turns each page into a DocumentPage through PDFObjectHelper, and
 * gathers the elements, rows, images, tables and text of all pages into document-wide lists. After
 * all pages are read, FillHeaders scans the rows in page order. Runs of fully bold rows become
 * headers. Rows holding header-item words become header items that collect the words of the plain
 * rows after them. Other rows are attached to the header before them. TryAddHeader closes each
 * header and FillHeadersTree places it in a parent/child tree by comparing it with recent headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalvaTo.FileParsers.Document.Common;
using CalvaTo.FileParsers.Document.Interfaces;
using CalvaTo.FileParsers.Document.Models;
using CalvaTo.FileParsers.Interfaces;
using UglyToad.PdfPig;

namespace CalvaTo.FileParsers.Document.Formats
{
    public class PDF : IDocumentFormat<DocumentPage>, IFormat
    {
        public List<DocumentPage> Pages { get; private set; }
        public string Text { get; set; }
        public List<IDocumentElement> Elements { get; private set; }
        public List<DocumentRow> Rows { get; private set; }
        public List<DocumentTable> Tables { get; private set; }
        public List<DocumentImage> Images { get; private set; }
        /// <summary>
        /// Stays null until a document has been analyzed, since the constructor does not create it.
        /// </summary>
        public List<DocumentHeader> Headers { get; private set; }

        public PDF()
        {
            Elements = new List<IDocumentElement>();
            Pages = new List<DocumentPage>();
            Rows = new List<DocumentRow>();
            Tables = new List<DocumentTable>();
            Images = new List<DocumentImage>();
        }

        /// <summary>
        /// The two-argument call resolves to the overload that takes ParsingOptions, passing no
        /// options.
        /// </summary>
        public void ExecuteData(byte[] buffer) => ExecuteData(buffer, null);

        public void ExecuteData(Stream stream) => ExecuteData(stream, null);

        public void ExecuteData(byte[] buffer, ParsingOptions options = null)
        {
            // The using declaration disposes the document when the method returns, so all reading
            // of it happens inside AnalyzeDocument.
            using var document = PdfDocument.Open(buffer, options);

            AnalyzeDocument(document);
        }

        public void ExecuteData(Stream stream, ParsingOptions options = null)
        {
            using var document = PdfDocument.Open(stream, options);

            AnalyzeDocument(document);
        }

        private void AnalyzeDocument(PdfDocument document)
        {
            // Text is rebuilt from empty and each page's text is appended with no separator
            // between pages.
            Text = string.Empty;

            foreach (var documentPage in document.GetPages())
            {
                var page = PDFObjectHelper.ToPage(documentPage);

                Elements.AddRange(page.Elements);
                Rows.AddRange(page.Rows);
                Images.AddRange(page.Images);
                Tables.AddRange(page.Tables);
                Text += documentPage.Text;

                Pages.Add(page);
            }

            // Headers are built only after all pages are converted, because a bold run or body
            // rows can carry over from one page to the next.
            Headers = FillHeaders(Pages);
        }

        /// <summary>
        /// Walks every row of every page once, keeping a small set of state between rows and pages,
        /// and returns the headers as a flat list in document order. TryAddHeader is called
        /// whenever a bold run ends, and it also hands the body rows gathered since the last header
        /// to that header.
        /// </summary>
        private static List<DocumentHeader> FillHeaders(List<DocumentPage> pages)
        {
            var headers = new List<DocumentHeader>();
            var upLevelHeaders = new List<DocumentHeader>();
            var lastHeaders = new List<DocumentHeader>();
            DocumentHeader lastHeader = null;
            var allRows = new List<DocumentRow>();
            DocumentRow prevRow = null;
            // A bold run still open at the end of a page, kept so that the next page's rows can
            // close it as a header or absorb it into a header item.
            List<DocumentRow> lastRows = null;
            // Body rows from an earlier page, waiting to be attached to lastHeader when the next
            // row is processed or when the pages end.
            List<DocumentRow> heldRows = null;
            DocumentPage lastPage = null;
            DocumentHeaderItem headerItem = null;
            // The Words list of the most recent header item; while it is not null, each following
            // plain row adds its words to it.
            List<(DocumentRow, List<DocumentWord>)> wordsParts = null;
            foreach (var page in pages)
            {
                if (page.Rows != null && page.Rows.Count > 0)
                {
                    var rowsForHeader = new List<DocumentRow>();
                    foreach (DocumentRow row in page.Rows)
                    {
                        if (row.IsAllWordsIsBold == true)
                        {
                            // A bold row ends the gathering of body words into the current header
                            // item.
                            wordsParts = null;
                            if (heldRows?.Count > 0 && lastHeader != null)
                            {
                                lastHeader.ChieldElements.AddRange(heldRows);
                                heldRows.ForEach(r => r.Header = lastHeader);
                                heldRows = null;
                            }

                            // A run carried from the previous page is closed as a header of its
                            // own; it is never merged with a bold row that begins this page.
                            if (lastRows?.Count > 0)
                            {
                                TryAddHeader(page, headers, lastRows, upLevelHeaders, lastHeaders, ref allRows, ref lastHeader);
                                lastRows = null;
                            }

                            if (rowsForHeader.Count > 0)
                            {
                                var lastRowForHeader = rowsForHeader[rowsForHeader.Count - 1];
                                // Consecutive bold rows that IsEqualRow matches stay in one run
                                // and become one multi-row header; a row that differs closes the
                                // run and starts a new one.
                                if (!row.IsEqualRow(lastRowForHeader))
                                {
                                    TryAddHeader(page, headers, rowsForHeader, upLevelHeaders, lastHeaders, ref allRows, ref lastHeader);
                                    rowsForHeader = new List<DocumentRow>();
                                }
                            }

                            rowsForHeader.Add(row);
                        }
                        else if (row.IsContainHeaderItem && row.HeaderItemWords != null)
                        {
                            var wordsPartsHeader = new List<(DocumentRow, List<DocumentWord>)>();
                            // Because && binds tighter than ||, this holds when the first letter
                            // is not marked upper case (false or unset) and the previous row
                            // belongs to the current run or to the run carried from the last page;
                            // that run then becomes the start of this header item instead of a
                            // header.
                            if (row.IsFirstLatterIsUpper != true && (rowsForHeader.Contains(prevRow) || lastRows != null && lastRows.Contains(prevRow)))
                            {
                                if (heldRows?.Count > 0 && lastHeader != null)
                                {
                                    lastHeader.ChieldElements.AddRange(heldRows);
                                    heldRows.ForEach(r => r.Header = lastHeader);
                                    heldRows = null;
                                }

                                if (rowsForHeader.Contains(prevRow))
                                {
                                    foreach (var item in rowsForHeader)
                                    {
                                        wordsPartsHeader.Add((item, item.Words));
                                    }
                                }
                                else if (lastRows.Contains(prevRow))
                                {
                                    foreach (var item in lastRows)
                                    {
                                        wordsPartsHeader.Add((item, item.Words));
                                    }
                                    // The carried run is used up here, so it is not also closed as
                                    // a header later.
                                    lastRows = null;
                                }
                            }
                            else
                            {
                                if (heldRows?.Count > 0 && lastHeader != null)
                                {
                                    lastHeader.ChieldElements.AddRange(heldRows);
                                    heldRows.ForEach(r => r.Header = lastHeader);
                                    heldRows = null;
                                }

                                if (lastRows?.Count > 0)
                                {
                                    TryAddHeader(page, headers, lastRows, upLevelHeaders, lastHeaders, ref allRows, ref lastHeader);
                                    lastRows = null;
                                }

                                if (rowsForHeader.Count > 0)
                                {
                                    TryAddHeader(page, headers, rowsForHeader, upLevelHeaders, lastHeaders, ref allRows, ref lastHeader);
                                }
                            }

                            // The row's own header-item words come after any absorbed bold rows.
                            wordsPartsHeader.Add((row, row.HeaderItemWords));
                            headerItem = new DocumentHeaderItem(wordsPartsHeader);
                            // Before the first header exists, the item is built but attached to no
                            // header.
                            lastHeader?.HeaderItems.Add(headerItem);
                            // Either the run was absorbed into the item or it was already closed
                            // as a header above, so a new run starts.
                            rowsForHeader = new List<DocumentRow>();
                            // The header-item row also counts as a body row of the current header.
                            allRows.Add(row);
                            // The item's Words starts with this row's words that are not
                            // header-item words; later plain rows add theirs through wordsParts
                            // until the next bold or header-item row.
                            headerItem.Words = wordsParts = new List<(DocumentRow, List<DocumentWord>)>();
                            var headerWords = new List<DocumentWord>();
                            foreach (var item in row.Words)
                            {
                                if (!row.HeaderItemWords.Contains(item))
                                {
                                    headerWords.Add(item);
                                }
                            }
                            wordsParts.Add((row, headerWords));
                        }
                        else
                        {
                            if (heldRows?.Count > 0 && lastHeader != null)
                            {
                                lastHeader.ChieldElements.AddRange(heldRows);
                                heldRows.ForEach(r => r.Header = lastHeader);
                                heldRows = null;
                            }

                            if (lastRows?.Count > 0)
                            {
                                TryAddHeader(page, headers, lastRows, upLevelHeaders, lastHeaders, ref allRows, ref lastHeader);
                                lastRows = null;
                            }

                            // Example on one page: bold Intro, plain a, bold Scope, plain b. At a,
                            // the run [Intro] becomes header H1 and allRows is [a]. Scope starts a
                            // new run. At b, TryAddHeader first attaches a to H1, then creates H2
                            // from [Scope], and b waits in allRows for H2.
                            if (rowsForHeader.Count > 0)
                            {
                                TryAddHeader(page, headers, rowsForHeader, upLevelHeaders, lastHeaders, ref allRows, ref lastHeader);
                            }

                            rowsForHeader = new List<DocumentRow>();
                            allRows.Add(row);
                            wordsParts?.Add((row, row.Words));
                        }

                        prevRow = row;
                    }

                    // A run still open at the page end is carried to the next page as lastRows.
                    if (rowsForHeader.Count > 0)
                    {
                        lastRows = rowsForHeader;
                    }


                    // Body rows from this page are kept until the next header closes them. Any
                    // rows still held from an earlier page are replaced here.
                    if (allRows.Count > 0)
                    {
                        heldRows = allRows;
                        allRows = new List<DocumentRow>();
                    }
                }

                lastPage = page;
            }

            // Trailing body rows go to the last header, before a run still open closes. When no
            // header was ever found, they are attached to nothing.
            if (heldRows?.Count > 0 && lastHeader != null)
            {
                lastHeader.ChieldElements.AddRange(heldRows);
                heldRows.ForEach(r => r.Header = lastHeader);
            }

            // A bold run left open after the last page becomes the final header, placed on the
            // last page seen.
            if (lastRows?.Count > 0)
            {
                TryAddHeader(lastPage, headers, lastRows, upLevelHeaders, lastHeaders, ref allRows, ref lastHeader);
            }

            return headers;
        }

        /// <summary>
        /// Creates a header from a run of rows that callers have checked is not empty, taking the
        /// font size and name of the last row, and records it in the flat list and on its page.
        /// Rows gathered since the previous header are attached to that header first, and the ref
        /// list is replaced so the caller gathers afresh.
        /// </summary>
        private static void TryAddHeader(DocumentPage page, List<DocumentHeader> headers, List<DocumentRow> headerRows, List<DocumentHeader> upLevelHeaders, List<DocumentHeader> lastHeaders, ref List<DocumentRow> pendingRows, ref DocumentHeader lastHeader)
        {
            if (pendingRows.Count > 0 && lastHeader != null)
            {
                lastHeader.ChieldElements.AddRange(pendingRows);
                var previousHeader = lastHeader;
                // A lambda cannot capture a ref parameter, so the header is copied to a local
                // first.
                pendingRows.ForEach(r => r.Header = previousHeader);
                pendingRows = new List<DocumentRow>();
            }

            // Assigning through the ref parameter makes the caller's lastHeader point to the new
            // header.
            headers.Add(lastHeader = new DocumentHeader(headerRows, headerRows[headerRows.Count - 1].FontSize, headerRows[headerRows.Count - 1].FontName, page));
            page.Headers.Add(lastHeader);

            FillHeadersTree(lastHeader, upLevelHeaders, lastHeaders);
        }

        /// <summary>
        /// lastHeaders is a chain of recent headers in which each entry follows either its parent
        /// or a header that IsEqual matches; upLevelHeaders collects headers with no parent.
        /// Example: H2 differs from H1, so it becomes H1's child and the chain is [H1, H2]; H3
        /// matches H2, becomes its sibling under H1, and the chain is [H1, H2, H3]; H4 matches only
        /// H1, so the chain is cut to [H1], H4 becomes top-level, and the chain is [H1, H4].
        /// </summary>
        private static void FillHeadersTree(DocumentHeader header, List<DocumentHeader> upLevelHeaders, List<DocumentHeader> lastHeaders)
        {
            if(lastHeaders.Count == 0)
            {
                lastHeaders.Add(header);
                upLevelHeaders.Add(header);
            }
            else if(lastHeaders[lastHeaders.Count - 1].IsEqual(header))
            {
                // A matching header is a sibling, so it shares the parent of the last header or
                // becomes top-level.
                if (lastHeaders[lastHeaders.Count - 1].Parent != null)
                {
                    header.Parent = lastHeaders[lastHeaders.Count - 1].Parent;
                    lastHeaders[lastHeaders.Count - 1].Parent.Chields.Add(header);
                }
                else
                {
                    upLevelHeaders.Add(header);
                }
                lastHeaders.Add(header);
            }
            else
            {
                // The last entry was already compared, so the search starts one below it and moves
                // toward the start, finding the nearest match.
                var i = lastHeaders.Count - 2;
                DocumentHeader parent = null;
                for(; i >= 0; i--)
                {
                    if(lastHeaders[i].IsEqual(header))
                    {
                        parent = lastHeaders[i];
                        break;
                    }
                }

                if(parent != null)
                {
                    // Entries after the match are dropped, so the new header follows the matched
                    // one, which it joins as a sibling.
                    lastHeaders.RemoveRange(i + 1, lastHeaders.Count - (i + 1));
                    if (parent.Parent != null)
                    {
                        header.Parent = parent.Parent;
                        parent.Parent.Chields.Add(header);
                    }
                    else
                    {
                        upLevelHeaders.Add(header);
                    }
                    lastHeaders.Add(header);
                }
                else
                {
                    // With no match anywhere in the chain, the header goes one level deeper, under
                    // the most recent header.
                    header.Parent = lastHeaders[lastHeaders.Count - 1];
                    lastHeaders[lastHeaders.Count - 1].Chields.Add(header);
                    lastHeaders.Add(header);
                }
            }
        }
    }
}
