using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Runtime;
using JalveNix.Tecnicos.Droid;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Server;
using JalveNix.Tecnicos.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalveNix.Tecnicos.Tests
{
    /// <summary>
    /// The app on a technician's phone: the device stand-in starts MainApplication and then
    /// MainActivity, as the launcher does, against a fresh server stand-in on a free loopback port.
    /// The device is one per test process (its folder, its database, its job host), so each test
    /// starts by wiping the app's data and launching the activity again.
    /// </summary>
    public sealed class Phone
    {
        public const string Email = "carlos.pereira@tecnicos.example";
        public const string Password = "senha123";

        static readonly Instrumentation device = new Instrumentation();
        static RunningServer server;
        static bool applicationStarted;

        [ModuleInitializer]
        internal static void UseATestDevice()
        {
            // Before any Android type is touched: the device keeps its files here.
            Environment.SetEnvironmentVariable("JALVENIX_DEVICE_DIR", Path.Combine(Path.GetTempPath(), "jalvenix-device-" + Guid.NewGuid().ToString("N")));
        }

        public RunningServer Server => server;

        public Instrumentation Device => device;

        public MainActivity Activity { get; private set; }

        public App App => (App)Xamarin.Forms.Application.Current;

        /// <summary>
        /// A phone with no app data, just launched (LoginView), and a new server.
        /// </summary>
        public static async Task<Phone> Fresh()
        {
            server?.Dispose();
            server = TechnicianServer.Start("http://127.0.0.1:0");
            Environment.SetEnvironmentVariable("JALVENIX_SERVER_URL", server.Url);

            if (!applicationStarted)
            {
                Android.App.Application application = null;
                device.RunOnMainSync(() => application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
                device.CallApplicationOnCreate(application);
                applicationStarted = true;
            }

            var phone = new Phone();
            if (Xamarin.Forms.Application.Current != null)
            {
                await phone.Wipe();
            }
            phone.Launch();
            return phone;
        }

        /// <summary>
        /// A phone where the technician has signed in through the app's UserServices and been
        /// through the walkthrough (or not), relaunched so that it opens where a new start would.
        /// </summary>
        public static async Task<Phone> SignedIn(bool knowsApp = true)
        {
            var phone = await Fresh();
            Assert.Equal(string.Empty, await new UserServices().Sign(new Login(Email, Password)));
            await phone.WaitForJobs();
            var user = await App.MainDatabase.GetLastUserCredentialsAsync();
            user.IsKnowApp = knowsApp;
            await App.MainDatabase.ConnectionAsync.UpdateAsync(user);
            phone.Launch();
            return phone;
        }

        /// <summary>
        /// The launcher's tap on the icon: a new MainActivity, its OnCreate and the app's start.
        /// The previous app instance stops listening, as its process would have ended.
        /// </summary>
        public void Launch()
        {
            var previous = Xamarin.Forms.Application.Current as App;
            device.RunOnMainSync(() =>
            {
                if (previous != null)
                {
                    MessagingCenter.Unsubscribe<User>(previous, "SucessoLogin");
                    MessagingCenter.Unsubscribe<App, string>(previous, "AllowLandscape");
                    MessagingCenter.Unsubscribe<App, string>(previous, "PreventLandscape");
                    // Its page on screen goes too, and with it what that page listens to.
                    ((IPageController)previous.MainPage)?.SendDisappearing();
                }
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync(false);
                }
            });
            PopupManager.Clear();
            Settings.showModalPendent = true;
            device.RunOnMainSync(() => Activity = new MainActivity());
            device.CallActivityOnCreate(Activity, null);
            device.WaitForIdleSync();
        }

        async Task Wipe()
        {
            await WaitForJobs();
            var connection = App.MainDatabase.ConnectionAsync;
            foreach (var table in await connection.QueryScalarsAsync<string>("SELECT name FROM sqlite_master WHERE type = 'table'"))
            {
                await connection.ExecuteAsync($"DELETE FROM [{table}]");
            }
            // The files in the shared storage too (pictures, the gallery, downloaded guides); its
            // folders stay, as on a phone.
            foreach (var file in Directory.GetFiles(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "*", SearchOption.AllDirectories))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Lets background work that a step started (jobs, fire-and-forget saves) finish.
        /// </summary>
        public async Task WaitForJobs(int milliseconds = 1500)
        {
            await Task.Delay(milliseconds);
            device.WaitForIdleSync();
        }

        /// <summary>
        /// The open popup on top, else the front page of the navigation stack.
        /// </summary>
        public Page Top
        {
            get
            {
                Page page = null;
                device.RunOnMainSync(() =>
                {
                    page = PopupNavigation.Instance.PopupStack.LastOrDefault();
                    if (page == null)
                    {
                        var navigation = App.MainPage.Navigation;
                        page = navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.Last();
                    }
                });
                return page;
            }
        }

        /// <summary>
        /// Waits until the page on top is a T (navigation runs on the main thread).
        /// </summary>
        public async Task<T> WaitFor<T>(int milliseconds = 5000) where T : Page
        {
            for (var waited = 0; waited < milliseconds; waited += 50)
            {
                if (Top is T page)
                {
                    return page;
                }
                await Task.Delay(50);
            }
            throw new Xunit.Sdk.XunitException($"{typeof(T).Name} expected on top, found {Top?.GetType().Name}");
        }

        /// <summary>
        /// Runs a tap (a command, a handler) on the main thread, as the screen would, and waits
        /// for what it awaits.
        /// </summary>
        public async Task Tap(Func<Task> tap)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            device.RunOnMainSync(async () =>
            {
                try
                {
                    await tap();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            await done.Task;
            // What the tap left running (a database read before an alert, a reload) settles, as
            // a person's next tap comes a moment later.
            device.WaitForIdleSync();
            await Task.Delay(200);
            device.WaitForIdleSync();
        }

        public Task Tap(System.Windows.Input.ICommand command, object parameter = null)
        {
            return Tap(() =>
            {
                command.Execute(parameter);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Waits until what a step started in the background (a request, a job) shows its result.
        /// </summary>
        public async Task Until(Func<Task<bool>> condition, int milliseconds = 10000)
        {
            for (var waited = 0; waited < milliseconds; waited += 100)
            {
                if (await condition())
                {
                    return;
                }
                await Task.Delay(100);
            }
            Assert.Fail("The expected result did not come in time.");
        }

        public Task Until(Func<bool> condition, int milliseconds = 10000)
        {
            return Until(() => Task.FromResult(condition()), milliseconds);
        }

        /// <summary>
        /// Until it is disposed, the app's services made meanwhile ask a server on a free loopback
        /// port that answers each request with answer's status and body, instead of the stand-in.
        /// </summary>
        public IDisposable ServerAnswering(Func<HttpListenerRequest, Task<(int, string)>> answer)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    var (status, body) = await answer(ctx.Request);
                    var bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.StatusCode = status;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            });
            Environment.SetEnvironmentVariable("JALVENIX_SERVER_URL", url);
            return new Answering(listener, server.Url);
        }

        sealed class Answering : IDisposable
        {
            readonly HttpListener listener;
            readonly string serverUrl;

            public Answering(HttpListener listener, string serverUrl)
            {
                this.listener = listener;
                this.serverUrl = serverUrl;
            }

            public void Dispose()
            {
                Environment.SetEnvironmentVariable("JALVENIX_SERVER_URL", serverUrl);
                listener.Close();
            }
        }

        /// <summary>
        /// The alerts shown so far, newest last, as "title|message".
        /// </summary>
        public string[] Alerts => PopupManager.ShownAlerts.Select(a => a.Title + "|" + a.Message).ToArray();

        /// <summary>
        /// The user's next answers to the alerts (the button text to tap, the text to type).
        /// </summary>
        public void WillAnswer(params string[] answers)
        {
            foreach (var answer in answers)
            {
                PopupManager.Answers.Enqueue(answer);
            }
        }
    }
}
