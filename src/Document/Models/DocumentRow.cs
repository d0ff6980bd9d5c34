/*
 * Models one line of text as an ordered word list, deriving its bounds and font figures once at
 * construction and several text features lazily on first read. The text, the uppercase/lowercase
 * profile and the bold header-item check are cached in private fields. RowRegister and
 * IsFirstLatterIsUpper share one computation, so reading either fills both. IsEqualRow uses font
 * and case profile to decide whether a row reads as a continuation of the previous one, and Union
 * appends another row's text and words in place.
 */
using CalvaTo.FileParsers.Document.Enums;
using CalvaTo.FileParsers.Document.Interfaces;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CalvaTo.FileParsers.Document.Models
{
    public class DocumentRow : IDocumentElement
    {
        private string text;

        public string Text
        {
            get
            {
                // Only a null or empty cached text triggers a rebuild from the words, so a row
                // whose words yield empty text is rebuilt on every read.
                if (string.IsNullOrEmpty(text))
                {
                    text = GetTextFromWords();
                }
                return text;
            }
        }
        public List<DocumentWord> Words { get; private set; }
        /// <summary>
        /// Границы на странице
        /// </summary>
        public DocumentBoundingBox BoundingBox { get; private set; }
        public DocumentHeader Header { get; set; }
        /// <summary>
        /// Filled only by the IsContainHeaderItem getter, and only when that getter finds a header
        /// item.
        /// </summary>
        public List<DocumentWord> HeaderItemWords { get; set; }

        private bool? _isContainsHeaderItem;
        /// <summary>
        /// Scans words from the start while each is fully bold, collecting them, and yields true
        /// once any collected word ends with a colon; the first word that is not bold, or has
        /// unknown boldness, stops the scan. Example: bold "Name:", bold "John", then regular
        /// "Smith" give true with HeaderItemWords = [Name:, John]. The result is computed once and
        /// then reused.
        /// </summary>
        public bool IsContainHeaderItem {
            get
            {
                if (_isContainsHeaderItem == null)
                {
                    List<DocumentWord> headerItemWords = new List<DocumentWord>();
                    for (int i = 0; i < Words.Count; i++)
                    {
                        if (_isContainsHeaderItem != null)
                        {
                            if (Words[i].IsAllLettersIsBold == null)
                            {
                                break;
                            }
                            if (Words[i].IsAllLettersIsBold.Value == false)
                            {
                                break;
                            }
                        }
                        if (Words[i].IsAllLettersIsBold == null)
                        {
                            break;
                        }
                        if (Words[i].IsAllLettersIsBold.Value == false)
                        {
                            break;
                        }
                        headerItemWords.Add(Words[i]);
                        string itemText = Words[i].Value.Trim();
                        if(itemText.Substring(itemText.Length -1, 1) == ":")
                        {
                            _isContainsHeaderItem = true;
                        }
                    }
                    // When no colon was found, HeaderItemWords is left untouched.
                    if(_isContainsHeaderItem == null)
                    {
                        _isContainsHeaderItem = false;
                    }
                    else
                    {
                        HeaderItemWords = headerItemWords;
                    }
                }

               return _isContainsHeaderItem.Value;
            }
        }
        private bool? _isFirstLatterIsUpper;
        public bool IsFirstLatterIsUpper
        {
            get
            {
                if(_isFirstLatterIsUpper == null)
                {
                    // GetRowRegister always assigns its out value, so reading Value below is
                    // defined.
                    _rowRegister = GetRowRegister(this, out bool? isFirstLatterIsUpper);
                    _isFirstLatterIsUpper = isFirstLatterIsUpper;
                }
                return _isFirstLatterIsUpper.Value;
            }
        }
        private RowRegister? _rowRegister { get; set; }
        public RowRegister RowRegister
        {
            get
            {
                if(_rowRegister == null)
                {
                    _rowRegister = GetRowRegister(this, out bool? isFirstLatterIsUpper);
                    _isFirstLatterIsUpper = isFirstLatterIsUpper;
                }
                return _rowRegister.Value;
            }
        }
        /// <summary>
        /// Returns null when there are no words. Words whose boldness is unknown are ignored, so
        /// the result is false only when some word is known not to be all bold.
        /// </summary>
        public bool? IsAllWordsIsBold
        {
            get
            {
                if(Words == null || Words.Count == 0)
                {
                    return null;
                }
                foreach (DocumentWord word in Words)
                {
                    if(word.IsAllLettersIsBold.HasValue && word.IsAllLettersIsBold.Value == false)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Follows the same rule as IsAllWordsIsBold, applied to italic letters.
        /// </summary>
        public bool? IsAllWordsIsItalic
        {
            get
            {
                if (Words == null || Words.Count == 0)
                {
                    return null;
                }
                foreach (DocumentWord word in Words)
                {
                    if (word.IsAllLettersIsItalic.HasValue && word.IsAllLettersIsItalic.Value == false)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Follows the same rule as IsAllWordsIsBold, applied to empty letters.
        /// </summary>
        public bool? IsAllWordsIsEmpty
        {
            get
            {
                if (Words == null || Words.Count == 0)
                {
                    return null;
                }
                foreach (DocumentWord word in Words)
                {
                    if (word.IsAllLettersIsEmpty.HasValue && word.IsAllLettersIsEmpty.Value == false)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        public double FontSize { get; private set; }
        public string FontName { get; private set; }
        public double MaxFontSize { get; set; }
        public double MinFontSize { get; set; }
        public double AverageFontSize { get; set; }
        public Dictionary<string, List<DocumentWord>> FontNameMap { get; private set; }
        public Dictionary<double, List<DocumentWord>> FontSizeMap { get; private set; }

        /// <summary>
        /// The word list is kept as passed, and later Union calls append to it. FontName and
        /// FontSize take the most frequent name and size reported by DocumentWord.AnalyzeWords,
        /// with min, max and average kept alongside.
        /// </summary>
        public DocumentRow(List<DocumentWord> words)
        {
            Words = words;
            FillBoundingBox();
            DocumentWord.AnalyzeWords(Words, out double minFontSize, out double maxFontSize, out double averageFontSize, out string friquentFontName, out double friquentFontSize, out Dictionary<string, List<DocumentWord>> fontNameMap, out Dictionary<double, List<DocumentWord>> fontSizeMap);
            MinFontSize = minFontSize;
            MaxFontSize = maxFontSize;
            AverageFontSize = averageFontSize;
            FontName = friquentFontName;
            FontSize = friquentFontSize;
            FontNameMap = fontNameMap;
            FontSizeMap = fontSizeMap;
        }
        /// <summary>
        /// The given text is stored after the main constructor has run, so Text returns it instead
        /// of joining the words, unless it is empty.
        /// </summary>
        public DocumentRow(string text, List<DocumentWord> words) : this(words)
        {
            this.text = text;
        }

        private string GetTextFromWords()
        {
            string text = string.Empty;
            if (Words != null && Words.Count > 0)
            {
                for (int i = 0; i < Words.Count; i++)
                {
                    if (i > 0) text += " ";
                    text += Words[i].Value;
                }
            }
            return text;
        }
        /// <summary>
        /// Left and bottom come from the first word, right from the last word, and top from the
        /// largest Top among the words. Words without a box are skipped, and with no words
        /// BoundingBox keeps its all-zero default. Example: tops 10 and 12, first word left 5 and
        /// bottom 20, last word right 60 give top 12, left 5, right 60, bottom 20.
        /// </summary>
        private void FillBoundingBox()
        {
            if (Words != null && Words.Count > 0)
            {
                double top = 0;
                double left = 0;
                double right = 0;
                double bottom = 0;
                for (int i = 0; i < Words.Count; i++)
                {
                    if (Words[i].BoundingBox != null)
                    {
                        if (i == 0)
                        {
                            bottom = Words[i].BoundingBox.Value.Bottom;
                            left = Words[i].BoundingBox.Value.Left;
                        }
                        if (i == Words.Count - 1)
                        {
                            right = Words[i].BoundingBox.Value.Right;
                        }
                        if (top < Words[i].BoundingBox.Value.Top)
                        {
                            top = Words[i].BoundingBox.Value.Top;
                        }
                    }
                }
                BoundingBox = new DocumentBoundingBox(top, left, right, bottom);
            }
        }

        /// <summary>
        /// The letter classes cover Latin a–z/A–Z and the Cyrillic range а–я/А–Я; other characters
        /// count as neither case.
        /// </summary>
        private static readonly Regex FindLowwers = new Regex(@"[a-zа-я]", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private static readonly Regex FindUppers = new Regex(@"[A-ZА-Я]", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// True when both rows share font name and size and either both are all uppercase, or the
        /// previous row is lowercase or mixed and this one is lowercase or mixed without a leading
        /// capital. Example: a previous row "The quick" followed by "brown fox" in the same font
        /// matches, but "Brown fox" does not.
        /// </summary>
        public bool IsEqualRow(DocumentRow lastRow)
        {
           return lastRow.FontName == this.FontName && lastRow.FontSize == this.FontSize &&
                    ((this.RowRegister == RowRegister.Upper && lastRow.RowRegister == this.RowRegister)
                    || ((lastRow.RowRegister == RowRegister.Mixed || lastRow.RowRegister == RowRegister.Lowwer) && (this.RowRegister == RowRegister.Lowwer || (this.RowRegister == RowRegister.Mixed && !this.IsFirstLatterIsUpper))));
        }

        private static RowRegister GetRowRegister(DocumentRow row, out bool? isFirstLatterIsUpper)
        {
            isFirstLatterIsUpper = false;
            bool isLowwersContains = false;
            bool isUppersContains = false;

            // Only the first word is checked for a leading capital, while every word feeds the
            // case flags. Example: "Hello WORLD" gives Mixed with a leading capital, "ABC 12"
            // gives Upper, and "123" gives Unknown.
            for (int i = 0; i < row.Words.Count; i++)
            {
                string wordText = row.Words[i].Value.Trim();
                if (i == 0 && wordText.Length > 0)
                {
                    // Takes the first character of the trimmed word.
                    string firstLatter = wordText.Substring(0, 1);
                    if (FindUppers.IsMatch(firstLatter))
                    {
                        isFirstLatterIsUpper = true;
                    }
                }
                if (FindLowwers.IsMatch(wordText))
                {
                    isLowwersContains = true;
                }
                if (FindUppers.IsMatch(wordText))
                {
                    isUppersContains = true;
                }
            }
            if (isLowwersContains && isUppersContains)
            {
                return RowRegister.Mixed;
            }
            else if (isLowwersContains)
            {
                return RowRegister.Lowwer;
            }
            else if (isUppersContains)
            {
                return RowRegister.Upper;
            }
            else
            {
                return RowRegister.Unknown;
            }
        }

        public override string ToString()
        {
            return "Text: " + Text;
        }

        public void Union(DocumentRow other)
        {
            // The text is read before the words are joined, so a text never read is built from this
            // row's own words.
            this.text = this.Text + " " + other.Text;
            // Only the text and the words change; BoundingBox, the font figures and the cached
            // case and header-item results keep their earlier values.
            this.Words.AddRange(other.Words);
        }
    }
}
