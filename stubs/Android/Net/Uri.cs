// Stands in for the Android device/platform: Android.Net.Uri.
namespace Android.Net
{
    /// <summary>
    /// Parse keeps the string as given, and null is accepted, unlike Android, which throws.
    /// </summary>
    public sealed class Uri : Java.Lang.Object
    {
        readonly string _uri;

        Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        }

        public override string ToString()
        {
            return _uri;
        }
    }
}
