// Stands in for UXDivers.Artina.Shared.GrialKit of the Grial UI kit (Android build).
using System;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.Util;

namespace UXDivers.Artina.Shared
{
    /// <summary>
    /// Starts Grial for the activity. Grial reads its licence from the class named by
    /// licenseTypeName; this stand-in knows no licence key, so it never finds a valid licence:
    /// it says so on the log and the app goes on unlicensed.
    /// </summary>
    public static class GrialKit
    {
        public static void Init(Activity activity, string licenseTypeName)
        {
            Type licenseType = AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(licenseTypeName))
                .FirstOrDefault(type => type != null);

            string reason = licenseType == null
                ? $"licence class {licenseTypeName} not found"
                : $"licence class {licenseTypeName} holds no valid licence";
            Log.WriteLine(LogPriority.Warn, "GrialKit", $"No valid Grial licence ({reason}); running unlicensed.");
        }

        /// <summary>
        /// The orientation-dependent values read the device's orientation when they are
        /// evaluated, so a configuration change leaves nothing to refresh here.
        /// </summary>
        public static void NotifyConfigurationChanged(Configuration newConfig)
        {
        }
    }
}
