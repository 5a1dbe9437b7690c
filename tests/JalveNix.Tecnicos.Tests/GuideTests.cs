/*
 * Checks the equipment guides. These are the PDFs synced after login, the listing, sorting and
 * search of the guides screen, and the group detail. Further tests cover refreshing a group the
 * server changed, and opening guides from a service order and from a RAT's parts list. Each test
 * first waits in GuidesStored for two guide groups. It then drives screens through Screen and
 * Phone, and AssertOpened checks the last activity intent the app started. Server state and the
 * requests it received come from phone.Server.Store.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services.Job;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Views.Navigation;
using JalveNix.Tecnicos.Views.Popups;
using Shiny;
using Shiny.Jobs;
using Xunit;

namespace JalveNix.Tecnicos.Tests
{
    // Issue 10: the equipment guides (PDF manuals).
    public class GuideTests
    {
        /// <summary>
        /// AssertOpened expects this folder in the intent's URI with its space encoded as %20.
        /// </summary>
        static string GuidesFolder => Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Download", "Alfa Manuais");

        [Fact]
        public async Task GuidesFromTheLoginAreListedSortedSearchedAndOpened()
        {
            var phone = await Phone.SignedIn();
            await GuidesStored(phone);

            // The login's "SyncGuides" job stored the groups, their guides and each PDF.
            foreach (var guide in phone.Server.Store.Guides)
            {
                // Every guide's PDF on disk under its FileName must match the server's bytes
                // exactly.
                Assert.Equal(guide.Bytes, File.ReadAllBytes(Path.Combine(GuidesFolder, guide.FileName)));
            }
            Assert.Equal(3, await App.MainDatabase.ConnectionAsync.Table<Guide>().CountAsync());

            var page = await Screen.Open<GuidesView>(phone, ((HomeViewModel)(await phone.WaitFor<HomeView>()).BindingContext).NavigateToGuidesCommand);
            var vm = (GuidesViewModel)page.BindingContext;
            // Three guides fall into two groups, one with 1 guide and one with 2. By default they
            // come in this order, and SelectedSortingType 1 reverses it here.
            Assert.Equal(new[] { "Enceradeira Twister 350 (1)", "Lavadora Brava 500 (2)" }, vm.GuidesGroup.Select(g => $"{g.Name} ({g.NumberOfGuides})"));
            // A plain property change is wrapped as an action returning a completed task, so Tap
            // can run it like a command.
            await phone.Tap(() => { vm.SelectedSortingType = 1; return Task.CompletedTask; });
            Assert.Equal(new[] { "Lavadora Brava 500", "Enceradeira Twister 350" }, vm.GuidesGroup.Select(g => g.Name));

            await phone.Tap(vm.ToggleSearchBarCommand);
            Assert.True(vm.ShowSearchBar);
            // Searching by code "EQ-1002" keeps the Twister group, so the search covers
            // CodigoTovts and not only the name. The filter lands later, hence the Until.
            await phone.Tap(() => { vm.SearchText = "EQ-1002"; return Task.CompletedTask; });
            await phone.Until(() => vm.GuidesGroup.Count == 1);
            Assert.Equal("Enceradeira Twister 350", vm.GuidesGroup.Single().Name);
            await phone.Tap(() => { vm.SearchText = ""; return Task.CompletedTask; });
            await phone.Until(() => vm.GuidesGroup.Count == 2);

            // The row index is looked up in the current list, because sorting changed the order of
            // the groups.
            await Screen.TapRow(phone, page, vm.GuidesGroup.ToList().FindIndex(g => g.CodigoTovts == "EQ-1001"));
            var detail = await phone.WaitFor<GuidesGroupDetailView>();
            // Dates show as dd/MM/yyyy HH:mm; row 1 is the quick guide opened next.
            Assert.Equal(new[] { "Brava500_Manual 04/11/2024 10:00", "Brava500_GuiaRapido 17/02/2025 15:30" }, vm.SelectedGuideList.Select(g => g.FileNameFormat + " " + g.DateFormat));

            await Screen.TapRow(phone, detail, 1);
            AssertOpened("Brava500_GuiaRapido.pdf");
        }

        [Fact]
        public async Task RefreshIconDownloadsTheGroupTheOfficeUpdated()
        {
            var phone = await Phone.SignedIn();
            await GuidesStored(phone);
            var page = await Screen.Open<GuidesView>(phone, ((HomeViewModel)(await phone.WaitFor<HomeView>()).BindingContext).NavigateToGuidesCommand);
            var vm = (GuidesViewModel)page.BindingContext;

            // A new revision of the Brava quick guide is published.
            phone.Server.Store.Guides.Single(g => g.FileName == "Brava500_GuiaRapido.pdf").Update_at = "2025-07-01 08:00:00";
            // Takes a snapshot of the request count, so Skip keeps only the requests caused by the
            // tap.
            var asked = phone.Server.Store.Requests.Count;
            await phone.Tap(vm.UpdateGuideCommand);
            await phone.Until(() => !vm.Loading);

            // Keeps the last path segment plus the query, e.g. ".../GetEquipmentGuides" with
            // "?userId=1021&codigoTotvs=EQ-1001". The assertion shows that only the changed
            // group's guides are fetched.
            var requests = phone.Server.Store.Requests.Skip(asked).Select(r => r.Path.Split('/').Last() + r.Query).ToList();
            Assert.Equal(new[] { "ListEquipmentGuide?userId=1021", "GetEquipmentGuides?userId=1021&codigoTotvs=EQ-1001", "ListManual?userId=1021" }, requests);
            var guides = await App.MainDatabase.GetGuidesListByCodeAsync("EQ-1001");
            Assert.Equal(new[] { "04/11/2024 10:00", "01/07/2025 08:00" }, guides.Select(g => g.DateFormat));
            // The group still has two guides, so the newer revision replaced the stored row
            // instead of adding a third. The group's Date shows the newest one.
            Assert.Equal(2, guides.Count);
            Assert.Equal("01/07/2025 08:00", vm.GuidesGroup.Single(g => g.CodigoTovts == "EQ-1001").Date.ToString("dd/MM/yyyy HH:mm"));
        }

        [Fact]
        public async Task GuideOfTheEquipmentOpensFromTheOrderAndFromTheRat()
        {
            var phone = await Phone.SignedIn();
            await GuidesStored(phone);

            // The Twister 350 of order 5002 has one guide: its PDF opens at once.
            var order = await Screen.OpenServiceOrder(phone, 5002);
            await phone.Tap(((ServiceOrdersViewModel)order.BindingContext).GuideFileCommand);
            AssertOpened("Twister350_InstrucaoTecnica.pdf");

            // The Brava 500 of order 5001 has two: "more info" in the RAT's parts list lists them.
            // (the parts list needs the RAT catalogue, which the five-minute alarm's SyncRat job keeps)
            await ShinyHost.Resolve<IJobManager>().Run(nameof(SyncRat));
            var serviceOrder = ((ServiceOrdersViewModel)(await Screen.OpenServiceOrder(phone, 5001)).BindingContext).SelectedOrder;
            // NavigateAsync is started but not awaited inside the action, so the test relies on
            // WaitFor for the page.
            await phone.Tap(() =>
            {
                Helpers.NavigationHelper.NavigateAsync(new RatListParts(serviceOrder, "1", serviceOrder.EquipmentModelId));
                return Task.CompletedTask;
            });
            var rat = await phone.WaitFor<RatListParts>();
            await phone.Tap(rat.ViewModel.NavigateMoreInfoPartCommand);
            var more = await phone.WaitFor<MoreInfoParts>();
            await phone.Tap(((PopupRatViewModel)more.BindingContext).NavigateToEquipmentGuideCommand);
            var detail = await phone.WaitFor<GuidesGroupDetailView>();
            Assert.Equal(new[] { "Brava500_Manual", "Brava500_GuiaRapido" }, ((GuidesViewModel)detail.BindingContext).SelectedGuideList.Select(g => g.FileNameFormat));
            await Screen.TapRow(phone, detail, 0);
            AssertOpened("Brava500_Manual.pdf");
        }

        static Task GuidesStored(Phone phone)
        {
            // Polls until exactly two GuideGroup rows have DownloadFile false, which the tests
            // take as both groups being stored.
            return phone.Until(async () => (await App.MainDatabase.ConnectionAsync.Table<GuideGroup>().Where(g => !g.DownloadFile).CountAsync()) == 2);
        }

        /// <summary>
        /// The last activity the app started views that PDF of the guides folder.
        /// </summary>
        static void AssertOpened(string fileName)
        {
            var intent = Context.StartedActivities.Last();
            // Action and MIME type are compared together as one tuple.
            Assert.Equal((Intent.ActionView, "application/pdf"), (intent.Action, intent.Type));
            // Spaces in the file name are encoded the same way as in the folder name.
            Assert.EndsWith("/Download/Alfa%20Manuais/" + fileName.Replace(" ", "%20"), intent.Data.ToString());
        }
    }
}
