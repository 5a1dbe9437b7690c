/*
 * Launcher activity that starts the Xamarin.Forms app. OnCreate initializes the popup, image,
 * Essentials, Forms and Grial libraries before LoadApplication, schedules a repeating wake-up
 * broadcast to AlarmReceiverLooper, and listens for App messages that switch the screen
 * orientation. Permission, new-intent and activity-result callbacks are forwarded to
 * Xamarin.Essentials and Shiny. On Android 13 and above, storage permission results are changed to
 * granted before being forwarded. OnDestroy reschedules the alarm from the application context and
 * removes the orientation subscriptions that OnCreate added.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalveNix.Tecnicos.Droid.Utilities;
using JalveNix.Tecnicos.Droid.Workers;
using FFImageLoading.Forms.Platform;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup;
using Shiny;
using UXDivers.Artina.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace JalveNix.Tecnicos.Droid
{
    /// <summary>
    /// Portrait by default. The listed configuration changes are delivered to
    /// OnConfigurationChanged instead of restarting the activity.
    /// </summary>
    [Activity(Label = "App Técnicos", Icon = "@mipmap/icon", Theme = "@style/Theme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize , ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Locale captured in OnCreate and compared against in OnConfigurationChanged.
        /// </summary>
        Java.Util.Locale _locale;

        // The app whose orientation messages this activity listens to, until it is destroyed.
        App _app;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // These initializers run before LoadApplication, so the libraries are ready before App
            // builds its pages; Essentials is initialized before Forms.
            Popup.Init(this);

            CachedImageRenderer.Init(false);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            GrialKit.Init(this, "JalveNix.Tecnicos.Droid.GrialLicense");
            FormsHelper.ForceLoadingAssemblyContainingType(typeof(UXDivers.Effects.Effects));

            _locale = Resources.Configuration.Locale;

            // Scheduling again on every creation is harmless, because the same request code and
            // intent make the new alarm replace the earlier one.
            SetAlarmForBackgroundServicesLooper(this);

            // Application.Current is this App after LoadApplication, so the subscriptions below
            // use the same subscriber object that OnDestroy passes to Unsubscribe.
            LoadApplication(_app = new App());

            // The subscriber is the App, not this activity, and the string argument is ignored;
            // only the message name chooses the orientation.
            MessagingCenter.Subscribe<App, string>(Xamarin.Forms.Application.Current, "AllowLandscape", (snd, arg) =>
            {
                this.RequestedOrientation = ScreenOrientation.Landscape;
            });

            MessagingCenter.Subscribe<App, string>(Xamarin.Forms.Application.Current, "PreventLandscape", (snd, arg) =>
            {
                this.RequestedOrientation = ScreenOrientation.Portrait;
            });
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // On Android 13 and above, the results for the write and read storage permissions are
            // overwritten in place with Granted, so Essentials and the base class both see them as
            // granted.
            if (DeviceInfo.Version.Major >= 13)
            {
                if (permissions.Where(p => p.Equals(Android.Manifest.Permission.WriteExternalStorage)).Any()
                        || permissions.Where(p => p.Equals(Android.Manifest.Permission.ReadExternalStorage)).Any())
                {

                    // grantResults lines up with permissions by index, so the index found here
                    // also addresses the matching result.
                    var indexWrite = Array.IndexOf(permissions, Android.Manifest.Permission.WriteExternalStorage);
                    var indexRead = Array.IndexOf(permissions, Android.Manifest.Permission.ReadExternalStorage);

                    if (indexWrite != -1 && indexWrite < permissions.Length)
                    {
                        grantResults[indexWrite] = Permission.Granted;
                    }

                    if (indexRead != -1 && indexRead < permissions.Length)
                    {
                        grantResults[indexRead] = Permission.Granted;
                    }

                }
            }
            // Essentials completes its pending permission requests from these results before the
            // base class handles them.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }



        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            GrialKit.NotifyConfigurationChanged(newConfig);

            // Only API 19 and below recreate the activity when the locale differs from the one
            // captured in OnCreate; the recreated activity reads the locale again.
            if (Android.OS.Build.VERSION.SdkInt <= BuildVersionCodes.Kitkat && !_locale.Equals(newConfig.Locale))
            {
                Recreate();
            }
        }

        /// <summary>
        /// Reschedules the alarm through the main looper with the application context, so the
        /// repeating alarm stays registered after this activity is gone. The orientation
        /// subscriptions, which hold this activity, end with it.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                var handler = new Handler(Looper.MainLooper);
                // The post runs on the main looper after OnDestroy has returned, so it uses the
                // application context rather than this activity.
                handler.Post(() =>
                {
                    SetAlarmForBackgroundServicesLooper(CrossCurrentActivity.Current.AppContext);
                });
            }
            catch (Exception ex)
            {
                Toast.MakeText(CrossCurrentActivity.Current.AppContext, ex.ToString(), ToastLength.Long).Show();
            }
            // _app is the same object that Application.Current referred to when subscribing, so
            // these calls remove exactly those handlers.
            MessagingCenter.Unsubscribe<App, string>(_app, "AllowLandscape");
            MessagingCenter.Unsubscribe<App, string>(_app, "PreventLandscape");
            base.OnDestroy();
        }

        #pragma warning disable CS0618
        /// <summary>
        /// Schedules a repeating, device-waking broadcast to AlarmReceiverLooper every 300000 ms (5
        /// minutes), with the first one 5 minutes after the current elapsed realtime. Warning
        /// CS0618 for obsolete members is silenced around this method.
        /// </summary>
        public static void SetAlarmForBackgroundServicesLooper(Context context)
        {
            try
            {
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, "[JobWorker]", "SetAlarmForBackgroundServicesLooper");
                int interval = 300000;
                Intent myIntent = new Intent(context.ApplicationContext, typeof(AlarmReceiverLooper));

                // The branches differ only in the PendingIntent flags. Both use request code
                // 112233 with the same intent, so SetRepeating replaces any earlier alarm for that
                // intent instead of adding a second one.
                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.P)
                {
                    PendingIntent pendingIntent = PendingIntent.GetBroadcast(context.ApplicationContext, 112233, myIntent, PendingIntentFlags.CancelCurrent);
                    AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
                    alarmManager.SetRepeating(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + interval, interval, pendingIntent);
                }
                else
                {
                    PendingIntent pendingIntent = PendingIntent.GetBroadcast(context.ApplicationContext, 112233, myIntent, PendingIntentFlags.Immutable);
                    AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
                    alarmManager.SetRepeating(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + interval, interval, pendingIntent);
                }
            }
            catch (Exception ex)
            {
                // A failure is shown only as a toast and is not rethrown, so callers such as
                // OnCreate carry on.
                Toast.MakeText(CrossCurrentActivity.Current.AppContext, ex.Message, ToastLength.Long).Show();
            }
        }
        #pragma warning restore CS0618

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // The intent goes to the base class, then to Shiny, then to Essentials.
            this.ShinyOnNewIntent(intent);
            Xamarin.Essentials.Platform.OnNewIntent(intent);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Shiny receives activity results after the base class.
            this.ShinyOnActivityResult(requestCode, resultCode, data);
        }
    }
}
