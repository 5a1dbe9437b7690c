/*
 * Swaps the app's merged theme resources and holds one process-wide flag.
 */
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// The resource change is posted to the main thread, so it runs after this method returns;
        /// any Theme value without its own case uses MyAppTheme.
        /// </summary>
        public static void SetTheme(Theme theme)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (theme)
                {
                    case Theme.Dark:
                        Application.Current.Resources.MergedWith = typeof(GrialDarkTheme);
                        break;
                    case Theme.Enterprise:
                        Application.Current.Resources.MergedWith = typeof(GrialEnterpriseTheme);
                        break;
                    case Theme.Light:
                        Application.Current.Resources.MergedWith = typeof(GrialLightTheme);
                        break;
                    default:
                        Application.Current.Resources.MergedWith = typeof(MyAppTheme);
                        break;
                }
            });
        }

        /// <summary>
        /// A static mutable flag shared across the app that starts as true.
        /// </summary>
        public static bool showModalPendent = true;
    }
}
