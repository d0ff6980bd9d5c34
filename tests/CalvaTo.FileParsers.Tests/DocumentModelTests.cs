/*
 * Checks the document model in memory: joining rows, combining and comparing TextStyle values,
 * filing elements on a DocumentPage, and the case, size and header-item facts a DocumentRow
 * derives from its words. Rows are built through the Row helper with one plain style, so only the
 * styles a test sets itself differ.
 */
using CalvaTo.FileParsers.Document.Enums;
using CalvaTo.FileParsers.Document.Interfaces;
using CalvaTo.FileParsers.Document.Models;
using CalvaTo.FileParsers.Document.Models.Data;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace CalvaTo.FileParsers.Tests
{
    public class DocumentModelTests
    {
        /// <summary>
        /// Size 11, Arial, neither bold nor italic, and no sub- or superscript.
        /// </summary>
        private static readonly TextStyle Plain = new TextStyle(11, "Arial", false, false, TextIndexing.Unknown);

        private static DocumentRow Row(params string[] words) => new DocumentRow(words.Select(w => new DocumentWord(w, Plain)).ToList());

        [Fact]
        public void RowsUnionJoinsWordsAndText()
        {
            var row = Row("one", "two");
            // Union appends the other row's words in place, and Text becomes all the words joined
            // by single spaces.
            row.Union(Row("three"));

            Assert.Equal("one two three", row.Text);
            Assert.Equal(new[] { "one", "two", "three" }, row.Words.Select(w => w.Value));
        }

        [Fact]
        public void TextStylesCombineAsTheirOperatorsState()
        {
            var arial12Bold = new TextStyle(12, "Arial", true, false, TextIndexing.Unknown);
            var arial10Bold = new TextStyle(10, "Arial", true, false, TextIndexing.Unknown);

            // Subtraction keeps the left size where the sizes differ and clears the font and bold
            // that both share. Addition fills the left's empty size and font from the right and
            // takes each flag from either side, so the result is both bold and italic.
            Assert.Equal(new TextStyle(12, null, false, false, TextIndexing.Unknown), arial12Bold - arial10Bold);
            Assert.Equal(new TextStyle(11, "Arial", true, true, TextIndexing.SubScript),
                new TextStyle(0, null, false, true, TextIndexing.Unknown) + new TextStyle(11, "Arial", true, false, TextIndexing.SubScript));
            Assert.True(arial12Bold == arial12Bold.Copy());
            Assert.True(arial12Bold != arial10Bold);
            // The intersection keeps what both share, font and bold, with size 0 since the sizes
            // differ. Two empty styles share nothing, so it returns false.
            Assert.True(arial12Bold.TryGetIntesect(arial10Bold, out var common));
            Assert.Equal(new TextStyle(0, "Arial", true, false, TextIndexing.Unknown), common);
            Assert.False(new TextStyle().TryGetIntesect(new TextStyle(), out _));
            // A style whose only set part is its indexing counts as FillOnlyTextIndexing; an empty
            // style does not.
            Assert.True(new TextStyle(0, null, false, false, TextIndexing.SupertScript).FillOnlyTextIndexing);
            Assert.False(new TextStyle().FillOnlyTextIndexing);
        }

        [Fact]
        public void PagesFileEachAddedElement()
        {
            var page = new DocumentPage("text");
            var row = Row("a");
            var image = new DocumentImage(new byte[] { 1 });
            var table = new DocumentTable(new DataTable());
            // AddElement files every element in Elements and each row, image and table also in the
            // list of its kind. The list element is checked only through the count of 4.
            foreach (var element in new IDocumentElement[] { row, image, table, new DocumentList(ElementListType.Disc) })
                page.AddElement(element);

            Assert.Equal(4, page.Elements.Count);
            Assert.Same(row, Assert.Single(page.Rows));
            Assert.Same(image, Assert.Single(page.Images));
            Assert.Same(table, Assert.Single(page.Tables));
        }

        [Fact]
        public void RowsKnowTheirCaseAndHeaderItems()
        {
            var mixed = Row("One", "two");
            // Case is judged over the letters of all words: all upper, all lower, both, or no
            // letters at all as in "42".
            Assert.Equal(new[] { RowRegister.Upper, RowRegister.Lowwer, RowRegister.Mixed, RowRegister.Unknown },
                new[] { Row("ONE", "TWO"), Row("one"), mixed, Row("42") }.Select(r => r.RowRegister));
            // Only the first letter counts here, so "One two" holds it.
            Assert.True(mixed.IsFirstLatterIsUpper);
            // A word of size 0 has no size, so it never becomes the minimum.
            Assert.Equal(10, new DocumentRow(new[] { 10, 0, 12 }.Select(size => new DocumentWord("w", new TextStyle(size, "Arial", false, false, TextIndexing.Unknown))).ToList()).MinFontSize);

            // IsEqualRow is not text equality: "TWO" matches "ONE", and "and more" matches "One
            // two" but "And more" does not.
            Assert.True(Row("TWO").IsEqualRow(Row("ONE")));
            Assert.True(Row("and more").IsEqualRow(mixed));
            Assert.False(Row("And more").IsEqualRow(mixed));
            Assert.False(Row("TWO").IsEqualRow(mixed));
            // An upper row does not match a mixed one, and a size of 12 against 11 prevents a
            // match between two upper rows.
            Assert.False(new DocumentRow(new List<DocumentWord> { new DocumentWord("ONE", new TextStyle(12, "Arial", false, false, TextIndexing.Unknown)) }).IsEqualRow(Row("TWO")));

            var bold = new TextStyle(11, "Arial", true, false, TextIndexing.Unknown);
            // Leading bold words ending in a colon, here "Unit price:", make a header item. A
            // plain "Note:" does not, and then HeaderItemWords is null rather than empty.
            var item = new DocumentRow(new List<DocumentWord> { new DocumentWord("Unit", bold), new DocumentWord("price:", bold), new DocumentWord("3", Plain) });
            Assert.True(item.IsContainHeaderItem);
            Assert.Equal(new[] { "Unit", "price:" }, item.HeaderItemWords.Select(w => w.Value));
            Assert.False(Row("Note:").IsContainHeaderItem);
            Assert.Null(Row("Note:").HeaderItemWords);
        }
    }
}
