// Stands in for Microsoft.AppCenter.AppCenter: starts the services the app names. There is no
// App Center to send to, so the started services write what they would send to the log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly HashSet<Type> started = new HashSet<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            lock (started)
            {
                foreach (var service in services)
                {
                    started.Add(service);
                }
            }
            Log("[AppCenter] started " + string.Join(", ", services.Select(s => s.Name)));
        }

        internal static bool IsStarted(Type service)
        {
            lock (started)
            {
                return started.Contains(service);
            }
        }

        /// <summary>
        /// A service not yet started sends nothing; the line says so.
        /// </summary>
        internal static void Log(Type service, string line)
        {
            Log(IsStarted(service) ? line : line + " (" + service.Name + " not started: not sent)");
        }

        internal static string Describe(IDictionary<string, string> properties)
        {
            if (properties == null || properties.Count == 0)
            {
                return "";
            }
            return " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
        }

        static void Log(string line)
        {
            Console.WriteLine(line);
            Debug.WriteLine(line);
        }
    }
}
