// Stands in for the Android device/platform: AndroidX.Core.Content.FileProvider, the app's provider that shares its files
// with other apps as content:// URIs. The app declares it as "<package>.fileprovider" over the shared storage.
using System.IO;
using Android.Content;

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        const string RootName = "external_files";

        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (authority != context.PackageName + ".fileprovider")
            {
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            }
            var root = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            var path = file.AbsolutePath;
            if (!path.StartsWith(root + "/"))
            {
                throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + path);
            }
            var relative = Path.GetRelativePath(root, path).Split('/');
            for (var i = 0; i < relative.Length; i++)
            {
                relative[i] = System.Uri.EscapeDataString(relative[i]);
            }
            return Android.Net.Uri.Parse("content://" + authority + "/" + RootName + "/" + string.Join("/", relative));
        }
    }
}
