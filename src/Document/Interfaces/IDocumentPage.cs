namespace CalvaTo.FileParsers.Document.Interfaces
{
    /// <summary>
    /// A page of a parsed document.
    /// </summary>
    public interface IDocumentPage
    {
    }
}
