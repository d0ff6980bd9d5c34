namespace CalvaTo.FileParsers.Document.Interfaces
{
    /// <summary>
    /// An element of a document: a row, table, image or list.
    /// </summary>
    public interface IDocumentElement
    {
    }
}
