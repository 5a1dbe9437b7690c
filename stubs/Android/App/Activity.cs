// Stands in for the Android device/platform: Android.App.Activity, a screen of the app, and its lifecycle calls.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    // The lifecycle methods are protected internal so the device (Instrumentation) can call them; an activity
    // in another assembly overrides them as protected, as on Android.
    public class Activity : ContextWrapper
    {
        public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        // Destroys this screen and creates it again, on the main thread, as a configuration change does.
        public virtual void Recreate()
        {
            Looper.MainLooper.Post(() =>
            {
                OnDestroy();
                OnCreate(new Bundle());
            });
        }

        public virtual void Finish()
        {
            Console.WriteLine("I/ActivityManager: finish " + GetType().FullName);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public bool Exported { get; set; }
    }
}
