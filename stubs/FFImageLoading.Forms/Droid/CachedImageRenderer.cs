// Stands in for FFImageLoading.Forms.Platform.CachedImageRenderer of the Xamarin.FFImageLoading.Forms package (Android build).
namespace FFImageLoading.Forms.Platform
{
    /// <summary>
    /// The Android renderer of CachedImage. Without a screen no renderer is registered, so Init
    /// has nothing to set up.
    /// </summary>
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
