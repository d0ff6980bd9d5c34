/*
 * Converts between file names, media-type strings and the Format enum, and creates parser objects
 * for a few formats. FileNameToFileFormat reads the extension through substring tests.
 * FormatToExtension and FormatToContentType map a Format back to text, and ContentTypeToFileFormat
 * matches exact media-type strings against the constants declared here. The lookups cover
 * different sets of formats, so a round trip through them can return null or a different value.
 * TryGetFormat is the only member that creates objects, and the only one that needs an instance;
 * the class keeps no state beyond its constants.
 */
using CalvaTo.FileParsers.Enums;
using CalvaTo.FileParsers.Document.Formats;
using CalvaTo.FileParsers.Table.Formats;
using CalvaTo.FileParsers.Interfaces;
using System.IO;

namespace CalvaTo.FileParsers
{
  /// <summary>
  /// Provides tools used to manage document based file formats.
  /// </summary>
  public class FileTools
  {
    /// <summary>
    /// The media type for a CSV file
    /// </summary>
    public const string csvContentType = "text/csv";
    /// <summary>
    /// The Word, Excel, PowerPoint and Access constants are only read by ContentTypeToFileFormat.
    /// None of the other methods here produce or accept these formats.
    /// </summary>
    public const string docContentType = "application/msword";
    public const string docxContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
    public const string dotxContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.template";
    public const string docmContentType = "application/vnd.ms-word.document.macroEnabled.12";
    public const string dotmContentType = "application/vnd.ms-word.template.macroEnabled.12";
    public const string xlsContentType = "application/vnd.ms-excel";
    public const string xlsxContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
    public const string xltxContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.template";
    public const string xlsmContentType = "application/vnd.ms-excel.sheet.macroEnabled.12";
    public const string xltmContentType = "application/vnd.ms-excel.template.macroEnabled.12";
    public const string xlamContentType = "application/vnd.ms-excel.addin.macroEnabled.12";
    public const string xlsbContentType = "application/vnd.ms-excel.sheet.binary.macroEnabled.12";
    public const string pptContentType = "application/vnd.ms-powerpoint";
    public const string pptxContentType = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
    public const string potxContentType = "application/vnd.openxmlformats-officedocument.presentationml.template";
    public const string ppsxContentType = "application/vnd.openxmlformats-officedocument.presentationml.slideshow";
    public const string ppamContentType = "application/vnd.ms-powerpoint.addin.macroEnabled.12";
    public const string pptmContentType = "application/vnd.ms-powerpoint.presentation.macroEnabled.12";
    public const string potmContentType = "application/vnd.ms-powerpoint.template.macroEnabled.12";
    public const string ppsmContentType = "application/vnd.ms-powerpoint.slideshow.macroEnabled.12";
    public const string mdbContentType = "application/vnd.ms-access";
    public const string zipContentType = "application/zip";

    public const string pdfContentType = "application/pdf";

    public const string bmpContentType = "image/bmp";
    public const string codContentType = "image/cis-cod";
    public const string gifContentType = "image/gif";
    public const string iefContentType = "image/ief";
    /// <summary>
    /// Three constants hold the same "image/jpeg" value, and two hold "image/tiff". A switch cannot
    /// have two case labels with the same constant value, so ContentTypeToFileFormat uses only
    /// jpegContentType and tifContentType.
    /// </summary>
    public const string jpeContentType = "image/jpeg";
    public const string jpegContentType = "image/jpeg";
    public const string jpgContentType = "image/jpeg";
    public const string jfifContentType = "image/pipeg";
    public const string svgContentType = "image/svg+xml";
    public const string tifContentType = "image/tiff";
    public const string tiffContentType = "image/tiff";
    public const string rasContentType = "image/x-cmu-raster";
    public const string cmxContentType = "image/x-cmx";
    public const string icoContentType = "image/x-icon";
    public const string pnmContentType = "image/x-portable-anymap";
    public const string pbmContentType = "image/x-portable-bitmap";
    public const string pgmContentType = "image/x-portable-graymap";
    public const string ppmContentType = "image/x-portable-pixmap";
    public const string rgbContentType = "image/x-rgb";
    public const string xbmContentType = "image/x-xbitmap";
    public const string xpmContentType = "image/x-xpixmap";
    public const string xwdContentType = "image/x-xwindowdump";
    public const string pngContentType = "image/png";
    public const string apngContentType = "image/apng";
    public const string avifContentType = "image/avif";
    public const string webpContentType = "image/webp";

    /// <summary>
    /// Takes a file name, returns the format of that file or null.
    /// </summary>
    public static Enums.Format? FileNameToFileFormat(string fileName)
    {
      // The extension keeps its leading dot and is lower-cased, so "report.CSV" yields CSV.
      var extension = Path.GetExtension(fileName)?.ToLowerInvariant();

      // Path.GetExtension returns null only for a null name. A name without an extension gives an
      // empty string, which matches no test below and falls through to null.
      if (extension != null)
      {
        // Each test uses Contains rather than equality, and the first hit wins. For example,
        // ".csvx" still yields CSV, and ".xlsm" or ".xlsb" yields XLS.
        if (extension.Contains("csv")) return Enums.Format.CSV;
        // XLSX must be tested before XLS, because ".xlsx" also contains "xls". With the order
        // swapped, every .xlsx file would come back as XLS.
        if (extension.Contains("xlsx")) return Enums.Format.XLSX;
        if (extension.Contains("xls")) return Enums.Format.XLS;
        if (extension.Contains("zip")) return Enums.Format.ZIP;
        if (extension.Contains("pdf")) return Enums.Format.PDF;
        if (extension.Contains("bmp")) return Enums.Format.BMP;
        if (extension.Contains("gif")) return Enums.Format.GIF;
        // The tests run JPEG, then JPG, then JPE, because ".jpeg" contains "jpe". Putting JPE
        // first would turn ".jpeg" into JPE.
        if (extension.Contains("jpeg")) return Enums.Format.JPEG;
        if (extension.Contains("jpg")) return Enums.Format.JPG;
        if (extension.Contains("jpe")) return Enums.Format.JPE;
        if (extension.Contains("svg")) return Enums.Format.SVG;
        if (extension.Contains("png")) return Enums.Format.PNG;
        if (extension.Contains("webp")) return Enums.Format.WEBP;
        // Only "html" is tested, so ".htm" returns null. JSON is never returned here, even though
        // FormatToExtension has an entry for it.
        if (extension.Contains("html")) return Enums.Format.HTML;
      }

      // Reached for a null name, an empty extension, or any extension that contains none of the
      // listed substrings.
      return null;
    }

    /// <summary>
    /// Takes a format returns the file extension or null.
    /// </summary>
    public static string FormatToExtension(Enums.Format format)
    {
      // The returned extension has no leading dot, unlike the value FileNameToFileFormat reads.
      // Callers must add the dot when building a file name, as in "report." + "csv".
      switch (format)
      {
        case Enums.Format.CSV:
          return "csv";
        case Enums.Format.XLS:
          return "xls";
        case Enums.Format.XLSX:
          return "xlsx";
        case Enums.Format.ZIP:
          return "zip";
        case Enums.Format.JSON:
          return "json";
        case Enums.Format.PDF:
          return "pdf";
        case Enums.Format.BMP:
          return "bmp";
        case Enums.Format.GIF:
          return "gif";
        case Enums.Format.JPE:
          return "jpe";
        case Enums.Format.JPEG:
          return "jpeg";
        case Enums.Format.JPG:
          return "jpg";
        case Enums.Format.SVG:
          return "svg";
        case Enums.Format.PNG:
          return "png";
        case Enums.Format.WEBP:
          return "webp";
        case Enums.Format.HTML:
          return "html";
        // Formats that exist only in ContentTypeToFileFormat, such as DOCX or TIF, get no
        // extension and return null.
        default:
          return null;
      }
    }

    /// <summary>
    /// Takes a format returns the content type or null.
    /// </summary>
    public static string FormatToContentType(Enums.Format format)
    {
      // This covers fewer formats than FormatToExtension. HTML and JSON have an extension there
      // but fall to the default here and return null.
      switch (format)
      {
        case Enums.Format.CSV:
          return csvContentType;
        case Enums.Format.XLS:
          return xlsContentType;
        case Enums.Format.XLSX:
          return xlsxContentType;
        case Enums.Format.ZIP:
          return zipContentType;
        case Enums.Format.PDF:
          return pdfContentType;
        case Enums.Format.BMP:
          return bmpContentType;
        case Enums.Format.GIF:
          return gifContentType;
        case Enums.Format.JPE:
          // JPE, JPEG and JPG all return "image/jpeg". Converting back through
          // ContentTypeToFileFormat therefore gives JPEG for all three; for example, JPG goes to
          // "image/jpeg" and then to JPEG.
          return jpeContentType;
        case Enums.Format.JPEG:
          return jpegContentType;
        case Enums.Format.JPG:
          return jpgContentType;
        case Enums.Format.SVG:
          return svgContentType;
        case Enums.Format.PNG:
          return pngContentType;
        case Enums.Format.WEBP:
          return webpContentType;
        default:
          return null;
      }
    }

    /// <summary>
    /// Takes a content type returns the file format or null.
    /// </summary>
    public static Enums.Format? ContentTypeToFileFormat(string contentType)
    {
      // The match is exact and case-sensitive, with no trimming or parameter handling. "text/CSV"
      // or "text/csv; charset=utf-8" returns null, and so does a null string, since it matches no
      // case label.
      switch (contentType)
      {
        case csvContentType:
          return Enums.Format.CSV;
        case docContentType:
          return Enums.Format.DOC;
        case docxContentType:
          return Enums.Format.DOCX;
        case dotxContentType:
          return Enums.Format.DOTX;
        case docmContentType:
          return Enums.Format.DOCM;
        case dotmContentType:
          return Enums.Format.DOTM;
        case xlsContentType:
          return Enums.Format.XLS;
        case xlsxContentType:
          return Enums.Format.XLSX;
        case xltxContentType:
          return Enums.Format.XLTX;
        case xlsmContentType:
          return Enums.Format.XLSM;
        case xltmContentType:
          return Enums.Format.XLTM;
        case xlamContentType:
          return Enums.Format.XLAM;
        case xlsbContentType:
          return Enums.Format.XLSB;
        case pptContentType:
          return Enums.Format.PPT;
        case pptxContentType:
          return Enums.Format.PPTX;
        case potxContentType:
          return Enums.Format.POTX;
        case ppsxContentType:
          return Enums.Format.PPSX;
        case ppamContentType:
          return Enums.Format.PPAM;
        case pptmContentType:
          return Enums.Format.PPTM;
        case potmContentType:
          return Enums.Format.POTM;
        case ppsmContentType:
          return Enums.Format.PPSM;
        case mdbContentType:
          return Enums.Format.MDB;
        case zipContentType:
          return Enums.Format.ZIP;
        case pdfContentType:
          return Enums.Format.PDF;
        case bmpContentType:
          return Enums.Format.BMP;
        case codContentType:
          return Enums.Format.COD;
        case gifContentType:
          return Enums.Format.GIF;
        case iefContentType:
          return Enums.Format.IEF;
        // This one label handles every "image/jpeg" input. The result is always JPEG, never JPE or
        // JPG.
        case jpegContentType:
          return Enums.Format.JPEG;
        // The JFIF case matches only jfifContentType's exact value, not "image/jpeg".
        case jfifContentType:
          return Enums.Format.JFIF;
        case svgContentType:
          return Enums.Format.SVG;
        // Both TIF and TIFF files send "image/tiff", and this label maps them to TIF.
        case tifContentType:
          return Enums.Format.TIF;
        case rasContentType:
          return Enums.Format.RAS;
        case cmxContentType:
          return Enums.Format.CMX;
        case icoContentType:
          return Enums.Format.ICO;
        case pnmContentType:
          return Enums.Format.PNM;
        case pbmContentType:
          return Enums.Format.PBM;
        case pgmContentType:
          return Enums.Format.PGM;
        case ppmContentType:
          return Enums.Format.PPM;
        case rgbContentType:
          return Enums.Format.RGB;
        case xbmContentType:
          return Enums.Format.XBM;
        case xpmContentType:
          return Enums.Format.XPM;
        case xwdContentType:
          return Enums.Format.XWD;
        case pngContentType:
          return Enums.Format.PNG;
        case apngContentType:
          return Enums.Format.APNG;
        case avifContentType:
          return Enums.Format.AVIF;
        case webpContentType:
          return Enums.Format.WEBP;
        default:
          return null;
      }
    }

    /// <summary>
    /// Takes a format tries to create the correct file format object.
    /// </summary>
    public bool TryGetFormat(Enums.Format format, out IFormat result)
    {
      // An out parameter must be assigned on every path. Starting from null means any format
      // without a case below leaves result null.
      result = null;

      switch (format)
      {
        case Enums.Format.CSV:
          result = new CSV();
          break;
        case Enums.Format.XLS:
        // XLS and XLSX share one Excel object, so that class must handle both. TableParser uses
        // the same pairing.
        case Enums.Format.XLSX:
          result = new Excel();
          break;
        case Enums.Format.PDF:
          result = new PDF();
          break;
        // HTML can be created here, yet FormatToContentType has no media type for it. Code that
        // needs both will get null for the content type.
        case Enums.Format.HTML:
          result = new HTML();
          break;
      }

      // Returns true only for CSV, XLS, XLSX, PDF and HTML. ZIP, JSON, every image format and all
      // Office formats except XLS/XLSX return false with a null result.
      return result != null;
    }
  }
}
