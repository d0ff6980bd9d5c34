/*
 * Models one word of extracted text with its font name, size and bold and italic flags. A word is
 * built from explicit values, from a TextStyle, or from a list of letters whose statistics are
 * computed through DocumentLetter.AnalyzeLatters. Only the letter-based path fills Letters,
 * BoundingBox, the min, max and average sizes and the font maps. The other two constructors always
 * store a size and both flags, so the fallbacks to letter data never happen for them. AnalyzeWords
 * performs the same kind of aggregation one level up, over a list of words, reading each word's
 * FontSize and FontName.
 */
using CalvaTo.FileParsers.Document.Enums;
using CalvaTo.FileParsers.Document.Models.Data;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CalvaTo.FileParsers.Document.Models
{

    public class DocumentWord
    {
        #region Public Properties
        public string Value { get; private set; }


        public string FontName { get; private set; }
        /// <summary>
        /// Set only by the letter-based constructor from the letter analysis; null otherwise.
        /// </summary>
        public string FriquentFontName { get; private set; }


        private readonly double? fontSize = null;
        /// <summary>
        /// Falls back to the most frequent letter size when no explicit size was stored, as the
        /// letter-based constructor leaves it by default.
        /// </summary>
        public double FontSize => fontSize == null ? FriquentFontSize : fontSize.GetValueOrDefault();
        public double FriquentFontSize { get; private set; }


        /// <summary>
        /// Null only in the letter-based constructor; the nullable lets IsAllLettersIsBold tell an
        /// explicit false from an unknown flag that must be read from the letters.
        /// </summary>
        private readonly bool? isBold = null;
        public bool? IsBold => isBold;

        private readonly bool? isItalic = null;
        public bool? IsItalic => isItalic;

        public TextIndexing TextIndexing { get; private set; }

        public List<DocumentLetter> Letters { get; private set; }


        /// <summary>
        /// Left at 0 by the first two constructors; only the letter constructor assigns them,
        /// though callers may set them later.
        /// </summary>
        public double MaxFontSize { get; set; }
        public double MinFontSize { get; set; }
        public double AverageFontSize { get; set; }
        /// <summary>
        /// Both maps stay null unless the letter constructor ran.
        /// </summary>
        public Dictionary<string, List<DocumentLetter>> FontNameMap { get; private set; }
        public Dictionary<double, List<DocumentLetter>> FontSizeMap { get; private set; }

        public DocumentBoundingBox? BoundingBox { get; private set; }
        public bool? IsAllLettersIsBold
        {
            get
            {
                if (isBold != null)
                    return isBold.Value;

                if (Letters == null || Letters.Count == 0) return null;
                foreach (DocumentLetter letter in Letters)
                {
                    // The colon is exempt, so letters "A", "B" and ":" with only A and B bold
                    // still count as all bold.
                    if (!letter.IsBold && letter.Value != ":") return false;
                }

                return true;
            }
        }
        public bool? IsAllLettersIsItalic
        {
            get
            {
                if (isItalic != null)
                    return isItalic.Value;


                if (Letters == null || Letters.Count == 0) return null;
                foreach (DocumentLetter letter in Letters)
                {
                    // Unlike the bold check, no letter is exempt here.
                    if (!letter.IsItalic) return false;
                }
                return true;
            }
        }

        public bool? IsAllLettersIsEmpty
        {
            get
            {
                // Looks only at the letters, never at Value, so words from the first two
                // constructors always give null here.
                if (Letters == null || Letters.Count == 0) return null;
                foreach (DocumentLetter letter in Letters)
                {
                    if (!string.IsNullOrWhiteSpace(letter.Value)) return false;
                }
                return true;
            }
        }
        #endregion

        #region Constructor
        public DocumentWord(string value, string fontName = null, double fontSize = 0, bool isBold = false, bool isItalic = false, TextIndexing textIndexing = TextIndexing.Unknown)
        {
            Value = value;
            FontName = fontName;
            // The default of 0 is stored as a value, not null, so FontSize reports 0 instead of
            // falling back to FriquentFontSize.
            this.fontSize = fontSize;
            this.isBold = isBold;
            this.isItalic = isItalic;
            TextIndexing = textIndexing;
        }

        public DocumentWord(string value, TextStyle style)
        {
            Value = value;
            FontName = style.FontName;
            this.fontSize = style.FontSize;
            this.isBold = style.IsBold;
            this.isItalic = style.IsItalic;
            TextIndexing = style.TextIndexing;
        }

        public DocumentWord(string value, List<DocumentLetter> latters = null, string fontName = null, double? fontSize = null, DocumentBoundingBox? boundingBox = null, TextIndexing textIndexing = TextIndexing.Unknown)
        {
            Value = value;
            FontName = fontName;
            this.fontSize = fontSize;
            TextIndexing = textIndexing;

            // The list is kept by reference, so later changes to the caller's list show up in
            // Letters but not in the statistics computed below.
            Letters = latters;
            BoundingBox = boundingBox;

            // Analyze
            DocumentLetter.AnalyzeLatters(latters,
                out double minFontSize,
                out double maxFontSize,
                out double averageFontSize,
                out string friquentFontName,
                out double friquentFontSize,
                out Dictionary<string, List<DocumentLetter>> fontNameMap,
                out Dictionary<double, List<DocumentLetter>> fontSizeMap);
            MinFontSize = minFontSize;
            MaxFontSize = maxFontSize;
            AverageFontSize = averageFontSize;
            FriquentFontName = friquentFontName;
            FriquentFontSize = friquentFontSize;
            FontNameMap = fontNameMap;
            FontSizeMap = fontSizeMap;
        }
        #endregion

        #region Analyze Methods
        /// <summary>
        /// Analyze words with latter items to extract some important informations
        /// </summary>
        /// <param name="words"></param>
        /// <param name="minFontSize"></param>
        /// <param name="maxFontSize"></param>
        /// <param name="averageFontSize"></param>
        /// <param name="friquentFontName"></param>
        /// <param name="friquentFontSize"></param>
        internal static void AnalyzeWords(List<DocumentWord> words,
            out double minFontSize,
            out double maxFontSize,
            out double averageFontSize,
            out string friquentFontName,
            out double friquentFontSize,
            out Dictionary<string, List<DocumentWord>> fontNameMap,
            out Dictionary<double, List<DocumentWord>> fontSizeMap)
        {

            // All outputs are reset first, so an empty word list returns zeros, an empty font name
            // and two empty maps; a null list throws when the loop starts.
            minFontSize = 0;
            maxFontSize = 0;
            averageFontSize = 0;
            friquentFontName = string.Empty;
            friquentFontSize = 0;
            fontNameMap = new Dictionary<string, List<DocumentWord>>();
            fontSizeMap = new Dictionary<double, List<DocumentWord>>();

            double sumFontSize = 0;
            foreach (DocumentWord word in words)
            {
                // With sizes 10, 0 and 12, min becomes 10 and max becomes 12.
                if (word.FontSize > 0 && (minFontSize == 0 || minFontSize > word.FontSize)) minFontSize = word.FontSize;
                if (maxFontSize == 0 || maxFontSize < word.FontSize) maxFontSize = word.FontSize;
                // Zero sizes still add to the sum and count in the divisor below: sizes 10, 0 and
                // 12 give 22 / 3, about 7.33.
                sumFontSize += word.FontSize;


                // Words without a font name are left out of the name map, and words with no
                // positive size are left out of the size map.
                if (!string.IsNullOrEmpty(word.FontName))
                {
                    if (!fontNameMap.TryGetValue(word.FontName, out List<DocumentWord> list))
                        fontNameMap.Add(word.FontName, list = new List<DocumentWord>());

                    list.Add(word);
                }

                if (word.FontSize > 0)
                {
                    if (!fontSizeMap.TryGetValue(word.FontSize, out List<DocumentWord> list))
                        fontSizeMap.Add(word.FontSize, list = new List<DocumentWord>());

                    list.Add(word);
                }
            }

            if (sumFontSize > 0 && words.Count > 0)
            {
                averageFontSize = sumFontSize / words.Count;
            }

            if (fontNameMap.Count > 0)
            {
                // The most common key is the one with the largest group, so sizes 10, 12 and 12
                // give 12. On a tie, whichever matching key the dictionary enumerates first wins.
                var max = fontNameMap.Values.Max(l => l.Count);
                friquentFontName = fontNameMap.Where(kvp => kvp.Value.Count == max).FirstOrDefault().Key;
            }

            if (fontSizeMap.Count > 0)
            {
                var max = fontSizeMap.Values.Max(l => l.Count);
                friquentFontSize = fontSizeMap.Where(kvp => kvp.Value.Count == max).FirstOrDefault().Key;
            }
        }
        #endregion

        public override string ToString()
        {
            return $"Text: {Value}";
        }
    }
}
