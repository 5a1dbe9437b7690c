/*
 * Exercises the visit report flow end to end on a simulated phone talking to an in-process test
 * server. Each test signs in a fresh phone and moves through the app's real pages. It sets view
 * model properties, taps commands and rows, and pre-answers confirmations with WillAnswer. It then
 * checks three things: the alerts, recorded as "title|message"; the local database through the
 * app's own repositories; and what the server's store received. The helpers at the end share one
 * order of steps. Started puts an order mid-visit and opens its parts page. Open walks from home
 * to an order. ListOf, Click, Check and TapRow drive list rows as rendered. Find searches the
 * logical tree that all of them use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content.PM;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Services.Job;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Views.Navigation;
using JalveNix.Tecnicos.Views.Popups;
using Shiny;
using Shiny.Jobs;
using SignaturePad.Forms;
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
            // Due runs before Open, so the order list the phone downloads already has this order
            // scheduled for now.
            var phone = await Phone.SignedIn();
            Due(phone, 5003);
            var pending = await Open<PendingServiceOrderView>(phone, 5003);
            // The action button of a freshly accepted order opens the kilometre form; the parts
            // page only comes after the arrival is saved.
            await phone.Tap(pending.ViewModel.ServiceOrderActionButtonCommand);
            var km = (RatKmSettingsViewModel)(await phone.WaitFor<FormKMs>()).BindingContext;
            // Start 1200 and end 1235 reappear later as KMInicial and KMFinal in the sent report
            // and as the stored last KM.
            km.RegisterKMStart = "1200";
            km.RegisterKMEnd = "1235";
            await phone.Tap(km.ActionAddCommand);
            await phone.WaitFor<PendingServiceOrderView>();
            // Saving the kilometres moves the order to status code 2, and only then does the same
            // button lead on to the parts step, so the test waits for it before tapping again.
            await phone.Until(() => pending.ViewModel.SelectedOrder.StatusCode == 2);
            await phone.Tap(pending.ViewModel.ServiceOrderActionButtonCommand);

            var parts = await phone.WaitFor<PartsView>();
            await phone.Tap(parts.ViewModel.NavigateNextCommand);

            var attendant = await phone.WaitFor<RatAttendant>();
            var form = attendant.ViewModel;
            Fill(form);
            // The attendant form refuses to advance without a photo, so one is attached and its
            // arrival in AttachedFiles is awaited before moving on.
            await phone.Tap(form.TakeNewPictureCommand);
            await phone.Until(() => form.AttachedFiles.Count == 1);
            await phone.Tap(form.NavigateNextCommand);

            var conference = await phone.WaitFor<RatConference>();
            await phone.Tap(conference.ViewModel.NavigateNextCommand);

            // The signature turns the screen; "Refazer" wipes the pad; "Não" stays on it.
            var signature = await phone.WaitFor<RatSignature>();
            Assert.Equal(ScreenOrientation.Landscape, phone.Activity.RequestedOrientation);
            var pad = Find<SignaturePadView>(signature).Single();
            // Assigning Strokes directly stands in for drawing; a single two-point stroke is
            // enough for the pad to stop being blank.
            pad.Strokes = new[] { new[] { new Point(10, 10), new Point(60, 40) } };
            await phone.Tap(signature.ViewModel.ResetSignatureCommand);
            Assert.True(pad.IsBlank);
            // A fresh drawing with two strokes follows the reset, so what is finally saved is this
            // one and not the wiped one.
            pad.Strokes = new[] { new[] { new Point(10, 10), new Point(60, 40), new Point(120, 15) }, new[] { new Point(20, 50), new Point(110, 50) } };
            phone.WillAnswer("Não");
            // Calling the method rather than the command lets the test await the confirmation and
            // then see that "Não" left the signature page on top.
            await phone.Tap(() => signature.ViewModel.NavigateWithConfirmNext());
            Assert.Equal("Confirmação|Confirma a conclusão do atendimento", phone.Alerts.Last());
            Assert.Same(signature, phone.Top);
            await phone.Tap(signature.ViewModel.NavigateNextWithConfirmCommand);

            var finished = await phone.WaitFor<RatFinished>();
            // Leaving the signature page puts the activity back in portrait, undoing the landscape
            // request checked above.
            Assert.Equal(ScreenOrientation.Portrait, phone.Activity.RequestedOrientation);
            Assert.Equal("S", finished.ViewModel.ShowButtonSync);
            Assert.StartsWith("Sua RAT foi finalizada", finished.ViewModel.InfoSync);
            // The local attachments for the order are the photo and the signature image; both
            // paths are kept to compare with what the server receives.
            var files = (await App.MainDatabase.ListLocalAttachmentsBySchedulingIDAsync(5003)).Select(a => a.FullPathName).ToList();
            var png = Assert.Single(files, f => f.EndsWith(".png"));
            // Reads the saved signature file from disk and checks its first four bytes are the PNG
            // header, so a file was actually written at that path.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, System.IO.File.ReadAllBytes(png).Take(4));
            // The arrival's end kilometre is kept as the user's last KM; the arrival test relies
            // on this value being offered as the next start.
            Assert.Equal("1235", (await RatRequest.GetInfoUser()).LastKM);
            // Signing queues a background task titled "Attendant" whose ActionId is the scheduling
            // id; the sync job works from these rows.
            Assert.Contains(await App.MainDatabase.ConnectionAsync.Table<BackgroundTask>().ToListAsync(), t => t.Title == "Attendant" && t.ActionId == 5003);

            // The "SyncTecnicos" job sends the report and both files; ListStatus then says synced.
            var sent = phone.Server.Store.ServiceOrders.Single(o => o.ID == 5003);
            // SyncedAt is set by the test server once the report arrives, so polling it waits for
            // the background job without a fixed delay.
            await phone.Until(() => sent.SyncedAt != null);
            // Both lists are sorted before comparing because upload order is not fixed; the server
            // records each attachment under the local full path.
            Assert.Equal(files.OrderBy(f => f), sent.Attachments.Select(a => a.FileName).OrderBy(f => f));
            var report = sent.Report.Value;
            // The report's attachment count of 2 matches the photo plus the signature, and hour
            // meter 95, services and rating 9 come from Fill.
            Assert.Equal((9003, 2, 95.0, "Troca do cabo de força.", "9"), (report.GetProperty("OSID").GetInt32(), report.GetProperty("AttchmentCount").GetInt32(),
                report.GetProperty("Horimetro").GetDouble(), report.GetProperty("ServicesPerformed").GetString(), report.GetProperty("Rating").GetString()));
            // The kilometres travel as numbers (1200.0 and 1235.0) although the form takes them as
            // text.
            Assert.Equal(("Paulo Mendes", "paulo.mendes@monteazul.example", 1200.0, 1235.0), (report.GetProperty("ContactClientName").GetString(),
                report.GetProperty("ContactClientEmail").GetString(), report.GetProperty("KMInicial").GetDouble(), report.GetProperty("KMFinal").GetDouble()));
            // StatusApi is filled once the job has asked ListStatus after the upload; the
            // null-conditional keeps the poll false while it is still empty.
            await phone.Until(async () => (await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5003)).StatusApi?.StartsWith("Dados sincronizados") == true);
            var order = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5003);
            // After the status read, the local order shows Status 3 and StatusCode 6.
            Assert.Equal((3, 6), (order.Status, order.StatusCode));
            Assert.Contains(phone.Server.Store.Requests, r => r.Path.EndsWith("/ListStatus") && r.Query.Contains("5003"));
        }

        [Fact]
        public async Task TheSyncRatJobLoadsTheCataloguePageByPageAndReloadsItOnANewVersion()
        {
            var phone = await Phone.SignedIn();
            // Holds the live server catalogue so later steps can change its version, parts and
            // setup between syncs.
            var catalogue = phone.Server.Store.Catalogue;

            // Runs the SyncRat job synchronously through the job manager, rather than waiting for
            // the platform to schedule it.
            await ShinyHost.Resolve<IJobManager>().Run(nameof(SyncRat));

            // Models, categories, parts (two pages of four) and the setup (three pages).
            var db = App.MainDatabase.ConnectionAsync;
            // Each row is formatted as EquipmentId plus CodeWithName and sorted, so the check does
            // not depend on insertion order.
            Assert.Equal(new[] { "1 EQ-1001 - Lavadora Brava 500", "2 EQ-1002 - Enceradeira Twister 350", "3 EQ-1003 - Aspirador A500" },
                (await db.Table<Equipment>().ToListAsync()).Select(e => e.EquipmentId + " " + e.CodeWithName).OrderBy(x => x));
            Assert.Equal(catalogue.PartCategories.OrderBy(x => x), (await db.Table<PartCategory>().ToListAsync()).Select(c => c.Title).OrderBy(x => x));
            // Six parts with ids 101 to 106 arrive in total. Four per page means two pages,
            // paged=0 and paged=1, as the request list below confirms.
            Assert.Equal(new[] { 101, 102, 103, 104, 105, 106 }, (await db.Table<Part>().ToListAsync()).Select(p => p.PartId).OrderBy(x => x));
            // Nine equipment-part pairs arrive over three setup pages.
            Assert.Equal(9, await db.Table<EquipmentPartSetup>().CountAsync());
            var version = (await db.Table<ConfigVersion>().ToListAsync()).Single();
            // The stored version row is titled "Rat" and records catalogue version 12 and setup
            // version 7 from the server.
            Assert.Equal(("Rat", "12", "7"), (version.Title, version.Version, version.VersionSetup));
            // The last query parameter of each request is its page. The expected sequence pins
            // both the page numbers and the order: parts pages first, then the three setup pages.
            Assert.Equal(new[] { "/ListPartsForRat?paged=0", "/ListPartsForRat?paged=1", "/ListSetupEquipmentPart?paged=0", "/ListSetupEquipmentPart?paged=1", "/ListSetupEquipmentPart?paged=2" },
                phone.Server.Store.Requests.Where(r => r.Path.EndsWith("/ListPartsForRat") || r.Path.EndsWith("/ListSetupEquipmentPart"))
                    .Select(r => r.Path.Substring(r.Path.LastIndexOf('/')) + "?" + r.Query.Split('&').Last()));

            // A new version whose catalogue, then whose setup, the server fails to send is not
            // recorded, so the next sync asks for it again.
            var lastVersion = "{\"Version\":\"13\",\"VersionSetup\":\"8\"}";
            ConfigVersion afterCatalogue, afterSetup;
            // The handler reads lastVersion each time it is called, so reassigning the variable
            // changes the next answer. Every other endpoint answers 500 while the scope is open,
            // and disposing it restores the normal server.
            using (phone.ServerAnswering(async r => r.Url.AbsolutePath.EndsWith("/GetLastVersionRat") ? (200, lastVersion) : (500, "erro")))
            {
                // Version 13 differs from the stored 12, so the job asks for the catalogue and
                // gets 500.
                await ShinyHost.Resolve<IJobManager>().Run(nameof(SyncRat));
                afterCatalogue = (await db.Table<ConfigVersion>().ToListAsync()).Single();
                // Version 12 now matches the catalogue but setup 8 differs from 7, so only the
                // setup is asked for, and it fails.
                lastVersion = "{\"Version\":\"12\",\"VersionSetup\":\"8\"}";
                await ShinyHost.Resolve<IJobManager>().Run(nameof(SyncRat));
                afterSetup = (await db.Table<ConfigVersion>().ToListAsync()).Single();
            }
            // Both runs leave the stored row at 12 and 7, so a failed download never advances the
            // version the next sync compares against.
            Assert.Equal(("12", "7"), (afterCatalogue.Version, afterCatalogue.VersionSetup));
            Assert.Equal(("12", "7"), (afterSetup.Version, afterSetup.VersionSetup));

            // A new parts version: the parts are updated in place, the setup is not asked again.
            catalogue.Version = "13";
            // Changing a description on the server shows whether the new parts version replaces
            // stored rows rather than adding copies; the count must stay 6.
            catalogue.Parts.Single(p => p.Id == 101).Description = "Escova de limpeza 13 pol, cerdas duras";
            // Remembers how many requests were made so far, so the check below looks only at what
            // this run asked for.
            var asked = phone.Server.Store.Requests.Count;
            await ShinyHost.Resolve<IJobManager>().Run(nameof(SyncRat));

            var parts = await db.Table<Part>().ToListAsync();
            Assert.Equal(6, parts.Count);
            Assert.Equal("Escova de limpeza 13 pol, cerdas duras", parts.Single(p => p.PartId == 101).Description);
            // Setup version 7 is unchanged, so this run requests parts only.
            Assert.DoesNotContain(phone.Server.Store.Requests.Skip(asked), r => r.Path.EndsWith("/ListSetupEquipmentPart"));

            // "Atualizar" on the parts catalogue page reloads the setup, one more pair included.
            catalogue.Setup.Add(new Server.EquipmentPartSetup { EquipmentId = 2, PartId = 105 });
            var home = await phone.WaitFor<HomeView>();
            await phone.Tap(((HomeViewModel)home.BindingContext).NavigateToListPartsCommand);
            var page = await phone.WaitFor<ListParts>();
            await phone.Tap(() => page.ViewModel.UpdateRat());

            // The page's update reloads the setup although the setup version is still 7, giving 9
            // + 1 = 10 pairs.
            Assert.Equal(10, await db.Table<EquipmentPartSetup>().CountAsync());
            // The page reports parts version 13 from the last sync and setup version 7, which did
            // not change.
            Assert.Equal("Versão das peças: 13", page.ViewModel.VersionParts);
            Assert.Equal("Versão do setup: 7", page.ViewModel.VersionSetup);
        }

        [Fact]
        public async Task PartsStepListsTheOrderPartsAndKeepsTheirQuantitiesWithinTheOrder()
        {
            var (phone, parts) = await Started(5001);

            var rat = parts.ViewModel;
            // Each entry reads code, current quantity and original quantity. The order came with
            // two of PC-0101 and one of PC-0103, each at its full original amount.
            Assert.Equal(new[] { "PC-0101 2/2", "PC-0103 1/1" }, rat.AppliedParts.Select(p => p.PCodeTotvs + " " + p.Quantity + "/" + p.OriginalQuantity));
            Assert.Empty(rat.RequestedParts);
            Assert.Empty(rat.BudgetParts);
            Assert.Empty(rat.AppliedAdditionalParts);
            // The list bound to AppliedParts shows two rendered rows. The budget and additional
            // lists exist on the page even though they are empty.
            var applied = ListOf(parts, rat.AppliedParts);
            Assert.Equal(2, ((ITemplatedItemsView<Cell>)applied).TemplatedItems.Count);
            Assert.NotNull(ListOf(parts, rat.BudgetParts));
            Assert.NotNull(ListOf(parts, rat.AppliedAdditionalParts));

            // "+" on the first row, already at its original 2, leaves it at 2, so a quantity
            // cannot go above what the order brought.
            await Click(phone, applied, 0, "+");
            // A quantity change gives the page a new view model instance, so the test waits for
            // the swap and reads from the new one; the old reference keeps stale values.
            await phone.Until(() => parts.ViewModel != rat);
            Assert.Equal(2, parts.ViewModel.AppliedParts[0].Quantity);
            rat = parts.ViewModel;
            // ListOf is called again because the new view model has a new collection and ListOf
            // matches lists by reference.
            await Click(phone, ListOf(parts, rat.AppliedParts), 0, "-");
            await phone.Until(() => parts.ViewModel != rat);
            Assert.Equal(1, parts.ViewModel.AppliedParts[0].Quantity);
            // After "-", 2 brought minus 1 kept leaves one piece to return, shown in
            // PartsReturnFormat.
            Assert.Equal("1 peça para devolução", parts.ViewModel.AppliedParts[0].PartsReturnFormat);

            // Setting the observation through Tap lets its save finish before the database is
            // read. The note is stored as the analysis row with TypeInfoId 3.
            await phone.Tap(() => Task.FromResult(parts.ViewModel.RegisterObsPartsAdd = "Escova gasta no lado esquerdo."));
            var analysis = await App.MainDatabase.ListLocalAnalysisBySchedulingIdAsync(5001);
            Assert.Equal("Escova gasta no lado esquerdo.", analysis.Single(a => a.TypeInfoId == 3).Observation);

            await phone.Tap(parts.ViewModel.NavigateNextCommand);
            await phone.WaitFor<RatAttendant>();
        }

        [Fact]
        public async Task CatalogueListSearchesSelectsAndAddsPartsThatTheContractMovesToBudget()
        {
            var (phone, parts) = await Started(5003);
            // The command takes the string "1" as its parameter; the other tests pass "2" and "3"
            // and see the added parts land in different lists.
            await phone.Tap(parts.ViewModel.NavigateListPartCommand, "1");
            var page = await phone.WaitFor<RatListParts>();
            var list = page.ViewModel;

            // The order's equipment model (3) filters the list; the archived part stays out.
            Assert.Equal("S", list.FilterActived);
            Assert.Equal(new[] { "PC-0104", "PC-0105" }, list.ListParts.Select(p => p.CodeTotvs));
            // The search runs after the keyword changes, so the test polls until only PC-0105 is
            // left. Clearing the keyword brings back both parts.
            await phone.Tap(() => { list.SearchKeyword = "motor"; return Task.CompletedTask; });
            await phone.Until(() => list.ListParts.Select(p => p.CodeTotvs).SequenceEqual(new[] { "PC-0105" }));
            await phone.Tap(() => { list.SearchKeyword = ""; return Task.CompletedTask; });
            await phone.Until(() => list.ListParts.Count == 2);

            // Ticks the second row, PC-0105, so one item is selected.
            await Check(phone, ListOf(page, list.ListParts), 1);
            Assert.Equal("Itens selecionados: 1", list.TextSelectedItens);
            // "Select all" changes the bound list and text on the main thread.
            var offMain = false;
            // Flags a change notification for ListParts or TextSelectedItens that arrives while
            // Device.IsInvokeRequired is true, which means it was raised off the main thread.
            list.PropertyChanged += (s, e) => offMain |= e.PropertyName is nameof(list.ListParts) or nameof(list.TextSelectedItens) && Device.IsInvokeRequired;
            await phone.Tap(() => { list.MultiSelectCheck = true; return Task.CompletedTask; });
            Assert.Equal("Itens selecionados: 2", list.TextSelectedItens);
            Assert.False(offMain);
            // ActionClear deselects everything; the selection count goes back to 0 before
            // select-all is used again for the add.
            await phone.Tap(() => list.ActionClear());
            Assert.Equal("Itens selecionados: 0", list.TextSelectedItens);
            await phone.Tap(() => { list.MultiSelectCheck = true; return Task.CompletedTask; });

            // Neither part is covered by the Bronze contract nor under warranty: both go to budget.
            await phone.Tap(list.ActionAddCommand);
            // Adding pops back to a newly built parts page, so the test waits for a different
            // PartsView instance on top and uses that one.
            await phone.Until(() => phone.Top is PartsView p && p != parts);
            parts = (PartsView)phone.Top;
            Assert.Equal("Atenção|As peças PC-0104 - Filtro de pó HEPA, PC-0105 - Motor de sucção 1200W foram adicionadas em Orçamento", phone.Alerts.Last());
            Assert.Empty(parts.ViewModel.RequestedParts);
            // ClassificationFormat shows "Requisição" for both, although they sit in the budget
            // list.
            Assert.Equal(new[] { "PC-0104 Requisição", "PC-0105 Requisição" }, parts.ViewModel.BudgetParts.Select(p => p.PCodeTotvs + " " + p.ClassificationFormat));
            // After the add, no catalogue part is left marked as selected, so the next visit to
            // the list starts with nothing ticked.
            Assert.Empty(await RatRequest.ListPartsIsSelectedAsync());
        }

        [Fact]
        public async Task ClearOnAnOrderWithNoEquipmentModelReloadsTheWholeCatalogue()
        {
            // The callback edits the server's order before the job and the order download run, so
            // the phone stores an order with no equipment model.
            var (phone, parts) = await Started(5002, o => o.Equipment.EquipmentModelID = null);
            await phone.Tap(parts.ViewModel.NavigateListPartCommand, "1");
            var list = (await phone.WaitFor<RatListParts>()).ViewModel;
            await phone.Tap(() => list.ActionClear());
            // With no model to filter on, clearing shows every part in the list, PC-0101 to
            // PC-0105.
            Assert.Equal(new[] { "PC-0101", "PC-0102", "PC-0103", "PC-0104", "PC-0105" }, list.ListParts.Select(p => p.CodeTotvs));
        }

        [Fact]
        public async Task PointSettingsSaveTheReasonMoveTheCoveredPartToRequestAndDelete()
        {
            var (phone, parts) = await Started(5001);
            await phone.Tap(parts.ViewModel.NavigateListPartCommand, "2");
            var page = await phone.WaitFor<RatListParts>();
            // Rows 0 and 1 are PC-0101 and PC-0102; the order's coverage sends both into the
            // budget list.
            await Check(phone, ListOf(page, page.ViewModel.ListParts), 0);
            await Check(phone, ListOf(page, page.ViewModel.ListParts), 1);
            await phone.Tap(page.ViewModel.ActionAddCommand);
            await phone.Until(() => phone.Top is PartsView p && p != parts);
            parts = (PartsView)phone.Top;
            Assert.Equal(new[] { "PC-0101", "PC-0102" }, parts.ViewModel.BudgetParts.Select(p => p.PCodeTotvs));

            // A reason is required; Desgaste on a part the Ouro contract covers makes it a request.
            TapRow(phone, ListOf(parts, parts.ViewModel.BudgetParts), 0);
            var settings = (RatPointSettingsViewModel)(await phone.WaitFor<PointSettingsInfo>()).BindingContext;
            Assert.Equal(new[] { "Desgaste", "Mau uso" }, settings.RatReasons.Select(r => r.Title));
            // Validate with no reason chosen only raises the alert; nothing is saved.
            await phone.Tap(() => settings.Validate());
            Assert.Equal("Ops!|Escolha o motivo!", phone.Alerts.Last());
            // Reason 1 is Desgaste and the part is marked critical. The "Sim" answers the notice
            // that the part moves to Requisição.
            settings.ReasonValue = 1;
            settings.CriticalValue = true;
            phone.WillAnswer("Sim");
            await phone.Tap(settings.ActionSaveCommand);
            await phone.WaitFor<PartsView>();
            Assert.Equal("Alteração da peça|A peça será alterada para Requisição por causa do motivo", phone.Alerts.Last());
            // The move appears only after the parts page reloads, so the test polls for the
            // request count.
            await phone.Until(() => parts.ViewModel.RequestedParts.Count == 1);
            var requested = parts.ViewModel.RequestedParts.Single();
            Assert.Equal(("PC-0101", "Desgaste", true), (requested.PCodeTotvs, requested.ReasonFormat, requested.IsCritical));

            // The battery is under warranty, so Garantia is offered; the part is deleted instead.
            TapRow(phone, ListOf(parts, parts.ViewModel.BudgetParts), 0);
            settings = (RatPointSettingsViewModel)(await phone.WaitFor<PointSettingsInfo>()).BindingContext;
            Assert.Equal(new[] { "Desgaste", "Garantia", "Mau uso" }, settings.RatReasons.Select(r => r.Title));
            // "Sim" confirms the deletion, which empties the budget list.
            phone.WillAnswer("Sim");
            await phone.Tap(settings.ActionDeleteCommand);
            await phone.WaitFor<PartsView>();
            await phone.Until(() => parts.ViewModel.BudgetParts.Count == 0);

            // "-" to zero on an added part asks before removing it; "Não" keeps it.
            var before = parts.ViewModel;
            phone.WillAnswer("Não");
            // The request is at quantity 1, so "-" would bring it to zero and the deletion
            // question appears. "Não" leaves it at 1, on a rebuilt view model.
            await Click(phone, ListOf(parts, parts.ViewModel.RequestedParts), 0, "-");
            await phone.Until(() => parts.ViewModel != before);
            Assert.Equal("Deseja excluir?|O registro será excluído e não será possível reverter!", phone.Alerts.Last());
            Assert.Equal(1, parts.ViewModel.RequestedParts.Single().Quantity);

            // A request needs a numeric labour estimate before the attendant form.
            await phone.Tap(() => parts.ViewModel.NavigateNext());
            Assert.Equal("Ops!|Preencha a estimativa em requisição", phone.Alerts.Last());
            parts.ViewModel.RegisterLaborPartsRequest = "duas horas";
            await phone.Tap(() => parts.ViewModel.NavigateNext());
            Assert.Equal("Ops!|O campo da estimativa tem que ser númerico!", phone.Alerts.Last());
            parts.ViewModel.RegisterLaborPartsRequest = "2.5";
            await phone.Tap(() => parts.ViewModel.NavigateNext());
            await phone.WaitFor<RatAttendant>();
        }

        [Fact]
        public async Task FilterPageNarrowsTheCatalogueByCategoryEquipmentAndCoverageAndClears()
        {
            var (phone, parts) = await Started(5001);
            await phone.Tap(parts.ViewModel.NavigateListPartCommand, "3");
            var list = await phone.WaitFor<RatListParts>();
            // The order's equipment model 1 limits the list to these four parts; PC-0104 is not
            // among them.
            Assert.Equal(new[] { "PC-0101", "PC-0102", "PC-0103", "PC-0105" }, list.ViewModel.ListParts.Select(p => p.CodeTotvs));

            await phone.Tap(list.ViewModel.NavigateToFilterCommand);
            var filter = await phone.WaitFor<RatFilterParts>();
            var vm = filter.ViewModel;
            // Only equipment 1, the order's model, is preselected on the filter page.
            Assert.Equal(new[] { 1 }, vm.ListEquipments.Where(e => e.Selected).Select(e => e.EquipmentId));
            await phone.Tap(vm.FilterListEquipmentsCommand);
            // Opening the equipment tab sets the second of the three indication bars to "S" and
            // clears the other two.
            Assert.Equal(("", "S", ""), (vm.IndicationBarOn1, vm.IndicationBarOn2, vm.IndicationBarOn3));
            // Rows are found by item rather than position, since the index of equipment 2, of each
            // category and of Bronze in the lists is not fixed.
            await Check(phone, ListOf(filter, vm.ListEquipments), vm.ListEquipments.ToList().FindIndex(e => e.EquipmentId == 2));
            await phone.Tap(vm.FilterListCategoriesCommand);
            await Check(phone, ListOf(filter, vm.ListCategories), vm.ListCategories.ToList().FindIndex(c => c.Title == "Escovas"));
            await Check(phone, ListOf(filter, vm.ListCategories), vm.ListCategories.ToList().FindIndex(c => c.Title == "Lâminas"));
            await phone.Tap(vm.FilterListCoveragesCommand);
            await Check(phone, ListOf(filter, vm.ListCoverages), vm.ListCoverages.ToList().FindIndex(c => c.Name == "Bronze"));

            await phone.Tap(vm.ActionFilterCommand);
            list = await phone.WaitFor<RatListParts>();
            Assert.Equal("S", list.ViewModel.FilterActived);
            // Equipment 1 and 2, categories Escovas and Lâminas and coverage Bronze together leave
            // PC-0103 alone.
            Assert.Equal(new[] { "PC-0103" }, list.ViewModel.ListParts.Select(p => p.CodeTotvs));

            await phone.Tap(list.ViewModel.NavigateToFilterCommand);
            filter = await phone.WaitFor<RatFilterParts>();
            // Clearing opens a new list page, so the test waits for a RatListParts instance other
            // than the previous one.
            await phone.Tap(filter.ViewModel.ActionClearAndRedirectPageFilterCommand);
            await phone.Until(() => phone.Top is RatListParts p && p != list);
            list = (RatListParts)phone.Top;
            // FilterActived may come back null or empty; the ?? treats both as no filter.
            Assert.Equal("", list.ViewModel.FilterActived ?? "");
            Assert.Equal(new[] { "PC-0101", "PC-0102", "PC-0103", "PC-0104", "PC-0105" }, list.ViewModel.ListParts.Select(p => p.CodeTotvs));
        }

        [Fact]
        public async Task MorePopupsUpdateThePartsFromTheServerAndOpenSummaryConsumablesAndGuides()
        {
            var (phone, parts) = await Started(5001);

            // A part the office added to the order after the visit started.
            phone.Server.Store.ServiceOrders.Single(o => o.ID == 5001).Parts.Add(new Server.PointPart { PointPartOSId = 7009, EquipmentPartId = 105, Quantity = 1, CodeService = "SRV-01" });
            await phone.Tap(parts.ViewModel.NavigateMoreInfoRatCommand);
            var more = (PopupRatViewModel)(await phone.WaitFor<MoreInfoRat>()).BindingContext;
            await phone.Tap(more.UpdatePartsCommand);
            await phone.WaitFor<PartsView>();
            // After the update the applied list holds three parts: the two from the order plus the
            // new point.
            await phone.Until(() => parts.ViewModel.AppliedParts.Count == 3);
            Assert.Equal("PC-0105", parts.ViewModel.AppliedParts.Single(p => p.PointPartOSId == 7009).PCodeTotvs);
            // The request names the two point ids the phone already holds in ignorePoint, so the
            // server answers only with the one that is new.
            Assert.Contains(phone.Server.Store.Requests, r => r.Path.EndsWith("/ListOSParts") && r.Query == "?schedulingId=5001&ignorePoint=7001,7002");

            // "Último atendimento": the order's earlier visits, downloaded as the phone has none.
            await phone.Tap(parts.ViewModel.NavigateMoreInfoRatCommand);
            more = (PopupRatViewModel)(await phone.WaitFor<MoreInfoRat>()).BindingContext;
            await phone.Tap(more.NavigateHistoricAttendantCommand);
            var historic = await phone.WaitFor<DetailsHistoricView>();
            // The phone had no history stored, so the two historic files shown were fetched from
            // the server.
            Assert.Equal(2, ((HistoricViewModel)historic.BindingContext).HistoricFiles.Count);
            // Popping returns straight to the parts page, showing that the history page was pushed
            // over it.
            await phone.Tap(() => App.NavigationService.PopAsync());
            await phone.WaitFor<PartsView>();

            await phone.Tap(parts.ViewModel.NavigateMoreInfoRatCommand);
            more = (PopupRatViewModel)(await phone.WaitFor<MoreInfoRat>()).BindingContext;
            await phone.Tap(more.NavigateServiceOrderDetailsCommand);
            var summary = await phone.WaitFor<PendingServiceOrderView>();
            // The summary option reopens the order's own page for the same scheduling id, and its
            // back command returns to the parts step.
            Assert.Equal(5001, summary.ViewModel.SelectedOrder.ScheduleId);
            await phone.Tap(summary.ViewModel.NavigateBackCommand);
            await phone.WaitFor<PartsView>();

            // From the catalogue list: the model's consumable parts and its two guides.
            await phone.Tap(parts.ViewModel.NavigateListPartCommand, "3");
            var list = await phone.WaitFor<RatListParts>();
            await phone.Tap(list.ViewModel.NavigateMoreInfoPartCommand);
            more = (PopupRatViewModel)(await phone.WaitFor<MoreInfoParts>()).BindingContext;
            // The model has consumable parts and guides, so both popup options are shown. One flag
            // reads "s" and the other "S".
            Assert.Equal(("s", "S"), (more.HasConsumeParts, more.HasEquipmentGuide));
            await phone.Tap(more.NavigateToConsumePartsCommand);
            var consumables = await phone.WaitFor<EquipmentPartsView>();
            // Header rows of the grouped list are skipped; the remaining codes are sorted before
            // comparing.
            Assert.Equal(new[] { "PC-0101", "PC-0102", "PC-0103", "PC-0105" },
                consumables.ViewModel.ListEquipmentParts.Where(p => !p.IsHeader).Select(p => p.Codigo).OrderBy(c => c));
            await phone.Tap(consumables.ViewModel.NavigateBackCommand);
            await phone.WaitFor<RatListParts>();
            await phone.Tap(list.ViewModel.NavigateMoreInfoPartCommand);
            more = (PopupRatViewModel)(await phone.WaitFor<MoreInfoParts>()).BindingContext;
            await phone.Tap(more.NavigateToEquipmentGuideCommand);
            var guides = await phone.WaitFor<GuidesGroupDetailView>();
            // The guide page shows the model's two files, compared sorted by file name.
            Assert.Equal(new[] { "Brava500_GuiaRapido.pdf", "Brava500_Manual.pdf" },
                ((GuidesViewModel)guides.BindingContext).SelectedGuideList.Select(g => g.FileName).OrderBy(f => f));
        }

        [Fact]
        public async Task FreeTypedAppliedPartNeedsANameAndANumericPrice()
        {
            var (phone, parts) = await Started(5001);
            await phone.Tap(parts.ViewModel.NavigateListPartCommand, "3");
            var list = await phone.WaitFor<RatListParts>();
            await phone.Tap(list.ViewModel.NavigateMoreInfoPartCommand);
            await phone.Tap(((PopupRatViewModel)(await phone.WaitFor<MoreInfoParts>()).BindingContext).AddSinglePartCommand);
            var single = (PopupRatViewModel)(await phone.WaitFor<RatAddSinglePart>()).BindingContext;
            // ShowInfoPrice "S" means the popup shows the price field, which makes the price
            // checks below apply.
            Assert.Equal("S", single.ShowInfoPrice);

            // The checks run in order: name filled, price filled, price numeric. Each call shows
            // only the first failing one.
            await phone.Tap(() => single.ActionAdd());
            Assert.Equal("Ops!|O campo Nome da peça deve ser preenchido!", phone.Alerts.Last());
            single.RegisterPartName = "Abraçadeira inox 2 pol";
            await phone.Tap(() => single.ActionAdd());
            Assert.Equal("Ops!|O campo Preço da peça deve ser preenchido!", phone.Alerts.Last());
            single.RegisterPartPrice = "doze";
            await phone.Tap(() => single.ActionAdd());
            Assert.Equal("Ops!|O campo Preço da peça tem que ser númerico!", phone.Alerts.Last());
            single.RegisterPartPrice = "12.5";
            // "12.5" passes and the popup closes back onto the catalogue list.
            await phone.Tap(() => single.ActionAdd());
            await phone.WaitFor<RatListParts>();

            // Going back to the report rebuilds the parts page, so the new PartsView on top is
            // used.
            await phone.Tap(list.ViewModel.NavigateToRatCommand);
            await phone.Until(() => phone.Top is PartsView p && p != parts);
            var added = ((PartsView)phone.Top).ViewModel.AppliedAdditionalParts.Single();
            // A typed-in part gets quantity 1, the price parsed to 12.5, and the "Compra"
            // classification.
            Assert.Equal(("Abraçadeira inox 2 pol", 12.5, 1, "Compra"), (added.PartName, added.PartPrice, added.Quantity, added.ClassificationFormat));
        }

        [Fact]
        public async Task AttendantFormSavesEachFieldAndStopsAtTheFirstWrongOne()
        {
            var (phone, parts) = await Started(5003);
            await phone.Tap(parts.ViewModel.NavigateNextCommand);
            var form = (await phone.WaitFor<RatAttendant>()).ViewModel;
            // Taps the method directly so the validation finishes before returning, then returns
            // the latest alert. The result is null if no alert has been shown yet.
            async Task<string> Next()
            {
                await phone.Tap(() => form.NavigateNext());
                return phone.Alerts.LastOrDefault();
            }

            // Each fix below clears exactly one check, so the sequence of alerts pins the order in
            // which the form validates its fields.
            Assert.Equal("Ops!|O campo Horímetro deve ser preenchido!", await Next());
            form.HourMeterValue = "95";
            form.RegisterServicesPerformed = "Limpeza do motor de sucção.";
            form.EquipmentOccurence = form.EquipmentOccurenceOptionsList.First();
            form.EquipmentWasFixed = form.EquipmentWasFixedOptionsList.First();
            form.NeedsReVisit = form.NeedsReVisitOptionsList.Last();
            // A rating of 11 is outside 1 to 10; 9 passes.
            form.RegisterRating = "11";
            Assert.Equal("Ops!|Informe uma nota entre 1 a 10!", await Next());
            form.RegisterRating = "9";
            // The start KM is 1200 from Started, so a final 1100 fails and 1260 passes.
            form.RegisterKMFinal = "1100";
            Assert.Equal("Ops!|KM inicial maior que o KM final!", await Next());
            form.RegisterKMFinal = "1260";
            Assert.Equal("Ops!|É necessário anexar uma foto da RAT!", await Next());
            // The photo check comes after the kilometres and before the contact data.
            await phone.Tap(() => form.TakeNewPicture());
            Assert.Equal("Ops!|Informe o nome do cliente!", await Next());
            form.ContactName = "Paulo Mendes";
            form.ContactOffice = "Zelador";
            form.ContactPhone = "(11) 97777-3000";
            form.ContactEmail = "paulo.mendes@";
            Assert.Equal("Ops!|Formato inválido do e-mail do cliente!", await Next());
            form.ContactEmail = "paulo.mendes@monteazul.example";
            form.RegisterObservation = "Cliente pede retorno só pela manhã.";

            // Starting the visit set the finish and departure dates but not their times (00:00).
            Assert.Equal("Ops!|Os horários estão com a ordem cronológica errada!", await Next());
            // Started set the start to DateTime.Now, so a later DateTime.Now for finish and
            // departure keeps the times in order.
            form.HourFinish = form.HourDeparture = DateTime.Now.TimeOfDay;

            // Below the IoT reading of 91.5: "Não" keeps the form open.
            form.HourMeterValue = "90";
            phone.WillAnswer("Não");
            Assert.Equal("Horimetro|Atenção o horimetro informado está abaixo da última leitura, a informação está correta?", await Next());
            Assert.IsType<RatAttendant>(phone.Top);

            // Even though "Não" kept the form open, every value typed so far is already saved on
            // the order, including hour meter 90.
            var saved = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5003);
            Assert.Equal(("90", "Limpeza do motor de sucção.", "Sim", "Não", "9", "1200", "1260"),
                (saved.HourMeter, saved.RegisterServicesPerformed, saved.EquipmentWasFixed, saved.NeedsReVisit, saved.RatingInfo, saved.KMInicial, saved.KMFinal));
            Assert.Equal(("Paulo Mendes", "Zelador", "(11) 97777-3000", "paulo.mendes@monteazul.example"),
                (saved.ContactClientName, saved.ContactClientOffice, saved.ContactClientPhone, saved.ContactClientEmail));
            Assert.Equal(("Cliente pede retorno só pela manhã.", form.EquipmentOccurenceOptionsList.First(), form.HourFinish),
                (saved.RegisterObservation, saved.EquipmentOccurence, saved.FinishTimeSpan));

            // With 95, which is not below the last reading, the form moves on to the conference
            // without asking.
            form.HourMeterValue = "95";
            await Next();
            await phone.WaitFor<RatConference>();
        }

        [Fact]
        public async Task ArrivalKmBelowTheLastVisitAsksBeforeItIsKept()
        {
            var phone = await Phone.SignedIn();
            Due(phone, 5003);
            // The last signed visit ended at KM 1235.
            await new RatServices().SaveKMInfo(new ServiceOrder { KMFinal = "1235" });
            var pending = await Open<PendingServiceOrderView>(phone, 5003);

            await phone.Tap(pending.ViewModel.ServiceOrderActionButtonCommand);
            var km = (RatKmSettingsViewModel)(await phone.WaitFor<FormKMs>()).BindingContext;
            Assert.Equal("1235", km.RegisterKMStart);
            km.RegisterKMStart = "1100";
            km.RegisterKMEnd = "";
            // An empty end is refused first. 1050 is then refused because it is below the start
            // 1100.
            await phone.Tap(() => km.ActionAdd());
            Assert.Equal("Ops!|Informe o KM final!", phone.Alerts.Last());
            km.RegisterKMEnd = "1050";
            await phone.Tap(() => km.ActionAdd());
            Assert.Equal("Ops!|KM inicial maior que o KM final!", phone.Alerts.Last());
            // 1150 is above the start 1100, but 1100 is below the last 1235, so the form asks.
            // "Não" keeps the form open.
            km.RegisterKMEnd = "1150";
            phone.WillAnswer("Não");
            await phone.Tap(() => km.ActionAdd());
            Assert.Equal("KM|Atenção o KM inicial informado está abaixo do último informado, a informação está correta?", phone.Alerts.Last());
            Assert.IsType<FormKMs>(phone.Top);

            phone.WillAnswer("Sim");
            await phone.Tap(() => km.ActionAdd());
            await phone.WaitFor<PendingServiceOrderView>();
            var order = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5003);
            // "Sim" keeps the lower start. The order moves to status code 2 with 1100 and 1150.
            Assert.Equal((2, "1100", "1150"), (order.StatusCode, order.KMInicial, order.KMFinal));
        }

        [Fact]
        public async Task PhotoIsTakenListedShownFullSizeAndDeleted()
        {
            var (phone, parts) = await Started(5001);

            await phone.Tap(parts.ViewModel.TakeNewPictureCommand);
            // The success alert marks the moment the photo is stored, so the database can be read
            // after it.
            await phone.Until(() => phone.Alerts.LastOrDefault() == "Pronto!|Foto anexada com sucesso!");
            var stored = Assert.Single(await App.MainDatabase.ListLocalAttachmentsBySchedulingIDAsync(5001));
            Assert.True(System.IO.File.Exists(stored.FullPathName));
            // The file goes under Pictures/AppTecnicos and is named after the order number,
            // followed by two-digit, two-digit, four-digit and three two-digit groups, as a jpg.
            Assert.Matches(@"/Pictures/AppTecnicos/OS-000481_\d\d_\d\d_\d{4}_\d\d_\d\d_\d\d\.jpg$", stored.FullPathName);

            await phone.Tap(parts.ViewModel.NavigateAttachmentsCommand);
            var attachments = (RatAttachmentsViewModel)(await phone.WaitFor<RatAttachments>()).BindingContext;
            var photo = Assert.Single(attachments.AttachedFiles);
            Assert.Equal(stored.FullPathName, photo.FilePath);
            // The command receives the image source of the tapped photo.
            await phone.Tap(attachments.ShowPopupThumbCommand, photo.Source);
            var full = await phone.WaitFor<DetailsImageView>();
            // The full-size view is a normal page: the popup stack is empty and a plain PopAsync
            // closes it.
            Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack);
            Assert.Equal(stored.FullPathName, ((FileImageSource)Find<Image>(full).Single().Source).File);
            await phone.Tap(() => App.NavigationService.PopAsync());

            await phone.WaitFor<PartsView>();
            await phone.Tap(parts.ViewModel.NavigateAttachmentsCommand);
            attachments = (RatAttachmentsViewModel)(await phone.WaitFor<RatAttachments>()).BindingContext;
            phone.WillAnswer("Não");
            // The first answer, "Não", keeps the photo. The second, "Sim", removes it from the
            // list and from the database.
            await phone.Tap(() => attachments.RemoveImage(attachments.AttachedFiles.Single()));
            Assert.Single(attachments.AttachedFiles);
            phone.WillAnswer("Sim");
            await phone.Tap(() => attachments.RemoveImage(attachments.AttachedFiles.Single()));
            Assert.Equal("Anexo|Deseja remover o anexo?", phone.Alerts.Last());
            Assert.Empty(attachments.AttachedFiles);
            Assert.Empty(await App.MainDatabase.ListLocalAttachmentsBySchedulingIDAsync(5001));
        }

        [Fact]
        public async Task ConferenceShowsTheFourListsWithTotalsTheAttendantDataAndTheAttachments()
        {
            var (phone, parts) = await Started(5001);
            var ratSvc = new RatServices();
            // Two typed-in parts are added directly through the service; both then have their
            // settings set, so they count as classified.
            await ratSvc.AddSinglePart("Kit de vedação", null, "1", 5001);
            await ratSvc.AddSinglePart("Bomba d'água", "350", "2", 5001);
            foreach (var point in (await RatRequest.ListPointPartsBySchedulingIdAsync(5001)).Where(p => p.PartName != null))
            {
                await ratSvc.UpdateSettingsForPoint(point.Id, 1, 3, null, null, point.TypeInfoId);
            }
            // The brush was not used at all: both go back.
            var brush = (await RatRequest.ListPointPartsBySchedulingIdAsync(5001)).Single(p => p.PointPartOSId == 7001);
            // The brush came with quantity 2. Two "-" taps bring it to 0 applied, so both pieces
            // appear as returns.
            await ratSvc.UpdateQuantityForPoint(brush.Id, "-");
            await ratSvc.UpdateQuantityForPoint(brush.Id, "-");
            parts.ViewModel.RegisterLaborPartsRequest = "1";
            parts.ViewModel.RegisterLaborPartsBudget = "3.5";
            // The parts step needs the labour estimates and a photo before it will move to the
            // attendant form.
            await phone.Tap(() => parts.ViewModel.TakeNewPicture());
            await phone.Tap(() => parts.ViewModel.NavigateNext());
            var form = (await phone.WaitFor<RatAttendant>()).ViewModel;
            Fill(form);
            await phone.Tap(() => form.NavigateNext());

            var conference = (await phone.WaitFor<RatConference>()).ViewModel;
            // Only PartName is filled on the typed-in parts, so they are listed by name. Each
            // shows quantity 1.
            Assert.Equal(new[] { "Kit de vedação 1" }, conference.RequestedParts.Select(p => p.PartName + " " + p.Quantity));
            Assert.Equal(new[] { "Bomba d'água 1" }, conference.BudgetParts.Select(p => p.PartName + " " + p.Quantity));
            Assert.Equal(new[] { "PC-0101 0", "PC-0103 1" }, conference.AppliedParts.Select(p => p.PCodeTotvs + " " + p.Quantity));
            Assert.Equal(new[] { "PC-0101 2" }, conference.RegressParts.Select(p => p.PCodeTotvs + " " + p.Quantity));
            // The applied total sums quantities, 0 for PC-0101 plus 1 for PC-0103, giving 1. The
            // return total is the brush's 2.
            Assert.Equal((1, 1, 1, 2), (conference.RequestPartsTotal, conference.BudgetPartsTotal, conference.AppliedPartsTotal, conference.RegressPartsTotal));
            Assert.Equal(("S", "S", "S", "S"), (conference.HasRequestParts, conference.HasBudgetParts, conference.HasAppliedParts, conference.HasRegressParts));
            Assert.Equal(("1", "3.5"), (conference.RegisterLaborPartsRequest, conference.RegisterLaborPartsBudget));
            Assert.Equal(("95", "1200", "1235", "Paulo Mendes"), (conference.SelectedOrder.HourMeter, conference.SelectedOrder.KMInicial, conference.SelectedOrder.KMFinal, conference.SelectedOrder.ContactClientName));
            Assert.Single(conference.AttachedFiles);
            Assert.Equal(("S", true), (conference.ShowConference, conference.SkipAttendant));
            var order = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(5001);
            // By the time the conference opens, the order has its need-budget, need-parts and
            // bad-use answers stored as "Sim", "Sim" and "Não".
            Assert.Equal(("Sim", "Sim", "Não"), (order.EquipmentNeedBudget, order.EquipmentNeedParts, order.EquipmentHasBadUse));

            // Going back to the attendant form and forward again rebuilds the conference without
            // losing data, and from there the signature follows.
            await phone.Tap(conference.NavigateBackCommand);
            await phone.WaitFor<RatAttendant>();
            await phone.Tap(() => form.NavigateNext());
            conference = (await phone.WaitFor<RatConference>()).ViewModel;
            await phone.Tap(conference.NavigateNextCommand);
            await phone.WaitFor<RatSignature>();
        }

        [Fact]
        public async Task FinishedReportSignedOfflineIsSentByTheSyncButtonAndThenShownSynced()
        {
            var (phone, parts) = await Started(5003);
            await phone.Tap(() => parts.ViewModel.NavigateNext());
            var form = (await phone.WaitFor<RatAttendant>()).ViewModel;
            Fill(form);
            await phone.Tap(() => form.TakeNewPicture());
            await phone.Tap(() => form.NavigateNext());
            await phone.Tap((await phone.WaitFor<RatConference>()).ViewModel.NavigateNextCommand);
            var signature = await phone.WaitFor<RatSignature>();
            Find<SignaturePadView>(signature).Single().Strokes = new[] { new[] { new Point(5, 5), new Point(80, 30) } };

            // The phone has no connection when the report is signed: the job cannot send it, and
            // logs why; the sync button then says so and stays.
            var address = phone.Server.Url;
            phone.Server.Stop();
            await phone.Tap(signature.ViewModel.NavigateNextWithConfirmCommand);
            var finished = (await phone.WaitFor<RatFinished>()).ViewModel;
            await phone.Tap(() => finished.ForceToSync());
            // The failed attempt shows the app's default error message and keeps the sync button
            // visible.
            Assert.Equal((Services.API.Endpoints.ERROR_MESSAGE_DEFAULT, "S"), (finished.InfoSync, finished.ShowButtonSync));
            // The background job also fails; the test waits until two log entries mention
            // UpdateAttendant. The larger last argument gives it longer to get there.
            await phone.Until(async () => (await App.MainDatabase.ConnectionAsync.Table<Log>().ToListAsync()).Count(l => l.Message.Contains("UpdateAttendant")) == 2, 20000);
            // Nothing reached the server while it was down.
            Assert.Null(phone.Server.Store.ServiceOrders.Single(o => o.ID == 5003).Report);

            // Back online, the sync button sends it.
            using var server = Server.TechnicianServer.Start(address);
            await phone.Tap(() => finished.ForceToSync());
            var sent = server.Store.ServiceOrders.Single(o => o.ID == 5003);
            Assert.NotNull(sent.SyncedAt);
            // The manual sync sends the report with both attachments, and the sync button
            // disappears.
            Assert.Equal(2, sent.Attachments.Count);
            Assert.Equal("", finished.ShowButtonSync);

            // The job then reads the status: the finished page opened from the list shows it synced.
            await ShinyHost.Resolve<IJobManager>().Run("SyncTecnicos");
            Assert.Contains(server.Store.Requests, r => r.Path.EndsWith("/ListStatus"));
            await phone.Tap(finished.NavigateToRatCommand);
            var readOnly = await phone.WaitFor<RatConference>();
            // Opened from the finished page, the conference is read-only: ShowConference is empty
            // and Step is 6.
            Assert.Equal(("", 6), (readOnly.ViewModel.ShowConference, readOnly.ViewModel.Step));
            await phone.Tap(readOnly.ViewModel.NavigateToServiceOrdersCommand);
            var list = await phone.WaitFor<ServiceOrdersView>();
            await phone.Until(() => list.ViewModel.ServiceOrders?.Any(o => o.ScheduleId == 5003) == true);
            TapRow(phone, Find<ListView>(list).First(), list.ViewModel.ServiceOrders.ToList().FindIndex(o => o.ScheduleId == 5003));
            var reopened = (await phone.WaitFor<RatFinished>()).ViewModel;
            Assert.Equal("", reopened.ShowButtonSync);
            // Reopening the order from the list shows the stored synced status and no sync button.
            Assert.StartsWith("Dados sincronizados em", reopened.SelectedOrder.StatusApi);

            // Its sync button, tapped again, finds the report on the server and goes away.
            await phone.Tap(() => reopened.ForceToSync());
            Assert.Equal("", reopened.ShowButtonSync);
            Assert.StartsWith("Dados sincronizados em", reopened.InfoSync);
        }

        [Fact]
        public async Task SkippedAttendanceHasItsOwnFormPhotosAndSignatureAndIsSentTheSameWay()
        {
            var phone = await Phone.SignedIn();
            Due(phone, 5003);
            // A photo the technician took earlier with the phone's camera, in the gallery.
            var gallery = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Pictures", "Gallery");
            // Deleting the gallery folder first leaves only the photo taken below in it, so the
            // first attachment can be checked by path.
            if (System.IO.Directory.Exists(gallery))
            {
                System.IO.Directory.Delete(gallery, true);
            }
            // Takes a photo through the media plugin into the Gallery folder; its Path is what the
            // form must attach first.
            var earlier = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions { Directory = "Gallery", Name = "fachada" });
            var pending = await Open<PendingServiceOrderView>(phone, 5003);
            phone.WillAnswer("Sim");
            // "Sim" confirms skipping, which opens the skip form instead of the kilometre and
            // parts steps.
            await phone.Tap(pending.ViewModel.ServiceOrderSkipAttendantCommand);

            var form = (await phone.WaitFor<RatSkipAttendant>()).ViewModel;
            async Task<string> Next()
            {
                await phone.Tap(() => form.NavigateNext());
                return phone.Alerts.LastOrDefault();
            }
            Assert.Equal("Ops!|Informe o serviço realizado!", await Next());
            form.RegisterServicesPerformed = "Cliente fechado; visita não realizada.";
            form.EquipmentOccurence = form.EquipmentOccurenceOptionsList.First();
            form.RegisterKMInicial = "1200";
            form.RegisterKMFinal = "1190";
            Assert.Equal("Ops!|KM inicial maior que o KM final!", await Next());
            form.RegisterKMFinal = "1235";
            // A lone "-" does not count as a client name.
            form.ContactName = "-";
            Assert.Equal("Ops!|Informe o nome do cliente!", await Next());
            form.ContactName = "Paulo Mendes";
            form.ContactEmail = "paulo.mendes@monteazul.example";
            // The skip left finish and departure at 00:00 and recorded no arrival.
            Assert.Equal("Ops!|Os horários estão com a ordem cronológica errada!", await Next());
            form.HourFinish = form.HourDeparture = DateTime.Now.TimeOfDay;
            // After the times are fixed, the missing arrival date fails the schedule-date check.
            // Today's date and an arrival equal to the start time fix it.
            Assert.Equal("Ops!|O atendimento OS-000483 está com a data diferente do agendamento!", await Next());
            form.DateArrival = DateTime.Today;
            form.HourArrival = form.HourStart;

            await phone.Tap(() => form.AttachPictureFromGallery());
            await phone.Tap(() => form.TakeNewPicture());
            // The gallery photo comes first and the camera photo second.
            Assert.Equal(new[] { earlier.Path }, form.AttachedFiles.Take(1).Select(f => f.FilePath));
            Assert.Equal(2, form.AttachedFiles.Count);
            await Next();

            var conference = (await phone.WaitFor<RatConference>()).ViewModel;
            // In this flow the conference reports SkipAttendant as false and still shows both
            // photos.
            Assert.False(conference.SkipAttendant);
            Assert.Equal(2, conference.AttachedFiles.Count);
            await phone.Tap(conference.NavigateNextCommand);
            var signature = await phone.WaitFor<RatSignature>();
            Find<SignaturePadView>(signature).Single().Strokes = new[] { new[] { new Point(5, 5), new Point(80, 30) } };
            await phone.Tap(signature.ViewModel.NavigateNextWithConfirmCommand);
            await phone.WaitFor<RatFinished>();

            var sent = phone.Server.Store.ServiceOrders.Single(o => o.ID == 5003);
            await phone.Until(() => sent.SyncedAt != null);
            // Three attachments are sent: the two photos plus the signature image.
            Assert.Equal(3, sent.Attachments.Count);
            var report = sent.Report.Value;
            // The report is marked as a skipped visit and carries the occurrence, the services
            // text and the contact name from the skip form.
            Assert.True(report.GetProperty("SkipAttendant").GetBoolean());
            Assert.Equal((form.EquipmentOccurenceOptionsList.First(), "Cliente fechado; visita não realizada.", "Paulo Mendes"),
                (report.GetProperty("Occurrence").GetString(), report.GetProperty("ServicesPerformed").GetString(), report.GetProperty("ContactClientName").GetString()));
        }

        [Fact]
        public async Task AppliedPartNeedsAClassificationAndARequestOnAPreventiveOrderCanBePreventive()
        {
            var (phone, parts) = await Started(5002);
            // The typed-in part becomes a request, which the preventive check below opens.
            await new RatServices().AddSinglePart("Escova macia 13 pol", null, "1", 5002);
            await phone.Tap(parts.ViewModel.NavigateListPartCommand, "3");
            var page = await phone.WaitFor<RatListParts>();
            await Check(phone, ListOf(page, page.ViewModel.ListParts), 0);
            await phone.Tap(page.ViewModel.ActionAddCommand);
            await phone.Until(() => phone.Top is PartsView p && p != parts);
            parts = (PartsView)phone.Top;
            // The part ticked in the list lands among the additional applied parts.
            Assert.Equal(new[] { "PC-0101" }, parts.ViewModel.AppliedAdditionalParts.Select(p => p.PCodeTotvs));
            await phone.Tap(() => parts.ViewModel.NavigateNext());
            // The step is blocked until every added part has its classification and reason.
            Assert.Equal("Ops!|Preencha as informações de classificação e motivo", phone.Alerts.Last());

            // An applied catalogue part: Carro, Recon or Estoque no cliente, and no preventive flag.
            TapRow(phone, ListOf(parts, parts.ViewModel.AppliedAdditionalParts), 0);
            var settings = (RatPointSettingsViewModel)(await phone.WaitFor<PointSettingsInfo>()).BindingContext;
            // An applied catalogue part offers three classifications and no preventive option.
            Assert.Equal(new[] { "Carro", "Recon", "Estoque no cliente" }, settings.RatClassifications.Select(c => c.Title));
            Assert.Equal("", settings.IsPreventive);
            settings.ReasonValue = 1;
            await phone.Tap(() => settings.Validate());
            // A reason alone is not enough; without a classification the save is refused.
            Assert.Equal("Ops!|Escolha a classificação", phone.Alerts.Last());
            // Classification 4 comes back as "Recon", and reason 1 as "Desgaste".
            settings.ClassificationValue = 4;
            await phone.Tap(settings.ActionSaveCommand);
            await phone.WaitFor<PartsView>();
            await phone.Until(() => parts.ViewModel.AppliedAdditionalParts.SingleOrDefault()?.ClassificationId == 4);
            Assert.Equal(("Recon", "Desgaste"), (parts.ViewModel.AppliedAdditionalParts[0].ClassificationFormat, parts.ViewModel.AppliedAdditionalParts[0].ReasonFormat));

            // A typed-in request on this preventive order (P48122) can be marked preventive.
            TapRow(phone, ListOf(parts, parts.ViewModel.RequestedParts), 0);
            settings = (RatPointSettingsViewModel)(await phone.WaitFor<PointSettingsInfo>()).BindingContext;
            // For the typed-in request, IsPreventive reads "s" and only Desgaste is offered.
            Assert.Equal("s", settings.IsPreventive);
            Assert.Equal(new[] { "Desgaste" }, settings.RatReasons.Select(r => r.Title));
            settings.ReasonValue = 1;
            settings.PreventiveValue = true;
            await phone.Tap(settings.ActionSaveCommand);
            await phone.WaitFor<PartsView>();
            // The flag is read through IsPreventitve, spelled as the model has it.
            await phone.Until(() => parts.ViewModel.RequestedParts.SingleOrDefault()?.IsPreventitve == true);

            // The request makes the labour estimate mandatory; "1" lets the step move on to the
            // attendant form.
            parts.ViewModel.RegisterLaborPartsRequest = "1";
            await phone.Tap(() => parts.ViewModel.NavigateNext());
            await phone.WaitFor<RatAttendant>();
        }

        /// <summary>
        /// A phone whose technician accepted the order, arrived and started the visit, put in that
        /// state through the app's own services (catalogue synced, orders loaded, the order saved
        /// as started, its points set), relaunched and opened from the order list as the app does.
        /// </summary>
        internal static async Task<(Phone, PartsView)> Started(int schedulingId, Action<Server.ServiceOrderData> onServer = null)
        {
            var phone = await Phone.SignedIn();
            // The server's order comes due before anything syncs, so the phone stores it as
            // scheduled for now.
            Due(phone, schedulingId);
            // Runs before the sync and the order download, so an edit to the server's order is
            // what the phone stores.
            onServer?.Invoke(phone.Server.Store.ServiceOrders.Single(o => o.ID == schedulingId));
            // The catalogue must be on the phone before the order's points are set, since the
            // parts pages list from it.
            await ShinyHost.Resolve<IJobManager>().Run(nameof(SyncRat));
            // Downloads the orders into the local database so that the order can be read and
            // updated below.
            await new ServiceOrdersService().ManagerServiceInfoApi();
            var order = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(schedulingId);
            order.IsAccepted = true;
            order.Status = 2;
            // Status 2 with StatusCode 3 is the state the relaunched app opens on the parts page.
            order.StatusCode = 3;
            order.KMInicial = "1200";
            order.KMFinal = "1235";
            // Arrival, start, finish and departure all get the current date. Only the arrival and
            // start times of day are set, so finish and departure stay at 00:00 until a test fills
            // them.
            order.ArrivalTime = order.StartTime = order.FinishTime = order.DepartureTime = DateTime.Now;
            order.ArrivalTimeSpan = order.StartTimeSpan = order.ArrivalTime.Value.TimeOfDay;
            await ServiceOrdersRequest.UpdateServiceOrderAsync(order);
            // Points are set after the order is saved, and before the relaunch reads them.
            await new RatServices().SetPointsAddInRat(schedulingId);

            // Relaunching makes the app rebuild its pages from the stored state instead of reusing
            // objects created above.
            phone.Launch();
            var parts = await Open<PartsView>(phone, schedulingId);
            // The page reloads its report as it appears; the technician types once it shows.
            await phone.WaitForJobs(300);
            return (phone, parts);
        }

        /// <summary>
        /// Home, the order list, a tap on the order: the page the app opens for its status.
        /// </summary>
        static async Task<T> Open<T>(Phone phone, int schedulingId) where T : Page
        {
            // Every navigation starts from HomeView, so Open fails if another page is on top.
            var home = await phone.WaitFor<HomeView>();
            await phone.Tap(((HomeViewModel)home.BindingContext).NavigateToServiceOrdersCommand);
            var list = await phone.WaitFor<ServiceOrdersView>();
            // The list fills asynchronously; the test waits until the order appears before looking
            // for its index.
            await phone.Until(() => list.ViewModel.ServiceOrders?.Any(o => o.ScheduleId == schedulingId) == true);
            var orders = list.ViewModel.ServiceOrders.ToList();
            // The row index comes from the view model's list, and the first ListView on the page
            // is taken to be the order list.
            TapRow(phone, Find<ListView>(list).First(), orders.FindIndex(o => o.ScheduleId == schedulingId));
            return await phone.WaitFor<T>();
        }

        /// <summary>
        /// The list on the page that shows these items (the view model's collection).
        /// </summary>
        static ListView ListOf(Page page, object items)
        {
            // Matching by reference ties the list to the exact collection instance passed, so a
            // rebuilt view model needs a fresh call. Single throws if no list, or more than one,
            // is bound to it.
            return Find<ListView>(page).Single(l => ReferenceEquals(l.ItemsSource, items));
        }

        /// <summary>
        /// The button of the row's cell as the list draws it for the item at index.
        /// </summary>
        static async Task Click(Phone phone, ListView list, int index, string text)
        {
            await phone.Tap(() =>
            {
                // Uses the cell the list has built for the row. The cast fails if the row template
                // is not a ViewCell.
                var cell = (ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[index];
                ((IButtonController)Find<Button>(cell.View).Single(b => b.Text == text)).SendClicked();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Ticks the checkbox of the row as the list draws it for the item at index.
        /// </summary>
        static async Task Check(Phone phone, ListView list, int index)
        {
            await phone.Tap(() =>
            {
                // Setting IsChecked on the rendered checkbox goes through the row's bindings, just
                // as a real tick would.
                var cell = (ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[index];
                // The row must hold exactly one checkbox.
                Find<CheckBox>(cell.View).Single().IsChecked = true;
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// The attendant form as the technician fills it in, finish and departure now.
        /// </summary>
        static void Fill(RatViewModel form)
        {
            // Leaves the kilometres and the photo alone: the kilometres come from Started or the
            // arrival form, and each test attaches its photo itself.
            form.HourMeterValue = "95";
            form.EquipmentOccurence = form.EquipmentOccurenceOptionsList.First();
            form.EquipmentWasFixed = "Sim";
            form.NeedsReVisit = "Não";
            form.RegisterRating = "9";
            form.RegisterServicesPerformed = "Troca do cabo de força.";
            form.ContactName = "Paulo Mendes";
            form.ContactOffice = "Zelador";
            form.ContactEmail = "paulo.mendes@monteazul.example";
            // Finish and departure are set to now, which is later than the start stored earlier,
            // so the times pass the order check.
            form.HourFinish = DateTime.Now.TimeOfDay;
            form.HourDeparture = form.HourFinish;
        }

        /// <summary>
        /// The server's order comes due now (the app lets a visit start at most eight hours ahead
        /// and wants it on the schedule's day).
        /// </summary>
        static void Due(Phone phone, int schedulingId)
        {
            // Changes only the server's copy; the phone sees it at the next order download.
            phone.Server.Store.ServiceOrders.Single(o => o.ID == schedulingId).ScheduledFor = DateTime.Now;
        }

        static void TapRow(Phone phone, ListView list, int index)
        {
            // Runs synchronously on the main thread, so the tap has been handled when the call
            // returns. No cell object is passed with the row index.
            phone.Device.RunOnMainSync(() => list.NotifyRowTapped(index, null));
        }

        /// <summary>
        /// Walks the logical tree depth first. It collects every descendant of type T, including
        /// those nested under an earlier match, and leaves out the root itself.
        /// </summary>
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
