using System;
using Android.App;
using Android.Runtime;
using JalveNix.Tecnicos.Services.Job;
using Shiny;

namespace JalveNix.Tecnicos.Droid
{
    /// <summary>
    /// The app's process-wide object, created before any activity or receiver: it starts Shiny
    /// with the app's jobs, so the job manager is there for the app and for the alarm's receiver.
    /// </summary>
    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            AndroidShinyHost.Init(this, new JobStartup());
        }
    }
}
