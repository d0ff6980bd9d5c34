/*
 * Heading levels H1 to H6, with Unknown as the zero default.
 */
namespace CalvaTo.FileParsers.Document.Enums
{
    public enum HtmlHeaderType
    {
        Unknown,
        H1,
        H2,
        H3,
        H4,
        H5,
        H6
    }
}
