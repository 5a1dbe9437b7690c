// Stands in for Xamarin.Essentials.Browser: the device has no browser to show, so opening a page
// writes its address to the device's log.
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            var line = $"[Browser] open {uri} ({launchMode})";
            Console.WriteLine(line);
            Debug.WriteLine(line);
            return Task.CompletedTask;
        }
    }
}
