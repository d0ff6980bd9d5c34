/*
 * Converts PdfPig page content into the document model: letters, words, bounding boxes, rows and
 * images. ToPage groups a page's words into rows by their bottom coordinate. Each row passes
 * through TryFixGetWords, which merges a lone leading letter with the next word when the two are
 * consecutive in the page's letter list. All rows come before all images in the element list.
 * Every letter and word built here gets TextIndexing.Unknown.
 */
using CalvaTo.FileParsers.Document.Enums;
using CalvaTo.FileParsers.Document.Interfaces;
using CalvaTo.FileParsers.Document.Models;
using CalvaTo.FileParsers.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Tokens;

namespace CalvaTo.FileParsers.Document.Common
{
    public static class PDFObjectHelper
    {
        public static DocumentLetter ToLatter(this Letter obj)
        {
            // Bold if the font reports bold or its name contains "bold" in any case. Italic comes
            // only from the font flag.
            return new DocumentLetter(obj.Value,
                                   obj.FontSize,
                                   obj.FontName,
                                   obj.Font.IsBold || obj.FontName.ToLower().Contains("bold"),
                                   obj.Font.IsItalic,
                                   TextIndexing.Unknown);
        }
        public static DocumentBoundingBox ToBoundingBox(this UglyToad.PdfPig.Core.PdfRectangle obj)
        {
            return new DocumentBoundingBox(obj.Top, obj.Left, obj.Right, obj.Bottom);
        }

        public static DocumentWord ToWord(this Word obj)
        {
            List<DocumentLetter> letters = new List<DocumentLetter>();
            foreach (var letter in obj.Letters)
                letters.Add(letter.ToLatter());

            return new DocumentWord(obj.Text, letters, obj.FontName, default, obj.BoundingBox.ToBoundingBox(), textIndexing: TextIndexing.Unknown);
        }

        /// <summary>
        /// Builds one word from the given letters, so the text is rebuilt from newLetters rather
        /// than taken from the words. Font comes from the first word only, and the bounding box
        /// covers all of them. Throws on an empty sequence.
        /// </summary>
        public static DocumentWord ConcatWords(IEnumerable<Word> words, List<Letter> newLetters)
        {
            // Count, First and Last each enumerate words, so it should be a collection that can be
            // enumerated repeatedly.
            if (words.Count() == 0)
                throw new ArgumentException("Words count is equal 0!", nameof(words));

            string text = string.Empty;

            var letters = new List<DocumentLetter>();

            foreach (Letter letter in newLetters)
            {
                letters.Add(letter.ToLatter());
                text += letter.Value;
            }

            // The merged word keeps the first word's font. The box runs from the first word to the
            // last one.
            Word first = words.First();
            var startBox = first.BoundingBox;
            var endBox = words.Last().BoundingBox;
            // Left comes from the first word and Right from the last. Top is the larger and Bottom
            // the smaller of those two words' values, and middle words are ignored. Example: first
            // top 10, bottom 2, left 5 and last top 12, bottom 3, right 40 give top 12, left 5,
            // right 40, bottom 2.
            var box = new DocumentBoundingBox(Math.Max(startBox.Top, endBox.Top), startBox.Left, endBox.Right, Math.Min(startBox.Bottom, endBox.Bottom));
            return new DocumentWord(text, letters, first.FontName, default, box, textIndexing: TextIndexing.Unknown);
        }

        public static DocumentPage ToPage(this Page obj)
        {
            // Images follow every row, so the element order does not interleave images with text
            // by position.
            List<DocumentRow> rows = AnalyzePage(obj);
            List<DocumentImage> images = GetImages(obj);
            List<IDocumentElement> elements = new List<IDocumentElement>();
            elements.AddRange(rows);
            elements.AddRange(images);

            return new DocumentPage(obj.Text,
                                    elements);
        }

        private static List<DocumentRow> AnalyzePage(Page page)
        {
            List<DocumentRow> documentRows = new List<DocumentRow>();
            List<Word> row = null;
            // The -1 start makes the first word open the first row.
            var lastY = -1d;

            foreach (Word word in page.GetWords())
            {
                // Rows split on exact inequality of Bottom with the previous word. A raised or
                // lowered word therefore starts a new row, and a later word back on the old
                // baseline starts yet another row instead of rejoining.
                if (word.BoundingBox.Bottom != lastY)
                {
                    if (row != null)
                        documentRows.Add(new DocumentRow(TryFixGetWords(page, row)));
                    row = new List<Word>();
                }

                row.Add(word);
                lastY = word.BoundingBox.Bottom;
            }
            // Flushes the last row. A page with no words yields no rows.
            if (row != null)
                documentRows.Add(new DocumentRow(TryFixGetWords(page, row)));

            return documentRows;
        }

        private static List<DocumentWord> TryFixGetWords(Page page, List<Word> words)
        {
            var result = new List<DocumentWord>();

            // A merge is tried only when the row has at least two words, the first has exactly one
            // letter, and the second has more than one.
            if (words.Count > 1 && words[0].Letters != null && words[1].Letters != null && page.Letters != null
                && words[0].Letters.Count == 1 && words[1].Letters.Count > 1 && page.Letters.Count > 0)
            {
                int i = 0, startIndex = -1;
                bool isFound = false;
                foreach (Letter letter in page.Letters)
                {
                    // Records where the first word's letter sits in page.Letters. Only the very
                    // next letter is then compared with the second word's first letter. Example:
                    // page letters "T","h","e" with words "T" and "he" become "The".
                    if (letter == words[0].Letters[0])
                    {
                        startIndex = i;
                    }
                    else if (startIndex >= 0 && i - startIndex == 1)
                    {
                        if (letter == words[1].Letters[0])
                        {
                            isFound = true;
                            break;
                        }
                    }
                    i++;
                }

                // The merged word takes the letters of both words, and any later words are
                // converted unchanged.
                if (isFound)
                {
                    var letters = new List<Letter>(words[0].Letters);
                    letters.AddRange(words[1].Letters);
                    result.Add(ConcatWords(words.Take(2), letters));

                    if (words.Count > 2)
                        result.AddRange(words.Skip(2).Select(w => w.ToWord()));

                    return result;
                }
            }

            // Without a match each word is converted one to one.
            result.AddRange(words.Select(w => w.ToWord()));

            return result;
        }
        /// <summary>
        /// Each image is kept as PNG when it can be converted. Otherwise its decoded samples are
        /// stored with no format, and if that also fails the raw bytes are stored, labelled JPEG
        /// when the stream is DCT encoded.
        /// </summary>
        private static List<DocumentImage> GetImages(Page obj)
        {
            List<DocumentImage> images = new List<DocumentImage>();
            foreach (IPdfImage image in obj.GetImages())
            {
                if (image.TryGetPng(out byte[] png))
                {
                    images.Add(new DocumentImage(png, image.HeightInSamples, image.WidthInSamples, CalvaTo.FileParsers.Enums.Format.PNG));
                    continue;
                }

                if (image.TryGetBytesAsMemory(out Memory<byte> bytes))
                {
                    images.Add(new DocumentImage(bytes.ToArray(), image.HeightInSamples, image.WidthInSamples, null));
                }
                else
                {
                    // A raw stream under the DCTDecode filter is a JPEG file.
                    bool isJpeg = image.ImageDictionary.TryGet(NameToken.Filter, out NameToken filter) && filter.Equals(NameToken.DctDecode);
                    images.Add(new DocumentImage(image.RawBytes.ToArray(), image.HeightInSamples, image.WidthInSamples, isJpeg ? CalvaTo.FileParsers.Enums.Format.JPEG : null));
                }
            }

            return images;
        }
    }
}
