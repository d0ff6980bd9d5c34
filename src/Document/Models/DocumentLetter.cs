/*
 * Describes one extracted character with its font name, size, bold and italic flags and indexing,
 * and provides a static pass that summarises a run of letters. AnalyzeLatters walks the letters
 * once, tracking the smallest and largest size, summing sizes for the mean, and grouping letters
 * by font name and by size. It then picks the most common name and size from those groups.
 */
using CalvaTo.FileParsers.Document.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalvaTo.FileParsers.Document.Models
{
    public class DocumentLetter
    {
        public string  Value
        {
            get;
            private set;
        }
        public string FontName
        {
            get;
            private set;
        }
       
        /// <summary>
        /// FontSize alone has a public setter, so it can change after construction while the other
        /// attributes cannot.
        /// </summary>
        public double FontSize { get; set; }
        public bool IsBold
        {
            get;
            private set;
        }
        public bool IsItalic { get; private set; }
        public TextIndexing TextIndexing { get; private set; }

        public DocumentLetter(string value, double fontSize = 0, string fontName = null, bool isBold = false, bool isItalic = false, TextIndexing textIndexing = TextIndexing.Unknown)
        {
            Value = value;
            FontSize = fontSize;
            FontName = fontName;
            IsBold = isBold;
            IsItalic = isItalic;
            TextIndexing = textIndexing;
        }

        /// <summary>
        /// Example: sizes 10, 10 and 12 give min 10, max 12, average 32 / 3 ≈ 10.67 and most
        /// frequent size 10. An empty list leaves every number 0, the name empty and both maps
        /// empty.
        /// </summary>
        internal static void AnalyzeLatters(List<DocumentLetter> Latters, out double minFontSize, out double maxFontSize, out double averageFontSize, out string friquentFontName, out double friquentFontSize, out Dictionary<string, List<DocumentLetter>> fontNameMap, out Dictionary<double, List<DocumentLetter>> fontSizeMap)
        {
            minFontSize = default;
            maxFontSize = default;
            averageFontSize = default;
            friquentFontName = string.Empty;
            friquentFontSize = 0;
            fontNameMap = new Dictionary<string, List<DocumentLetter>>();
            fontSizeMap = new Dictionary<double, List<DocumentLetter>>();

            double summFonts = 0;
            foreach (DocumentLetter Latter in Latters)
            {
                // Zero serves as the "not set yet" mark for both min and max, so the first
                // letter's size seeds them.
                if (minFontSize == 0 || minFontSize > Latter.FontSize)
                {
                    minFontSize = Latter.FontSize;
                }
                if (maxFontSize == 0 || maxFontSize < Latter.FontSize)
                {
                    maxFontSize = Latter.FontSize;
                }
                // Every letter counts toward the average, including letters whose size is 0 and
                // which are left out of the size map.
                summFonts += Latter.FontSize;
                // Letters with a null or empty font name are left out of the name map, and letters
                // with size 0 or less are left out of the size map.
                if (!string.IsNullOrEmpty(Latter.FontName))
                {
                    if(!fontNameMap.TryGetValue(Latter.FontName, out List<DocumentLetter> tempFontLetters))
                    {
                        fontNameMap.Add(Latter.FontName, tempFontLetters = new List<DocumentLetter>());
                    }
                    tempFontLetters.Add(Latter);
                }
                if (Latter.FontSize > 0)
                {
                    if (!fontSizeMap.TryGetValue(Latter.FontSize, out List<DocumentLetter> tempFontLetters))
                    {
                        fontSizeMap.Add(Latter.FontSize, tempFontLetters = new List<DocumentLetter>());
                    }
                    tempFontLetters.Add(Latter);
                }
            }
            if (summFonts > 0 && Latters.Count > 0)
            {
                averageFontSize = summFonts / Latters.Count;
            }
            if (fontNameMap.Count > 0)
            {
                // When several names tie for the highest count, the one the dictionary enumerates
                // first wins; the same applies to sizes below.
                int maxCount = fontNameMap.Values.Max(l => l.Count);
                var pair = fontNameMap.Where(kvp => kvp.Value.Count == maxCount).FirstOrDefault();
                friquentFontName = pair.Key;
            }
            if (fontSizeMap.Count > 0)
            {
                int maxCount = fontSizeMap.Values.Max(l => l.Count);
                var pair = fontSizeMap.Where(kvp => kvp.Value.Count == maxCount).FirstOrDefault();
                friquentFontSize = pair.Key;
            }
        }
    }
}
