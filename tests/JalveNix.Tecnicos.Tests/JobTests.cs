/*
 * Runs the app's Shiny background jobs on a signed-in phone against the test server and checks
 * what each one leaves in the local database and in the server's store. Jobs are started by name
 * through the resolved IJobManager, or all together by firing the Android alarms; Count reads
 * table sizes from App.MainDatabase. Most tests run SyncOS first, so that the orders exist locally
 * before the job under test changes them. Server-side edits are made directly on
 * phone.Server.Store, so only a later job run that downloads again can bring them to the phone.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Views.Navigation;
using JalveNix.Tecnicos.Views.Popups;
using Shiny;
using Shiny.Jobs;
using Xamarin.Forms;
using Xunit;

namespace JalveNix.Tecnicos.Tests
{
    // Issue 11: the Shiny jobs as MainApplication registered them, run by name and by the alarm.
    public class JobTests
    {
        /// <summary>
        /// The returned task completes when the named job has finished, so assertions made after
        /// awaiting it see the job's results.
        /// </summary>
        static Task Run(string job) => ShinyHost.Resolve<IJobManager>().Run(job);

        /// <summary>
        /// T needs a parameterless constructor because the SQLite table query requires one.
        /// </summary>
        static Task<int> Count<T>() where T : new() => App.MainDatabase.ConnectionAsync.Table<T>().CountAsync();

        [Fact]
        public async Task SyncGuidesStoresTheGuidesThenRefreshesTheOrdersOnTheDevice()
        {
            var phone = await Phone.SignedIn();
            await Run("SyncOS");
            // Emptying the guide tables proves that SyncGuides stores them again, rather than
            // leaving rows that survived from the login.
            await App.MainDatabase.ConnectionAsync.ExecuteAsync("DELETE FROM [Guide]");
            await App.MainDatabase.ConnectionAsync.ExecuteAsync("DELETE FROM [GuideGroup]");
            // Server-side edits that only a fresh download can bring; SyncGuides has to carry them
            // into the local order and pick-up.
            phone.Server.Store.ServiceOrders.Single(o => o.ID == 5001).Occurrence = "Lavadora sem sucção desde ontem.";
            phone.Server.Store.PartOrders.Single(p => p.ID == 8001).Address = "Rua Augusta, 900";

            await Run("SyncGuides");

            Assert.True(await Count<Guide>() > 0);
            Assert.True(await Count<GuideGroup>() > 0);
            // Local service orders are matched by ScheduleId, which equals the server's order ID;
            // local pick-ups are matched by their DANFE number.
            var order = await App.MainDatabase.ConnectionAsync.Table<ServiceOrder>().Where(o => o.ScheduleId == 5001).FirstAsync();
            Assert.Equal("Lavadora sem sucção desde ontem.", order.Occurrence);
            var partOrder = await App.MainDatabase.ConnectionAsync.Table<PartOrder>().Where(p => p.DanfeNumber == "000123456").FirstAsync();
            Assert.Equal("Rua Augusta, 900", partOrder.Address);
        }

        [Fact]
        public async Task SyncTecnicosSendsTheQueuedWorkAndReportsTheJobStart()
        {
            var phone = await Phone.SignedIn();
            await Run("SyncOS");
            var order = await App.MainDatabase.ConnectionAsync.Table<ServiceOrder>().Where(o => o.ScheduleId == 5001).FirstAsync();
            // The order is accepted locally with status 2 and then queued as a "Scheduling"
            // background task that points at its local row Id.
            order.IsAccepted = true;
            order.Status = 2;
            await App.MainDatabase.ConnectionAsync.UpdateAsync(order);
            await App.MainDatabase.ConnectionAsync.InsertAsync(new BackgroundTask { ActionId = order.Id, Title = "Scheduling" });

            await Run("SyncTecnicos");

            // The server now holds status 2, which shows the queued task was sent.
            Assert.Equal(2, phone.Server.Store.ServiceOrders.Single(o => o.ID == 5001).Status);
            // Each sent task is removed from the queue.
            Assert.Equal(0, await Count<BackgroundTask>());
            Assert.Contains(phone.Server.Store.ApiMessages, m => m.ToString().Contains("Init job"));
            // The job also requests the status list from the server.
            Assert.Contains(phone.Server.Store.Requests, r => r.Path.EndsWith("/ListStatus"));
        }

        [Fact]
        public async Task TheAlarmRunsThePeriodicJobs()
        {
            var phone = await Phone.SignedIn();
            var pictures = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryPictures, "AppTecnicos");
            Directory.CreateDirectory(pictures);
            var oldPhoto = Path.Combine(pictures, "old.jpg");
            var newPhoto = Path.Combine(pictures, "new.jpg");
            File.WriteAllBytes(oldPhoto, new byte[] { 1 });
            File.WriteAllBytes(newPhoto, new byte[] { 1 });
            // One photo is two months old; the periodic cleanup has to remove it and keep the new
            // one.
            File.SetCreationTime(oldPhoto, DateTime.Now.AddMonths(-2));
            var alarms = (AlarmManager)Android.App.Application.Context.GetSystemService(Context.AlarmService);

            // Fires every scheduled alarm now instead of waiting out its interval, so all the
            // periodic jobs start together.
            alarms.FireAlarmsNow();

            var carlos = phone.Server.Store.Technicians.Single(t => t.Email == Phone.Email);
            // The jobs run in the background, so each effect is polled with Until rather than
            // checked at once.
            await phone.Until(() => carlos.LastUserInformation != null);
            Assert.Contains("\"Device\"", carlos.LastUserInformation.ToString());
            // Three service orders and two pick-ups are what the server holds for this technician.
            await phone.Until(async () => await Count<ServiceOrder>() == 3 && await Count<PartOrder>() == 2);
            await phone.Until(async () => await Count<ConfigVersion>() > 0);
            await phone.Until(() => !File.Exists(oldPhoto));
            Assert.True(File.Exists(newPhoto));
            Assert.Contains(phone.Server.Store.ApiMessages, m => m.ToString().Contains("Init job"));
            Assert.Contains(phone.Server.Store.ApiMessages, m => m.ToString().Contains("Init OS"));
        }

        [Fact]
        public async Task ThePendingOrdersPopupShowsOnceAfterStart()
        {
            var phone = await Phone.SignedIn();
            await Run("SyncOS");
            var order = await App.MainDatabase.ConnectionAsync.Table<ServiceOrder>().Where(o => o.ScheduleId == 5003).FirstAsync();
            // Status 3 puts order 5003 among the pending orders that the popup reports.
            order.Status = 3;
            await App.MainDatabase.ConnectionAsync.UpdateAsync(order);
            // The app must be running with Home on screen for the popup to be shown.
            phone.Launch();
            await phone.WaitFor<HomeView>();
            string shown = null;
            // Subscribed after launch, so only a message sent by the job run below is captured.
            MessagingCenter.Subscribe<string>(this, "ShowModalPendent", s => shown = s);

            await Run("SyncTecnicos");
            var popup = await phone.WaitFor<ServiceOrderPendent>();
            // The message carries the pending order's number, and the popup's label shows the same
            // number.
            Assert.Equal("OS-000483", shown);
            Assert.Contains("OS-000483", popup.FindByName<Label>("PendentLabel").Text);

            await phone.Tap(() => phone.App.MainPage.Navigation.PopAsync());
            shown = null;
            // A second run after the popup is closed must not show it again.
            await Run("SyncTecnicos");
            // Gives any work the job queued 300 ms to show a popup before the checks below.
            await phone.WaitForJobs(300);
            MessagingCenter.Unsubscribe<string>(this, "ShowModalPendent");
            Assert.Null(shown);
            Assert.IsType<HomeView>(phone.Top);
        }
    }
}
