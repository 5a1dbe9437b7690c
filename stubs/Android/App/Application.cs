// Stands in for the Android device/platform: Android.App.Application, the process-wide application object.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static Context s_context;

        public Application()
        {
            s_context = this;
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : this()
        {
        }

        // The application context; a process without an [Application] class of its own gets a plain Application.
        public static Context Context => s_context ?? new Application();

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool Debuggable { get; set; }

        public bool UsesCleartextTraffic { get; set; }
    }
}
