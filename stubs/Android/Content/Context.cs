// Stands in for the Android device/platform: Android.Content.Context, the app's handle on the device's services.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";

        static readonly List<Intent> s_startedActivities = new List<Intent>();
        static string s_packageName;

        static Context()
        {
            DeviceFolders.Start();
        }

        public Context()
        {
            // The installed app's package: named after the assembly of its own application or activity class.
            if (s_packageName == null && GetType().Assembly != typeof(Context).Assembly)
            {
                s_packageName = GetType().Assembly.GetName().Name.ToLowerInvariant();
            }
        }

        // Every intent the app started, in order: the viewer, browser or maps app that a phone would open.
        public static IReadOnlyList<Intent> StartedActivities
        {
            get
            {
                lock (s_startedActivities)
                {
                    return s_startedActivities.ToArray();
                }
            }
        }

        public virtual Context ApplicationContext => Application.Context;

        public virtual string PackageName => s_packageName ?? "android";

        public virtual Resources Resources { get; } = new Resources();

        public virtual AssetManager Assets { get; } = new AssetManager();

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return name == AlarmService ? AlarmManager.Instance : null;
        }

        // The device opens a VIEW intent that carries data in the app that handles it (a viewer, a browser);
        // that app is outside this one, so the intent is recorded and printed.
        public virtual void StartActivity(Intent intent)
        {
            if (intent.Data == null && intent.ComponentType == null)
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }
            lock (s_startedActivities)
            {
                s_startedActivities.Add(intent);
            }
            Console.WriteLine("I/ActivityManager: START " + intent);
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}
