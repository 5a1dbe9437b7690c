// Stands in for Rg.Plugins.Popup.Popup of the Rg.Plugins.Popup package (Android build).
using Android.Content;

namespace Rg.Plugins.Popup
{
    /// <summary>
    /// Called once by the activity before popups are used.
    /// </summary>
    public static class Popup
    {
        internal static Context Context { get; private set; }

        public static void Init(Context context)
        {
            Context = context;
        }
    }
}
