/*
 * GetMimeType is the only entry point: it normalises the extension and looks it up in one static
 * table built once per process, so calls need no setup and share no changing state.
 */
using System;
using System.Collections.Generic;

namespace PribeVio.TESSALink.ViewModels.Shared
{
    /// <summary>
    /// Content type stored on a new attachment, worked out from its file extension (".png" or "png",
    /// any case); an unknown or missing extension gives the generic binary type.
    /// </summary>
    public static class MimeType
    {
        private const string DefaultMimeType = "application/octet-stream";

        /// <summary>
        /// The comparer makes lookups ignore case, so "PNG" and "png" find the same entry. Keys
        /// carry no leading dot, which is why the lookup strips it first. Several keys share one
        /// type; for example, jpg and jpeg both give image/jpeg.
        /// </summary>
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "bmp", "image/bmp" },
            { "csv", "text/csv" },
            { "doc", "application/msword" },
            { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "gif", "image/gif" },
            { "heic", "image/heic" },
            { "htm", "text/html" },
            { "html", "text/html" },
            { "jpeg", "image/jpeg" },
            { "jpg", "image/jpeg" },
            { "json", "application/json" },
            { "mov", "video/quicktime" },
            { "mp4", "video/mp4" },
            { "pdf", "application/pdf" },
            { "png", "image/png" },
            { "ppt", "application/vnd.ms-powerpoint" },
            { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { "rtf", "application/rtf" },
            { "svg", "image/svg+xml" },
            { "tif", "image/tiff" },
            { "tiff", "image/tiff" },
            { "txt", "text/plain" },
            { "xls", "application/vnd.ms-excel" },
            { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "xml", "application/xml" },
            { "zip", "application/zip" }
        };

        public static string GetMimeType(string extension)
        {
            // Null, empty and all-space input is caught here, before the Trim call below, which
            // would throw on null.
            if (string.IsNullOrWhiteSpace(extension))
            {
                return DefaultMimeType;
            }

            // Spaces are trimmed first and then every leading dot, so " .PDF" becomes "PDF" and
            // gives application/pdf, and "..png" becomes "png". An inner dot stays, so "tar.gz" is
            // looked up whole, misses and gives the default.
            return MimeTypes.TryGetValue(extension.Trim().TrimStart('.'), out var mimeType) ? mimeType : DefaultMimeType;
        }
    }
}
