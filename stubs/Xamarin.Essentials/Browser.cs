// Stands in for Xamarin.Essentials.Browser. On the Android device (net10.0 build) the page opens as
// the package does it there: a VIEW intent for the address, started from the app, which the
// device's browser takes. The portable build has no device to ask and writes the address to the log.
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
#if NET
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri));
            intent.SetFlags(Android.Content.ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
#else
            var line = $"[Browser] open {uri} ({launchMode})";
            Console.WriteLine(line);
            Debug.WriteLine(line);
#endif
            return Task.CompletedTask;
        }
    }
}
