// Stands in for the technicians' REST server (ServiceBase.ServiceURL / GuideURL of the app): an
// ASP.NET Core minimal API on loopback. `dotnet run --project stubs/Server` serves
// http://127.0.0.1:5080 (--urls or ASPNETCORE_URLS change it); tests call
// TechnicianServer.Start(url, dataFile) and read RunningServer.Store.
using System.Text.Encodings.Web;

namespace JalveNix.Tecnicos.Server
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            string url = Environment.GetEnvironmentVariable("ASPNETCORE_URLS");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                {
                    url = args[i + 1];
                }
                else if (args[i].StartsWith("--urls="))
                {
                    url = args[i].Substring("--urls=".Length);
                }
            }
            using var server = TechnicianServer.Start(string.IsNullOrEmpty(url) ? TechnicianServer.DefaultUrl : url);
            Console.WriteLine($"Technicians' server stand-in listening on {server.Url} (Ctrl+C stops it)");
            await server.App.WaitForShutdownAsync();
        }
    }

    public static class TechnicianServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        public static string DefaultDataFile => Path.Combine(AppContext.BaseDirectory, "data.json");

        /// <summary>
        /// Loads dataFile (data.json beside the server when null) and serves it on url until the
        /// returned server is stopped. Port 0 picks a free port; RunningServer.Url tells which.
        /// </summary>
        public static RunningServer Start(string url, string dataFile = null)
        {
            var store = ServerStore.Load(dataFile ?? DefaultDataFile);
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(TechnicianServer).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            builder.Logging.AddConsole().SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            });
            var app = builder.Build();
            Routes.Map(app, store);
            app.StartAsync().GetAwaiter().GetResult();
            return new RunningServer(app, store);
        }
    }

    public sealed class RunningServer : IDisposable
    {
        internal RunningServer(WebApplication app, ServerStore store)
        {
            App = app;
            Store = store;
        }

        public WebApplication App { get; }

        /// <summary>What the server has received and keeps (read-only for tests).</summary>
        public ServerStore Store { get; }

        /// <summary>The address it listens on, e.g. http://127.0.0.1:5080 (no trailing slash).</summary>
        public string Url => App.Urls.First().TrimEnd('/');

        public void Stop()
        {
            App.StopAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            Stop();
            ((IDisposable)App).Dispose();
        }
    }
}
