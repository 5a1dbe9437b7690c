using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services.Job;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Views.Navigation;
using JalveNix.Tecnicos.Views.Popups;
using Shiny;
using Shiny.Jobs;
using Xamarin.Forms;
using Xunit;

namespace JalveNix.Tecnicos.Tests
{
    // Issue 9: the RAT report, from an order whose visit was started to the server receiving it.
    public class RatTests
    {
        [Fact]
        public async Task AcceptedOrderGoesFromArrivalThroughTheSignatureToTheServer()
        {
            var phone = await Phone.SignedIn();
            Due(phone, 5003);
            var home = await phone.WaitFor<HomeView>();
            await phone.Tap(((HomeViewModel)home.BindingContext).NavigateToServiceOrdersCommand);
            var list = await phone.WaitFor<ServiceOrdersView>();
            await phone.Until(() => list.ViewModel.ServiceOrders?.Any(o => o.ScheduleId == 5003) == true);
            TapRow(phone, Find<ListView>(list).First(), 5003);

            var pending = await phone.WaitFor<PendingServiceOrderView>();
            await phone.Tap(pending.ViewModel.ServiceOrderActionButtonCommand);
            var km = (RatKmSettingsViewModel)(await phone.WaitFor<FormKMs>()).BindingContext;
            km.RegisterKMStart = "1200";
            km.RegisterKMEnd = "1235";
            await phone.Tap(km.ActionAddCommand);
            await phone.WaitFor<PendingServiceOrderView>();
            await phone.Until(() => pending.ViewModel.SelectedOrder.StatusCode == 2);
            await phone.Tap(pending.ViewModel.ServiceOrderActionButtonCommand);

            var parts = await phone.WaitFor<PartsView>();
            await phone.Tap(parts.ViewModel.NavigateNextCommand);

            var attendant = await phone.WaitFor<RatAttendant>();
            var form = attendant.ViewModel;
            form.HourMeterValue = "95";
            form.EquipmentOccurence = form.EquipmentOccurenceOptionsList.First();
            form.EquipmentWasFixed = "Sim";
            form.NeedsReVisit = "Não";
            form.RegisterRating = "9";
            form.RegisterServicesPerformed = "Troca do cabo de força.";
            form.ContactName = "Paulo Mendes";
            form.ContactOffice = "Zelador";
            form.ContactEmail = "paulo.mendes@monteazul.example";
            form.HourFinish = DateTime.Now.TimeOfDay;
            form.HourDeparture = form.HourFinish;
            await phone.Tap(form.TakeNewPictureCommand);
            await phone.Until(() => form.AttachedFiles.Count == 1);
            await phone.Tap(form.NavigateNextCommand);

            var conference = await phone.WaitFor<RatConference>();
            await phone.Tap(conference.ViewModel.NavigateNextCommand);

            var signature = await phone.WaitFor<RatSignature>();
            Find<SignaturePad.Forms.SignaturePadView>(signature).Single().Strokes = new[] { new[] { new Point(10, 10), new Point(60, 40), new Point(120, 15) } };
            await phone.Tap(signature.ViewModel.NavigateNextWithConfirmCommand);

            var finished = await phone.WaitFor<RatFinished>(10000);
            await phone.Until(() => phone.Server.Store.ServiceOrders.Single(o => o.ID == 5003).SyncedAt != null, 20000);
            var so = phone.Server.Store.ServiceOrders.Single(o => o.ID == 5003);
            Console.WriteLine("REPORT " + so.Report);
            Console.WriteLine("ATT " + string.Join(",", so.Attachments.Select(a => a.FileName + ":" + a.Bytes.Length)));
            Console.WriteLine("REQ " + string.Join("\n", phone.Server.Store.Requests.Select(r => r.Method + " " + r.Path + r.Query)));
            Console.WriteLine("INFO " + finished.ViewModel.InfoSync + " / " + finished.ViewModel.ShowButtonSync);
        }

        [Fact]
        public async Task TheSyncRatJobLoadsTheCataloguePageByPageAndReloadsItOnANewVersion()
        {
            var phone = await Phone.SignedIn();
            var catalogue = phone.Server.Store.Catalogue;

            await ShinyHost.Resolve<IJobManager>().Run(nameof(SyncRat));

            // Models, categories, parts (two pages of four) and the setup (three pages).
            var db = App.MainDatabase.ConnectionAsync;
            Assert.Equal(new[] { "1 EQ-1001 - Lavadora Brava 500", "2 EQ-1002 - Enceradeira Twister 350", "3 EQ-1003 - Aspirador A500" },
                (await db.Table<Equipment>().ToListAsync()).Select(e => e.EquipmentId + " " + e.CodeWithName).OrderBy(x => x));
            Assert.Equal(catalogue.PartCategories.OrderBy(x => x), (await db.Table<PartCategory>().ToListAsync()).Select(c => c.Title).OrderBy(x => x));
            Assert.Equal(new[] { 101, 102, 103, 104, 105, 106 }, (await db.Table<Part>().ToListAsync()).Select(p => p.PartId).OrderBy(x => x));
            Assert.Equal(9, await db.Table<EquipmentPartSetup>().CountAsync());
            var version = (await db.Table<ConfigVersion>().ToListAsync()).Single();
            Assert.Equal(("Rat", "12", "7"), (version.Title, version.Version, version.VersionSetup));
            Assert.Equal(new[] { "/ListPartsForRat?paged=0", "/ListPartsForRat?paged=1", "/ListSetupEquipmentPart?paged=0", "/ListSetupEquipmentPart?paged=1", "/ListSetupEquipmentPart?paged=2" },
                phone.Server.Store.Requests.Where(r => r.Path.EndsWith("/ListPartsForRat") || r.Path.EndsWith("/ListSetupEquipmentPart"))
                    .Select(r => r.Path.Substring(r.Path.LastIndexOf('/')) + "?" + r.Query.Split('&').Last()));

            // A new parts version: the parts are updated in place, the setup is not asked again.
            catalogue.Version = "13";
            catalogue.Parts.Single(p => p.Id == 101).Description = "Escova de limpeza 13 pol, cerdas duras";
            var asked = phone.Server.Store.Requests.Count;
            await ShinyHost.Resolve<IJobManager>().Run(nameof(SyncRat));

            var parts = await db.Table<Part>().ToListAsync();
            Assert.Equal(6, parts.Count);
            Assert.Equal("Escova de limpeza 13 pol, cerdas duras", parts.Single(p => p.PartId == 101).Description);
            Assert.DoesNotContain(phone.Server.Store.Requests.Skip(asked), r => r.Path.EndsWith("/ListSetupEquipmentPart"));

            // "Atualizar" on the parts catalogue page reloads the setup, one more pair included.
            catalogue.Setup.Add(new Server.EquipmentPartSetup { EquipmentId = 2, PartId = 105 });
            var home = await phone.WaitFor<HomeView>();
            await phone.Tap(((HomeViewModel)home.BindingContext).NavigateToListPartsCommand);
            var page = await phone.WaitFor<ListParts>();
            await phone.Tap(() => page.ViewModel.UpdateRat());

            Assert.Equal(10, await db.Table<EquipmentPartSetup>().CountAsync());
            Assert.Equal("Versão das peças: 13", page.ViewModel.VersionParts);
            Assert.Equal("Versão do setup: 7", page.ViewModel.VersionSetup);
        }

        /// <summary>
        /// The server's order comes due now (the app lets a visit start at most eight hours ahead
        /// and wants it on the schedule's day).
        /// </summary>
        static void Due(Phone phone, int schedulingId)
        {
            phone.Server.Store.ServiceOrders.Single(o => o.ID == schedulingId).ScheduledFor = DateTime.Now.AddMinutes(-30);
        }

        static void TapRow(Phone phone, ListView list, int schedulingId)
        {
            phone.Device.RunOnMainSync(() =>
            {
                var items = ((IEnumerable)list.ItemsSource).Cast<object>().ToList();
                list.NotifyRowTapped(items.FindIndex(o => o is ServiceOrder so && so.ScheduleId == schedulingId), null);
            });
        }

        static List<T> Find<T>(Element root) where T : Element
        {
            var found = new List<T>();
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                if (child is T t)
                {
                    found.Add(t);
                }
                found.AddRange(Find<T>(child));
            }
            return found;
        }
    }
}
