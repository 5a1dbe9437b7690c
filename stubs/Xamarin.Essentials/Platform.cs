// Stands in for Xamarin.Essentials.Platform, the Android build's hooks into the activity.
#if NET
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// The activity given to Init; permission requests are answered through it.
        /// </summary>
        internal static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Permissions.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// The package looks here only for its app-action intents; the app declares no app actions,
        /// so an intent carries nothing for Essentials.
        /// </summary>
        public static void OnNewIntent(Intent intent)
        {
        }
    }
}
#endif
