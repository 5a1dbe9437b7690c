// Stands in for the Android device/platform: Android.Webkit.MimeTypeMap, the device's table of file extensions and MIME types.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// This stub knows only these extensions, while Android's own table holds many more. Any
        /// other extension gives null here where a device may give a type.
        /// </summary>
        static readonly Dictionary<string, string> s_types = new Dictionary<string, string>
        {
            ["pdf"] = "application/pdf",
            ["jpg"] = "image/jpeg",
            ["jpeg"] = "image/jpeg",
            ["png"] = "image/png",
            ["gif"] = "image/gif",
            ["bmp"] = "image/bmp",
            ["webp"] = "image/webp",
            ["txt"] = "text/plain",
            ["htm"] = "text/html",
            ["html"] = "text/html",
            ["csv"] = "text/comma-separated-values",
            ["xml"] = "text/xml",
            ["doc"] = "application/msword",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel",
            ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["ppt"] = "application/vnd.ms-powerpoint",
            ["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            ["zip"] = "application/zip",
            ["mp3"] = "audio/mpeg",
            ["mp4"] = "video/mp4"
        };

        MimeTypeMap()
        {
        }

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        // As Android does: the text after the last '.' of the last path segment, and "" when that segment
        // holds characters other than letters, digits, '_', '.', '-', '(', ')' and '%'.
        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return "";
            }
            var fragment = url.LastIndexOf('#');
            if (fragment > 0)
            {
                url = url.Substring(0, fragment);
            }
            var query = url.LastIndexOf('?');
            if (query > 0)
            {
                url = url.Substring(0, query);
            }
            var filename = url.Substring(url.LastIndexOf('/') + 1);
            if (filename.Length > 0 && Regex.IsMatch(filename, @"^[a-zA-Z_0-9\.\-\(\)\%]+$"))
            {
                var dot = filename.LastIndexOf('.');
                if (dot >= 0)
                {
                    return filename.Substring(dot + 1);
                }
            }
            return "";
        }

        public string GetMimeTypeFromExtension(string extension)
        {
            return extension != null && s_types.TryGetValue(extension, out var type) ? type : null;
        }
    }
}
