/*
 * Declares the contract that takes a raw byte buffer to process.
 */
namespace CalvaTo.FileParsers.Table.Interfaces
{
    public interface IFormat
    {
        void ExecuteData(byte[] buffer);
    }
}
