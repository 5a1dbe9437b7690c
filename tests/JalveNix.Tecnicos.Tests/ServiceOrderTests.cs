/*
 * Drives the technician app through its service orders on a signed-in phone: the list with its
 * tabs, search and pull to refresh, the order page whose layout follows the stored state, accept,
 * undo and refuse, arrival and start of a visit, history photos, side actions and the background
 * sync jobs. Each test starts from Phone.SignedIn and moves between pages with the helpers at the
 * bottom: OpenList from home, Open by tapping a list row, Back by popping until a given page is on
 * top. Assertions read three places: view models, the local tables through the request classes and
 * App.MainDatabase, and the server's recorded store and requests. Store edits a local order in
 * place, so a test can set up a state without going through the screens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Views.Navigation;
using JalveNix.Tecnicos.Views.Popups;
using Newtonsoft.Json.Linq;
using Shiny;
using Shiny.Jobs;
using Xamarin.Forms;
using Xunit;

namespace JalveNix.Tecnicos.Tests
{
    // Issue 8: service orders, from the list to the start of the visit, with the scheduling sent by
    // the "SyncTecnicos" job.
    public class ServiceOrderTests
    {
        /// <summary>
        /// Checks the first download, then each tab filter, the text search, and a pull that
        /// fetches one changed order.
        /// </summary>
        [Fact]
        public async Task ListShowsTheOrdersByTabSearchAndPullToRefresh()
        {
            var phone = await Phone.SignedIn();
            var list = await OpenList(phone);
            var vm = list.ViewModel;

            // Only this technician's open orders (not refused, not attended), newest visit first, each stored.
            Assert.Equal(new[] { 5001, 5002, 5003 }, vm.ServiceOrders.Select(o => o.ScheduleId).OrderBy(x => x));
            // Each of the three orders brings one occurrence and one part point, so all three
            // table counts equal the order count.
            Assert.Equal(3, (await App.MainDatabase.ConnectionAsync.Table<ServiceOrder>().ToListAsync()).Count);
            Assert.Equal(3, (await App.MainDatabase.ConnectionAsync.Table<OccurrenceOS>().ToListAsync()).Count);
            Assert.Equal(3, (await App.MainDatabase.ConnectionAsync.Table<RatPointOSPart>().ToListAsync()).Count);
            var first = vm.ServiceOrders.Single(o => o.ScheduleId == 5001);
            Assert.Equal("OS OS-000481 - Supermercado Bom Preço - Loja Centro", first.FormatedServiceOrderNumber);
            // The expected text is built from today's date, so the check holds on whatever day the
            // test runs.
            Assert.Equal($"Agendado para {DateTime.Today.AddDays(1):dd/MM/yyyy}, 09:00", first.FormatedScheduleDate);
            Assert.Equal("Lavadora Brava 500 - BR500-0042", first.FormatedEquipment);

            // The pending tab keeps only the two orders whose Status is 1 and paints the second
            // tab's indicator bar white.
            await phone.Tap(vm.GetPendingServiceOrderCommand);
            await phone.Until(() => vm.ServiceOrders.Count == 2);
            Assert.All(vm.ServiceOrders, o => Assert.Equal(1, o.Status));
            Assert.Equal(Color.White, vm.IndicationBarTap2);
            await phone.Tap(vm.GetProgressServiceOrderCommand);
            // The in-progress tab leaves 5003 alone; the all tab then brings back all three.
            await phone.Until(() => vm.ServiceOrders.Count == 1 && vm.ServiceOrders[0].ScheduleId == 5003);
            await phone.Tap(vm.GetAllServiceOrderCommand);
            await phone.Until(() => vm.ServiceOrders.Count == 3);

            // Search text is set on the main thread, where bound properties are changed; one order
            // matches, and clearing the text restores the three.
            phone.Device.RunOnMainSync(() => vm.SearchText = "hospital");
            await phone.Until(() => vm.ServiceOrders.Count == 1 && vm.ServiceOrders[0].ScheduleId == 5002);
            phone.Device.RunOnMainSync(() => vm.SearchText = "");
            await phone.Until(() => vm.ServiceOrders.Count == 3);

            // The office moves a visit; the pull brings the new date.
            var moved = DateTime.Today.AddDays(3).AddHours(15);
            // Only the server's copy changes here; the phone sees the new date only after the pull
            // below.
            Server(phone, 5001).ScheduledFor = moved;
            var refresh = list.Descendants().OfType<RefreshView>().Single();
            // Setting IsRefreshing acts as the pull gesture; the wait ends once loading is over
            // and the moved date has reached the list.
            phone.Device.RunOnMainSync(() => refresh.IsRefreshing = true);
            await phone.Until(() => !vm.Loading && vm.ServiceOrders.Single(o => o.ScheduleId == 5001).ScheduleDate == moved);
            // The page must turn the refresh flag off again after loading, or the spinner would
            // stay.
            Assert.False(refresh.IsRefreshing);
            // At least one ListOS request carried 5001's id in its query, so the refresh asked for
            // that order by id.
            Assert.Contains(phone.Server.Store.Requests, r => r.Path.EndsWith("/ListOS") && r.Query.Contains("id=5001"));
        }

        /// <summary>
        /// A tap on a row opens a page chosen from the order's stored state; row heights of 50 show
        /// a bar and 0 hides it.
        /// </summary>
        [Fact]
        public async Task AnOrderOpensThePageOfItsState()
        {
            var phone = await Phone.SignedIn();
            // The equipment of 5003 has its meter's source but no reading yet.
            Server(phone, 5003).EquipmentHourMeter.HourMeter = null;
            var list = await OpenList(phone);

            var pending = await Open<PendingServiceOrderView>(phone, list, 5001);
            Assert.Equal("OS-000481 - Bom Preço Comércio Ltda", pending.ViewModel.PageTitle);
            // An order not yet accepted shows the accept bar and hides the timeline.
            Assert.Equal(50, pending.ViewModel.AcceptServiceOrderBarRowHeight);
            Assert.Equal(0, pending.ViewModel.TimeLineRowHeight);
            // The page's occurrence list holds the single occurrence stored for this order.
            Assert.Equal(1, ((IEnumerable<OccurrenceOS>)pending.FindByName<ListView>("listOrder").ItemsSource).Count());
            await Back(phone, list);

            // 5003 is already accepted, so the bars are reversed and the action button asks for
            // the arrival.
            var accepted = await Open<PendingServiceOrderView>(phone, list, 5003);
            Assert.Equal(0, accepted.ViewModel.AcceptServiceOrderBarRowHeight);
            Assert.Equal(50, accepted.ViewModel.TimeLineRowHeight);
            Assert.Equal("CLIQUE AQUI AO CHEGAR NO CLIENTE", accepted.ViewModel.ServiceOrderActionButtonText);
            Assert.Equal(50, accepted.ViewModel.ServiceOrderRollbackRowHeight);
            // The label text keeps its leading space and is matched exactly.
            Assert.Contains(accepted.Descendants().OfType<Label>(), l => l.Text == " horas no dia 20/05/2025");
            await Back(phone, list);

            // The stored state decides: a started visit, a skipped one, a signed report.
            await Store(5003, o => o.StatusCode = 3);
            await Open<PartsView>(phone, list, 5003);
            await Back(phone, list);
            await Store(5003, o => o.SkipAttendant = true);
            await Open<RatSkipAttendant>(phone, list, 5003);
            await Back(phone, list);
            await Store(5003, o => o.StatusCode = 6);
            await Open<RatFinished>(phone, list, 5003);
        }

        /// <summary>
        /// One order goes through accept and undo, another through refusal; each step checks the
        /// local row, the server's status and that the task queue empties once the sync job has
        /// sent it.
        /// </summary>
        [Fact]
        public async Task AcceptUndoAndRefuseAreStoredAndSentByTheSyncJob()
        {
            var phone = await Phone.SignedIn();
            // Acceptance needs the parts picked up first, as the next test shows, so the part
            // orders of 5002 are marked picked up before the list opens.
            await PickUpParts(phone, 5002);
            var list = await OpenList(phone);

            var page = await Open<PendingServiceOrderView>(phone, list, 5002);
            // Supplies the answer for the confirmation that the following action asks for.
            phone.WillAnswer("Sim");
            await phone.Tap(() => page.ViewModel.AcceptServiceOrder());
            list = await phone.WaitFor<ServiceOrdersView>();
            var order = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5002);
            Assert.True(order.IsAccepted);
            // Accepting stores Status 2 with StatusCode 1 on the phone.
            Assert.Equal((2, 1), (order.Status, order.StatusCode));
            // The server reaches Status 2 only when the queued task is sent; the next wait checks
            // that the queue has emptied.
            await phone.Until(() => Server(phone, 5002).Status == 2);
            await phone.Until(async () => (await BackgroundTaskRequest.ListAllBackgroundAsync()).Count == 0);
            // The accepted order now belongs to the in-progress tab.
            await phone.Tap(list.ViewModel.GetProgressServiceOrderCommand);
            await phone.Until(() => list.ViewModel.ServiceOrders.Any(o => o.ScheduleId == 5002));

            page = await Open<PendingServiceOrderView>(phone, list, 5002);
            phone.WillAnswer("Sim");
            // The undo puts the order back to (1, 0) and posts RollbackScheduling with the id in
            // its body.
            await phone.Tap(page.ViewModel.ServiceOrderRollbackSchedulingCommand);
            list = await phone.WaitFor<ServiceOrdersView>();
            order = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5002);
            Assert.False(order.IsAccepted);
            Assert.Equal((1, 0), (order.Status, order.StatusCode));
            await phone.Until(() => Server(phone, 5002).Status == 1);
            Assert.Contains(phone.Server.Store.Requests, r => r.Path.EndsWith("/RollbackScheduling") && r.Body.Contains("5002"));

            page = await Open<PendingServiceOrderView>(phone, list, 5001);
            // Refusing first only opens the justification bar; the justification is sent by a
            // separate confirmed call.
            await phone.Tap(page.ViewModel.NoAcceptServiceOrderCommand);
            Assert.Equal(50, page.ViewModel.JustificationServiceOrderBarRowHeight);
            phone.Device.RunOnMainSync(() => page.ViewModel.Justification = "Cliente fechado para reforma");
            phone.WillAnswer("Sim");
            await phone.Tap(() => page.ViewModel.NoAcceptServiceOrderSend());
            list = await phone.WaitFor<ServiceOrdersView>();
            // The refusal is read back through the part order of 5001, whose Status becomes 0.
            Assert.Equal(0, (await PartOrdersRequest.GetPartOrderBySchedulingIDAsync(5001)).Status);
            await phone.Until(() => Server(phone, 5001).Status == 0);
            Assert.Equal("Cliente fechado para reforma", Server(phone, 5001).Justification);
            // Once the server has the refusal, the order leaves the phone.
            await phone.Until(async () => await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5001) == null);
            await phone.Tap(list.ViewModel.GetAllServiceOrderCommand);
            await phone.Until(() => list.ViewModel.ServiceOrders.Count == 2);
        }

        /// <summary>
        /// Both guarded actions stop at an alert and must leave the page, the stored order, the
        /// queue and the server untouched.
        /// </summary>
        [Fact]
        public async Task AcceptWaitsForThePartsAndRefusalForAJustification()
        {
            var phone = await Phone.SignedIn();
            var list = await OpenList(phone);
            var page = await Open<PendingServiceOrderView>(phone, list, 5001);

            await phone.Tap(() => page.ViewModel.AcceptServiceOrder());
            // Each alert is recorded as its title and message joined by a pipe.
            Assert.Equal("Ops!|É necessário retirar as peças, antes de aceitar o agendamento", phone.Alerts.Last());

            await phone.Tap(page.ViewModel.NoAcceptServiceOrderCommand);
            // Even a value that is not blank, three letters between spaces, draws the fill-in
            // alert.
            phone.Device.RunOnMainSync(() => page.ViewModel.Justification = " abc ");
            phone.WillAnswer("Sim");
            await phone.Tap(() => page.ViewModel.NoAcceptServiceOrderSend());
            Assert.Equal("Ops!|Preencha o campo justificativa!", phone.Alerts.Last());

            // Nothing moved: the page is still on top, the order is unchanged, no task is queued
            // and no ConfirmScheduling was sent.
            Assert.Same(page, phone.Top);
            var order = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5001);
            Assert.Equal((1, 0, false), (order.Status, order.StatusCode, order.IsAccepted));
            Assert.Empty(await BackgroundTaskRequest.ListAllBackgroundAsync());
            Assert.DoesNotContain(phone.Server.Store.Requests, r => r.Path.EndsWith("/ConfirmScheduling"));
        }

        /// <summary>
        /// Arrival stores the kilometres and time; the confirmed start moves to the parts page and
        /// records a part point.
        /// </summary>
        [Fact]
        public async Task ArrivalRecordsTheKmsAndTheStartOpensThePartsWithTheOrdersPoints()
        {
            var phone = await Phone.SignedIn();
            // Accepted by the office, the visit due now.
            Server(phone, 5002).Status = 2;
            Server(phone, 5002).ScheduledFor = DateTime.Now.AddMinutes(-30);
            var list = await OpenList(phone);
            var page = await Open<PendingServiceOrderView>(phone, list, 5002);

            // Arrive returns the stored order after the popup is confirmed.
            var kms = await Arrive(phone, page, "1200", "1234");
            Assert.Equal("1200", kms.KMInicial);
            Assert.Equal("1234", kms.KMFinal);
            Assert.NotNull(kms.ArrivalTime);
            var vm = page.ViewModel;
            // After arrival the button turns to the start, the skip row appears and the map row
            // hides.
            Assert.Equal("INICIAR ATENDIMENTO", vm.ServiceOrderActionButtonText);
            Assert.Equal(50, vm.ServiceOrderSkipRowHeight);
            Assert.Equal(0, vm.NavigateToMapButtonRowHeight);
            Assert.Equal($"Chegada Cliente {kms.ArrivalTime:HH:mm}", vm.ArrivalTime);

            phone.WillAnswer("Sim");
            // The confirmed start stores StatusCode 3 with a start time and opens the parts page.
            await phone.Tap(vm.ServiceOrderActionButtonCommand);
            await phone.WaitFor<PartsView>();
            var started = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5002);
            Assert.Equal(3, started.StatusCode);
            Assert.NotNull(started.StartTime);
            // Starting writes one RatPoint for the scheduling, holding the order's part.
            var point = Assert.Single(await App.MainDatabase.ConnectionAsync.Table<RatPoint>().ToListAsync());
            Assert.Equal(5002, point.SchedulingId);
            Assert.Equal(101, point.PartId);
            // Another visit arriving before this one's departure conflicts with it.
            var conflicts = await App.MainDatabase.GetLocalServiceOrderConflitAsync(started.DepartureTime.Value.AddTicks(-1), 5003);
            Assert.Equal(5002, Assert.Single(conflicts).ScheduleId);
        }

        /// <summary>
        /// Checks skipping, the start window, and that a second visit cannot start while another is
        /// open.
        /// </summary>
        [Fact]
        public async Task SkipOpensTheSkipReportAndArrivalWaitsForTheTimeAndTheOpenVisit()
        {
            var phone = await Phone.SignedIn();
            Server(phone, 5002).Status = 2;
            Server(phone, 5002).ScheduledFor = DateTime.Now.AddMinutes(-30);
            // Tomorrow is more than eight hours before the planned start, so the start is refused.
            Server(phone, 5003).ScheduledFor = DateTime.Now.AddDays(1);
            var list = await OpenList(phone);

            var later = await Open<PendingServiceOrderView>(phone, list, 5003);
            await phone.Tap(later.ViewModel.ServiceOrderActionButtonCommand);
            await phone.Until(() => phone.Alerts.LastOrDefault() == "Ops!|Você só pode iniciar um agendamento oito horas antes do inicio previsto!");
            // The refused start leaves the page on top without opening the kilometres popup.
            Assert.Same(later, phone.Top);
            await Back(phone, list);

            var page = await Open<PendingServiceOrderView>(phone, list, 5002);
            await Arrive(phone, page, "1200", "1234");
            phone.WillAnswer("Sim");
            // The skip is tried after an arrival and needs confirmation.
            await phone.Tap(page.ViewModel.ServiceOrderSkipAttendantCommand);
            await phone.WaitFor<RatSkipAttendant>();
            var skipped = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5002);
            Assert.True(skipped.SkipAttendant);
            // A skipped visit is stored with the same StatusCode 3 as a started one, plus the
            // SkipAttendant flag.
            Assert.Equal(3, skipped.StatusCode);

            // Popping to the root brings home back, so the list is reopened from its tile.
            await phone.Tap(() => App.NavigationService.PopToRootAsync());
            list = await OpenList(phone);
            later = await Open<PendingServiceOrderView>(phone, list, 5003);
            await phone.Tap(later.ViewModel.ServiceOrderActionButtonCommand);
            // 5002 is still open, so 5003 cannot start; the alert names the open order's number,
            // and the empty popup stack shows that no kilometres form opened.
            await phone.Until(() => phone.Alerts.LastOrDefault() == "Ops!|Já existe um atendimento em andamento. Envie os dados do atendimento OS-000482 para prosseguir!");
            Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack);
        }

        /// <summary>
        /// The download of earlier visits replaces the stored photos, and a photo opens full size
        /// from its stored data.
        /// </summary>
        [Fact]
        public async Task HistoryOfEarlierVisitsDownloadsAndShowsItsPhotos()
        {
            var phone = await Phone.SignedIn();
            // A photo kept from an earlier download that the server no longer lists.
            await App.MainDatabase.ConnectionAsync.InsertAsync(new HistoricAttendant { ChamadoWeb = 48121, Attchament_ID = 600, FileName = "antiga.png", FileBase64 = "" });
            var list = await OpenList(phone);
            var page = await Open<PendingServiceOrderView>(phone, list, 5001);
            Assert.True(page.ViewModel.IsVisibleHistoric);

            await phone.Tap(() => page.ViewModel.DownloadLastAttendant());
            var stored = await App.MainDatabase.GetLocalHistoricListByOSAsync(48121);
            Assert.Equal(new[] { 601, 602 }, stored.Select(h => h.Attchament_ID).OrderBy(x => x));
            Assert.True(page.ViewModel.IsVisibleHistoric);
            // With the photos stored, the download button hides while the history stays visible.
            Assert.False(page.ViewModel.IsVisibleHistoricDownload);

            await phone.Tap(page.ViewModel.ModalHistoricCommand);
            var historic = await phone.WaitFor<DetailsHistoricView>();
            var photos = ((HistoricViewModel)historic.BindingContext).HistoricFiles;
            Assert.Equal(2, photos.Count);
            var photo = photos.Single(p => p.Attchament_ID == 602);
            // The preview command takes the photo's local Id, not its attachment id.
            await phone.Tap(((HistoricViewModel)historic.BindingContext).PreviewImageCommand, photo.Id);
            var full = await phone.WaitFor<DetailsImageView>();
            var source = (StreamImageSource)full.FindByName<Image>("imgDetails").Source;
            using (var stream = await source.Stream(CancellationToken.None))
            using (var bytes = new MemoryStream())
            {
                await stream.CopyToAsync(bytes);
                // The image stream yields exactly the bytes decoded from the stored base64.
                Assert.Equal(Convert.FromBase64String(stored.Single(h => h.Attchament_ID == 602).FileBase64), bytes.ToArray());
                // A fixed first byte means an empty or wrongly decoded stream cannot pass.
                Assert.Equal(0x89, bytes.ToArray()[0]);
            }
        }

        /// <summary>
        /// Each side action either opens another app, read back through Opened, or pushes a page,
        /// and Back returns to the order page.
        /// </summary>
        [Fact]
        public async Task SideActionsOpenMapsGuidesIssueDeviceSetupAndParts()
        {
            var phone = await Phone.SignedIn();
            var list = await OpenList(phone);
            var page = await Open<PendingServiceOrderView>(phone, list, 5001);
            var vm = page.ViewModel;

            await phone.Tap(vm.NavigateToMapCommand);
            var choice = await phone.WaitFor<NavigationAppSelectionPopup>();
            // The app choice popup shares the order page's view model, so its commands are the
            // page's own.
            Assert.Same(vm, choice.BindingContext);
            await phone.Tap(vm.NavigateWithWazeCommand);
            await phone.Tap(vm.NavigateWithMapsCommand);
            // Both taps started an app, so the second-to-last and last started activities hold the
            // two addresses in tap order.
            Assert.Equal("https://waze.com/ul?ll=-23.5614,-46.6559&navigate=yes", Opened(-2));
            Assert.Equal("http://maps.google.com/maps?saddr=&daddr=-23.5614,-46.6559", Opened(-1));
            await Back(phone, page);

            await phone.Tap(vm.NavigateToDeviceSetup);
            // The setup address carries the equipment id and its serial number.
            await phone.Until(() => Opened(-1) == "https://pos-venda.example/instalacao-em-equipamento?equipmentId=1&numberSerie=BR500-0042");

            await phone.Tap(vm.IssueDetails);
            var issue = await phone.WaitFor<DetailIssue>();
            Assert.Equal("Motor de sucção sem força.", ((DetailIssueViewModel)issue.BindingContext).SelectedOrder.Issue);
            await Back(phone, page);

            // Two guides for this equipment: the choice of guide.
            Assert.Equal("S", vm.HasGuideFileRowHeight);
            await phone.Tap(vm.GuideFileCommand);
            var guides = await phone.WaitFor<GuidesGroupDetailView>();
            Assert.Equal(2, ((GuidesViewModel)guides.BindingContext).SelectedGuideList.Count);
            await Back(phone, page);

            Assert.Equal(50, vm.HasGuideRowHeight);
            await phone.Tap(vm.GuideCommand);
            await phone.WaitFor<EquipmentPartsView>();
            // Back pops both pages, the equipment parts page and the order page, to reach the
            // list.
            await Back(phone, list);

            // One guide: its PDF opens in the viewer.
            page = await Open<PendingServiceOrderView>(phone, list, 5002);
            await phone.Tap(page.ViewModel.GuideFileCommand);
            await phone.Until(() => Opened(-1).EndsWith("Twister350_InstrucaoTecnica.pdf"));
        }

        [Fact]
        public async Task StatusPollingMarksTheSentReportSyncedAndCleanupDropsOldOrders()
        {
            var phone = await Phone.SignedIn();
            await OpenList(phone);
            // The visit of 5003 signed as the report's last step leaves it, queued to be sent.
            await Store(5003, o =>
            {
                // Status 3 with StatusCode 6 and the app's attendance date make up a signed report
                // waiting to be sent.
                o.Status = 3;
                o.StatusCode = 6;
                o.DateAttendantApp = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            });
            var signed = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5003);
            // A queued task whose ActionId is the scheduling and whose Title is "Attendant" is
            // what the job turns into the report upload.
            await App.MainDatabase.ConnectionAsync.InsertAsync(new BackgroundTask { ActionId = 5003, Title = "Attendant" });

            // The job is run directly and awaited, so its effects can be asserted right after.
            await ShinyHost.Resolve<IJobManager>().Run("SyncTecnicos");
            Assert.NotNull(Server(phone, 5003).Report);
            var synced = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5003);
            Assert.StartsWith("Dados sincronizados", synced.StatusApi);
            Assert.False(string.IsNullOrEmpty(synced.DateAttendantApi));
            // The icon is compared by reference with the app's resource.
            Assert.Same(Application.Current.Resources["RoundFinishedOrderIcon"], synced.StatusIcon);

            // Days go by: pending orders stay two days, synced ones four.
            await Store(5001, o => o.ScheduleDate = DateTime.Now.AddDays(-3));
            await Store(5002, o => o.ScheduleDate = DateTime.Now.AddDays(-1));
            await Store(5003, o => o.ScheduleDate = DateTime.Now.AddDays(-5));
            // A history row under another call number is removed along with the orders by the same
            // job run.
            await App.MainDatabase.ConnectionAsync.InsertAsync(new HistoricAttendant { ChamadoWeb = 48123, Attchament_ID = 603, FileBase64 = "" });
            await ShinyHost.Resolve<IJobManager>().Run("SyncTecnicos");
            var left = await App.MainDatabase.ConnectionAsync.Table<ServiceOrder>().ToListAsync();
            Assert.Equal(new[] { 5002 }, left.Select(o => o.ScheduleId).OrderBy(x => x));
            Assert.Empty(await App.MainDatabase.GetLocalHistoricListByOSAsync(48123));
            Assert.Empty(await BackgroundTaskRequest.ListAllBackgroundAsync());
            // The next download brings back the pending order still open, not the attended one,
            // though the office has taken its date off meanwhile.
            using (phone.ServerAnswering(async r =>
            {
                // Each request goes on to the stand-in; its ListOS answer loses 5001's date.
                var request = new HttpRequestMessage(new HttpMethod(r.HttpMethod), phone.Server.Url + r.Url.PathAndQuery);
                // A request body is forwarded with its content type, so posted data reaches the
                // server unchanged.
                if (r.HasEntityBody)
                {
                    request.Content = new StreamContent(r.InputStream);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", r.ContentType);
                }
                // The relay uses the shared client to fetch the server's real answer before
                // returning it.
                var body = await (await Http.SendAsync(request)).Content.ReadAsStringAsync();
                // Only ListOS answers are altered; every other path goes back as received.
                if (!r.Url.AbsolutePath.EndsWith("/ListOS"))
                {
                    return (200, body);
                }
                var orders = JArray.Parse(body);
                // Each entry with ID 5001 gets an empty scheduling date.
                foreach (var o in orders.Where(o => (int)o["ID"] == 5001))
                {
                    o["Scheduling"]["Date"] = "";
                }
                return (200, orders.ToString());
            }))
            {
                // SyncOS is the job that downloads the orders again; disposing the scope ends the
                // relaying.
                await ShinyHost.Resolve<IJobManager>().Run("SyncOS");
            }
            left = await App.MainDatabase.ConnectionAsync.Table<ServiceOrder>().ToListAsync();
            Assert.Equal(new[] { 5001, 5002 }, left.Select(o => o.ScheduleId).OrderBy(x => x));
            // The empty date is stored as the default DateTime instead of failing the download.
            Assert.Equal(default, left.Single(o => o.ScheduleId == 5001).ScheduleDate);
        }

        /// <summary>
        /// One client is shared by every relayed request instead of being made per call.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        static Server.ServiceOrderData Server(Phone phone, int schedulingId)
        {
            // Single throws when the id is missing or repeated in the server's store.
            return phone.Server.Store.ServiceOrders.Single(o => o.ID == schedulingId);
        }

        /// <summary>
        /// Home, then the service orders tile; waits for the first load to settle.
        /// </summary>
        static async Task<ServiceOrdersView> OpenList(Phone phone)
        {
            var home = await phone.WaitFor<HomeView>();
            await phone.Tap(((HomeViewModel)home.BindingContext).NavigateToServiceOrdersCommand);
            var list = await phone.WaitFor<ServiceOrdersView>();
            // The null-conditional treats a list not yet loaded as not ready, since a null count
            // compared with 0 is false.
            await phone.Until(() => list.ViewModel.ServiceOrders?.Count > 0 && !list.ViewModel.Loading);
            // Background jobs started by the first load are given time to finish before the test
            // goes on.
            await phone.WaitForJobs(500);
            return list;
        }

        /// <summary>
        /// A tap on the order's row of the list.
        /// </summary>
        static async Task<T> Open<T>(Phone phone, ServiceOrdersView list, int schedulingId) where T : Page
        {
            var view = list.Descendants().OfType<ListView>().Single();
            await phone.Until(() => list.ViewModel.ServiceOrders.Any(o => o.ScheduleId == schedulingId));
            // The row index equals the order's position in the view model's collection, which the
            // list shows in the same order.
            var index = list.ViewModel.ServiceOrders.ToList().FindIndex(o => o.ScheduleId == schedulingId);
            await phone.Tap(() =>
            {
                // Raising the tap with a null cell goes through the list's own row-tapped
                // handling.
                view.NotifyRowTapped(index, null);
                return Task.CompletedTask;
            });
            return await phone.WaitFor<T>();
        }

        /// <summary>
        /// The back key, until the given page is on top again.
        /// </summary>
        static async Task Back(Phone phone, Page to)
        {
            // Pages are compared by reference, so the target must be a page lower in the stack, or
            // the loop never ends.
            while (phone.Top != to)
            {
                await phone.Tap(() => App.NavigationService.PopAsync());
            }
        }

        /// <summary>
        /// "CLIQUE AQUI AO CHEGAR NO CLIENTE", the KMs in the popup, confirm: the stored order.
        /// </summary>
        static async Task<ServiceOrder> Arrive(Phone phone, PendingServiceOrderView page, string kmStart, string kmEnd)
        {
            // From the order page the action button opens the kilometres form before anything is
            // stored.
            await phone.Tap(page.ViewModel.ServiceOrderActionButtonCommand);
            var form = (RatKmSettingsViewModel)(await phone.WaitFor<FormKMs>()).BindingContext;
            form.RegisterKMStart = kmStart;
            form.RegisterKMEnd = kmEnd;
            await phone.Tap(form.ActionAddCommand);
            await phone.WaitFor<PendingServiceOrderView>();
            // StatusCode 2 marks the arrival as stored on the selected order.
            await phone.Until(() => page.ViewModel.SelectedOrder.StatusCode == 2);
            // The order is read back by its local Id, not its scheduling id.
            return await ServiceOrdersRequest.GetServiceOrderItemAsync(page.ViewModel.SelectedOrder.Id);
        }

        /// <summary>
        /// The part order of the scheduling, from the part orders page, stored as picked up.
        /// </summary>
        static async Task PickUpParts(Phone phone, int schedulingId)
        {
            var home = await phone.WaitFor<HomeView>();
            await phone.Tap(((HomeViewModel)home.BindingContext).NavigateToPartsOrdersCommand);
            await phone.WaitFor<PartOrdersView>();
            // The part orders of the scheduling must be downloaded before they can be marked.
            await phone.Until(async () => (await PartOrdersRequest.ListPartOrderBySchedulingIDAsync(schedulingId)).Count > 0);
            await phone.WaitForJobs(500);
            foreach (var part in await PartOrdersRequest.ListPartOrderBySchedulingIDAsync(schedulingId))
            {
                // Status 2 stores the part order as picked up, which acceptance checks for.
                part.Status = 2;
                await App.MainDatabase.ConnectionAsync.UpdateAsync(part);
            }
            await Back(phone, home);
        }

        static async Task Store(int schedulingId, Action<ServiceOrder> change)
        {
            // The order must exist locally; the change is applied to the read row and the whole
            // row is written back.
            var order = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(schedulingId);
            change(order);
            await ServiceOrdersRequest.UpdateServiceOrderAsync(order);
        }

        /// <summary>
        /// The address of an app the phone opened (a browser, maps, the PDF viewer), counted from the last.
        /// </summary>
        static string Opened(int fromLast)
        {
            var started = Android.Content.Context.StartedActivities;
            // fromLast counts back from the end, -1 being the last activity; with one started
            // activity, -2 gives index -1, so the empty string is returned. An activity without
            // data gives null.
            return started.Count + fromLast < 0 ? "" : started[started.Count + fromLast].Data?.ToString();
        }
    }
}
