// Stands in for the Android device/platform: Android.OS.Environment, the shared storage, and the device's folder on the local disk.
using System.IO;

namespace Android.OS
{
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(DeviceFolders.ExternalStorage);
    }

    // The device's storage: a root folder taken from JALVENIX_DEVICE_DIR, else ~/.jalvenix-device.
    //   <root>/sdcard      shared storage (Environment.ExternalStorageDirectory), with its standard folders
    //   <root>/data/files  the app's private files; HOME points here, as the Android runtime does for the app
    //                      process, so the app's Environment.SpecialFolder paths (Personal: HOME/Documents here,
    //                      LocalApplicationData: HOME/.local/share) lie among its private files.
    static class DeviceFolders
    {
        public static readonly string Root;
        public static readonly string ExternalStorage;
        public static readonly string Files;

        static DeviceFolders()
        {
            var root = System.Environment.GetEnvironmentVariable("JALVENIX_DEVICE_DIR");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".jalvenix-device");
            }
            Root = Path.GetFullPath(root);
            ExternalStorage = Path.Combine(Root, "sdcard");
            Files = Path.Combine(Root, "data", "files");

            Directory.CreateDirectory(Path.Combine(Files, "Documents"));
            Directory.CreateDirectory(Path.Combine(Files, ".local", "share"));
            foreach (var standard in new[] { "Alarms", "DCIM", Environment.DirectoryDownloads, "Movies", "Music", "Notifications", Environment.DirectoryPictures, "Podcasts", "Ringtones" })
            {
                Directory.CreateDirectory(Path.Combine(ExternalStorage, standard));
            }
            System.Environment.SetEnvironmentVariable("HOME", Files);
        }

        public static void Start()
        {
        }
    }
}
