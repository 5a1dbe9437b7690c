// Stands in for the Android device/platform: Android.App.Instrumentation, how the device (its launcher or a test)
// drives the app's lifecycle. Each call runs on the main thread and returns when it is done.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Instrumentation
    {
        public void CallApplicationOnCreate(Application app)
        {
            RunOnMainSync(app.OnCreate);
        }

        public void CallActivityOnCreate(Activity activity, Bundle icicle)
        {
            RunOnMainSync(() => activity.OnCreate(icicle));
        }

        public void CallActivityOnNewIntent(Activity activity, Intent intent)
        {
            RunOnMainSync(() => activity.OnNewIntent(intent));
        }

        public void CallActivityOnDestroy(Activity activity)
        {
            RunOnMainSync(activity.OnDestroy);
        }

        public void RunOnMainSync(Action runner)
        {
            Looper.MainLooper.Run(runner);
        }

        // Waits until the main thread has nothing left to run (e.g. the application's start after OnCreate).
        public void WaitForIdleSync()
        {
            Looper.MainLooper.WaitForIdle();
        }
    }
}
