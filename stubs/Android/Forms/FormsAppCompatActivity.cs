// Stands in for the Android device/platform: Xamarin.Forms.Platform.Android.FormsAppCompatActivity, the activity that
// hosts a Xamarin.Forms application.
using AActivity = global::Android.App.Activity;
using ALooper = global::Android.OS.Looper;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AActivity
    {
        Application _application;
        HeadlessPlatform _platform;

        // Makes the application current and, as a phone does once OnCreate has returned, starts it on the main
        // thread (Application.OnStart) and shows its main page (OnAppearing).
        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.SetCurrentApplication(application);
            _platform?.Dispose();
            _platform = new HeadlessPlatform(application);
            var platform = _platform;
            ALooper.MainLooper.Post(() =>
            {
                application.SendStart();
                platform.Show();
            });
        }

        protected internal override void OnDestroy()
        {
            _platform?.Dispose();
            _platform = null;
            base.OnDestroy();
        }
    }
}
