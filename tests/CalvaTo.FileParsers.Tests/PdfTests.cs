/*
 * Builds PDFs in memory through Make, parses them with PDF.ExecuteData and checks the pages, rows,
 * words, letters, images and header tree that result. Read passes a MemoryStream, while the image
 * test passes the byte array, so both inputs are covered. The expectations show that bold lines
 * become headers that nest by font size, and body rows attach to the header above them, even
 * across a page break. A line that starts with a bold run and goes on in plain text stays a body
 * row and is also recorded as a header item.
 */
using CalvaTo.FileParsers.Document.Formats;
using CalvaTo.FileParsers.Document.Models;
using System.IO;
using System.Linq;
using Xunit;

namespace CalvaTo.FileParsers.Tests
{
    public class PdfTests
    {
        private static PDF Read(params string[][] pages)
        {
            var pdf = new PDF();
            pdf.ExecuteData(new MemoryStream(Make.Pdf(pages)));
            return pdf;
        }

        /// <summary>
        /// Casts every child element to DocumentRow, so a header holding any other element type
        /// would throw here.
        /// </summary>
        private static string[] Texts(DocumentHeader header) => header.ChieldElements.Cast<DocumentRow>().Select(r => r.Text).ToArray();

        [Fact]
        public void PdfReadsPagesRowsWordsAndAHeaderTree()
        {
            // Lines are drawn 30 units apart, so each array entry becomes its own row. The "Note:"
            // entry is a bold run and a regular run on one line.
            var pdf = Read(
                new[] { "*14 INTRODUCTION", "11 Some body text here.", "*12 Scope", "11 More text.", "*11 Note:|11 keep it short", "*14 METHODS" },
                new[] { "11 Page two text.", "*14 RESULTS", "11 Results text." });

            Assert.Equal(2, pdf.Pages.Count);
            Assert.Equal(new[] { 6, 3 }, pdf.Pages.Select(p => p.Rows.Count));
            Assert.Equal(9, pdf.Rows.Count);
            // With no images on any page, Elements holds exactly the rows.
            Assert.Equal(pdf.Rows, pdf.Elements);
            Assert.Empty(pdf.Images);
            // Row texts are joined with no separator, so the first two rows run together.
            Assert.StartsWith("INTRODUCTIONSome body text here.", pdf.Text);
            var word = pdf.Rows[0].Words.Single();
            // FontName comes from the standard 14 font used by Make.Pdf, and the bold flag
            // reflects Helvetica-Bold.
            Assert.Equal(("INTRODUCTION", "Helvetica-Bold", 14d, true, false), (word.Value, word.FontName, word.FontSize, word.IsAllLettersIsBold, word.IsAllLettersIsItalic));
            Assert.Equal(12, word.Letters.Count);
            Assert.Equal(("I", 14d, true), (word.Letters[0].Value, word.Letters[0].FontSize, word.Letters[0].IsBold));
            Assert.Equal(11, pdf.Rows[1].Words[0].FontSize);

            // A header with no Parent is top level: the three size-14 headers. The size-12 "Scope"
            // nests under INTRODUCTION.
            var top = pdf.Headers.Where(h => h.Parent == null).ToList();
            Assert.Equal(new[] { "INTRODUCTION", "METHODS", "RESULTS" }, top.Select(h => h.Text));
            Assert.Equal(new[] { "Some body text here." }, Texts(top[0]));
            var scope = Assert.Single(top[0].Chields);
            Assert.Equal(("Scope", 12d), (scope.Text, scope.FontSize));
            Assert.Equal(new[] { "More text.", "Note: keep it short" }, Texts(scope));
            // "Page two text." opens page two yet belongs to METHODS, which closed page one.
            Assert.Equal(new[] { "Page two text." }, Texts(top[1]));
            Assert.Equal(new[] { "Results text." }, Texts(top[2]));
            Assert.Same(top[2], pdf.Rows.Last().Header);
            Assert.Same(pdf.Pages[1], top[2].Page);

            // The mixed line is split: GetItemWords gives the bold label, and Words groups the
            // plain words after it.
            var item = Assert.Single(scope.HeaderItems);
            Assert.Equal(new[] { "Note:" }, item.GetItemWords().Select(w => w.Value));
            Assert.Equal(new[] { "keep", "it", "short" }, item.Words.SelectMany(w => w.words).Select(w => w.Value));
        }

        [Fact]
        public void PdfReadsImages()
        {
            var pdf = new PDF();
            pdf.ExecuteData(Make.PdfWithImage());

            Assert.Equal(2, pdf.Images.Count);
            var image = pdf.Images[0];
            // The 1x1 PNG is decoded, giving a format and size, and its buffer starts with the PNG
            // signature.
            Assert.Equal((Enums.Format.PNG, 1, 1), (image.Format.Value, image.Height, image.Width));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image.Buffer.Take(4));
            Assert.Equal(pdf.Images, pdf.Pages[0].Images);
            // A JPEG stream, which PdfPig cannot decode, keeps its raw bytes as JPEG.
            var jpeg = pdf.Images[1];
            Assert.Equal((Enums.Format.JPEG, 2, 2), (jpeg.Format.Value, jpeg.Height, jpeg.Width));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Buffer.Take(2));
            Assert.Empty(pdf.Rows);
        }

        [Fact]
        public void BoldRunsNestByFontAndJoinMatchingLines()
        {
            // Three pages: page one ends on "PART THREE", and page two starts with a mixed bold
            // and plain line.
            var pdf = Read(new[] { "*14 PART ONE", "*14 OVERVIEW", "11 Body.", "*12 Scope", "*10 Detail", "11 Detail text.", "*14 PART TWO", "*12 Sub", "11 end.", "*14 PART THREE" },
                new[] { "*11 Key:|11 value", "*14 PART FOUR" }, new[] { "*14 PART FIVE", "11 five.", "*14 PART SIX" });

            var top = pdf.Headers.Where(h => h.Parent == null).ToList();
            // Consecutive bold lines of the same size are joined into one header with a space:
            // "PART ONE" and "OVERVIEW".
            Assert.Equal(new[] { "PART ONE OVERVIEW", "PART TWO", "PART THREE", "PART FOUR", "PART FIVE", "PART SIX" }, top.Select(h => h.Text));
            Assert.Equal(2, top[0].Rows.Count);
            // Sizes 14, 12 and 10 give three levels: PART ONE OVERVIEW, then Scope, then Detail.
            Assert.Equal("Detail", Assert.Single(Assert.Single(top[0].Chields).Chields).Text);
            // Body rows before a header that ends a page or the document stay with the header above
            // them, whatever row the next page starts with.
            Assert.Equal(new[] { "end." }, Texts(Assert.Single(top[1].Chields)));
            // PART TWO lists no direct rows because "end." sits under its child Sub.
            Assert.Equal(new[] { "Body.", "", "Key: value", "", "five.", "" }, top.Select(h => string.Join(",", Texts(h))));
        }
    }
}
