// Stands in for the Android device/platform: Android.Provider.Settings.Secure and Android.Content.ContentResolver, the
// device's secure settings. ANDROID_ID is a random 64-bit number in hex, made on the device's first start and kept in
// its folder (<root>/system/android_id) for as long as the device lasts.
using System;
using System.IO;
using System.Security.Cryptography;
using Android.OS;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            static readonly object s_lock = new object();

            // The value of a secure setting; null for one the device does not have.
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                {
                    return null;
                }
                var path = Path.Combine(DeviceFolders.Root, "system", AndroidId);
                lock (s_lock)
                {
                    if (!File.Exists(path))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllText(path, Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                    }
                    return File.ReadAllText(path).Trim();
                }
            }
        }
    }
}
