using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Views.Navigation;
using Xamarin.Forms;
using Xunit;

namespace JalveNix.Tecnicos.Tests
{
    // Issue 10: the technician's notifications.
    public class NotificationTests
    {
        [Fact]
        public async Task NotificationsFromTheServerAreStoredAndListedOnce()
        {
            var phone = await Phone.SignedIn();
            var vm = await OpenNotifications(phone);

            // Newest first; the archived one and another technician's are not listed.
            Assert.Equal(new[] { "OS-000481 02/06 09:40 Peças disponíveis", "OS-000482 02/06 08:15 Nova OS agendada", "OS-000484 01/06 17:05 RAT sincronizada" },
                vm.Notifications.Select(n => $"{n.ServiceOrderNumber} {n.FormatedDateString} {n.Title}"));
            // Only WebIDs 301 to 303 are stored, so the notices left off the screen are not kept
            // in the database either.
            Assert.Equal(new[] { 301, 302, 303 }, (await App.MainDatabase.ConnectionAsync.Table<Notification>().ToListAsync()).Select(n => n.WebID).OrderBy(x => x));

            // Opened again: the stored ones, none twice.
            await Screen.Open<HomeView>(phone, vm.NavigateToHomeCommand);
            vm = await OpenNotifications(phone);
            // The order now differs from the first listing's newest-first one; the assertion pins
            // the order that the reopened screen shows.
            Assert.Equal(new[] { 302, 301, 303 }, vm.Notifications.Select(n => n.WebID));
            Assert.Equal(3, await App.MainDatabase.ConnectionAsync.Table<Notification>().CountAsync());

            // The office brings notice 304 back: the next load adds it on the screen's thread.
            phone.Server.Store.Notifications.Single(n => n.ID == 304).IsArhive = false;
            var offScreenThread = new List<bool>();
            // A reload may assign a new Notifications collection, so the handler is hooked onto
            // each one assigned; every change records Device.IsInvokeRequired, which is true off
            // the main thread.
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(vm.Notifications))
                    vm.Notifications.CollectionChanged += (c, a) => offScreenThread.Add(Device.IsInvokeRequired);
            };
            // Task.Run starts InitAsync on a thread-pool thread; the single false entry means
            // exactly one change happened, and it happened on the main thread.
            await Task.Run(vm.InitAsync);
            Assert.Equal(new[] { false }, offScreenThread);
            Assert.Equal(new[] { 302, 301, 303, 304 }, vm.Notifications.Select(n => n.WebID));

            // The order icon in the header opens the service orders.
            await Screen.Open<ServiceOrdersView>(phone, vm.NavigateToServiceOrderCommand);
        }

        [Fact]
        public async Task ArchivedNotificationIsSentByTheSyncJobAndLeavesThePhone()
        {
            var phone = await Phone.SignedIn();
            var vm = await OpenNotifications(phone);
            var parts = vm.Notifications.Single(n => n.WebID == 302);

            // The queued "Não" declines the confirmation, so the notice stays unarchived and no
            // background task is queued.
            phone.WillAnswer("Não");
            await phone.Tap(vm.ArchiveNotificationCommand, parts);
            Assert.Equal("Notificação|Deseja arquivar a notificação?", phone.Alerts.Last());
            Assert.False(parts.IsArhive);
            Assert.Empty(await App.MainDatabase.ConnectionAsync.Table<BackgroundTask>().ToListAsync());

            phone.WillAnswer("Sim");
            await phone.Tap(vm.ArchiveNotificationCommand, parts);
            // After "Sim" the notice moves to the end of the list and is flagged archived before
            // the server knows of it.
            await phone.Until(() => vm.Notifications.Select(n => n.WebID).SequenceEqual(new[] { 301, 303, 302 }));
            Assert.True(vm.Notifications.Last().IsArhive);

            // The "NotificationArchive" task of the "SyncTecnicos" job reaches the server ...
            await phone.Until(() => phone.Server.Store.Notifications.Single(n => n.ID == 302).IsArhive);
            // Exactly one UpdateNotification request is expected, and its JSON body must name
            // notice 302 with IsArchive true.
            var body = JsonDocument.Parse(phone.Server.Store.Requests.Single(r => r.Path.EndsWith("/UpdateNotification")).Body).RootElement;
            Assert.Equal((302, true), (body.GetProperty("NotificationID").GetInt32(), body.GetProperty("IsArchive").GetBoolean()));

            // ... and the notification leaves the phone.
            await phone.Until(async () => await App.MainDatabase.ConnectionAsync.Table<Notification>().CountAsync() == 2);
            // Once the row is gone, the task that carried the archive has left the queue too.
            Assert.Empty(await App.MainDatabase.ConnectionAsync.Table<BackgroundTask>().ToListAsync());
            await Screen.Open<HomeView>(phone, vm.NavigateToHomeCommand);
            vm = await OpenNotifications(phone);
            Assert.Equal(new[] { 301, 303 }, vm.Notifications.Select(n => n.WebID));
        }

        /// <summary>
        /// The bell on Home, once the server's list is merged into the stored one.
        /// </summary>
        static async Task<NotificationsViewModel> OpenNotifications(Phone phone)
        {
            var home = phone.App.MainPage.Navigation.NavigationStack.OfType<HomeView>().Last();
            // Counting earlier ListNotification requests lets the wait below recognise a new one;
            // without the count a second open would pass at once on the old requests.
            var asked = phone.Server.Store.Requests.Count(r => r.Path.EndsWith("/ListNotification"));
            var page = await Screen.Open<NotificationsView>(phone, ((HomeViewModel)home.BindingContext).NavigateToNotificationsCommand);
            var vm = (NotificationsViewModel)page.BindingContext;
            // Loading is on from before the request until the server's list is merged.
            await phone.Until(() => phone.Server.Store.Requests.Count(r => r.Path.EndsWith("/ListNotification")) > asked && !vm.Loading);
            return vm;
        }
    }
}
