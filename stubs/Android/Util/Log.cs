// Stands in for the Android device/platform: Android.Util.Log, the device's log (printed on the console).
using System;

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7
    }

    public static class Log
    {
        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            var line = $"{"??VDIWEA"[(int)priority]}/{tag}: {msg}";
            Console.WriteLine(line);
            return line.Length;
        }
    }
}
