/*
 * Contract for loading a format's content from a byte array or a stream.
 */
using System.IO;

namespace CalvaTo.FileParsers.Interfaces
{
    public interface IFormat
    {
        void ExecuteData(byte[] buffer);
        void ExecuteData(Stream stream);
    }
}
