namespace CalvaTo.FileParsers.Document.Enums
{
    /// <summary>
    /// Register of DocumentRow
    /// </summary>
    public enum RowRegister
    {
        /// <summary>
        /// Нет логики в регистре
        /// </summary>
        Unknown,
        /// <summary>
        /// Letter case shared by a row's text.
        /// </summary>
        Lowwer,
        Upper,
        Mixed
    }
}
