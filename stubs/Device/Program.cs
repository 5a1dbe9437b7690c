// Stands in for the device's launcher: it starts the app as a tap on its icon does and then leaves it running.
// It creates the app's [Application] class and its MainLauncher activity (as the manifest names them), runs
// Application.OnCreate, then the activity's OnCreate and the start that follows it, prints the page on top, and
// keeps the process alive, so that the alarms the app arms go off, until it is stopped (Ctrl+C or SIGTERM).
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.Runtime;
using Rg.Plugins.Popup.Services;

namespace JalveNix.Tecnicos.Device
{
    public static class Program
    {
        public static int Main()
        {
            var head = typeof(JalveNix.Tecnicos.Droid.MainActivity).Assembly;
            var applicationType = head.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var launcherType = head.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

            var instrumentation = new Instrumentation();
            Application application = null;
            Activity activity = null;
            instrumentation.RunOnMainSync(() => application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
            instrumentation.CallApplicationOnCreate(application);
            instrumentation.RunOnMainSync(() => activity = (Activity)Activator.CreateInstance(launcherType));
            instrumentation.CallActivityOnCreate(activity, null);
            instrumentation.WaitForIdleSync();

            string top = null;
            instrumentation.RunOnMainSync(() => top = TopPage());
            Console.WriteLine("Top page: " + top);

            using (var stop = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
            {
                stop.Wait();
            }
            Console.WriteLine("Stopped.");
            return 0;
        }

        // The open popup on top, else the front page of the application's main page.
        static string TopPage()
        {
            Xamarin.Forms.Page page = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (page == null)
            {
                page = Xamarin.Forms.Application.Current?.MainPage;
                while (page is Xamarin.Forms.IPageContainer<Xamarin.Forms.Page> container)
                {
                    page = container.CurrentPage;
                }
            }
            return page?.GetType().Name ?? "(none)";
        }
    }
}
