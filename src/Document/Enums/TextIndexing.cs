namespace CalvaTo.FileParsers.Document.Enums
{
    /// <summary>
    /// Type of indexing
    /// </summary>
    public enum TextIndexing
    {
        /// <summary>
        /// Vertical position of text. Unknown is what the PDF mapping always sets.
        /// </summary>
        Unknown,
        SubScript,
        SupertScript,
    }
}
