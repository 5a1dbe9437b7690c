// Stands in for the Android device/platform: the platform services, device info, ticker and system resources that
// Xamarin.Forms.Platform.Android gives the Xamarin.Forms core, here without a screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AContext = global::Android.Content.Context;
using AIntent = global::Android.Content.Intent;
using ALooper = global::Android.OS.Looper;

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient s_http = new HttpClient();

        readonly AContext _context;

        public AndroidPlatformServices(AContext context)
        {
            _context = context;
        }

        public bool IsInvokeRequired => !ALooper.MainLooper.IsCurrentThread;

        /// <summary>
        /// This stub always answers Light, unlike Xamarin.Forms on Android, which follows the
        /// device's night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            ALooper.MainLooper.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new AndroidTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            var text = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
            {
                text.Append(b.ToString("x2"));
            }
            return text.ToString();
        }

        // Android's text appearances in sp: Small 14, Medium 18, Large 22.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    if (typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType)
                        || typeof(SearchBar).IsAssignableFrom(targetElementType) || typeof(Picker).IsAssignableFrom(targetElementType)
                        || typeof(DatePicker).IsAssignableFrom(targetElementType) || typeof(TimePicker).IsAssignableFrom(targetElementType))
                    {
                        return 18;
                    }
                    return 14;
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 18;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        /// <summary>
        /// Every name gives Color.Default in this stub, unlike Xamarin.Forms on Android, which maps
        /// the named platform colors to Android color resources.
        /// </summary>
        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await s_http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                Internals.Log.Warning("HTTP Request", $"Could not retrieve {uri}, status code {response.StatusCode}");
                return null;
            }
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorage(Path.Combine(global::Android.OS.DeviceFolders.Files, ".isolated-storage"));
        }

        // Opens the uri in the app that handles it (browser, maps), as Android does with a VIEW intent.
        public void OpenUriAction(Uri uri)
        {
            var intent = new AIntent(AIntent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri));
            intent.SetFlags(global::Android.Content.ActivityFlags.ClearTop | global::Android.Content.ActivityFlags.NewTask);
            _context.StartActivity(intent);
        }

        // No renderer measures anything here: a view asks for a plain one-line size within its constraints.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));
        }

        // Device.StartTimer: the callback runs on the main thread after each interval while it answers true.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                {
                    ALooper.MainLooper.PostDelayed(Tick, (long)interval.TotalMilliseconds);
                }
            }
            ALooper.MainLooper.PostDelayed(Tick, (long)interval.TotalMilliseconds);
        }

        public void QuitApplication()
        {
            (_context as global::Android.App.Activity)?.Finish();
        }
    }

    // Drives animations: a real timer signals the tweens on the main thread every frame (16 ms) while any runs.
    sealed class AndroidTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => ALooper.MainLooper.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    // A phone in portrait: 1080 x 1920 pixels at density 3.
    sealed class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// These sizes are fixed in this stub, unlike Xamarin.Forms on Android, which reads them
        /// from the display and updates them when the device rotates.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    // The device styles (Device.Styles keys) from Android's text appearances.
    sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // The font sizes are fixed in this stub, unlike Xamarin.Forms on Android, which takes
            // each style's font from the current theme's text appearances.
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.BodyStyleKey] = new Style(typeof(Label));
            dictionary[Device.Styles.TitleStyleKey] = LabelStyle(22);
            dictionary[Device.Styles.SubtitleStyleKey] = LabelStyle(18);
            dictionary[Device.Styles.CaptionStyleKey] = LabelStyle(14);
            dictionary[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return dictionary;
        }

        static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    // The app's isolated storage: a folder among the app's private files.
    sealed class IsolatedStorage : IIsolatedStorageFile
    {
        readonly string _root;

        public IsolatedStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Path.Combine(_root, path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Path.Combine(_root, path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Path.Combine(_root, path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Path.Combine(_root, path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return OpenFileAsync(path, mode, access, FileShare.Read);
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Path.Combine(_root, path), mode, access, share));
        }
    }
}
