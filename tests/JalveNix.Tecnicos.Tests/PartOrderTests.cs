/*
 * Drives the pick-up (part order) screens, their sync service and the parts catalogue screens on a
 * signed-in phone against the test server, checking view models, local database rows and what the
 * server's store received. Most tests open a pick-up through OpenPartOrder, which may run SyncOS
 * first, opens the list from Home and taps the row of a DANFE number; AcceptWithAPhoto and Row
 * then accept it, attach a photo and read back the stored draft. Screen walks a page's logical
 * tree to find lists, buttons and gesture recognizers and taps them through Phone. DeviceLog takes
 * over Console.Out inside a using block so that notification lines can be asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Renderers;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Services.API;
using JalveNix.Tecnicos.Services.Job;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Views.Navigation;
using JalveNix.Tecnicos.Views.Popups;
using JalveNix.Tecnicos.Views.Templates;
using Shiny;
using Shiny.Jobs;
using Xamarin.Forms;
using Xunit;

namespace JalveNix.Tecnicos.Tests
{
    // Issue 10: part orders (DANFE pick-ups), the parts query and the consumable parts of an equipment.
    public class PartOrderTests
    {
        /// <summary>
        /// Photo root on the device: taken photos go to its AppTecnicos subfolder, and the gallery
        /// picker reads the Gallery subfolder the tests create.
        /// </summary>
        static string Pictures => Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Pictures");

        [Fact]
        public async Task PartOrderListComesFromTheServerAndIsSearchedAndRefreshed()
        {
            var phone = await Phone.SignedIn();
            // Open taps Home's command and waits until a new PartOrdersView is on top.
            var list = await Screen.Open<PartOrdersView>(phone, ((HomeViewModel)(await phone.WaitFor<HomeView>()).BindingContext).NavigateToPartsOrdersCommand);
            var vm = list.ViewModel;
            // The list fills asynchronously; PartOrders stays null until the first load ends.
            await phone.Until(() => vm.PartOrders?.Count == 2);

            // Carlos's two pick-ups, stored on the phone; 8101 belongs to another technician.
            Assert.Equal(new[] { "OS OS-000481 - DANFE 000123456", "OS OS-000482 - DANFE 000123470" }, vm.PartOrders.Select(p => p.FormatedPartOrderNumber).OrderBy(x => x));
            // Local rows keep the server's pick-up IDs in IDPart.
            Assert.Equal(new[] { 8001, 8002 }, (await App.MainDatabase.ConnectionAsync.Table<PartOrder>().ToListAsync()).Select(p => p.IDPart).OrderBy(x => x));

            // The change is made inside Tap so it runs as a UI action; the search matches the PV
            // code, which only the second pick-up has.
            await phone.Tap(() => { vm.SearchText = "PV-3315"; return Task.CompletedTask; });
            await phone.Until(() => vm.PartOrders.Count == 1);
            Assert.Equal("000123470", vm.PartOrders.Single().DanfeNumber);
            // Clearing the search brings both pick-ups back.
            await phone.Tap(() => { vm.SearchText = ""; return Task.CompletedTask; });
            await phone.Until(() => vm.PartOrders.Count == 2);

            // The office moves the first pick-up to another distribution centre; pulling the list
            // brings the new address.
            phone.Server.Store.PartOrders.Single(p => p.ID == 8001).Address = "CD Alfa Norte - Av. Marginal, 40 - Guarulhos/SP";
            // The refresh downloads again, so the address edited on the server replaces the stored
            // one.
            await phone.Tap(vm.RefreshCommand);
            await phone.Until(() => !vm.Loading);
            Assert.Contains("Retirar em CD Alfa Norte - Av. Marginal, 40 - Guarulhos/SP", vm.PartOrders.Select(p => p.FormatedAddress));
            Assert.Equal(2, vm.PartOrders.Count);
            // The parts query joins DANFE and PV with a pipe, which arrives URL-encoded as %7C.
            Assert.Contains(phone.Server.Store.Requests, r => r.Path.EndsWith("/Listparts") && r.Query.Contains("danfePV=000123456%7CPV-3301"));
            // The pick-ups' parts are stored once, however often the list is pulled.
            Assert.Equal(new[] { 7101, 7102, 7103 }, (await App.MainDatabase.ConnectionAsync.Table<RatPointOSPart>().ToListAsync()).Where(p => p.TypeDataId == 1).Select(p => p.PointPartOSId).OrderBy(x => x));

            // The side menu's "Ordens de serviço" and "Guias" icons.
            var icons = Screen.All(Screen.All(list).OfType<SideMenuTemplate>().Single()).OfType<View>().SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().ToList();
            // The icons are in the menu's tree order: the first opens the service orders and the
            // third the guides.
            await phone.Tap(icons[0].Command);
            await phone.WaitFor<ServiceOrdersView>();
            // Going back first lets the next icon be tapped from the pick-up list.
            await phone.Tap(() => App.NavigationService.PopAsync());
            await phone.WaitFor<PartOrdersView>();
            await phone.Tap(icons[2].Command);
            await phone.WaitFor<GuidesView>();
        }

        [Fact]
        public async Task TheFirstLoadAndTheRefreshItsSpinnerStartsStoreEachDanfeOnce()
        {
            var phone = await Phone.SignedIn();
            // The service is called directly, without the screen, so the two loads can be made to
            // overlap.
            var service = new PartOrdersService();
            // LoadPartOrder and the RefreshCommand that its spinner starts both call
            // ManagerServiceInfoApi("", "") on a phone with no part order; both answers come back
            // while the screen thread is busy.
            Task both = null;
            // Both loads start on the main thread; the sleep then holds that thread while their
            // answers arrive, and the queued second sleep keeps it busy when their continuations
            // want to resume, so the two stores interleave.
            phone.Device.RunOnMainSync(() =>
            {
                both = Task.WhenAll(service.ManagerServiceInfoApi("", ""), service.ManagerServiceInfoApi("", ""));
                Thread.Sleep(500);
                Device.BeginInvokeOnMainThread(() => Thread.Sleep(1000));
            });
            await both;
            // Exactly the two IDs, with no duplicate row, however the two stores interleaved.
            Assert.Equal(new[] { 8001, 8002 }, (await App.MainDatabase.ConnectionAsync.Table<PartOrder>().ToListAsync()).Select(p => p.IDPart).OrderBy(x => x));
        }

        [Fact]
        public async Task PhotosAreTakenPickedViewedAndRemovedAndTheDraftIsKept()
        {
            var phone = await Phone.SignedIn();
            var (list, detail) = await OpenPartOrder(phone, "000123456");
            var vm = list.ViewModel;

            Assert.Equal("OS OS-000481 - DANFE 000123456", vm.PageTitle);
            // A height of 50 means the accept bar is shown; after accepting it drops to 0.
            Assert.Equal(50, vm.AcceptPartOrderBarRowHeight);
            await phone.Tap(vm.AcceptPartOrderCommand);
            // Accepting shows the visit-registration rows, and the action button turns into the
            // pick-up confirmation.
            await phone.Until(() => vm.ShowRegisterVisitRowHeight);
            Assert.Equal(0, vm.AcceptPartOrderBarRowHeight);
            Assert.Equal("CONFIRMAR A RETIRADA DE PEÇA", vm.PartOrderActionButtonText);

            // No photo yet: the pick-up cannot be confirmed.
            phone.WillAnswer("OK");
            await phone.Tap(vm.PartOrderActionButtonCommand);
            Assert.Equal("Ops!|É necessário anexar uma foto!", phone.Alerts.Last());
            // StatusCode stays 1, because the pick-up was not confirmed.
            Assert.Equal(1, (await Row(vm)).StatusCode);

            phone.WillAnswer("OK");
            await phone.Tap(vm.TakeNewPictureCommand);
            await phone.Until(() => vm.AttachedFiles.Count == 1);
            // The photo's file name starts with the order number and an underscore, inside the
            // app's own photo folder.
            Assert.StartsWith(Path.Combine(Pictures, "AppTecnicos", "OS-000481_"), vm.AttachedFiles[0].FilePath);

            var gallery = Path.Combine(Pictures, "Gallery");
            Directory.CreateDirectory(gallery);
            // Two small image files for the gallery picker to find.
            File.WriteAllBytes(Path.Combine(gallery, "balcao.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            File.WriteAllBytes(Path.Combine(gallery, "nota.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            phone.WillAnswer("OK");
            await phone.Tap(vm.AttachPictureFromGalleryCommand);
            // One taken photo plus the two gallery files makes 3.
            Assert.Equal(3, vm.AttachedFiles.Count);
            Assert.Equal("Pronto!|Foto anexada com sucesso!", phone.Alerts.Last());

            // A thumbnail opens full screen, where a pinch zooms it.
            var photos = (FlexLayout)detail.FindByName("PhotosLayout");
            Assert.Equal(3, photos.Children.Count);
            // The second thumbnail's tap recognizer, with the command parameter that names its
            // photo.
            var thumbnail = Screen.All(photos.Children[1]).OfType<View>().SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().Single();
            await phone.Tap(thumbnail.Command, thumbnail.CommandParameter);
            var image = await phone.WaitFor<DetailsImageView>();
            var zoom = Screen.All(image).OfType<PinchToZoomContainer>().Single();
            // The full-screen view shows the same image source object as the attached file.
            Assert.Same(vm.AttachedFiles[1].Source, ((Image)zoom.Content).Source);
            await phone.Tap(() =>
            {
                // The page is given a size before the pinch, which is sent as start, a scale of
                // 1.5 around the centre, and end.
                image.Layout(new Rectangle(0, 0, 360, 640));
                var pinch = (IPinchGestureController)zoom.GestureRecognizers.OfType<PinchGestureRecognizer>().Single();
                pinch.SendPinchStarted(zoom, new Point(0.5, 0.5));
                pinch.SendPinch(zoom, 1.5, new Point(0.5, 0.5));
                pinch.SendPinchEnded(zoom);
                return Task.CompletedTask;
            });
            // The image's scale is compared to 1.5 at three decimal places.
            Assert.Equal(1.5, zoom.Content.Scale, 3);
            await phone.Tap(() => phone.App.MainPage.Navigation.PopAsync());
            await phone.WaitFor<DetailsPartOrdersView>();

            // "Excluir" under the last picture, confirmed.
            var remove = Screen.All(photos.Children[2]).OfType<Button>().Single();
            phone.WillAnswer("Sim");
            await phone.Tap(remove.Command, remove.CommandParameter);
            // Three photos less the removed one leaves 2.
            Assert.Equal(2, vm.AttachedFiles.Count);
            Assert.DoesNotContain(vm.AttachedFiles, f => f.FilePath.EndsWith("nota.jpg"));

            await phone.Tap(() => { vm.RegisterObservation = "Retirado no balcão 3"; return Task.CompletedTask; });
            // The observation is saved to the row asynchronously, so the stored value is polled.
            await phone.Until(async () => (await Row(vm)).RegisterObservation == "Retirado no balcão 3");
            // WaitForJobs lets the remaining fire-and-forget saves finish before the draft is
            // read.
            await phone.WaitForJobs(500);
            var draft = await Row(vm);
            // The draft stores the attached paths joined with '|', in the list's order.
            Assert.Equal(string.Join("|", vm.AttachedFiles.Select(f => f.FilePath)), draft.MediaFilePath);

            // Back to the list and in again: the draft is there.
            await phone.Tap(vm.NavigateBackCommand);
            await phone.WaitFor<PartOrdersView>();
            // The row index is looked up by DANFE, because the list's order is not fixed here.
            await Screen.TapRow(phone, list, list.ViewModel.PartOrders.ToList().FindIndex(p => p.DanfeNumber == "000123456"));
            await phone.WaitFor<DetailsPartOrdersView>();
            // The same view model is filled again from the stored draft when the pick-up is
            // reopened.
            Assert.Equal("Retirado no balcão 3", vm.RegisterObservation);
            Assert.Equal(draft.MediaFilePath, string.Join("|", vm.AttachedFiles.Select(f => f.FilePath)));
        }

        [Fact]
        public async Task ConfirmedPickUpIsSentByTheSyncJob()
        {
            // Captures everything written to the console for the whole test, including the
            // notification lines checked at the end.
            using var log = new DeviceLog();
            var phone = await Phone.SignedIn();
            var (list, detail) = await OpenPartOrder(phone, "000123456");
            var vm = list.ViewModel;
            await AcceptWithAPhoto(phone, vm);
            await phone.Tap(() => { vm.RegisterObservation = "Duas escovas e um rodo"; return Task.CompletedTask; });
            // The technician looks the page over: the draft's fire-and-forget saves land.
            await phone.WaitForJobs(500);

            phone.WillAnswer("Sim");
            await phone.Tap(vm.PartOrderActionButtonCommand);
            // Confirming asks before the pick-up is saved.
            Assert.Equal("Confirmação|Deseja gravar as informações?", phone.Alerts.Last());
            // The button comes back once the pick-up is stored and the "SyncTecnicos" job has run.
            await phone.Until(() => vm.ButtonLock);
            // StatusApi is null until the server has answered, hence the null-safe comparison.
            await phone.Until(async () => (await Row(vm)).StatusApi?.StartsWith("Dados sincronizados") == true);

            var row = await Row(vm);
            // After confirming, the row holds Status 2 and StatusCode 3 and shows the
            // finished-order icon.
            Assert.Equal((2, 3), (row.Status, row.StatusCode));
            Assert.False(string.IsNullOrEmpty(row.DateAttendantApi));
            Assert.Equal(Application.Current.Resources["RoundFinishedOrderIcon"], row.StatusIcon);
            // A "PartOrder" background task pointing at this row's local Id is in the queue.
            Assert.Contains(await App.MainDatabase.ConnectionAsync.Table<BackgroundTask>().ToListAsync(), t => t.Title == "PartOrder" && t.ActionId == row.Id);

            // What the server got: the report, its photo and the closing e-mail.
            var sent = phone.Server.Store.PartOrders.Single(p => p.ID == 8001);
            // The report reaches the server as JSON whose Msg property is the observation.
            Assert.Equal("Duas escovas e um rodo", sent.Report.Value.GetProperty("Msg").GetString());
            Assert.Equal(1, sent.AttachmentCount);
            Assert.Equal(vm.AttachedFiles[0].FilePath, sent.Attachments.Single().FileName);
            Assert.Equal(Phone.Email, sent.EmailSentTo);
            // The status check sends this pick-up's DANFE and PV joined by an encoded pipe.
            Assert.Contains(phone.Server.Store.Requests, r => r.Path.EndsWith("/ListPartStatus") && r.Query == "?listIds=000123456%7CPV-3301");

            // The page shows the saved pick-up; its sync button finds it already on the server.
            Assert.True(vm.ShowRegisterVisitSavedInfoRowHeight);
            Assert.Equal("SINCRONIZAR AS INFORMAÇÕES", vm.PartOrderActionButtonText);
            // A second tap on the same button goes down the sync path and finds the pick-up
            // already on the server.
            await phone.Tap(vm.PartOrderActionButtonCommand);
            await phone.Until(() => vm.TextLoadingSync.StartsWith("Dados sincronizados"));
            // Once synced, the action button row is hidden.
            Assert.Equal(0, vm.PartOrderActionButtonRowHeight);

            // The "not synced" reminder set on confirming goes away with the next sync run.
            Assert.Contains("[Notification 8001] scheduled", log.Text);
            await ShinyHost.Resolve<IJobManager>().Run("SyncTecnicos");
            Assert.Contains("[Notification 8001] cancelled", log.Text);
        }

        [Fact]
        public async Task PickUpAcceptedRightAfterSignInIsSentWithNoServiceOrderStored()
        {
            var phone = await Phone.SignedIn();
            // Only the data stored by the login is on the phone; SyncOS is not run first.
            var (list, detail) = await OpenPartOrder(phone, "000123456", syncOrders: false);
            var vm = list.ViewModel;
            await AcceptWithAPhoto(phone, vm);
            await phone.WaitForJobs(500);

            phone.WillAnswer("Sim");
            await phone.Tap(vm.PartOrderActionButtonCommand);
            // The attachment count on the server is polled, because the send runs in the
            // background.
            await phone.Until(() => phone.Server.Store.PartOrders.Single(p => p.ID == 8001).AttachmentCount == 1);
            // The send leaves the phone with the same two pick-up rows and adds none.
            Assert.Equal(2, await App.MainDatabase.ConnectionAsync.Table<PartOrder>().CountAsync());
        }

        [Fact]
        public async Task EachPickUpKeepsItsOwnPhotosAndOneWhosePhotoIsGoneIsNotSent()
        {
            var phone = await Phone.SignedIn();
            var (list, _) = await OpenPartOrder(phone, "000123470");
            var vm = list.ViewModel;
            // Goes back to the list and opens the pick-up with the given DANFE.
            async Task Open(string danfe)
            {
                await phone.Tap(vm.NavigateBackCommand);
                await phone.WaitFor<PartOrdersView>();
                await Screen.TapRow(phone, list, list.ViewModel.PartOrders.ToList().FindIndex(p => p.DanfeNumber == danfe));
                await phone.WaitFor<DetailsPartOrdersView>();
            }
            // This pick-up is accepted first, before any photo exists anywhere.
            await phone.Tap(vm.AcceptPartOrderCommand);
            await phone.Until(() => vm.ShowRegisterVisitRowHeight);

            // A photo on the other pick-up, then the first photo of this one: only its own shows.
            await Open("000123456");
            // Then the other pick-up is accepted and given its own photo.
            await AcceptWithAPhoto(phone, vm);
            await Open("000123470");
            phone.WillAnswer("OK");
            await phone.Tap(vm.TakeNewPictureCommand);
            await phone.Until(() => vm.AttachedFiles.Count > 0);
            // Only one photo shows here, and its name carries this pick-up's order number.
            Assert.StartsWith(Path.Combine(Pictures, "AppTecnicos", "OS-000482_"), vm.AttachedFiles.Single().FilePath);
            await phone.WaitForJobs(500);

            // The photo is deleted from the phone before the pick-up is sent: the send is an error
            // and its button comes back.
            File.Delete(vm.AttachedFiles.Single().FilePath);
            phone.WillAnswer("Sim");
            // The first send fails because the photo file is gone; ButtonLock comes back when it
            // ends.
            await phone.Tap(vm.PartOrderActionButtonCommand);
            await phone.Until(() => vm.ButtonLock);
            // A second try ends the same way.
            await phone.Tap(vm.PartOrderActionButtonCommand);
            await phone.Until(() => vm.ButtonLock);
            // The default error text is shown, and a row height of 50 means the button is visible
            // again.
            Assert.Equal((Endpoints.ERROR_MESSAGE_DEFAULT, 50), (vm.TextLoadingSync, vm.PartOrderActionButtonRowHeight));
        }

        [Fact]
        public async Task APickUpWhoseAttachmentsDoNotReachTheServerIsNotSent()
        {
            var phone = await Phone.SignedIn();
            // A photo file named the way the app names its captures.
            var photo = Path.Combine(Pictures, "AppTecnicos", "OS-000481_01_01_2025_10_00_00.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(photo));
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });

            // A server that takes the pick-up, answers the attachment check with no body at first,
            // and refuses the upload.
            var answers = new Dictionary<string, string>
            {
                ["CheckPartDanfeSend"] = "{\"Finish\":false}",
                ["SavePartDanfe"] = "{\"Error\":false}",
                ["CheckAttachmentsDanfe"] = "",
                ["SaveAttachmentPartDanfe"] = "{\"Error\":true,\"Message\":\"Arquivo não recebido.\"}",
                ["SendEmailPartDanfe"] = "{\"Error\":false,\"Message\":\"Dados sincronizados\"}",
            };
            var asked = new List<string>();
            // Inside this block the server answers through the handler: each request's last path
            // segment is recorded, known endpoints get their set body and any other gets "{}".
            using (phone.ServerAnswering(async r =>
            {
                var name = r.Url.AbsolutePath.Split('/').Last();
                // Requests may arrive concurrently, so the list is locked while adding.
                lock (asked) asked.Add(name);
                return (200, answers.TryGetValue(name, out var answer) ? answer : "{}");
            }))
            {
                // The pick-up exists only in memory; UpdateAttendant is called directly with it.
                var order = new PartOrder { DanfeNumber = "000123456", PV = "PV-3301", MediaFilePath = photo };
                // An empty answer to the attachment check makes the send an error.
                Assert.True((await new PartOrdersService().UpdateAttendant(order)).Error);
                // Now the check lists the photo, but the upload is still refused, so the send is
                // an error again.
                answers["CheckAttachmentsDanfe"] = Newtonsoft.Json.JsonConvert.SerializeObject(new[] { photo });
                Assert.True((await new PartOrdersService().UpdateAttendant(order)).Error);
                // Neither try got as far as the closing e-mail.
                Assert.DoesNotContain("SendEmailPartDanfe", asked);
            }
        }

        [Fact]
        public async Task RefusalNeedsAJustificationAndIsSentAsARefusedScheduling()
        {
            var phone = await Phone.SignedIn();
            var (list, detail) = await OpenPartOrder(phone, "000123470");
            var vm = list.ViewModel;

            // Refusing shows the justification bar, with a height of 50.
            await phone.Tap(vm.NoAcceptPartOrderCommand);
            Assert.Equal(50, vm.JustificationPartOrderBarRowHeight);

            // A justification of only " ok " is set, and the assertions below show it is refused.
            await phone.Tap(() => { vm.Justification = " ok "; return Task.CompletedTask; });
            // "Sim" answers the confirmation and "OK" closes the error alert that follows.
            phone.WillAnswer("Sim", "OK");
            await phone.Tap(async () => await vm.NoAcceptPartOrderSend());
            Assert.Equal("Ops!|Preencha o campo justificativa!", phone.Alerts.Last());
            // The pick-up's Status stays 1 after the refused justification.
            Assert.Equal(1, (await Row(vm)).Status);

            await phone.Tap(() => { vm.Justification = "Cliente cancelou a visita"; return Task.CompletedTask; });
            phone.WillAnswer("Sim");
            await phone.Tap(async () => await vm.NoAcceptPartOrderSend());
            Assert.Equal("Agendamento|Deseja recusar a retirada de peça?", phone.Alerts.Last());

            var refused = phone.Server.Store.ServiceOrders.Single(o => o.ID == 5002);
            // The server's order gets status 0 with the justification text.
            Assert.Equal((0, "Cliente cancelou a visita"), (refused.Status, refused.Justification));
            // The server's pick-up also gets status 0.
            Assert.Equal(0, phone.Server.Store.PartOrders.Single(p => p.ID == 8002).Status);
            // Sent once, as a refused scheduling; the pick-up path is not taken.
            Assert.DoesNotContain(phone.Server.Store.Requests, r => r.Path.EndsWith("/CheckPartDanfeSend") || r.Path.EndsWith("/SavePartDanfe"));
            Assert.DoesNotContain(phone.Server.Store.ApiMessages, m => m.GetProperty("Msg").GetString().Contains("[erro"));

            // The refused pick-up and its order leave the phone; the list opens again without it.
            await phone.Until(async () => (await App.MainDatabase.ConnectionAsync.Table<PartOrder>().ToListAsync()).All(p => p.IDPart != 8002));
            Assert.DoesNotContain(await App.MainDatabase.ConnectionAsync.Table<ServiceOrder>().ToListAsync(), o => o.ScheduleId == 5002);
            // A new list page is opened, not the old one shown again.
            var reopened = await phone.WaitFor<PartOrdersView>();
            Assert.NotSame(list, reopened);
            await phone.Until(() => reopened.ViewModel.PartOrders != null);
            // The reopened list holds only the pick-up that was not refused.
            Assert.Equal(new[] { "000123456" }, reopened.ViewModel.PartOrders.Select(p => p.DanfeNumber));
        }

        [Fact]
        public async Task PartsQueryShowsTheCatalogueAfterItsRefresh()
        {
            var phone = await Phone.SignedIn();
            var page = await Screen.Open<ListParts>(phone, ((HomeViewModel)(await phone.WaitFor<HomeView>()).BindingContext).NavigateToListPartsCommand);
            var vm = (ListPartsViewModel)page.BindingContext;
            Assert.Empty(vm.ListDataParts);
            // Before any refresh the catalogue is empty and both versions show their placeholder
            // texts.
            Assert.Equal(("Sem versão de peças", "Sem versão de setup"), (vm.VersionParts, vm.VersionSetup));

            // UpdateRatCommand downloads the catalogue and its version numbers.
            await phone.Tap(vm.UpdateRatCommand);
            await phone.Until(() => !vm.Loading && vm.ListDataParts.Count > 0);
            Assert.Equal(("Versão das peças: 12", "Versão do setup: 7"), (vm.VersionParts, vm.VersionSetup));
            // The archived hose is left out.
            Assert.Equal(new[] { "PC-0101", "PC-0102", "PC-0103", "PC-0104", "PC-0105" }, vm.ListDataParts.Select(p => p.CodeTotvs).OrderBy(x => x));

            // The keyword is matched against the parts' text, which leaves one battery part.
            await phone.Tap(() => { vm.SearchKeyword = "bateria"; return Task.CompletedTask; });
            await phone.Until(() => vm.ListDataParts.Count == 1);
            Assert.Equal("PC-0102", vm.ListDataParts.Single().CodeTotvs);
        }

        [Fact]
        public async Task ConsumablePartsOfTheEquipmentOpenFromTheOrderAndFromTheRat()
        {
            var phone = await Phone.SignedIn();
            // The login's "SyncGuides" job stores the consumable parts lists.
            await phone.Until(async () => await App.MainDatabase.ConnectionAsync.Table<EquipmentParts>().CountAsync() > 0);
            var order = await Screen.OpenServiceOrder(phone, 5003);

            // From the order's detail: the parts of its Aspirador A500, a header per type.
            await phone.Tap(((ServiceOrdersViewModel)order.BindingContext).GuideCommand);
            var parts = await phone.WaitFor<EquipmentPartsView>();
            Assert.Equal("OS-000483 - Aspirador A500", parts.ViewModel.PageTitle);
            Assert.Equal(new[] { "[Filtros de pó/s]", "PC-0104", "[Peças de reparo]", "PC-0105" }, Rows(parts.ViewModel));
            await phone.Tap(() => { parts.ViewModel.SearchText = "motor"; return Task.CompletedTask; });
            // The search keeps only the matching part together with its group header.
            await phone.Until(() => Rows(parts.ViewModel).SequenceEqual(new[] { "[Peças de reparo]", "PC-0105" }));
            await phone.Tap(parts.ViewModel.NavigateBackCommand);
            await phone.WaitFor<PendingServiceOrderView>();

            // From the RAT's parts list of an order: "more info" on a part, then the consumable parts.
            // (the parts list needs the RAT catalogue, which the five-minute alarm's SyncRat job keeps)
            await ShinyHost.Resolve<IJobManager>().Run(nameof(SyncRat));
            var serviceOrder = ((ServiceOrdersViewModel)(await Screen.OpenServiceOrder(phone, 5001)).BindingContext).SelectedOrder;
            // The RAT parts list is opened directly with the order, "1" and the order's equipment
            // model.
            await phone.Tap(() => NavigationHelperOpen(new RatListParts(serviceOrder, "1", serviceOrder.EquipmentModelId)));
            var rat = await phone.WaitFor<RatListParts>();
            // "More info" on a part, then the popup's command opens the consumable parts of that
            // order's equipment.
            await phone.Tap(rat.ViewModel.NavigateMoreInfoPartCommand);
            var more = await phone.WaitFor<MoreInfoParts>();
            await phone.Tap(((PopupRatViewModel)more.BindingContext).NavigateToConsumePartsCommand);
            parts = await phone.WaitFor<EquipmentPartsView>();
            Assert.Equal("OS-000481 - Lavadora Brava 500", parts.ViewModel.PageTitle);
            Assert.Equal(new[] { "[Baterias]", "PC-0102", "[Escovas]", "PC-0101", "[Lâminas]", "PC-0103", "[Peças de reparo]", "PC-0105" }, Rows(parts.ViewModel));
        }

        /// <summary>
        /// Flattens the grouped list into headers shown as "[type]" and parts shown by code, in
        /// display order, so comparing arrays checks both grouping and order.
        /// </summary>
        static string[] Rows(EquipmentPartsViewModel vm) => vm.ListEquipmentParts.Select(r => r.IsHeader ? "[" + r.Tipo + "]" : r.Codigo).ToArray();

        /// <summary>
        /// NavigateAsync is not awaited; Tap gets a finished task, and the test waits for the page
        /// with WaitFor.
        /// </summary>
        static Task NavigationHelperOpen(Page page)
        {
            Helpers.NavigationHelper.NavigateAsync(page);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The open pick-up is accepted and its first photo taken.
        /// </summary>
        static async Task AcceptWithAPhoto(Phone phone, PartOrdersViewModel vm)
        {
            await phone.Tap(vm.AcceptPartOrderCommand);
            await phone.Until(() => vm.ShowRegisterVisitRowHeight);
            phone.WillAnswer("OK");
            await phone.Tap(vm.TakeNewPictureCommand);
            // The first photo has been attached once the list holds one file.
            await phone.Until(() => vm.AttachedFiles.Count == 1);
        }

        /// <summary>
        /// Reads the stored row by the selected pick-up's local Id, so the test sees what the view
        /// model has saved.
        /// </summary>
        static async Task<PartOrder> Row(PartOrdersViewModel vm) => await App.MainDatabase.ConnectionAsync.FindAsync<PartOrder>(vm.SelectedOrder.Id);

        /// <summary>
        /// The orders and their pick-ups as the five-minute alarm's SyncOS job stores them (unless
        /// it has not run yet), then the part orders list from Home and a tap on the pick-up of that DANFE.
        /// </summary>
        static async Task<(PartOrdersView, DetailsPartOrdersView)> OpenPartOrder(Phone phone, string danfe, bool syncOrders = true)
        {
            var home = await phone.WaitFor<HomeView>();
            if (syncOrders)
            {
                // SyncOS stores the orders and their pick-ups before the list is opened.
                await ShinyHost.Resolve<IJobManager>().Run(nameof(SyncOS));
            }
            var list = await Screen.Open<PartOrdersView>(phone, ((HomeViewModel)home.BindingContext).NavigateToPartsOrdersCommand);
            // Both pick-ups are loaded before the tap, so the index lookup finds the row.
            await phone.Until(() => list.ViewModel.PartOrders?.Count == 2);
            await Screen.TapRow(phone, list, list.ViewModel.PartOrders.ToList().FindIndex(p => p.DanfeNumber == danfe));
            return (list, await phone.WaitFor<DetailsPartOrdersView>());
        }
    }

    /// <summary>
    /// Taps on what a page shows: list rows, and pages opened by a command.
    /// </summary>
    static class Screen
    {
        /// <summary>
        /// Depth-first and pre-order: the element itself first, then each logical child's subtree
        /// in turn.
        /// </summary>
        public static IEnumerable<Element> All(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                foreach (var descendant in All(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// A tap on the row at index of the page's list (its ItemTapped handler runs).
        /// </summary>
        public static Task TapRow(Phone phone, Page page, int index)
        {
            // Single: the page must contain exactly one ListView.
            var list = All(page).OfType<ListView>().Single();
            return phone.Tap(() =>
            {
                // Group 0 with the row index fires the list's ItemTapped just as a real tap would.
                list.NotifyRowTapped(0, index);
                return Task.CompletedTask;
            });
        }

        public static async Task<T> Open<T>(Phone phone, System.Windows.Input.ICommand command) where T : Page
        {
            // The page on top before the tap, so a page of the same type already open is not
            // mistaken for the new one.
            var before = phone.Top;
            await phone.Tap(command);
            await phone.Until(() => phone.Top is T && phone.Top != before);
            return (T)phone.Top;
        }

        /// <summary>
        /// The service orders from Home, once loaded, and a tap on the order of that schedule.
        /// </summary>
        public static async Task<Page> OpenServiceOrder(Phone phone, int scheduleId)
        {
            // The first HomeView in the stack, whatever page is currently on top.
            var home = phone.App.MainPage.Navigation.NavigationStack.OfType<HomeView>().First();
            var orders = await Open<ServiceOrdersView>(phone, ((HomeViewModel)home.BindingContext).NavigateToServiceOrdersCommand);
            // Waits until the order is loaded and loading has ended, so the row index found below
            // is the one on screen.
            await phone.Until(() => orders.ViewModel.ServiceOrders?.Any(o => o.ScheduleId == scheduleId) == true && !orders.ViewModel.Loading);
            await TapRow(phone, orders, orders.ViewModel.ServiceOrders.ToList().FindIndex(o => o.ScheduleId == scheduleId));
            // The detail page is the new top page whose binding context is a
            // ServiceOrdersViewModel.
            await phone.Until(() => phone.Top.BindingContext is ServiceOrdersViewModel && phone.Top != orders);
            return phone.Top;
        }
    }

    /// <summary>
    /// What the device writes to its log (local notifications among it) while a test runs.
    /// </summary>
    sealed class DeviceLog : TextWriter
    {
        /// <summary>
        /// The console writer in place at construction; Dispose puts it back.
        /// </summary>
        readonly TextWriter original = Console.Out;
        readonly StringBuilder text = new StringBuilder();

        public DeviceLog()
        {
            // From construction on, everything written to the console comes through this writer.
            Console.SetOut(this);
        }

        public override Encoding Encoding => Encoding.UTF8;

        public string Text
        {
            get
            {
                lock (text)
                {
                    return text.ToString();
                }
            }
        }

        /// <summary>
        /// Only Write(char) is overridden; the TextWriter base class turns strings and lines into
        /// single characters, so every character is recorded here and also passed on to the old
        /// writer.
        /// </summary>
        public override void Write(char value)
        {
            // Background jobs may write while the test reads Text, so both take the same lock.
            lock (text)
            {
                text.Append(value);
            }
            original.Write(value);
        }

        protected override void Dispose(bool disposing)
        {
            // Restores the console writer even if the test fails inside its using block.
            Console.SetOut(original);
            base.Dispose(disposing);
        }
    }
}
