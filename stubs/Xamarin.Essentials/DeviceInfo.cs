// Stands in for Xamarin.Essentials.DeviceInfo and DevicePlatform: what the device says about itself.
// On the Android build the version is the device stand-in's release (Build.VERSION.Release); the
// portable build, off the device, reports the host system.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>
        /// The device stand-in's own make and model.
        /// </summary>
        public static string Manufacturer => "JalveNix";

        public static string Model => "Android device stand-in";

        /// <summary>
        /// The device's name, which is the name of the machine it runs on.
        /// </summary>
        public static string Name => Environment.MachineName;

        public static string VersionString
        {
            get
            {
#if NET
                return Android.OS.Build.VERSION.Release;
#else
                return Environment.OSVersion.Version.ToString();
#endif
            }
        }

        public static Version Version => ParseVersion(VersionString);

        public static DevicePlatform Platform
        {
            get
            {
#if NET
                return DevicePlatform.Android;
#else
                return DevicePlatform.Unknown;
#endif
            }
        }

        static Version ParseVersion(string version)
        {
            if (Version.TryParse(version, out var parsed))
            {
                return parsed;
            }
            if (int.TryParse(version, out var major))
            {
                return new Version(major, 0);
            }
            return new Version(0, 0);
        }
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public override string ToString()
        {
            return name ?? "Unknown";
        }
    }
}
