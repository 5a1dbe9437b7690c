// Stands in for Microsoft.AppCenter.Crashes.Crashes: a handled error goes to the log.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenter.Log(typeof(Crashes), "[AppCenter] Crashes error: " + exception + AppCenter.Describe(properties));
        }
    }
}
