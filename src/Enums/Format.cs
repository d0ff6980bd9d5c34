namespace CalvaTo.FileParsers.Enums
{
    /// <summary>
    /// List of file formats
    /// </summary>
    public enum Format
    {
        /// <summary>
        /// Comma-separated values
        /// </summary>
        CSV,
        /// <summary>
        /// Microsoft Word 97-2003 Document
        /// </summary>
        DOC,
        /// <summary>
        /// Microsoft Word OpenXML Document
        /// </summary>
        DOCX,
        /// <summary>
        /// Microsoft Word OpenXML Template
        /// </summary>
        DOTX,
        /// <summary>
        /// Microsoft Word Open XML Macro-Enabled Document
        /// </summary>
        DOCM,
        /// <summary>
        /// Microsoft Word Open XML Macro-Enabled Template
        /// </summary>
        DOTM,
        /// <summary>
        /// Microsoft Excel 97-2003 Worksheet
        /// </summary>
        XLS,
        /// <summary>
        /// Microsoft Excel Open XML Format Spreadsheet (open as read-write). Default format for Microsoft Excel 2010 and Microsoft Excel 2007
        /// </summary>
        XLSX,
        /// <summary>
        /// Microsoft Excel Open XML Format Spreadsheet Template
        /// </summary>
        XLTX,
        /// <summary>
        /// Microsoft Excel Open XML Format Macro-Enabled Spreadsheet
        /// </summary>
        XLSM,
        /// <summary>
        /// Microsoft Excel Open XML Format Macro-Enabled Spreadsheet Template
        /// </summary>
        XLTM,
        /// <summary>
        /// Microsoft Excel Add-In
        /// </summary>
        XLAM,
        /// <summary>
        /// Microsoft Excel Binary Spreadsheet Format
        /// </summary>
        XLSB,
        /// <summary>
        /// Microsoft PowerPoint 97-2003 Presentation
        /// </summary>
        PPT,
        /// <summary>
        /// Microsoft PowerPoint OpenXML Presentation
        /// </summary>
        PPTX,
        /// <summary>
        /// Microsoft PowerPoint OpenXML Template
        /// </summary>
        POTX,
        /// <summary>
        /// Microsoft PowerPoint OpenXML Slide Show
        /// </summary>
        PPSX,
        /// <summary>
        /// Microsoft PowerPoint Open XML Macro-Enabled Add-in
        /// </summary>
        PPAM,
        /// <summary>
        /// Microsoft PowerPoint Open XML Macro-Enabled Presentation
        /// </summary>
        PPTM,
        /// <summary>
        /// Microsoft PowerPoint Open XML Macro-Enabled Template
        /// </summary>
        POTM,
        /// <summary>
        /// Microsoft PowerPoint Open XML Macro-Enabled Show
        /// </summary>
        PPSM,
        /// <summary>
        /// Microsoft Access
        /// </summary>
        MDB,
        /// <summary>
        /// Zip
        /// </summary>
        ZIP = 22,
        /// <summary>
        /// Json
        /// </summary>
        JSON = 30,
        /// <summary>
        /// Portable Document File
        /// </summary>
        PDF = 40,
        #region Picture

        /// <summary>
        /// Windows Bitmap Image Files (.bmp; image/bmp; image/x-ms-bmp)
        /// </summary>
        BMP = 100,
        /// <summary>
        /// Geometric Metafile (.cod; image/cis-cod)
        /// </summary>
        COD,
        /// <summary>
        /// Graphics Interchange Format (.gif; image/gif)
        /// </summary>
        GIF,
        /// <summary>
        /// Image Exchange Format (.ief; image/ief)
        /// </summary>
        IEF,
        /// <summary>
        /// Joint Photographic Experts Group Format (.jpe; image/jpeg)
        /// </summary>
        JPE,
        /// <summary>
        /// Joint Photographic Experts Group Format (.jpeg; image/jpeg)
        /// </summary>
        JPEG,
        /// <summary>
        /// Joint Photographic Experts Group Format (.jpg; image/jpeg)
        /// </summary>
        JPG,
        /// <summary>
        /// Joint Photographic Experts Group Format (.jfif; image/pipeg)
        /// </summary>
        JFIF,
        /// <summary>
        /// structured graphics XML file (.svg; image/svg+xml)
        /// </summary>
        SVG,
        /// <summary>
        /// Tagged Image File Format (.tif; image/tiff)
        /// </summary>
        TIF,
        /// <summary>
        /// Tagged Image File Format (.tiff; image/tiff)
        /// </summary>
        TIFF,
        /// <summary>
        /// Sun Raster Graphic (.ras; image/x-cmu-raster)
        /// </summary>
        RAS,
        /// <summary>
        /// Corel Metafile Exchange (.cmx; image/x-cmx)
        /// </summary>
        CMX,
        /// <summary>
        /// Icon File (.ico; image/x-icon)
        /// </summary>
        ICO,
        /// <summary>
        /// Portable Any Map File (.pnm; image/x-portable-anymap)
        /// </summary>
        PNM,
        /// <summary>
        /// Portable Bitmap File (.pbm; image/x-portable-bitmap)
        /// </summary>
        PBM,
        /// <summary>
        /// Portable Graymap File (.pgm; image/x-portable-graymap)
        /// </summary>
        PGM,
        /// <summary>
        /// Portable Pixmap File (.ppm; image/x-portable-pixmap)
        /// </summary>
        PPM,
        /// <summary>
        /// Red-Green-Blue File (.rgb; image/x-rgb)
        /// </summary>
        RGB,
        /// <summary>
        /// X-Windows Bitmap (.xbm; image/x-xbitmap)
        /// </summary>
        XBM,
        /// <summary>
        /// X-Windows Pixmap (.xpm; image/x-xpixmap)
        /// </summary>
        XPM,
        /// <summary>
        /// X-Window Dump (.xwd; image/x-xwindowdump)
        /// </summary>
        XWD,
        /// <summary>
        /// Portable Network Graphics (.png; image/png)
        /// </summary>
        PNG,
        /// <summary>
        /// Animated Portable Network Graphics (.apng; image/apng)
        /// </summary>
        APNG,
        /// <summary>
        /// AV1 Image File Format (.avif; image/avif)
        /// </summary>
        AVIF,
        /// <summary>
        /// WebP Image (.webp; image/webp)
        /// </summary>
        WEBP,
        #endregion
        /// <summary>
        /// HyperText Markup Language file
        /// </summary>
        HTML = 200,
    }

}
