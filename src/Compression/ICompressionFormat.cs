/*
 * Contract for compressing one file, a named stream, a list of files, or callback-written entries
 * into an archive byte array, with dateTime stamping entries.
 */
using System;
using System.Collections.Generic;

namespace CalvaTo.FileParsers.Compression
{
    public interface ICompressionFormat
    {
        byte[] CompressToBytes(FileData file, DateTime? dateTime = null);
        byte[] CompressToBytes(System.IO.Stream stream, string fileName, DateTime? dateTime = null);
        byte[] CompressToBytes(List<FileData> files, DateTime? dateTime = null);
        byte[] CompressToBytes(DateTime? dateTime = null, params System.Action<System.Action<System.IO.Stream, string>>[] funcs);
    }
}
