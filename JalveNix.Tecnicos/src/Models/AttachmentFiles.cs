using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Models
{
    /// <summary>
    /// Photo shown in an attachment list, built from its full path on the device.
    /// </summary>
    public class AttachmentFiles
    {
        public AttachmentFiles(string filePath)
        {
            FilePath = filePath;
            Source = ImageSource.FromFile(filePath);
            // The thumbnail views downsample the same file to their own size.
            SourceT = ImageSource.FromFile(filePath);
        }

        /// <summary>
        /// A picture chosen in the gallery is kept where the picker found it.
        /// </summary>
        public AttachmentFiles(FileResult fileResult) : this(fileResult.FullPath)
        {
        }

        public string FilePath { get; set; }
        public ImageSource Source { get; set; }
        public ImageSource SourceT { get; set; }
    }
}
