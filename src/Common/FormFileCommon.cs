/*
 * Turns an uploaded IFormFile into a FileData holding its name, its full contents copied into a
 * byte array, and a Format. The format is read from the content type first and from the file name
 * second. When neither gives a format the method throws.
 */
using Microsoft.AspNetCore.Http;
using CalvaTo.FileParsers.Enums;
using System;
using System.IO;

namespace CalvaTo.FileParsers.Common
{
    public static class FormFileCommon
    {
        /// <summary>
        /// Transform IFormFile to FileData
        /// </summary>
        /// <param name="formFile"></param>
        /// <returns></returns>
        public static FileData ToFileData(this IFormFile formFile)
        {
            var fd = new FileData { FileName = formFile.FileName };
            using (var ms = new MemoryStream())
            {
                using (var stream = formFile.OpenReadStream())
                    stream.CopyTo(ms);
                // The whole upload is buffered in memory before the format is resolved.
                fd.Buffer = ms.ToArray();
            }
            // The file name is only a fallback when the content type maps to no format.
            Enums.Format? format = FileTools.ContentTypeToFileFormat(formFile.ContentType);
            if (!format.HasValue)
                format = FileTools.FileNameToFileFormat(formFile.FileName);
            else if (format == Enums.Format.XLS)
            {
                // A content type that maps to XLS is overridden by a different format taken from
                // the name, so if the name maps to XLSX the result is XLSX.
                var trueFormat = FileTools.FileNameToFileFormat(formFile.FileName);
                if (trueFormat.HasValue && trueFormat != format)
                    format = trueFormat;
            }
            if (format.HasValue)
                fd.Extension = format.Value;
            else
                throw new Exception($"Could't identify format from file \"{formFile.FileName}\"!");
            return fd;
        }
    }
}
