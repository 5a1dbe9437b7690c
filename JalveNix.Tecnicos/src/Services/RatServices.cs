/*
 * Keeps a local catalog of equipment models, part categories, parts and equipment-part setup in
 * step with a REST service, and serves the RAT screens built on it. BackgroundSync compares the
 * server's Version and VersionSetup with the local "Rat" ConfigVersion row and reloads only the
 * block whose version changed. The order is models, categories, part page count, parts, then setup
 * page count and setup, and the row is written only after the run succeeds. The other methods
 * build step-dependent view models, choose a part's type info from its reason, contract coverage
 * and warranty category, and edit points, quantities, analyses and attachments in
 * App.MainDatabase.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.ServiceModels;
using JalveNix.Tecnicos.Services.API;
using JalveNix.Tecnicos.ViewModels;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Services
{
    /// <summary>
    /// ServiceURL, used for every RestHelperCore built here, is not declared in this class and so
    /// comes from ServiceBase.
    /// </summary>
    public class RatServices : ServiceBase
    {
        private bool CheckTypeInfoForPartBasicRules(ServiceOrder serviceOrder, Part part)
        {
            // True when either rule passes: the order's contract type appears in the part's
            // coverages, or the order is a warranty order and the part's category is in the
            // warranty list. part must not be null.
            return CheckRulesForContractCoverage(serviceOrder, part.Coverages) || CheckRulesForWarranty(serviceOrder, part?.CategoryName);
        }

        private bool CheckRulesForContractCoverage(ServiceOrder serviceOrder, List<string> partCoverages)
        {
            // This is a case-insensitive substring test, not an equality test. For example,
            // contract type "full" matches coverage "Full Service". An empty coverage list or a
            // null or empty ContractType gives false, and partCoverages itself must not be null.
            return serviceOrder != null && !string.IsNullOrEmpty(serviceOrder.ContractType) && partCoverages.Exists(x => x.Contains(serviceOrder.ContractType, StringComparison.InvariantCultureIgnoreCase));
        }

        public static bool CheckRulesForWarranty(ServiceOrder serviceOrder, string categoryName)
        {
            // serviceOrder must not be null because IsWarranty is read directly. Both the order's
            // warranty flag and the category must qualify.
            return CheckIsWarrantyByCategoryPart(categoryName, serviceOrder.IsWarranty);
        }

        private static List<BasicRatInfo> RatAllClassifications()
        {
            // A new list is built on every call, so callers can remove entries and set IsSelected
            // without affecting each other. The ids are the values stored in ClassificationId and
            // looked up by ListRatPointsBySchedulingId and RatClassifications.
            return new List<BasicRatInfo>
            {
                new BasicRatInfo{Id = 1, Title = "Preventiva"},
                new BasicRatInfo{Id = 2, Title = "Carro"},
                new BasicRatInfo{Id = 3, Title = "Requisição"},
                new BasicRatInfo{Id = 4, Title = "Recon"},
                new BasicRatInfo{Id = 5, Title = "Estoque no cliente"},
                new BasicRatInfo{Id = 6, Title = "Compra"}
            };
        }

        private static List<BasicRatInfo> RatAllReasons()
        {
            // This is also a fresh list on each call. RatReasons removes entries from it and marks
            // one as selected, and ListRatPointsBySchedulingId maps ReasonId to Title through it.
            return new List<BasicRatInfo>
            {
                new BasicRatInfo{Id = 1, Title = "Desgaste"},
                new BasicRatInfo{Id = 2, Title = "Garantia"},
                new BasicRatInfo{Id = 3, Title = "Mau uso"},
            };
        }

        private static List<int> ClassificationsForApplication()
        {
            // These three ids are the only classifications RatClassifications leaves for an
            // applied point that has a catalog PartId.
            return new List<int> { (int)ERatClassification.Recon, (int)ERatClassification.EstoqueNoCliente, (int)ERatClassification.Carro };
        }

        public static string QueryForRatPointPart()
        {
            // The left join keeps points with no matching part, and their P-prefixed columns come
            // back null. The aliases put the part's fields into separately named columns such as
            // PCategoryName, which the warranty checks in this class read from RatPointViewModel.
            return @"Select RP.*,
                        P.Description As PDescription, P.CodeTotvs As PCodeTotvs, P.CategoryName As PCategoryName, P.Coverage As PCoverage
                   from [RatPoint] As RP
                   Left Join [Part] As P
                     On RP.PartId = P.PartId ";
        }

        private static bool CheckIsWarrantyByCategoryPart(string categoryName, bool isWarranty)
        {
            // A missing category never counts as warranty, whatever the order's flag says.
            if (string.IsNullOrEmpty(categoryName))
            {
                return false;
            }

            if (!isWarranty)
            {
                return false;
            }

            // The name is lowercased and then compared exactly against eight fixed names, so case
            // is ignored but spelling, spacing and length must match. For example, "Baterias"
            // matches, while "Bateria" and "baterias " do not.
            if (categoryName.ToLower() == "peças de reparo"
                || categoryName.ToLower() == "carregadores"
                || categoryName.ToLower() == "lâmina"
                || categoryName.ToLower() == "lâminas"
                || categoryName.ToLower() == "filtros de pó/s"
                || categoryName.ToLower() == "peças consumíve"
                || categoryName.ToLower() == "porta disco"
                || categoryName.ToLower() == "baterias"

            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the message of the last load that ran: "Sucesso", the default error message, or
        /// "" when nothing needed loading or the version request failed.
        /// </summary>
        public async Task<string> BackgroundSync(CancellationToken token)
        {
            // user must be non-null, because every request below appends user.Id.
            User user = await App.MainDatabase.GetLastUserCredentialsAsync();
            // configVersion is null on a first run, and that makes both version comparisons below
            // take their load branch.
            ConfigVersion configVersion = await App.MainDatabase.GetConfigVersionByTitleAsync("Rat");
            string rtnBackground = "";
            int totalPages = 0;
            // One RestHelperCore is shared by every request in this run.
            RestHelperCore rest = new RestHelperCore(ServiceURL);
            bool runIsOK = false;

            // The token is checked once before the work starts and is also handed to Task.Run. A
            // cancellation surfaces as an exception from this await, not as a return value.
            await Task.Run(async () =>
            {
                token.ThrowIfCancellationRequested();
                // If the version request fails, isOk is false, both blocks are skipped and runIsOK
                // stays false, so nothing is written.
                var (isOk, dataInfo) = await GetLastVersion(user, rest);
                if (isOk)
                {
                    if (configVersion == null || configVersion.Version != dataInfo.Version) //Verificar se há diferenças na VERSION (modelo de equipamentos)
                    {
                        (isOk, rtnBackground) = await LoadEquipmentModels(user, dataInfo.Version, rest);
                        if (isOk)
                        {
                            (isOk, rtnBackground) = await LoadPartCategories(user, dataInfo.Version, rest);
                        }
                        if (isOk)
                        {
                            (isOk, totalPages) = await GetTotalPagesForParts(user, dataInfo.Version, rest);
                        }
                        if (isOk)
                        {
                            (isOk, rtnBackground) = await LoadParts(user, dataInfo.Version, totalPages, rest);
                        }

                        // A failed catalog step records no version, so the next sync loads it again.
                        runIsOK = isOk;
                    }
                }
                // isOk here is either the catalog block's result or, when that block was skipped,
                // the version request's result. A catalog failure therefore also skips the setup
                // block.
                if (isOk)
                {
                    if (configVersion == null || configVersion.VersionSetup != dataInfo.VersionSetup) //Verificar se há diferenças na VERSIONSETUP (itens que aparecem nos pontos de checagem)
                    {
                        if (isOk)
                        {
                            (isOk, totalPages) = await GetTotalPagesForSetup(user, dataInfo.VersionSetup, rest);
                        }
                        if (isOk)
                        {
                            (isOk, rtnBackground) = await LoadSetup(user, dataInfo.VersionSetup, configVersion, totalPages, rest);
                        }
                        // As in the catalog block, a failed setup load records no version.
                        runIsOK = isOk;
                    }
                }
                // Both Version and VersionSetup are written from dataInfo even when only one of
                // the two blocks ran; the other one's version did not change.
                if (runIsOK && configVersion == null)
                {
                    await App.MainDatabase.ConnectionAsync.InsertAsync(new ConfigVersion
                    {
                        Title = "Rat",
                        Version = dataInfo.Version,
                        VersionSetup = dataInfo.VersionSetup
                    });
                }
                else if (runIsOK && configVersion != null)
                {
                    configVersion.Version = dataInfo.Version;
                    configVersion.VersionSetup = dataInfo.VersionSetup;
                    await App.MainDatabase.ConnectionAsync.UpdateAsync(configVersion);
                }
            }, token);

            // When neither block runs, runIsOK stays false and no row is written, which matches
            // the case where nothing changed.
            return rtnBackground;
        }

        public async Task<(bool, LastVersion)> GetLastVersion(User user, RestHelperCore rest)
        {
            try
            {
                // Any exception, including a network or deserialization failure, becomes (false,
                // null). Callers must check the flag before using the LastVersion.
                var dataInfo = await rest.Get<LastVersion>(Endpoints.RAT_VERSION + "?userId=" + user.Id);
                return (true, dataInfo);
            }
            catch (Exception)
            {
                return (false, null);
            }
        }

        public async Task<(bool, string)> LoadEquipmentModels(User user, string version, RestHelperCore rest)
        {
            // The local read sits outside the try, so an exception from it reaches the caller
            // instead of becoming (false, message).
            var listEquipmentsDB = await RatRequest.ListEquipmentsAsync();
            List<Equipment> listInsert = new List<Equipment>();
            List<Equipment> listUpdate = new List<Equipment>();
            try
            {
                // Server items are matched to local rows by CodeTotvs. Matches go to the update
                // list, and the rest go to the insert list. Local rows the server no longer
                // returns are left as they are.
                foreach (var item in await rest.Get<List<EquipmentServiceModel>>(Endpoints.RAT_EQUIPMENTS + "?userId=" + user.Id + "&version=" + version))
                {
                    var equipment = listEquipmentsDB.Where(x => x.CodeTotvs == item.CodigoTotvs).FirstOrDefault();
                    if (equipment == null)
                    {
                        listInsert.Add(new Equipment(item));
                        continue;
                    }
                    listUpdate.Add(new Equipment(equipment, item));
                }

                if (listInsert != null && listInsert.Count > 0)
                {
                    // The second argument runs the whole batch in one transaction. Inserts are
                    // committed before the updates start, so a failed update still leaves the
                    // inserts in place.
                    await App.MainDatabase.ConnectionAsync.InsertAllAsync(listInsert, true);
                }

                if (listUpdate != null && listUpdate.Count > 0)
                {
                    await App.MainDatabase.ConnectionAsync.UpdateAllAsync(listUpdate, true);
                }
            }
            catch (Exception)
            {
                return (false, Endpoints.ERROR_MESSAGE_DEFAULT);
            }
            return (true, "Sucesso");
        }

        public async Task<(bool, string)> LoadPartCategories(User user, string version, RestHelperCore rest)
        {
            var listDb = await RatRequest.ListPartCategoriesAsync();
            List<PartCategory> listInsert = new List<PartCategory>();
            List<PartCategory> listUpdate = new List<PartCategory>();
            try
            {
                foreach (var item in await rest.Get<List<string>>(Endpoints.RAT_PART_CATEGORIES + "?userId=" + user.Id + "&version=" + version))
                {
                    // Categories arrive as plain strings and are matched to local rows by exact
                    // Title, so a change in case creates a new row.
                    var category = listDb.Where(x => x.Title == item).FirstOrDefault();
                    if (category == null)
                    {
                        listInsert.Add(new PartCategory(item));
                        continue;
                    }
                    listUpdate.Add(new PartCategory(category, item));
                }

                if (listInsert != null && listInsert.Count > 0)
                {
                    await App.MainDatabase.ConnectionAsync.InsertAllAsync(listInsert, true);
                }

                if (listUpdate != null && listUpdate.Count > 0)
                {
                    await App.MainDatabase.ConnectionAsync.UpdateAllAsync(listUpdate, true);
                }
            }
            catch (Exception)
            {
                return (false, Endpoints.ERROR_MESSAGE_DEFAULT);
            }
            return (true, "Sucesso");
        }

        public async Task<(bool, int)> GetTotalPagesForParts(User user, string version, RestHelperCore rest)
        {
            try
            {
                // On any failure the page count is 0 and the flag is false, and BackgroundSync
                // then skips LoadParts.
                int resultTotalPages = await rest.Get<int>(Endpoints.RAT_TOTAL_PAGES_PARTS + "?userId=" + user.Id + "&version=" + version);
                return (true, resultTotalPages);
            }
            catch (Exception)
            {
                return (false, 0);
            }
        }

        public async Task<(bool, string)> LoadParts(User user, string version, int totalPages, RestHelperCore rest)
        {
            // The local parts are read outside the try, so a failure here is not turned into the
            // error tuple.
            var listDb = await App.MainDatabase.ListLocalPartsAsync(true);
            List<Part> listInsert = new List<Part>();
            List<Part> listUpdate = new List<Part>();
            try
            {
                List<PartServiceModel> listData = new List<PartServiceModel>();

                // Pages are requested from index 0 to totalPages - 1, and all of them are gathered
                // in memory before any write. If any page fails, nothing from the run is written.
                for (int i = 0; i < totalPages; i++)
                {
                    var result = await rest.Get<List<PartServiceModel>>($"{Endpoints.RAT_PARTS}?userId={user.Id}&version={version}&paged={i}");
                    listData.AddRange(result);
                }

                foreach (var item in listData)
                {
                    // Parts are matched by CodeTotvs, the same key the equipment load uses.
                    var part = listDb.Where(x => x.CodeTotvs == item.CodigoTotvs).FirstOrDefault();
                    if (part == null)
                    {
                        listInsert.Add(new Part(item));
                        continue;
                    }
                    listUpdate.Add(new Part(part, item));
                }

                if (listInsert != null && listInsert.Count > 0)
                {
                    await App.MainDatabase.ConnectionAsync.InsertAllAsync(listInsert, true);
                }

                if (listUpdate != null && listUpdate.Count > 0)
                {
                    await App.MainDatabase.ConnectionAsync.UpdateAllAsync(listUpdate, true);
                }
            }
            catch (Exception)
            {
                return (false, Endpoints.ERROR_MESSAGE_DEFAULT);
            }
            return (true, "Sucesso");
        }

        public async Task<(bool, int)> GetTotalPagesForSetup(User user, string version, RestHelperCore rest)
        {
            try
            {
                int resultTotalPages = await rest.Get<int>(Endpoints.RAT_TOTAL_PAGES_SETUP + "?userId=" + user.Id + "&version=" + version);
                return (true, resultTotalPages);
            }
            catch (Exception)
            {
                return (false, 0);
            }
        }

        public async Task<(bool, string)> LoadSetup(User user, string version, ConfigVersion configVersion, int totalPages, RestHelperCore rest)
        {
            // listDb is read before the table is cleared; clearing empties it too, so the pairs
            // fetched then are all inserted again.
            var listDb = await App.MainDatabase.ListLocalSetupAsync();
            List<EquipmentPartSetup> listInsert = new List<EquipmentPartSetup>();
            List<EquipmentPartSetup> listUpdate = new List<EquipmentPartSetup>();
            try
            {
                List<EquipmentPartSetupServiceModel> listData = new List<EquipmentPartSetupServiceModel>();

                // When the stored setup version is missing or differs, the local table is dropped
                // and rebuilt from the server. If a later fetch fails, the table stays empty, and
                // because no version is recorded, the next sync rebuilds it.
                if (configVersion == null || configVersion.VersionSetup != version)
                {
                    await App.MainDatabase.ClearLocalSetupAsync();
                    listDb.Clear();
                }

                // The pages use the same 0-based paging as LoadParts.
                for (int i = 0; i < totalPages; i++)
                {
                    var result = await rest.Get<List<EquipmentPartSetupServiceModel>>($"{Endpoints.RAT_SETUP}?userId={user.Id}&version={version}&paged={i}");
                    listData.AddRange(result);
                }

                foreach (var item in listData)
                {
                    // A setup row is identified by the pair of PartId and EquipmentId, not by a
                    // single key.
                    var setup = listDb.Where(x => x.PartId == item.PartId && x.EquipmentId == item.EquipmentId).FirstOrDefault();
                    if (setup == null)
                    {
                        listInsert.Add(new EquipmentPartSetup(item));
                        continue;
                    }
                    listUpdate.Add(new EquipmentPartSetup(setup, item));
                }

                if (listInsert != null && listInsert.Count > 0)
                {
                    await App.MainDatabase.ConnectionAsync.InsertAllAsync(listInsert, true);
                }

                if (listUpdate != null && listUpdate.Count > 0)
                {
                    await App.MainDatabase.ConnectionAsync.UpdateAllAsync(listUpdate, true);
                }
            }
            catch (Exception)
            {
                return (false, Endpoints.ERROR_MESSAGE_DEFAULT);
            }
            return (true, "Sucesso");
        }

        public async Task<List<RatPointPartServiceModel>> LoadPartsBySchedulingId(int schedulingId, string ignorePoint)
        {
            RestHelperCore rest = new RestHelperCore(ServiceURL);
            try
            {
                // ignorePoint is passed into the query string as given. Any failure returns null
                // instead of an empty list, so callers must test for null.
                return await rest.Get<List<RatPointPartServiceModel>>($"{Endpoints.LIST_PARTS_SCHEDULING}?schedulingId={schedulingId}&ignorePoint={ignorePoint}");
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<List<RatPointViewModel>> ListRatPointsBySchedulingId(int schedulingId)
        {
            // The rows come from the RatPoint joined with Part query shape, one row per point.
            var pointParts = await RatRequest.ListPointPartsBySchedulingIdAsync(schedulingId);
            var reasons = RatAllReasons();
            var classifications = RatAllClassifications();
            var returnRatPoints = new List<RatPointViewModel>();
            foreach (var item in pointParts)
            {
                // First throws if a stored ClassificationId has no entry among the six fixed
                // classifications. The same holds for ReasonId and the three reasons.
                if (item.ClassificationId != null)
                {
                    item.ClassificationFormat = classifications.First(x => x.Id == item.ClassificationId.Value).Title;
                }
                if (item.ReasonId != null)
                {
                    item.ReasonFormat = reasons.First(x => x.Id == item.ReasonId.Value).Title;
                }
                // Only the first row for each PointPartOSId is kept, while rows without one are
                // always kept. For example, rows with ids 7, 7 and null give two results.
                if (item.PointPartOSId is null || !returnRatPoints.Exists(x => x.PointPartOSId == item.PointPartOSId))
                {
                    returnRatPoints.Add(item);
                }
            }

            return returnRatPoints;
        }

        /// <summary>
        /// step selects which parts of the view model are filled. Steps 1, 3 and 6 also load
        /// analysis notes, steps 3 and 6 also persist flags on the order, and any other step gets
        /// only ShowConference, the order and the step.
        /// </summary>
        public async Task<RatViewModel> GetRatVM(int selectedOrderId, int step)
        {
            RatViewModel ratVM = new RatViewModel();
            // The order's ScheduleId keys the point, analysis and attachment reads below.
            var order = await ServiceOrdersRequest.GetServiceOrderItemAsync(selectedOrderId);
            var pointParts = await ListRatPointsBySchedulingId(order.ScheduleId);
            var ratAnalysis = await RatRequest.ListAnalysisBySchedulingIdAsync(order.ScheduleId);
            ratVM.ShowConference = "S";
            DeviceHelper.WidthButtonAbsolute();
            if (step == 1)
            {
                ratVM.HeightPartsAdd = 135;
                ratVM.HeightPartsRB = 115;
                ratVM.RequestedParts = new ObservableCollection<RatPointViewModel>(pointParts.Where(x => x.TypeInfoId == (int)ERatTypeInfo.Requisição));
                ratVM.BudgetParts = new ObservableCollection<RatPointViewModel>(pointParts.Where(x => x.TypeInfoId == (int)ERatTypeInfo.Orçamento));
                // In step 1, applied parts are split by IsInPoint into parts that came with the
                // point and additional parts added on the RAT.
                ratVM.AppliedParts = new ObservableCollection<RatPointViewModel>(pointParts.Where(x => x.TypeInfoId == (int)ERatTypeInfo.Aplicação && x.IsInPoint));
                ratVM.AppliedAdditionalParts = new ObservableCollection<RatPointViewModel>(pointParts.Where(x => x.TypeInfoId == (int)ERatTypeInfo.Aplicação && !x.IsInPoint));
            }
            if (step == 1 || step == 3 || step == 6)
            {
                // Only the first analysis of each type is read, matching AddOrUpdateAnalysis,
                // which keeps one row per type.
                var applicationData = ratAnalysis.FirstOrDefault(x => x.TypeInfoId == (int)ERatTypeInfo.Aplicação);
                var requestedData = ratAnalysis.FirstOrDefault(x => x.TypeInfoId == (int)ERatTypeInfo.Requisição);
                var budgetData = ratAnalysis.FirstOrDefault(x => x.TypeInfoId == (int)ERatTypeInfo.Orçamento);
                ratVM.RegisterObsPartsAdd = applicationData?.Observation;
                ratVM.RegisterObsPartsRequest = requestedData?.Observation;
                ratVM.RegisterObsPartsBudget = budgetData?.Observation;
                ratVM.RegisterLaborPartsRequest = requestedData?.LaborEstimate;
                ratVM.RegisterLaborPartsBudget = budgetData?.LaborEstimate;
            }
            if (step == 2)
            {
                ratVM.ShowRegisterDateTimeRowHeight = true;
                // The occurrence options depend on the order's ContractEquipmentType.
                ratVM.EquipmentOccurenceOptionsList = ServiceOrdersRequest.ListAllOccurences(order.ContractEquipmentType);
                ratVM.EquipmentWasFixedOptionsList = new List<string>() { "Sim", "Não" };
                ratVM.NeedsReVisitOptionsList = new List<string>() { "Sim", "Não" };
                // Each empty answer is shown as the "Selecione" placeholder, while the raw value
                // is copied to the matching property unchanged.
                ratVM.EquipmentWasFixedText = !string.IsNullOrEmpty(order.EquipmentWasFixed) ? order.EquipmentWasFixed : "Selecione";
                ratVM.EquipmentOccurenceText = !string.IsNullOrEmpty(order.EquipmentOccurence) ? order.EquipmentOccurence : "Selecione";
                ratVM.NeedsReVisitText = !string.IsNullOrEmpty(order.NeedsReVisit) ? order.NeedsReVisit : "Selecione";
                ratVM.HourMeterValue = order.HourMeter;
                ratVM.EquipmentOccurence = order.EquipmentOccurence;
                ratVM.EquipmentWasFixed = order.EquipmentWasFixed;
                ratVM.NeedsReVisit = order.NeedsReVisit;
                ratVM.RegisterKMInicial = order.KMInicial;
                ratVM.RegisterKMFinal = order.KMFinal;
                ratVM.RegisterObservation = order.RegisterObservation;
                ratVM.RegisterServicesPerformed = order.RegisterServicesPerformed;
                ratVM.ContactName = order.ContactClientName;
                ratVM.ContactEmail = order.ContactClientEmail;
                ratVM.ContactPhone = order.ContactClientPhone;
                ratVM.ContactOffice = order.ContactClientOffice;
                ratVM.ShowRatingRowHeight = order.AllowRating;
                // Rating stays editable only while the order has no rating.
                ratVM.EnableRating = order.Rating == null;
                ratVM.ThirdSegment = TimelineSegmentBuilder.DoneMiddleSegment();
                ratVM.FourthSegment = TimelineSegmentBuilder.PendingMiddleSegment();
                if (order.Rating != null)
                {
                    ratVM.RegisterRating = DoubleHelperCore.ToStringPoint(order.Rating);
                }
            }
            if (step == 1 || step == 2 || step == 3 || step == 6)
            {
                // Step 5 is the only step handled here that does not load attachments.
                ratVM.AttachedFiles = await ListAttachmentsBySchedulingId(order.ScheduleId);
            }
            if (step == 3 || step == 6)
            {
                ratVM.HeightPartsAdd = 90;
                ratVM.HeightPartsRB = 80;
                // ratVM.SkipAttendant holds the negation of the order's flag.
                ratVM.SkipAttendant = !order.SkipAttendant;
                ratVM.RequestedParts = new ObservableCollection<RatPointViewModel>(pointParts.Where(x => x.TypeInfoId == (int)ERatTypeInfo.Requisição));
                ratVM.BudgetParts = new ObservableCollection<RatPointViewModel>(pointParts.Where(x => x.TypeInfoId == (int)ERatTypeInfo.Orçamento));
                // Unlike step 1, steps 3 and 6 keep every applied part in one list, whether or not
                // it came with the point.
                ratVM.AppliedParts = new ObservableCollection<RatPointViewModel>(pointParts.Where(x => x.TypeInfoId == (int)ERatTypeInfo.Aplicação));
                // Regress parts are applied point parts whose quantity was lowered below the
                // original amount; SetRegressParts then overwrites their Quantity with
                // PartsReturnInfo, on points read again so the applied list keeps its quantities.
                ratVM.RegressParts = new ObservableCollection<RatPointViewModel>(
                    SetRegressParts((await ListRatPointsBySchedulingId(order.ScheduleId)).Where(x => x.TypeInfoId == (int)ERatTypeInfo.Aplicação && x.IsInPoint && x.OriginalQuantity > x.Quantity).ToList()));
                // The three flags are derived from the lists just built and saved to the order, so
                // opening step 3 or 6 writes to the database. For example, one budget part with
                // reason Mau uso sets both the budget and bad-use flags.
                order.EquipmentNeedBudget = BoolHelperCore.ToStringBool(ratVM.BudgetParts.Count > 0);
                order.EquipmentNeedParts = BoolHelperCore.ToStringBool(ratVM.RequestedParts.Count > 0);
                order.EquipmentHasBadUse = BoolHelperCore.ToStringBool((ratVM.BudgetParts.ToList().Exists(x => x.ReasonId.HasValue && x.ReasonId.Value == (int)ERatReason.MauUso) || ratVM.RequestedParts.ToList().Exists(x => x.ReasonId.HasValue && x.ReasonId.Value == (int)ERatReason.MauUso)));
                await ServiceOrdersRequest.UpdateServiceOrderAsync(order);
                ratVM.ThirdSegment = TimelineSegmentBuilder.DoneMiddleSegment();
                ratVM.FourthSegment = TimelineSegmentBuilder.DoneMiddleSegment();
            }
            if (step == 5 || step == 6)
            {
                ratVM.ThirdSegment = TimelineSegmentBuilder.DoneMiddleSegment();
                ratVM.FourthSegment = TimelineSegmentBuilder.DoneMiddleSegment();
                ratVM.FifthSegment = TimelineSegmentBuilder.DoneEndSegment();
                ratVM.ShowButtonSync = "S";
                // The sync message and button stay visible until StatusApi starts with the synced
                // prefix. When it does, the button is hidden and no message is set.
                if (string.IsNullOrEmpty(order.StatusApi) || !order.StatusApi.StartsWith("Dados sincronizados"))
                {
                    ratVM.InfoSync = "Sua RAT foi finalizada e o atendimento está em processo de sincronização. Ao final o cliente receberá a RAT em formato PDF no e-mail informado";
                }
                else
                {
                    ratVM.ShowButtonSync = string.Empty;
                }
            }
            if (step == 6)
            {
                // Step 6 sets the conference flag to empty and keeps everything else from steps 3
                // and 5.
                ratVM.ShowConference = string.Empty;
            }
            ratVM.SelectedOrder = order;
            ratVM.Step = step;
            return ratVM;
        }

        public async Task<RatSkipAttendantViewModel> GetRatSkipAttendantVM(int selectedOrderId, int step)
        {
            RatSkipAttendantViewModel ratVM = new RatSkipAttendantViewModel();
            var order = await ServiceOrdersRequest.GetServiceOrderItemAsync(selectedOrderId);
            // Only step 1 fills the occurrence and register fields. Every step gets the
            // attachments, order and step.
            if (step == 1)
            {
                ratVM.EquipmentOccurenceOptionsList = ServiceOrdersRequest.ListSkipOccurences();
                ratVM.EquipmentOccurenceText = !string.IsNullOrEmpty(order.EquipmentOccurence) ? order.EquipmentOccurence : "Selecione";
                ratVM.EquipmentOccurence = order.EquipmentOccurence;
                ratVM.RegisterKMInicial = order.KMInicial;
                ratVM.RegisterKMFinal = order.KMFinal;
                ratVM.RegisterObservation = order.RegisterObservation;
                ratVM.RegisterServicesPerformed = order.RegisterServicesPerformed;
            }
            ratVM.AttachedFiles = await ListAttachmentsBySchedulingId(order.ScheduleId);
            ratVM.SelectedOrder = order;
            ratVM.Step = step;
            return ratVM;
        }

        public int CheckTypeInfoForReason(ERatTypeInfo ratTypeInfo, ServiceOrder serviceOrder, RatPointViewModel part, int? reasonInfo)
        {
            // Budget is the fallback. A trace: a point typed Requisição with reason Mau uso and no
            // PartName passes none of the checks below, so it gets Orçamento.
            int rtn = (int)ERatTypeInfo.Orçamento;
            // A point with a free-text PartName always keeps the type it was given, so the rules
            // below only judge catalog parts.
            if (!string.IsNullOrEmpty(part.PartName))
            {
                return (int)ratTypeInfo;
            }
            if (ratTypeInfo == ERatTypeInfo.Aplicação)
            {
                return (int)ratTypeInfo;
            }
            // Wear becomes a request only when the part's coverages include the order's contract
            // type. Otherwise it falls through to the warranty check.
            if (reasonInfo != null && reasonInfo.Value == (int)ERatReason.Desgaste && CheckRulesForContractCoverage(serviceOrder, part.Coverages))
            {
                return (int)ERatTypeInfo.Requisição;
            }
            if (reasonInfo != null && reasonInfo.Value == (int)ERatReason.Garantia)
            {
                // Warranty becomes a request only for a warranty order whose part category is in
                // the warranty list. Otherwise the result is the budget fallback.
                if (CheckRulesForWarranty(serviceOrder, part?.PCategoryName))
                {
                    return (int)ERatTypeInfo.Requisição;
                }
            }
            if (reasonInfo == null)
            {
                // With no reason chosen yet, the given type is kept instead of being demoted to
                // budget.
                return (int)ratTypeInfo;
            }
            return rtn;
        }

        public int SetTypeInfoForCoverageAndWarranty(ERatTypeInfo ratTypeInfo, ServiceOrder serviceOrder, Part part)
        {
            // Applied parts keep their type. A requested part stays requested only if coverage or
            // warranty backs it, and every other case, including a given Orçamento, becomes
            // Orçamento.
            int rtn = (int)ERatTypeInfo.Orçamento;
            if (ratTypeInfo == ERatTypeInfo.Aplicação)
            {
                return (int)ratTypeInfo;
            }
            if (ratTypeInfo == ERatTypeInfo.Requisição && CheckTypeInfoForPartBasicRules(serviceOrder, part))
            {
                rtn = (int)ERatTypeInfo.Requisição;
            }
            return rtn;
        }

        public List<BasicRatInfo> RatReasons(RatPointViewModel ratPoint, ServiceOrder serviceOrder)
        {
            var reasons = RatAllReasons();
            // The warranty reason is offered only for a non-generic equipment on a warranty order
            // whose part category qualifies.
            if (serviceOrder.EquipmentIsGeneric || !serviceOrder.IsWarranty || !CheckRulesForWarranty(serviceOrder, ratPoint.PCategoryName))
            {
                //Garantia
                reasons.RemoveAt(reasons.FindIndex(x => x.Id == (int)ERatReason.Garantia));
            }
            if (!string.IsNullOrEmpty(ratPoint.PartName) && ratPoint.TypeInfoId == (int)ERatTypeInfo.Requisição)
            {
                // Free-text parts typed as requests lose the misuse reason. FindIndex always finds
                // it, because the list was just built with all three reasons.
                reasons.RemoveAt(reasons.FindIndex(x => x.Id == (int)ERatReason.MauUso));
            }

            if (ratPoint.ReasonId != null)
            {
                // If the stored reason was removed above, for example a warranty reason on an
                // order that is no longer under warranty, First throws InvalidOperationException.
                reasons.First(x => x.Id == ratPoint.ReasonId.Value).IsSelected = true;
            }

            return reasons;
        }

        public List<BasicRatInfo> RatClassifications(RatPointViewModel ratPoint)
        {
            var classifications = RatAllClassifications();
            // An applied point without a catalog part can only be a purchase. Points of any other
            // type keep all six classifications.
            if (ratPoint.PartId == null && ratPoint.TypeInfoId == (int)ERatTypeInfo.Aplicação)
            {
                classifications.RemoveAll(x => x.Id != (int)ERatClassification.Compra);
            }
            else if (ratPoint.PartId != null && ratPoint.TypeInfoId == (int)ERatTypeInfo.Aplicação)
            {
                classifications.RemoveAll(x => !ClassificationsForApplication().Contains(x.Id));
            }

            if (ratPoint.ClassificationId != null)
            {
                classifications.First(x => x.Id == ratPoint.ClassificationId.Value).IsSelected = true;
            }

            return classifications;
        }

        public async Task UpdateSettingsForPoint(int id, int? reasonId, int? classificationId, bool? isPreventive, bool? isCritical, int ratTypeId)
        {
            // Only the ratTypeId argument always overwrites the stored value. Each nullable
            // argument left null keeps the stored value.
            var rp = await RatRequest.GetPointByPointIdAsync(id);
            rp.TypeInfoId = ratTypeId;
            if (reasonId != null)
            {
                rp.ReasonId = reasonId;
            }
            if (classificationId != null)
            {
                rp.ClassificationId = classificationId;
            }
            if (isPreventive != null)
            {
                rp.IsPreventitve = isPreventive.Value;
            }
            if (isCritical != null)
            {
                rp.IsCritical = isCritical.Value;
            }
            await RatRequest.UpdatePartPointAsync(rp);
        }

        public async Task RemovePoint(int pointId)
        {
            await RatRequest.RemovePointAsync(pointId);
        }

        public static async Task AddOrUpdateAnalysis(int schedulingId, RatAnalysis addAnalysisData, RatAnalysis requestAnalysisData, RatAnalysis budgetAnalysisData)
        {
            var ratAnalyses = await RatRequest.ListAnalysisBySchedulingIdAsync(schedulingId);
            // The three analysis rows are upserted from one read, and each call touches only the
            // row of its own type.
            await AddOrUpdateAnalysis(addAnalysisData, ratAnalyses, ERatTypeInfo.Aplicação);
            await AddOrUpdateAnalysis(requestAnalysisData, ratAnalyses, ERatTypeInfo.Requisição);
            await AddOrUpdateAnalysis(budgetAnalysisData, ratAnalyses, ERatTypeInfo.Orçamento);
        }

        private static async Task AddOrUpdateAnalysis(RatAnalysis analysisData, List<RatAnalysis> ratAnalyses, ERatTypeInfo ratTypeInfo)
        {
            if (ratAnalyses.Exists(x => x.TypeInfoId == (int)ratTypeInfo))
            {
                // Reusing the existing row's Id makes the update replace that row. It also changes
                // the Id on the caller's object, and analysisData must not be null.
                analysisData.Id = ratAnalyses.First(x => x.TypeInfoId == (int)ratTypeInfo).Id;
                await App.MainDatabase.UpdateLocalAnalysisAsync(analysisData);
            }
            else
            {
                await App.MainDatabase.AddLocalAnalysisAsync(analysisData);
            }
        }

        public async Task SetPointsAddInRat(int schedulingId)
        {
            // The points are converted before the clear so that the rows to add are already built.
            var pointsOS = await RatRequest.ListPointOSBySchedulingIdAsync(schedulingId);
            var ratPoints = new List<RatPoint>();
            foreach (var item in pointsOS)
            {
                ratPoints.Add(new RatPoint(item));
            }
            // Existing in-point rows for the scheduling are removed first. If the OS has no
            // points, the clear still runs and nothing is added.
            await RatRequest.ClearPointsInPointBySchedulingIdAsync(schedulingId);
            if (ratPoints.Count > 0)
            {
                await RatRequest.AddPointPartsInRat(ratPoints);
            }
        }

        public async Task<bool> UpdateQuantityForPoint(int pointId, string action)
        {
            var rp = await RatRequest.GetPointByPointIdAsync(pointId);
            // "-" decrements, and any other action string increments.
            if (action == "-")
            {
                rp.Quantity--;
            }
            else
            {
                rp.Quantity++;
            }
            // When an additional part reaches zero or less, nothing is saved and true is returned,
            // signalling that the row has run out. For example, Quantity 1 with "-" gives 0 and
            // returns true.
            if (rp.Quantity <= 0 && !rp.IsInPoint)
            {
                return true;
            }
            else if (rp.Quantity < 0)
            {
                // Only a part that came with the point can reach here below zero, and it is
                // clamped to 0 and saved.
                rp.Quantity = 0;
            }
            else if (rp.Quantity > rp.OriginalQuantity && rp.IsInPoint)
            {
                // A part that came with the point cannot exceed its original amount. For example,
                // OriginalQuantity 3 with Quantity 3 and "+" is saved as 3. A null
                // OriginalQuantity makes the comparison false, so no clamp happens.
                rp.Quantity = rp.OriginalQuantity.Value;
            }
            await RatRequest.UpdatePartPointAsync(rp);
            return false;
        }

        public async Task AddSinglePart(string registerPartName, string registerPartPrice, string ratTypeInfo, int schedulingId)
        {
            // ratTypeInfo must be a numeric string, or Int32.Parse throws FormatException. The
            // price is parsed to a nullable value through the helper.
            var rt = new RatPoint(registerPartName, DoubleHelperCore.TryParseNull(registerPartPrice), Int32.Parse(ratTypeInfo), schedulingId);
            await RatRequest.AddPointPartsInRat(new List<RatPoint>() { rt });
        }

        private List<RatPointViewModel> SetRegressParts(List<RatPointViewModel> pointParts)
        {
            // The list's objects are changed in place and returned, not copied.
            foreach (var item in pointParts)
            {
                item.Quantity = item.PartsReturnInfo;
            }
            return pointParts;
        }

        public async Task CheckCoverage()
        {
            var coverages = await RatRequest.ListCoveragesAsync();
            // Coverages are seeded only when the local table returns null or nothing, so repeated
            // calls do not add them again.
            if (coverages == null || coverages.Count == 0)
            {
                await RatRequest.AddCoverages();
            }
        }

        public async Task<ObservableCollection<AttachmentFiles>> RemoveAttachment(int schedulingId, string filePath)
        {
            // Both attachment methods return the list as reread from the database after the
            // change, not the caller's list with one entry changed.
            await App.MainDatabase.RemoveLocalRatAttachmentAsync(schedulingId, filePath);
            return await ListAttachmentsBySchedulingId(schedulingId);
        }

        public async Task<ObservableCollection<AttachmentFiles>> AddRegisterAttachment(int schedulingId, string filePath)
        {
            await RatRequest.AddRegisterAttachment(schedulingId, filePath);
            return await ListAttachmentsBySchedulingId(schedulingId);
        }

        public async Task<ObservableCollection<AttachmentFiles>> ListAttachmentsBySchedulingId(int schedulingId)
        {
            ObservableCollection<AttachmentFiles> AttachedFiles = new ObservableCollection<AttachmentFiles>();
            // Each stored attachment is wrapped by its FullPathName alone, and a scheduling with
            // none gives an empty collection.
            foreach (var item in await App.MainDatabase.ListLocalAttachmentsBySchedulingIDAsync(schedulingId))
            {
                AttachedFiles.Add(new AttachmentFiles(item.FullPathName));
            }
            return AttachedFiles;
        }

        public async Task UpdatePartsForAPI(int schedulingId)
        {
            var pointParts = await ListRatPointsBySchedulingId(schedulingId);
            var parts = pointParts.Where(x => x.TypeInfoId == (int)ERatTypeInfo.Aplicação && x.IsInPoint);
            // The ids of applied in-point parts are joined with commas, so ids 4 and 9 give "4,9",
            // and no parts give "". The service receives them as ignorePoint.
            var pointsPartsService = await LoadPartsBySchedulingId(schedulingId, string.Join(',', parts.Select(x => x.PointPartOSId)));
            // A null result from a failed request and an empty result are both ignored, and
            // nothing is added.
            if (pointsPartsService != null && pointsPartsService.Count > 0)
            {
                var ratPoints = new List<RatPoint>();
                foreach (var item in pointsPartsService)
                {
                    ratPoints.Add(new RatPoint(item, schedulingId));
                }
                await RatRequest.AddPointPartsInRat(ratPoints);
            }
        }

        public async Task SaveKMInfo(ServiceOrder serviceOrder)
        {
            var storedInfo = await RatRequest.GetInfoUser();
            // There is a single stored UserInfo, inserted on first use and updated afterwards, and
            // only LastKM changes.
            var infoUser = storedInfo ?? new UserInfo();
            infoUser.LastKM = serviceOrder.KMFinal;
            if (storedInfo == null)
            {
                await RatRequest.AddInfoUser(infoUser);
            }
            else
            {
                await RatRequest.UpdateInfoUser(infoUser);
            }
        }

        public async Task CheckAndUpdateSetup(CancellationToken token)
        {
            try
            {
                var configVersion = await App.MainDatabase.GetConfigVersionByTitleAsync("Rat");
                var listSetup = await App.MainDatabase.ListLocalSetupAsync();
                // With fewer than 10000 local setup rows, VersionSetup is blanked and saved, so
                // the check below runs BackgroundSync. BackgroundSync rereads this row and reloads
                // setup when the server's VersionSetup differs from the blank.
                if (configVersion != null && listSetup.Count < 10000)
                {
                    configVersion.VersionSetup = "";
                    await App.MainDatabase.ConnectionAsync.UpdateAsync(configVersion);
                }
                if (configVersion == null || string.IsNullOrEmpty(configVersion.VersionSetup))
                {
                    // This also runs on a first install, when no ConfigVersion row exists. Its
                    // return message is discarded.
                    await BackgroundSync(token);
                }
            }
            catch (Exception)
            {
            }
        }

        public void RemoveOldPhotos()
        {
            // Removal is delegated to the platform implementation of ILocalFilePathHelper resolved
            // through DependencyService.
            DependencyService.Get<ILocalFilePathHelper>().RemovePictures();
        }
    }
}
