/*
 * Checks the shared helpers: format lookups between file names, extensions and content types,
 * turning an upload into FileData, word splitting, building Zip archives, and ADictionary used
 * through the non-generic IDictionary. Each test builds its input in memory and asserts exact
 * outputs. The expected arrays therefore record the rules of each helper.
 */
using CalvaTo.Controls;
using CalvaTo.FileParsers.Common;
using CalvaTo.FileParsers.Compression.Formats;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace CalvaTo.FileParsers.Tests
{
    public class CommonTests
    {
        [Fact]
        public void FormatLookupsMapNamesExtensionsAndContentTypes()
        {
            // Extension matching ignores case, so "report.CSV" gives CSV; an unlisted extension
            // such as "txt", or no extension at all, gives null.
            var names = new[] { "book.xlsx", "book.xls", "a.jpeg", "a.jpe", "index.html", "notes.txt", "report.CSV", "README" };
            Assert.Equal(new Enums.Format?[] { Enums.Format.XLSX, Enums.Format.XLS, Enums.Format.JPEG, Enums.Format.JPE, Enums.Format.HTML, null, Enums.Format.CSV, null },
                names.Select(FileTools.FileNameToFileFormat));

            Assert.Equal("xlsx", FileTools.FormatToExtension(Enums.Format.XLSX));
            Assert.Equal("json", FileTools.FormatToExtension(Enums.Format.JSON));
            // Not every format has an extension or a content type: DOC has no extension and HTML
            // no content type, and both lookups give null.
            Assert.Null(FileTools.FormatToExtension(Enums.Format.DOC));
            Assert.Equal("application/pdf", FileTools.FormatToContentType(Enums.Format.PDF));
            Assert.Null(FileTools.FormatToContentType(Enums.Format.HTML));
            // The content type of JPG maps back to JPEG, not to JPG.
            Assert.Equal(Enums.Format.JPEG, FileTools.ContentTypeToFileFormat(FileTools.FormatToContentType(Enums.Format.JPG)));
            Assert.Equal(Enums.Format.TIF, FileTools.ContentTypeToFileFormat("image/tiff"));
            Assert.Equal(Enums.Format.DOCX, FileTools.ContentTypeToFileFormat(FileTools.docxContentType));
            // A content type carrying parameters such as a charset is not recognised and gives
            // null.
            Assert.Null(FileTools.ContentTypeToFileFormat("text/csv; charset=utf-8"));
        }

        private static IFormFile Upload(string fileName, string contentType, byte[] bytes)
        {
            // FormFile keeps ContentType in its Headers, so the header dictionary is assigned
            // first; object initializers assign in written order.
            return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", fileName) { Headers = new HeaderDictionary(), ContentType = contentType };
        }

        [Fact]
        public void UploadsBecomeFileDataByContentTypeThenName()
        {
            var bytes = Encoding.UTF8.GetBytes("a,b\n1,2\n");

            var data = Upload("prices.csv", FileTools.csvContentType, bytes).ToFileData();
            Assert.Equal(("prices.csv", Enums.Format.CSV), (data.FileName, data.Extension));
            Assert.Equal(bytes, data.Buffer);
            // A known content type decides over the name: a PNG content type on "photo.jpg" gives
            // PNG.
            Assert.Equal(Enums.Format.PNG, Upload("photo.jpg", FileTools.pngContentType, bytes).ToFileData().Extension);
            // A generic content type falls back to the name's extension, here PDF.
            Assert.Equal(Enums.Format.PDF, Upload("scan.pdf", "application/octet-stream", bytes).ToFileData().Extension);
            // With the XLS content type, an "xlsx" name gives XLSX, and a name without an
            // extension gives XLS.
            Assert.Equal(Enums.Format.XLSX, Upload("book.xlsx", FileTools.xlsContentType, bytes).ToFileData().Extension);
            Assert.Equal(Enums.Format.XLS, Upload("book", FileTools.xlsContentType, bytes).ToFileData().Extension);
            // When neither the content type nor the name is known, ToFileData throws a plain
            // Exception whose message starts as shown.
            var error = Assert.Throws<Exception>(() => Upload("notes.txt", "text/plain", bytes).ToFileData());
            Assert.StartsWith("Could't identify format", error.Message);
        }

        [Fact]
        public void WordsSplitAtSymbolsAndWhiteSpace()
        {
            // Symbols become words of their own and spaces only separate, so the comma stands
            // alone and outer spaces add no empty words. Splitting by white space keeps the tab
            // inside "a\tb".
            Assert.Equal(new[] { "ab", "cd", ",", "ef" }, "ab cd,ef".ExtractWordsBySymbols());
            Assert.Equal(new[] { "x", "-", "y" }, " x-y ".ExtractWordsBySymbols());
            Assert.Equal(new[] { "a\tb", "c" }, "a\tb  c ".ExtractWordsByWhiteSpace());
        }

        [Fact]
        public void ZipArchivesReadBackWithTheirEntries()
        {
            // Setting 0 or 10 leaves the earlier 6 in place, with no error.
            var zip = new Zip { CompressLevel = 6 };
            zip.CompressLevel = 0;
            zip.CompressLevel = 10;
            Assert.Equal(6, zip.CompressLevel);

            // Each archive is stamped with this time, and reading back shows it as every entry's
            // last write time.
            var time = new DateTime(2024, 5, 6, 7, 8, 10);
            var a = new FileData { FileName = "a.txt", Buffer = Encoding.UTF8.GetBytes("alpha") };
            var b = new FileData { FileName = "dir/b.txt", Buffer = Encoding.UTF8.GetBytes("beta") };
            // The four overloads take a FileData, a stream with a name, a list of FileData, and
            // callbacks that each add one stream. The stream's Position of 3 is ignored, since its
            // entry still holds the whole text.
            var archives = new[]
            {
                zip.CompressToBytes(a, time),
                zip.CompressToBytes(new MemoryStream(a.Buffer) { Position = 3 }, "a.txt", time),
                zip.CompressToBytes(new List<FileData> { a, b }, time),
                zip.CompressToBytes(time, add => add(new MemoryStream(a.Buffer), "a.txt"), add => add(new MemoryStream(b.Buffer), "dir/b.txt")),
            };

            // Each archive becomes "name=content@time" strings joined by ";" in entry order, and
            // folder paths such as "dir/b.txt" are kept.
            var read = archives.Select(archive => string.Join(";", new ZipArchive(new MemoryStream(archive)).Entries
                .Select(e => $"{e.FullName}={new StreamReader(e.Open()).ReadToEnd()}@{e.LastWriteTime.DateTime:s}")));
            Assert.Equal(new[]
            {
                "a.txt=alpha@2024-05-06T07:08:10",
                "a.txt=alpha@2024-05-06T07:08:10",
                "a.txt=alpha@2024-05-06T07:08:10;dir/b.txt=beta@2024-05-06T07:08:10",
                "a.txt=alpha@2024-05-06T07:08:10;dir/b.txt=beta@2024-05-06T07:08:10",
            }, read);
        }

        [Fact]
        public void ADictionaryWorksThroughIDictionary()
        {
            // Read through IDictionary, a missing key gives null instead of throwing, and a key of
            // the wrong type throws ArgumentException.
            var typed = new ADictionary<string, int>();
            IDictionary dictionary = typed;
            dictionary.Add("a", 1);
            dictionary["b"] = 2;
            dictionary.Remove("b");

            Assert.Equal(1, dictionary["a"]);
            Assert.Null(dictionary["b"]);
            Assert.Throws<ArgumentException>(() => dictionary.Add(1, 1));
            // AddRange keeps an existing key's value, so "a" stays 1 and only "c" is added.
            typed.AddRange(new Dictionary<string, int> { { "a", 9 }, { "c", 3 } });
            Assert.Equal(new object[] { 1, 3 }, new[] { dictionary["a"], dictionary["c"] });
            Assert.True(typed.ContainsKey("c"));
        }
    }
}
