namespace CalvaTo.FileParsers
{
    /// <summary>
    /// Members take implicit values from their order, so inserting or reordering changes any stored
    /// numeric values.
    /// </summary>
    public enum Format
    {
        CSV,
        DOC,
        DOCX, // .docx
        DOTX, // .dotx
        DOCM,
        DOTM,

        XLS, // .xls
        XLSX, // .xlsx
        XLTX, // .xltx
        XLSM, // .xlsm
        XLTM, // .xltm
        XLAM,
        XLSB,

        PPT, // .ppt
        PPTX, // .pptx
        POTX, // .potx
        PPSX, // .ppsx
        PPAM,
        PPTM,
        POTM,
        PPSM,

        MDB,
        ZIP,
    }
}
