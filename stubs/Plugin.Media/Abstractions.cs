// Stands in for Plugin.Media.Abstractions: StoreCameraMediaOptions, PhotoSize and MediaFile.
namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full = 0,
        Custom = 5
    }

    public class StoreCameraMediaOptions
    {
        /// <summary>
        /// The folder under the device's Pictures.
        /// </summary>
        public string Directory { get; set; }

        public string Name { get; set; }

        public bool AllowCropping { get; set; }

        public bool SaveToAlbum { get; set; }

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        /// <summary>
        /// Percent of the full size, used when PhotoSize is Custom.
        /// </summary>
        public int CustomPhotoSize { get; set; } = 100;
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
