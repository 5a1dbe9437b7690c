using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace JalveNix.Tecnicos.Services
{
    /// <summary>
    /// Reports user actions and handled errors to App Center.
    /// </summary>
    public static class AppCenterServices
    {
        public static void AppCenterAnalytics(string eventName)
        {
            Analytics.TrackEvent(eventName);
        }

        /// <summary>
        /// properties tags the error, e.g. { "Background", "Scheduling" }; it may be left out or
        /// null.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Crashes.TrackError(exception, properties);
        }
    }
}
