// Stands in for Xamarin.Essentials.FilePicker, PickOptions, FilePickerFileType and FileResult.
// The person at the device picks every picture in its gallery folder, Pictures/Gallery on the
// device's shared storage; with no picture there they cancel, and the picker returns null as the
// package does. Off the device (the portable build) there is no gallery, so nothing is picked.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        public static Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
        {
            var fileTypes = options?.FileTypes;
            List<FileResult> picked = null;
#if NET
            var gallery = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryPictures, "Gallery");
#else
            string gallery = null;
#endif

            if (gallery != null && Directory.Exists(gallery))
            {
                picked = Directory.GetFiles(gallery)
                    .Where(f => fileTypes == null || fileTypes.Accepts(f))
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => new FileResult(f))
                    .ToList();
            }

            var line = $"[FilePicker] {options?.PickerTitle}: {picked?.Count ?? 0} file(s) picked from {gallery}";
            Console.WriteLine(line);
            Debug.WriteLine(line);

            if (picked == null || picked.Count == 0)
            {
                return Task.FromResult<IEnumerable<FileResult>>(null);
            }
            return Task.FromResult<IEnumerable<FileResult>>(picked);
        }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }

        public FilePickerFileType FileTypes { get; set; }
    }

    public class FilePickerFileType
    {
        readonly string[] extensions;

        FilePickerFileType(params string[] extensions)
        {
            this.extensions = extensions;
        }

        /// <summary>
        /// On Android the package's Images are image/png and image/jpeg.
        /// </summary>
        public static FilePickerFileType Images { get; } = new FilePickerFileType(".png", ".jpg", ".jpeg");

        internal bool Accepts(string path)
        {
            return extensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
        }
    }

    public class FileResult
    {
        internal FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }
}
