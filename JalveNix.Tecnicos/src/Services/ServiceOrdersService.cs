/*
 * Keeps a technician's service orders in step between a REST API and the local SQLite store.
 * ManagerServiceInfoApi serializes downloads through a static semaphore and hands them to
 * ManagerServiceInfo, which calls LoadService and writes orders, occurrences and part points
 * locally. Acceptance, rollback and attendance results go out through UpdateScheduling,
 * RollbackScheduling and UpdateAttendant, which also uploads the attachment files the server asks
 * for. Work that must survive failures is stored as BackgroundTask rows, which BackgroundSync
 * replays by Title and keeps until a branch deletes them. LoadUpdateStatus and
 * ClearLocalOSOldsAsync refresh sync status and prune old local data, and most network methods
 * swallow exceptions and return null, false or empty results that callers have to check.
 */
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.ServiceModels;
using JalveNix.Tecnicos.Services.API;
using Dasync.Collections;
using Newtonsoft.Json;
using Shiny;
using Shiny.Jobs;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Services
{
    /// <summary>
    /// Every RestHelperCore built here starts from ServiceURL. The one lock field is static, so
    /// ManagerServiceInfoApi calls are serialized across all instances, not per instance.
    /// </summary>
    public class ServiceOrdersService : ServiceBase
    {
        #region [ Services ]
        /// <summary>
        /// Metodo para consumir o Listar OS da API
        /// </summary>
        /// <returns></returns>
        public async Task<(bool isOk, List<ServiceOrder> listOrder, List<OccurrenceOS> listOccurrences, List<RatPointOSPart> listPointParts)>
            LoadService(string excluedSchedulingIds = "", int? schedulingId = null)
        {
            RestHelperCore rest = new RestHelperCore(ServiceURL);
            List<ServiceOrder> listServiceOrder = new List<ServiceOrder>();
            List<OccurrenceOS> listOccurrences = new List<OccurrenceOS>();
            List<RatPointOSPart> listPointParts = new List<RatPointOSPart>();
            // The last stored credentials supply the userId. If none are stored, user is null, and
            // reading user.Id inside the try throws, which ends in the (false, null, null, null)
            // result.
            User user = await App.MainDatabase.GetLastUserCredentialsAsync();

            try
            {
                // The query always carries all three parameters. excluedSchedulingIds defaults to
                // empty, and a null schedulingId is formatted by string.Format as an empty string,
                // for example userId=7&excluedSchedulingIds=&id=.
                var listOSServiceModel = await rest.Get<List<OSItemServiceModel>>(
                    string.Format("{0}?userId={1}&excluedSchedulingIds={2}&id={3}", Endpoints.LIST_SERVICE_ORDER,
                    user.Id, excluedSchedulingIds, schedulingId));
                // Each downloaded item yields one ServiceOrder plus its occurrences and part
                // points. These are collected into three separate lists that ManagerServiceInfo
                // stores in different tables.
                foreach (var item in listOSServiceModel)
                {
                    listServiceOrder.Add(new ServiceOrder(item));
                    foreach (var o in item.ListOccurrence)
                    {
                        // Occurrences are keyed by ChamadoWeb with every "P" removed, so "P1234"
                        // becomes 1234. A value that is still not numeric throws, and the whole
                        // load then fails.
                        listOccurrences.Add(new OccurrenceOS(int.Parse(item.ChamadoWeb.Replace("P", "")), o));
                    }
                    // Parts may be null for an item; then no part points are added for it.
                    if (item.Parts != null)
                    {
                        foreach (var pp in item.Parts)
                        {
                            // Part points are tagged with the service-order data type so that
                            // ManagerServiceInfo can clear them by that type before inserting
                            // fresh ones.
                            listPointParts.Add(new RatPointOSPart(item.ID, ERatTypeData.OrdemDeServiços, pp));
                        }
                    }
                }
                return (true, listServiceOrder, listOccurrences, listPointParts);
            }
            catch (Exception)
            {

            }
            // An exception from the request, from parsing or from a model constructor discards
            // everything built so far and yields isOk false with null lists.
            return (false, null, null, null);
        }

        /// <summary>
        /// Metodo para consumir o AceitarOS da API
        /// </summary>
        /// <param name="schedulingAccept"></param>
        /// <param name="msg"></param>
        /// <param name="serviceOrder"></param>
        /// <returns></returns>
        public async Task<ResultReturn> UpdateScheduling(int schedulingAccept, string msg, ServiceOrder serviceOrder)
        {
            var rest = new RestHelperCore(ServiceURL);
            User user = await App.MainDatabase.GetLastUserCredentialsAsync();
            ResultReturn rtn = null;

            try
            {
                // A schedulingAccept of 1 is sent as an acceptance and any other value as a
                // refusal. msg travels with it; BackgroundSync passes the order's Justification
                // here.
                var data = new PostDataScheduling(user, serviceOrder, schedulingAccept == 1, msg);

                rtn = await rest.PostForm<ResultReturn, PostDataScheduling>(Endpoints.SAVE_SCHEDULING, data);
                // The reminder is set only when the server accepted an acceptance. Refusals, error
                // answers and null replies skip it.
                if (rtn != null && !rtn.Error && schedulingAccept == 1)
                {
                    // The local notification fires two hours before the schedule and is set only
                    // while that moment is still ahead. For example, a 14:00 visit confirmed at
                    // 11:30 gets a 12:00 reminder, but one confirmed at 12:30 gets none.
                    // ScheduleId is the notification id that CancelLocal later uses.
                    if (DateTime.Now < serviceOrder.ScheduleDate.AddHours(-2))
                    {
                        NotificationService.SetNotificationLocal("Atendimento", $"Você tem um atendimento confirmado para acontecer em 2 horas no endereço " +
                            $"{serviceOrder.CompanyLocalAddress} {serviceOrder.CompanyLocalNeighborhood}. Caso não possa, avise o cliente e o CCO o quanto antes.",
                            serviceOrder.ScheduleId, serviceOrder.ScheduleDate.AddHours(-2));
                    }
                }
                // A null reply becomes a generic error result. An exception inside the try skips
                // this check, so null is returned in that case.
                if (rtn == null)
                {
                    rtn = new ResultReturn("Ocorreu um erro", true);
                }
            }
            catch (Exception)
            {

            }
            return rtn;
        }

        /// <summary>
        /// Posts the rollback of a scheduling. An exception becomes an error result, but a null
        /// reply from PostForm is returned as null.
        /// </summary>
        public async Task<ResultReturn> RollbackScheduling(ServiceOrder serviceOrder)
        {
            var rest = new RestHelperCore(ServiceURL);
            User user = await App.MainDatabase.GetLastUserCredentialsAsync();
            ResultReturn rtn = null;

            try
            {
                var data = new PostDataRollbackScheduling(user, serviceOrder);

                rtn = await rest.PostForm<ResultReturn, PostDataRollbackScheduling>(Endpoints.ROLLBACK_SCHEDULING, data);
            }
            catch (Exception)
            {
                rtn = new ResultReturn("Ocorreu um erro", true);
            }
            return rtn;
        }

        /// <summary>
        /// Asks the server whether a schedule's attendance data has already arrived. If the request
        /// throws, the ResultReturnStatus built here is returned; a null reply is returned as null.
        /// </summary>
        public async Task<ResultReturnStatus> CheckSendInfo(int scheduleId, RestHelperCore rest)
        {
            ResultReturnStatus rtn = new ResultReturnStatus();
            try
            {
                rtn = await rest.Get<ResultReturnStatus>($"{Endpoints.CHECK_SYNC_SO}?scheduleId={scheduleId}");
            }
            catch (Exception)
            {

            }
            return rtn;
        }

        /// <summary>
        /// Metodo para consumir o AtenderOS da API
        /// </summary>
        /// <param name="serviceOrder"></param>
        /// <returns></returns>
        public async Task<ResultReturn> UpdateAttendant(ServiceOrder serviceOrder)
        {
            var rest = new RestHelperCore(ServiceURL);
            RatServices ratSvc = new RatServices();
            GeoLocalizationService geoSvc = new GeoLocalizationService();
            User user = await App.MainDatabase.GetLastUserCredentialsAsync();
            // This token source is not cancelled in this method. It only supplies a token to the
            // remote log calls and to the upload loop.
            CancellationTokenSource _cts = new CancellationTokenSource();
            // The server is asked first. When it reports the attendance as finished, nothing is
            // resent and only the local record is updated from the reported status.
            var itemSend = await CheckSendInfo(serviceOrder.ScheduleId, rest);
            ResultReturn rtn = null;

            if (!itemSend.Finish)
            {
                try
                {
                    // The last known position, RAT points, analyses and local attachments are
                    // gathered for the post. Only the attachment count goes into the form; the
                    // files themselves are uploaded afterwards.
                    var (lat, lng) = await geoSvc.GetLastLocation();
                    var pointParts = await ratSvc.ListRatPointsBySchedulingId(serviceOrder.ScheduleId);
                    var ratAnalyses = await RatRequest.ListAnalysisBySchedulingIdAsync(serviceOrder.ScheduleId);
                    var ratAttachments = await App.MainDatabase.ListLocalAttachmentsBySchedulingIDAsync(serviceOrder.ScheduleId);
                    var postData = new PostDataServiceOrder(user, serviceOrder, ratAttachments.Count, lat, lng, pointParts, ratAnalyses);
                    // The whole serialized payload is also sent as a remote log line through
                    // SendAPITest before the real post.
                    await BackgroundExecuteAPI(_cts.Token, "enviando os : " + JsonConvert.SerializeObject(postData));

                    // An error answer from the server is returned as an error with its message;
                    // otherwise rtn is set without an error.
                    var result = await rest.PostForm<ResultBaseAttendant, PostDataServiceOrder>(Endpoints.SAVE_SERVICE_ORDER, postData);
                    rtn = result.Error ? new ResultReturn(result.Message) : new ResultReturn();
                    // The upload step runs whatever the post answered. The server receives every
                    // local attachment path and returns the paths still to be sent, and only those
                    // are loaded and uploaded.
                    var listFiles = await CheckFilesUploadRat(serviceOrder.ScheduleId, ratAttachments, rest);
                    // async simples, sem passar itens
                    await listFiles.ToAsyncEnumerable().ParallelForEachAsync(async file =>
                    {
                        byte[] fileBytes = await ImageHelper.LoadImage(file);
                        await UploadRat(serviceOrder.ScheduleId, fileBytes, file, rest);
                    }, maxDegreeOfParallelism: 3, _cts.Token);
                }
                catch (Exception ex)
                {
                    // Failures are logged both locally and remotely. rtn keeps whatever the post
                    // set; if the failure came before the post, rtn is null and becomes the
                    // default error further down.
                    await LogService.InsertLogAsync(ex.StackTrace + " | " + ex.Message);
                    await BackgroundExecuteAPI(_cts.Token, "[erro] enviar os dados: " + ex.StackTrace + " | " + ex.Message);
                }
            }
            else
            {
                // A status starting with "Dados sincronizados" marks the order as synced with
                // Status 3 and StatusCode 6, the same pair that LoadUpdateStatus sets. Any other
                // finished status is still stored in StatusApi.
                if (itemSend.Status.StartsWith("Dados sincronizados"))
                {
                    serviceOrder.Status = 3;
                    serviceOrder.StatusCode = 6;
                }
                // The date is stored as text in dd/MM/yyyy HH:mm. ClearLocalOSOldsAsync only tests
                // it for emptiness.
                serviceOrder.DateAttendantApi = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                serviceOrder.StatusApi = itemSend.Status;
                await ServiceOrdersRequest.UpdateServiceOrderAsync(serviceOrder);
                // The finished attendance no longer needs the two-hour reminder set by
                // UpdateScheduling, which uses the same ScheduleId as its id.
                NotificationService.CancelLocal(serviceOrder.ScheduleId);
                // The server's status text is returned as a non-error result.
                rtn = new ResultReturn(itemSend.Status, false);
            }
            // rtn is still null here when the attendance path failed before the post returned.
            if (rtn == null)
            {
                rtn = new ResultReturn(Endpoints.ERROR_MESSAGE_DEFAULT, true);
            }
            return rtn;
        }

        /// <summary>
        /// Sends every local attachment path under AttendantID, which here carries the scheduling
        /// id, and returns the list the server answers with. On an exception the empty list is
        /// returned and nothing is uploaded. A null attachment list or a null reply makes Select or
        /// AddRange throw, which leads to that same empty result.
        /// </summary>
        public async Task<List<string>> CheckFilesUploadRat(int schedulingId, List<RatAttachment> attachments, RestHelperCore rest)
        {
            List<string> rtn = new List<string>();
            try
            {
                PostCheckBaseAttachment post = new PostCheckBaseAttachment()
                {
                    AttendantID = schedulingId,
                    FilesName = attachments.Select(x => x.FullPathName).ToList()
                };
                var result = await rest.PostForm<List<string>, PostCheckBaseAttachment>(Endpoints.CHECK_ATTACHMENTS_SO, post);
                rtn.AddRange(result);
            }
            catch (Exception)
            {

            }
            return rtn;
        }

        /// <summary>
        /// Uploads one file with AttendantID and FileName as form fields. Errors are swallowed and
        /// yield null, and UpdateAttendant ignores the result.
        /// </summary>
        public async Task<ResultReturn> UploadRat(int schedulingId, byte[] file, string fileName, RestHelperCore rest)
        {
            ResultReturn rtn = null;
            Dictionary<string, string> data = new Dictionary<string, string>();

            try
            {
                data.Add("AttendantID", schedulingId.ToString());
                data.Add("FileName", fileName);
                rtn = await rest.Upload<ResultReturn>(Endpoints.SAVE_ATTACHMENT_SO, file, fileName, data);
            }
            catch (Exception)
            {
            }
            return rtn;
        }


        /// <summary>
        /// Metodo para consumir o CarregarHistoricoAtendimento da API
        /// </summary>
        /// <param name="osID"></param>
        /// <returns></returns>
        public async Task<string> LoadHistoric(int osID)
        {
            RestHelperCore rest = new RestHelperCore(ServiceURL);
            // Local rows are read before the request, so the merge compares against the state at
            // the moment of the call.
            var listHistoricDB = await App.MainDatabase.GetLocalHistoricListByOSAsync(osID);
            User user = await App.MainDatabase.GetLastUserCredentialsAsync();
            List<HistoricAttendant> listInsert = new List<HistoricAttendant>();
            List<HistoricAttendant> listUpdate = new List<HistoricAttendant>();
            List<HistoricAttendant> listRemove = null;

            try
            {
                var listHistoric = await rest.Get<List<HistoricAttendantModel>>(
                    string.Format("{0}?userId={1}&osID={2}", Endpoints.LIST_HISTORIC_ATTENDANT, user.Id, osID));

                foreach (var item in listHistoric)
                {
                    // Matching uses Attchament_ID only, and the first local row with that id is
                    // taken.
                    var itemDB = listHistoricDB.Where(x => x.Attchament_ID == item.Attchament_ID).FirstOrDefault();

                    if (itemDB == null)
                    {
                        listInsert.Add(new HistoricAttendant(item, osID));
                    }
                    else
                    {
                        listUpdate.Add(new HistoricAttendant(itemDB, item));
                    }
                }

                // Deletes run first, then inserts, then updates. No transaction spans the three
                // steps, so an exception stops the remaining ones but keeps the writes already
                // made.
                if (listHistoricDB != null && listHistoricDB.Count > 0)
                {
                    // Example: with local ids {1,2,3} and server ids {2,4}, rows 1 and 3 are
                    // deleted, 4 is inserted and 2 is updated.
                    listRemove = listHistoricDB.Where(p => !listHistoric.Any(p2 => p2.Attchament_ID == p.Attchament_ID)).ToList();
                    if (listRemove != null && listRemove.Count > 0)
                    {
                        foreach (var itemRemove in listRemove)
                        {
                            await App.MainDatabase.ConnectionAsync.DeleteAsync(itemRemove);
                        }
                    }
                }

                if (listInsert != null && listInsert.Count > 0)
                {
                    // The second argument makes sqlite-net run the whole batch in one transaction.
                    await App.MainDatabase.ConnectionAsync.InsertAllAsync(listInsert, true);
                }

                if (listUpdate != null && listUpdate.Count > 0)
                {
                    await App.MainDatabase.ConnectionAsync.UpdateAllAsync(listUpdate, true);
                }
            }
            catch (Exception)
            {

            }
            // An empty string is returned whether the merge succeeded or failed.
            return string.Empty;
        }
        #endregion [ Services ]

        #region [ Publics ]
        /// <summary>
        /// Metodo para atualizar o status das OSs pendentes a partir da API
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<string> LoadUpdateStatus(CancellationToken token)
        {
            RestHelperCore rest = new RestHelperCore(ServiceURL);
            // All local orders are loaded so the answer can be matched against them. The pending
            // list only decides which ids are asked about.
            var serviceOrders = await ServiceOrdersRequest.GetServiceOrderListAsync();
            var serviceOrdersPendents = await ServiceOrdersRequest.ListServiceOrderCheckstatusAsync();

            try
            {
                if (serviceOrdersPendents != null && serviceOrdersPendents.Count > 0)
                {
                    // task em back
                    await Task.Run(async () =>
                    {
                        // A cancellation before the request throws OperationCanceledException, and
                        // the outer catch swallows it.
                        token.ThrowIfCancellationRequested();
                        // One request covers every pending ScheduleId, joined with commas, for
                        // example listIds=10,11,15.
                        var listAPI = await rest.Get<List<OSStatusUpdate>>(Endpoints.LIST_SO_STATUS +
                            "?listIds=" + string.Join(",", serviceOrdersPendents.Select(n => n.ScheduleId).ToArray()));
                        foreach (var item in listAPI)
                        {
                            // Answers for ids that have no local order are ignored.
                            var so = serviceOrders.Where(x => x.ScheduleId == item.Scheduling_ID).FirstOrDefault();

                            if (so != null)
                            {
                                so.StatusApi = item.Status;
                                // Synced orders get Status 3, StatusCode 6 and the sync date. All
                                // other answered orders only get the new StatusApi text.
                                if (item.Status.StartsWith("Dados sincronizados"))
                                {
                                    so.Status = 3;
                                    so.StatusCode = 6;
                                    so.DateAttendantApi = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                                }
                                await ServiceOrdersRequest.UpdateServiceOrderAsync(so);
                            }
                        }
                    }, token);
                }
            }
            catch (Exception)
            {

            }
            // Returns empty whether the update ran, was cancelled or failed.
            return string.Empty;
        }

        /// <summary>
        /// Posts a free-text message together with the user to the API message endpoint;
        /// BackgroundExecuteAPI uses it to ship log lines. Errors are logged locally and return
        /// null.
        /// </summary>
        public async Task<ResultAttendantAPI> SendAPITest(string msg)
        {
            ResultAttendantAPI rtn = null;
            User user = await App.MainDatabase.GetLastUserCredentialsAsync();
            RestHelperCore rest = new RestHelperCore(ServiceURL);
            try
            {
                var postData = new PostDataAPI(user, msg);
                rtn = await rest.PostForm<ResultAttendantAPI, PostDataAPI>(Endpoints.SAVE_API_MESSAGEM, postData);
            }
            catch (Exception ex)
            {
                await LogService.InsertLogAsync(ex.StackTrace + " | " + ex.Message);
            }
            return rtn;
        }

        /// <summary>
        /// Queues an acceptance or refusal for later delivery. ActionId holds the order's local Id,
        /// which the "Scheduling" branch of BackgroundSync looks up with GetServiceOrderItemAsync.
        /// </summary>
        public async Task BackgroundUpdateSchedulingAsync(ServiceOrder selectedOrder)
        {
            BackgroundTask item = new BackgroundTask()
            {
                ActionId = selectedOrder.Id,
                Title = "Scheduling",
                Close = false
            };
            await App.MainDatabase.ConnectionAsync.InsertAsync(item);
            // StartServiceBackground is not awaited, so this method returns as soon as the row is
            // stored, without waiting for the job.
            StartServiceBackground();
        }

        public async Task StartServiceBackground()
        {
            // Asks Shiny's job manager, resolved from ShinyHost, to run the job named
            // "SyncTecnicos" now.
            await ShinyHost.Resolve<IJobManager>().Run("SyncTecnicos");
        }

        public async Task ClearLocalOSOldsAsync()
        {
            // Nothing in this method catches exceptions. A failing read or delete propagates to
            // the caller, and deletions already made stay in place.
            var listOS = await ServiceOrdersRequest.GetServiceOrderListAsync();
            // History and part orders are read before any deletion so that they can be matched
            // later against the orders removed here.
            var listHistoric = await ServiceOrdersRequest.GetHistoricAttendantListAsync();
            // concluídas com 2 dias
            var list = listOS.Where(x => x.ScheduleDate < DateTime.Now.AddDays(-2) && x.Status == 1).ToList();
            var listParts = await PartOrdersRequest.GetPartOrderListAsync();
            // Collects the OSID of every deleted order; history rows are matched against these on
            // ChamadoWeb. Ages are counted from ScheduleDate. For example, at 10:00 today a Status
            // 1 order scheduled before 10:00 two days ago is removed.
            List<int> listIds = new List<int>();
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    listIds.Add(item.OSID);
                    await ServiceOrdersRequest.DeleteServiceOrderAsync(item);
                }
            }
            // atendidas com 3 dias
            list = listOS.Where(x => x.ScheduleDate < DateTime.Now.AddDays(-3) && x.Status == 2).ToList();
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    listIds.Add(item.OSID);
                    await ServiceOrdersRequest.DeleteServiceOrderAsync(item);
                }
            }
            // sincronizadas com 4 dias
            list = listOS.Where(x => x.ScheduleDate < DateTime.Now.AddDays(-4) && x.Status == 3 &&
                !string.IsNullOrEmpty(x.DateAttendantApi)).ToList();
            // Status 3 orders are removed after four days, but only once DateAttendantApi is set.
            // Those still lacking it are handled by the stamping loop below and can be removed on
            // a later run.
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    listIds.Add(item.OSID);
                    await ServiceOrdersRequest.DeleteServiceOrderAsync(item);
                }
            }
            if (listIds != null && listIds.Count > 0)
            {
                // History rows whose ChamadoWeb equals the OSID of a removed order are deleted.
                var listHistoricDelete = listHistoric.Where(x => listIds.Contains(x.ChamadoWeb)).ToList();
                if (listHistoricDelete != null && listHistoricDelete.Count > 0)
                {
                    foreach (var item in listHistoricDelete)
                    {
                        await ServiceOrdersRequest.DeleteHistoricAttendantAsync(item);
                    }
                }
            }

            list = listOS.Where(x => x.Status == 3 && string.IsNullOrEmpty(x.DateAttendantApi) &&
                !string.IsNullOrEmpty(x.StatusApi)).ToList();
            // Status 3 orders with a synced StatusApi but no DateAttendantApi get the current time
            // stamped and their reminder cancelled, which lets a later run remove them. listOS
            // predates the deletions, but these rows fail the four-day filter, which needs
            // DateAttendantApi, so none of them were deleted above.
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    if (item.StatusApi.StartsWith("Dados sincronizados"))
                    {
                        NotificationService.CancelLocal(item.ScheduleId);
                        item.DateAttendantApi = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                        await ServiceOrdersRequest.UpdateServiceOrderAsync(item);
                    }
                }
            }

            // exclui peças das OSs excluídas acima
            var listOSKept = await ServiceOrdersRequest.GetServiceOrderListAsync();
            if (listParts != null && listParts.Count > 0)
            {
                foreach (var item in listParts)
                {
                    // Only parts whose order this run removed; a part order whose order has not
                    // been downloaded yet stays.
                    if (listOS.ToList().Exists(x => x.ScheduleId == item.ScheduleId) && !listOSKept.Any(x => x.ScheduleId == item.ScheduleId))
                    {
                        // Part orders are deleted one at a time. An exception stops the loop and
                        // reaches the caller.
                        await PartOrdersRequest.DeletePartOrderAsync(item);
                    }
                }
            }
        }

        /// <summary>
        /// Replays queued BackgroundTask rows by Title. The result is empty when no row reported a
        /// problem; otherwise it is "retry" or an error message, and the last one seen wins.
        /// </summary>
        public async Task<string> BackgroundSync(CancellationToken token)
        {
            string rtnBackground = "";
            var list = await BackgroundTaskRequest.ListAllBackgroundAsync();
            User user = await App.MainDatabase.GetLastUserCredentialsAsync();

            // Nothing runs without at least one queued row and stored credentials.
            if (list != null && list.Count > 0 && user != null)
            {
                // The whole queue is sent as a remote log line before processing.
                await BackgroundExecuteAPI(token, "background: " + JsonConvert.SerializeObject(list));

                // task em back
                await Task.Run(async () =>
                {
                    foreach (var item in list)
                    {
                        // Cancellation is checked before each row, outside the per-row try. A
                        // cancel therefore leaves Task.Run, reaches the caller of BackgroundSync
                        // and leaves the remaining rows queued.
                        token.ThrowIfCancellationRequested();
                        // step marks a row whose handling threw, so that row gets UpdateItemAsync
                        // after the catch.
                        int step = 0;

                        try
                        {
                            // For Scheduling rows, ActionId is the order's local Id. The order's
                            // IsAccepted chooses accept (1) or refuse (0), sent with its
                            // Justification. On success a refused order is deleted locally and the
                            // row is removed; an error result keeps the row for the next run.
                            if (item.Title == "Scheduling")
                            {
                                var so = await ServiceOrdersRequest.GetServiceOrderItemAsync(item.ActionId);
                                if (so != null)
                                {
                                    ResultReturn rtn = await UpdateScheduling(so.IsAccepted ? 1 : 0, so.Justification, so);
                                    // A null rtn, which UpdateScheduling returns on its exception
                                    // path, throws here and is handled by the catch as step 1.
                                    if (rtn.Error)
                                    {
                                        rtnBackground = "retry";
                                    }
                                    else
                                    {
                                        if (!so.IsAccepted)
                                        {
                                            await ServiceOrdersRequest.DeleteServiceOrderAsync(so);
                                        }
                                        await BackgroundTaskRequest.DeleteItemAsync(item.Id);
                                    }
                                }
                                else
                                {
                                    // The order no longer exists locally, so the row has nothing
                                    // left to send and is dropped.
                                    await BackgroundTaskRequest.DeleteItemAsync(item.Id);
                                }
                            }
                            else if (item.Title == "Attendant")
                            {
                                // For Attendant rows, ActionId is a ScheduleId. Only attended
                                // orders whose StatusApi is not yet synced are sent.
                                var so = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(item.ActionId);

                                if (so != null && so.Status == (int)EStatusOS.Atendida && (string.IsNullOrEmpty(so.StatusApi) ||
                                    !so.StatusApi.StartsWith("Dados sincronizados")))
                                {
                                    // A successful send does not delete the row. It is removed
                                    // only through the else branch, once the order is missing, no
                                    // longer attended, or its StatusApi starts with "Dados
                                    // sincronizados".
                                    var rtn = await UpdateAttendant(so);

                                    if (rtn.Error)
                                    {
                                        rtnBackground = rtn.Message;
                                    }
                                }
                                else
                                {
                                    await BackgroundTaskRequest.DeleteItemAsync(item.Id);
                                }
                            }
                            else if (item.Title == "NotificationArchive")
                            {
                                var notification = await NotificationsRequest.GetNotificationItemAsync(item.ActionId);
                                // A non-empty result is treated as an error message and keeps the
                                // row for another run.
                                string returnRequest = await new NotificationService().UpdateNotification(notification);
                                if (!string.IsNullOrEmpty(returnRequest))
                                {
                                    rtnBackground = returnRequest;
                                }
                                else
                                {
                                    // An archived notification is deleted locally only after the
                                    // server has accepted the update.
                                    if (notification.IsArhive)
                                    {
                                        await NotificationsRequest.DeleteNotificationAsync(notification);
                                    }
                                    await BackgroundTaskRequest.DeleteItemAsync(item.Id);
                                }
                            }
                            else if (item.Title == "PartOrder")
                            {
                                // For PartOrder rows, ActionId is the part order's id. Accepted
                                // part orders are sent through PartOrdersService. Refused ones
                                // refuse the linked service order's scheduling, passing the part
                                // order's Justification.
                                PartOrdersService service = new PartOrdersService();
                                var partOrder = await PartOrdersRequest.GetPartOrderItemAsync(item.ActionId);
                                if (partOrder != null)
                                {
                                    var serviceOrder = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(partOrder.ScheduleId);
                                    // rtn stays null when the part order is refused and its
                                    // service order is missing. rtn.Error then throws into the
                                    // catch, and the row is marked with step 1.
                                    ResultReturn rtn = null;
                                    if (partOrder.Accepted)
                                    {
                                        rtn = await service.UpdateAttendant(partOrder);
                                    }
                                    else if (serviceOrder != null)
                                    {
                                        rtn = await UpdateScheduling(0, partOrder.Justification, serviceOrder);
                                    }

                                    if (rtn.Error)
                                    {
                                        rtnBackground = rtn.Message;
                                    }
                                    else
                                    {
                                        // After a successful refusal, both the service order and
                                        // the part order are deleted locally. In this branch the
                                        // queued row is deleted only when the part order itself is
                                        // missing.
                                        if (!partOrder.Accepted)
                                        {
                                            await ServiceOrdersRequest.DeleteServiceOrderAsync(serviceOrder);
                                            await PartOrdersRequest.DeletePartOrderAsync(partOrder);
                                        }
                                    }
                                }
                                else
                                {
                                    await BackgroundTaskRequest.DeleteItemAsync(item.Id);
                                }
                            }
                            else if (item.Title == "RollBack")
                            {
                                // For RollBack rows, ActionId is the local Id, as in Scheduling.
                                // An error result keeps the row and returns "retry".
                                var so = await ServiceOrdersRequest.GetServiceOrderItemAsync(item.ActionId);
                                if (so != null)
                                {
                                    ResultReturn rtn = await RollbackScheduling(so);
                                    if (rtn.Error)
                                    {
                                        rtnBackground = "retry";
                                    }
                                    else
                                    {
                                        await BackgroundTaskRequest.DeleteItemAsync(item.Id);
                                    }
                                }
                                else
                                {
                                    await BackgroundTaskRequest.DeleteItemAsync(item.Id);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // An exception is contained within its row, so the following rows are
                            // still processed.
                            step = 1;
                        }
                        if (step == 1)
                        {
                            await BackgroundTaskRequest.UpdateItemAsync(item.Id);
                        }
                    }
                }, token);
            }
            return rtnBackground;
        }

        /// <summary>
        /// Sends msg as a remote log line through SendAPITest on a pool thread when credentials
        /// exist. It returns empty on success or when there is no user, and otherwise the exception
        /// text, for example after a cancellation.
        /// </summary>
        public async Task<string> BackgroundExecuteAPI(CancellationToken token, string msg)
        {
            string rtnBackground = "";
            User user = await App.MainDatabase.GetLastUserCredentialsAsync();

            try
            {
                if (user != null)
                {
                    await Task.Run(async () =>
                    {
                        token.ThrowIfCancellationRequested();

                        await SendAPITest(msg);
                    }, token);
                }
            }
            catch (Exception ex)
            {
                rtnBackground = string.Format("BackgroundExecuteAPI {0}", ex);
            }
            return rtnBackground;
        }

        /// <summary>
        /// Metodo para carregar/Atualizar as informações das OSs
        /// </summary>
        /// <returns></returns>
        public async Task LoadAndUpdateServiceOrders(bool syncUpdateInfos = false)
        {
            // If the search returns null, neither branch runs and nothing is loaded.
            var serviceOrders = await ServiceOrdersRequest.ListServiceOrderBySearchAsync();
            // verificar se é a primeira vez que é carregado as os, caso for chamar a API passando item
            if (serviceOrders != null &&
                serviceOrders.Count == 0)
            {
                // An empty local store triggers one full download with no exclusions.
                serviceOrders = await ManagerServiceInfoApi();
            }
            else if (serviceOrders != null && serviceOrders.Count > 0)
            {
                // With syncUpdateInfos, every order with StatusCode up to Realizada is refreshed
                // by its ScheduleId, one request at a time. After that, one general download runs
                // excluding those same ScheduleIds, for example excluedSchedulingIds=10,11.
                if (syncUpdateInfos)
                {
                    // atualizar OSs abertas que pode ter sido modificados por posteriormente para que possam ser atualizadas nos aparelhos
                    var listSO = serviceOrders.Where(x => x.StatusCode <= (int)EStatus.Realizada);
                    foreach (var item in listSO)
                    {
                        await ManagerServiceInfoApi(schedulingId: item.ScheduleId);
                    }
                }

                // atualizar somente as OSs que estão abertas trazendo pelo geral com exclusão das pendentes
                await ManagerServiceInfoApi(
                    excluedSchedulingIds: string.Join(",", serviceOrders.Where(x => x.StatusCode <= (int)EStatus.Realizada).Select(x => x.ScheduleId)));
            }
        }

        /// <summary>
        /// Runs the same per-order refresh as the syncUpdateInfos branch above, without the general
        /// download that follows it there.
        /// </summary>
        public async Task UpdateInfoServiceOrders()
        {
            var serviceOrders = await ServiceOrdersRequest.ListServiceOrderBySearchAsync();
            if (serviceOrders != null && serviceOrders.Count > 0)
            {
                var listSO = serviceOrders.Where(x => x.StatusCode <= (int)EStatus.Realizada);
                foreach (var item in listSO)
                {
                    await ManagerServiceInfoApi(schedulingId: item.ScheduleId);
                }
            }
        }

        /// <summary>
        /// Método responsável por gerenciar e carregar as informações de ordem de serviços da api via serviço
        /// </summary>
        /// <returns></returns>
        public async Task<ObservableCollection<ServiceOrder>> ManagerServiceInfoApi(string excluedSchedulingIds = "", int? schedulingId = null)
        {
            // The list page's first load and the refresh that its spinner starts come in together:
            // one call at a time, so the second finds the orders the first stored and adds none twice.
            await ManagerLock.WaitAsync();
            try
            {
                return await ManagerServiceInfo(excluedSchedulingIds, schedulingId);
            }
            finally
            {
                // Released in finally, so a failing load does not block every later call.
                ManagerLock.Release();
            }
        }

        /// <summary>
        /// Static with a single slot, so one lock is shared by all ServiceOrdersService instances.
        /// </summary>
        private static readonly SemaphoreSlim ManagerLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Downloads through LoadService and writes the result locally in one of three modes. A
        /// general load (no schedulingId) inserts only unknown ScheduleIds. A single refresh copies
        /// local progress fields onto the downloaded order and updates it. An empty single answer
        /// deletes the local order. Returns the downloaded orders, or an empty collection when the
        /// load failed.
        /// </summary>
        private async Task<ObservableCollection<ServiceOrder>> ManagerServiceInfo(string excluedSchedulingIds, int? schedulingId)
        {
            (bool isOk, var listOrder, var listOccurrences, var listPointParts) = await LoadService(excluedSchedulingIds, schedulingId);
            ObservableCollection<ServiceOrder> serviceOrders = new ObservableCollection<ServiceOrder>();
            // Read before any writes, to decide which downloaded orders are new.
            ObservableCollection<ServiceOrder> serviceOrdersDB = await ServiceOrdersRequest.ListServiceOrderBySearchAsync();
            CancellationTokenSource _cts = new CancellationTokenSource();

            // A failed load writes nothing and returns the empty collection.
            if (isOk)
            {
                try
                {
                    foreach (var item in listOrder)
                    {
                        // Accepted orders are marked IsAccepted, and an accepted order arriving
                        // with StatusCode 0 starts as NaoAvaliada.
                        if (item.Status == (int)EStatusOS.Aceita)
                        {
                            item.IsAccepted = true;
                        }

                        if (item.Status == (int)EStatusOS.Aceita && item.StatusCode == 0)
                        {
                            item.StatusCode = (int)EStatus.NaoAvaliada;
                        }

                        serviceOrders.Add(item);
                        // Each downloaded order's old occurrences and part points are cleared
                        // before the bulk inserts below, so they do not double on every refresh.
                        // Occurrences are cleared by OSID and part points by ScheduleId.
                        await App.MainDatabase.ClearLocalOccurrencesByProtocolIdAsync(item.OSID);
                        await App.MainDatabase.ClearLocalRatPointOSPartByTypeAsync((int)ERatTypeData.OrdemDeServiços, item.ScheduleId);
                    }
                    if (!schedulingId.HasValue)
                    {
                        // primeira carga de OS
                        if (serviceOrdersDB == null || serviceOrdersDB.Count == 0)
                        {
                            // On the first load, everything downloaded is inserted.
                            await App.MainDatabase.ConnectionAsync.InsertAllAsync(serviceOrders, true);
                        }
                        else
                        {
                            // Otherwise only orders whose ScheduleId is not yet stored are
                            // inserted, and existing rows are not overwritten. For example, stored
                            // {10,11} and downloaded {11,12} inserts only 12.
                            var listSO = serviceOrdersDB.ToList().Select(x => x.ScheduleId);
                            var listNoExist = serviceOrders.ToList().Where(x => !listSO.Contains(x.ScheduleId)).ToList();
                            if (listNoExist != null && listNoExist.Count > 0)
                            {
                                await App.MainDatabase.ConnectionAsync.InsertAllAsync(listNoExist, true);
                            }
                        }
                    }
                    else if (schedulingId.HasValue && serviceOrders.Count > 0)
                    {
                        var soDB = serviceOrdersDB.FirstOrDefault(x => x.ScheduleId == schedulingId.Value);
                        // A single refresh only touches a stored order with Status up to Aceita;
                        // orders in later stages keep their local row.
                        if (soDB != null && soDB.Status <= (int)EStatusOS.Aceita)
                        {
                            // The stored row is fetched again and its device-side fields are
                            // copied onto the downloaded copy. The server's remaining data is then
                            // saved while the times, answers and statuses entered on the device
                            // survive.
                            var item = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(schedulingId.Value);

                            // First throws if the answer holds no order with this ScheduleId. The
                            // catch below then logs the error, after the per-order clearing has
                            // already run.
                            var soWS = listOrder.First(x => x.ScheduleId == schedulingId.Value);

                            soWS.ArrivalTime = item.ArrivalTime;
                            soWS.ArrivalTimeSpan = item.ArrivalTimeSpan;
                            soWS.DepartureTime = item.DepartureTime;
                            soWS.DepartureTimeSpan = item.DepartureTimeSpan;
                            soWS.FinishTime = item.FinishTime;
                            soWS.FinishTimeSpan = item.FinishTimeSpan;
                            soWS.StartTime = item.StartTime;
                            soWS.StartTimeSpan = item.StartTimeSpan;
                            soWS.HourMeter = item.HourMeter;
                            soWS.Id = item.Id;
                            soWS.IsAccepted = item.IsAccepted;
                            soWS.NeedsReVisit = item.NeedsReVisit;
                            soWS.RegisterObservation = item.RegisterObservation;
                            soWS.RegisterServicesPerformed = item.RegisterServicesPerformed;
                            soWS.StatusCode = item.StatusCode;
                            soWS.Status = item.Status;
                            soWS.StatusApi = item.StatusApi;
                            soWS.EquipmentWasFixed = item.EquipmentWasFixed;
                            soWS.DateAttendantApi = item.DateAttendantApi;
                            soWS.DateAttendantApp = item.DateAttendantApp;
                            soWS.DateSchedulingApi = item.DateSchedulingApi;
                            soWS.DateSchedulingApp = item.DateSchedulingApp;
                            soWS.FinishedDateTime = item.FinishedDateTime;
                            soWS.EquipmentOccurence = item.EquipmentOccurence;
                            soWS.EquipmentNeedBudget = item.EquipmentNeedBudget;
                            soWS.EquipmentHasBadUse = item.EquipmentHasBadUse;
                            soWS.EquipmentNeedParts = item.EquipmentNeedParts;
                            soWS.AttendantCostType = item.AttendantCostType;
                            soWS.KMInicial = item.KMInicial;
                            soWS.KMFinal = item.KMFinal;
                            soWS.RatingInfo = item.RatingInfo;
                            soWS.ContactClientName = item.ContactClientName;
                            soWS.ContactClientEmail = item.ContactClientEmail;
                            soWS.ContactClientPhone = item.ContactClientPhone;
                            soWS.ContactClientOffice = item.ContactClientOffice;
                            soWS.SkipAttendant = item.SkipAttendant;
                            await App.MainDatabase.ConnectionAsync.UpdateAsync(soWS);
                        }
                    }
                    else if (schedulingId.HasValue && serviceOrders.Count == 0)
                    {
                        // The server returned nothing for this ScheduleId, so the local order is
                        // deleted and the deletion is logged remotely.
                        var item = await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(schedulingId.Value);
                        await App.MainDatabase.ConnectionAsync.DeleteAsync(item);
                        await BackgroundExecuteAPI(_cts.Token, $"[OS] excluir: {schedulingId.Value}");
                    }

                    // ocorrências
                    if (listOccurrences != null && listOccurrences.Count > 0)
                    {
                        // Each list is inserted in its own transaction, already keyed by
                        // LoadService.
                        await App.MainDatabase.ConnectionAsync.InsertAllAsync(listOccurrences, true);
                    }
                    // pontos / partes
                    if (listPointParts != null && listPointParts.Count > 0)
                    {
                        await App.MainDatabase.ConnectionAsync.InsertAllAsync(listPointParts, true);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged remotely, and clears or inserts made before the
                    // failure remain.
                    await BackgroundExecuteAPI(_cts.Token, $"[erro] ManagerService: {schedulingId} | {ex.StackTrace} | {ex.Message}");
                }
            }
            // The downloaded orders are returned even after a caught error.
            return serviceOrders;
        }
        #endregion [ Publics ]
    }
}
