/*
 * Builds zip archives in memory with SharpZipLib and returns them as byte arrays. Every overload
 * opens a ZipOutputStream over a MemoryStream and applies CompressLevel. It writes one entry per
 * input, stamped with the given date or the current time, and clears IsStreamOwner so disposing
 * the zip stream leaves the memory stream open for ToArray. The overloads differ only in how
 * inputs arrive: one FileData, a named stream, a list, or callbacks that each get an entry writer.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace CalvaTo.FileParsers.Compression.Formats
{
    public class Zip : ICompressionFormat
    {
        /// <summary>
        /// Starts at 0, so an instance whose level was never set passes 0 to SetLevel.
        /// </summary>
        private int compressLevel;

        public int CompressLevel
        {
            get { return compressLevel; }
            set
            {
                // Values outside 1 to 9 are ignored and the previous level is kept. Setting 12,
                // for example, changes nothing.
                if (value >= 1 && value <= 9)
                    compressLevel = value;
            }
        }

        public byte[] CompressToBytes(FileData file, DateTime? dateTime = null)
        {
            byte[] buffer = null;
            using (MemoryStream msOutput = new MemoryStream())
            {
                using (ZipOutputStream zipOStream = new ZipOutputStream(msOutput))
                {
                    zipOStream.SetLevel(CompressLevel);
                    using (MemoryStream msInput = new MemoryStream(file.Buffer))
                    {
                        var newEntry = new ZipEntry(file.FileName) { DateTime = dateTime ?? DateTime.Now };
                        zipOStream.PutNextEntry(newEntry);
                        msInput.Position = 0;
                        StreamUtils.Copy(msInput, zipOStream, new byte[4096]);
                        zipOStream.CloseEntry();
                    }
                    // Disposing the zip stream at the end of the using block finishes the archive.
                    // Because ownership is cleared first, msOutput stays open to be read.
                    zipOStream.IsStreamOwner = false;
                }
                msOutput.Position = 0;
                // ToArray copies the whole buffer whatever the Position.
                buffer = msOutput.ToArray();
            }
            return buffer;
        }

        public byte[] CompressToBytes(Stream stream, string fileName, DateTime? dateTime = null)
        {
            byte[] buffer = null;
            using (MemoryStream msOutput = new MemoryStream())
            {
                using (ZipOutputStream zipOStream = new ZipOutputStream(msOutput))
                {
                    zipOStream.SetLevel(CompressLevel);

                    var newEntry = new ZipEntry(fileName) { DateTime = dateTime ?? DateTime.Now };
                    zipOStream.PutNextEntry(newEntry);
                    // Rewinds the caller's stream, so it must be seekable. It is not disposed here
                    // and stays the caller's to close.
                    stream.Position = 0;
                    StreamUtils.Copy(stream, zipOStream, new byte[4096]);
                    zipOStream.CloseEntry();

                    zipOStream.IsStreamOwner = false;
                }
                msOutput.Position = 0;
                buffer = msOutput.ToArray();
            }
            return buffer;
        }

        public byte[] CompressToBytes(List<FileData> files, DateTime? dateTime = null)
        {
            byte[] buffer = null;
            using (MemoryStream msOutput = new MemoryStream())
            {
                using (ZipOutputStream zipOStream = new ZipOutputStream(msOutput))
                {
                    zipOStream.SetLevel(CompressLevel);
                    // Entries are written in list order under the names given.
                    foreach (var file in files)
                        using (MemoryStream msInput = new MemoryStream(file.Buffer))
                        {
                            var newEntry = new ZipEntry(file.FileName) { DateTime = dateTime ?? DateTime.Now };
                            zipOStream.PutNextEntry(newEntry);
                            msInput.Position = 0;
                            StreamUtils.Copy(msInput, zipOStream, new byte[4096]);
                            zipOStream.CloseEntry();
                        }
                    zipOStream.IsStreamOwner = false;
                }
                msOutput.Position = 0;
                buffer = msOutput.ToArray();
            }
            return buffer;
        }

        /// <summary>
        /// Each action receives a writer and may call it any number of times. Each call adds one
        /// entry copied from the stream's start, and the calls must happen before the action
        /// returns, since the zip stream is disposed after the loop.
        /// </summary>
        public byte[] CompressToBytes(DateTime? dateTime = null, params Action<Action<Stream, string>>[] actions)
        {
            byte[] buffer = null;
            using (MemoryStream msOutput = new MemoryStream())
            {
                using (ZipOutputStream zipOStream = new ZipOutputStream(msOutput))
                {
                    zipOStream.SetLevel(CompressLevel);

                    foreach (var action in actions)
                        action.Invoke((stream, fileName) =>
                        {
                            var newEntry = new ZipEntry(fileName) { DateTime = dateTime ?? DateTime.Now };
                            zipOStream.PutNextEntry(newEntry);
                            stream.Position = 0;
                            StreamUtils.Copy(stream, zipOStream, new byte[4096]);
                            zipOStream.CloseEntry();
                        });
                    zipOStream.IsStreamOwner = false;
                }
                msOutput.Position = 0;
                buffer = msOutput.ToArray();
            }
            return buffer;
        }
    }
}
