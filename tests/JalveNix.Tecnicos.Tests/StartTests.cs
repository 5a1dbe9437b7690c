/*
 * Starts the app as a device would, either fresh or with a stored signed-in user, and checks what
 * follows: which first screen appears, that exactly one repeating alarm is armed and can fire,
 * that landscape messages turn the activity's orientation, and that permission results are
 * rewritten for storage.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using JalveNix.Tecnicos.Droid.Workers;
using JalveNix.Tecnicos.Views.Navigation;
using Xamarin.Forms;
using Xunit;

namespace JalveNix.Tecnicos.Tests
{
    // Issue 4: the app as the device starts it, through MainActivity.
    public class StartTests
    {
        [Fact]
        public async Task OpensLoginHomeOrWalkthroughByTheStoredUser()
        {
            // With no stored user the login screen is expected. A signed-in user who has not yet
            // seen the app gets the walkthrough, and one who has gets home.
            var phone = await Phone.Fresh();
            await phone.WaitFor<LoginView>();

            phone = await Phone.SignedIn(knowsApp: false);
            await phone.WaitFor<WalkthroughView>();

            phone = await Phone.SignedIn(knowsApp: true);
            await phone.WaitFor<HomeView>();
        }

        [Fact]
        public async Task TheFiveMinuteAlarmReachesItsReceiver()
        {
            var phone = await Phone.Fresh();
            var alarms = (AlarmManager)Android.App.Application.Context.GetSystemService(Context.AlarmService);

            // Assert.Single fails unless exactly one alarm is armed at start. 300000 ms is 5 × 60
            // × 1000, the five minutes.
            var alarm = Assert.Single(alarms.Armed);
            Assert.Equal(typeof(AlarmReceiverLooper), alarm.Receiver);
            Assert.Equal(300000, alarm.IntervalMillis);
            Assert.Equal(1, alarms.FireAlarmsNow());
        }

        [Fact]
        public async Task SignatureScreenTurnsTheActivityToLandscapeAndBack()
        {
            var phone = await Phone.Fresh();

            // The message is sent synchronously on the main thread, so the activity has handled it
            // before RequestedOrientation is read.
            phone.Device.RunOnMainSync(() => MessagingCenter.Send(phone.App, "AllowLandscape", ""));
            Assert.Equal(ScreenOrientation.Landscape, phone.Activity.RequestedOrientation);

            phone.Device.RunOnMainSync(() => MessagingCenter.Send(phone.App, "PreventLandscape", ""));
            Assert.Equal(ScreenOrientation.Portrait, phone.Activity.RequestedOrientation);
        }

        [Fact]
        public async Task StoragePermissionsCountAsGrantedOnAndroid13()
        {
            var phone = await Phone.Fresh();
            var permissions = new[] { "android.permission.CAMERA", Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage };
            var results = new[] { Permission.Denied, Permission.Denied, Permission.Denied };

            // The assertion reads the same array, so the handler must change its entries in place.
            // Only the two storage entries become Granted, and the camera stays Denied.
            phone.Device.RunOnMainSync(() => phone.Activity.OnRequestPermissionsResult(1, permissions, results));

            Assert.Equal(new[] { Permission.Denied, Permission.Granted, Permission.Granted }, results);
        }
    }
}
