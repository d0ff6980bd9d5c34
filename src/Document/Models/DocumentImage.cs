/*
 * Carries an image element of a document as raw bytes with an optional format and, when it is
 * known, its pixel size.
 */
using CalvaTo.FileParsers.Document.Interfaces;
using CalvaTo.FileParsers.Enums;
namespace CalvaTo.FileParsers.Document.Models
{
    public class DocumentImage : IDocumentElement
    {
        public int Height { get; private set; }
        public int Width { get; private set; }
        public byte[] Buffer { get; private set; }
        public CalvaTo.FileParsers.Enums.Format? Format { get; private set; }
        /// <summary>
        /// Height and Width stay 0 with this constructor; only the next one sets them.
        /// </summary>
        public DocumentImage(byte[] buffer, CalvaTo.FileParsers.Enums.Format? format = null)
        {
            Buffer = buffer;
            Format = format;
        }

        public DocumentImage(byte[] buffer, int height, int width, CalvaTo.FileParsers.Enums.Format? format = null)
        {
            Buffer = buffer;
            Height = height;
            Width = width;
            Format = format;
        }

        /// <summary>
        /// Uses the file's buffer and its Extension as the format; the size stays 0.
        /// </summary>
        public DocumentImage(FileData fileData)
        {
            Buffer = fileData.Buffer;
            Format = fileData.Extension;
        }
    }
}
