namespace CalvaTo.FileParsers
{
    /// <summary>
    /// A file held in memory: its name, its bytes and its format.
    /// </summary>
    public class FileData
    {
        /// <summary>
        /// The file name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The file's bytes.
        /// </summary>
        public byte[] Buffer { get; set; }

        /// <summary>
        /// The file's format.
        /// </summary>
        public Enums.Format Extension { get; set; }
    }
}
