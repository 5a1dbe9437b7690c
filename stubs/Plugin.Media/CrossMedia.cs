// Stands in for Plugin.Media.CrossMedia and its Android implementation: the device stand-in's camera
// takes a blank (white) photo and stores it as a JPEG under Pictures/<Directory> on the device's
// shared storage, with the package's naming (IMG_<timestamp>.jpg by default, .jpg added when the
// name has no extension, _1, _2, ... when the name is taken). Cropping is not offered on Android,
// as in the package. Off the device (the portable build) there is no camera.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        // The sensor's full picture size.
        const int FullWidth = 640;
        const int FullHeight = 480;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

#if NET
        public bool IsCameraAvailable => true;
#else
        public bool IsCameraAvailable => false;
#endif

        public bool IsTakePhotoSupported => IsCameraAvailable;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
#if NET
            var pictures = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryPictures);
            var folder = Path.Combine(pictures, options.Directory ?? "");
            Directory.CreateDirectory(folder);

            var name = options.Name;
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg";
            }
            var ext = Path.GetExtension(name);
            if (ext == string.Empty)
            {
                ext = ".jpg";
            }
            name = Path.GetFileNameWithoutExtension(name);
            var path = Path.Combine(folder, name + ext);
            for (var i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(folder, name + "_" + i + ext);
            }

            var percent = options.PhotoSize == PhotoSize.Custom ? options.CustomPhotoSize : 100;
            var width = Math.Max(1, FullWidth * percent / 100);
            var height = Math.Max(1, FullHeight * percent / 100);
            File.WriteAllBytes(path, BlankJpeg.Encode(width, height));

            return Task.FromResult(new MediaFile(path));
#else
            throw new NotSupportedException("No camera available.");
#endif
        }
    }
}
