// Stands in for Microsoft.AppCenter.Analytics.Analytics: an event goes to the log.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Log(typeof(Analytics), "[AppCenter] Analytics event: " + name + AppCenter.Describe(properties));
        }
    }
}
