// Stands in for Shiny's Android host: AndroidShinyHost.Init and the activity hooks
// ShinyOnNewIntent and ShinyOnActivityResult.
#if NET
using Android.App;
using Android.Content;

namespace Shiny
{
    public static class AndroidShinyHost
    {
        /// <summary>
        /// Called from the Application's OnCreate; builds the container from the startup.
        /// </summary>
        public static void Init(Application app, ShinyStartup startup)
        {
            ShinyHost.Init(startup);
        }
    }

    /// <summary>
    /// The package hands the activity's intents and results to its Android modules (notification
    /// taps, permission screens). The modules here, jobs and logged notifications, take neither,
    /// so there is nothing to hand on.
    /// </summary>
    public static class ActivityExtensions
    {
        public static void ShinyOnNewIntent(this Activity activity, Intent intent)
        {
        }

        public static void ShinyOnActivityResult(this Activity activity, int requestCode, Result resultCode, Intent data)
        {
        }
    }
}
#endif
