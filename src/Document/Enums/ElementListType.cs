namespace CalvaTo.FileParsers.Document.Enums
{
    /// <summary>
    /// Marker styles a document list can use. Unknown means the style was not recognised.
    /// </summary>
    public enum ElementListType
    {
        Unknown,
        Disc,
        /// <summary>
        /// Numbers -> 1, 2, 3 ...
        /// </summary>
        Numbers,
        Circle,
        Square,
        /// <summary>
        /// A, B, C ...
        /// </summary>
        UppercaselLatin,
        /// <summary>
        /// a, b, c ...
        /// </summary>
        LowcaselLatin,
        /// <summary>
        /// I, II, III ...
        /// </summary>
        UppercaselRoman,
        /// <summary>
        /// i, ii, iii ...
        /// </summary>
        LowcaselRoman
    }
}
