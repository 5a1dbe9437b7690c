/*
 * Loads the part orders assigned to the logged-in user from the server, keeps them in the local
 * database, and sends a technician's attendance back with its media files. LoadService fetches the
 * server items and maps them to PartOrder rows and point-part rows. ManagerServiceInfo then merges
 * those rows into storage in one of three ways, chosen by danfePV, and a static semaphore lets
 * only one merge run at a time. UpdateAttendant first asks the server whether the order is already
 * synced. If not, it posts the form, uploads only the files the server still lacks, and sends the
 * e-mail, and a failed step ends in one default error result. LoadUpdateStatus polls the status of
 * pending orders, and BackgroundUpdateAttendantAsync queues an order for the background service.
 */
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.ServiceModels;
using JalveNix.Tecnicos.Services.API;
using Dasync.Collections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JalveNix.Tecnicos.Services
{
    public class PartOrdersService : ServiceBase
    {

        /// <summary>
        /// Returns (true, orders, point parts) on success. Any exception inside the try gives
        /// (false, null, null), including a null list from the Get or a missing user, whose Id is
        /// read there. The three parameters go into the query string as given, without encoding.
        /// </summary>
        public async Task<(bool, List<PartOrder>, List<RatPointOSPart>)> LoadService(string excluedDanfeAndPV = "", string danfePV = "")
        {
            var rest = new RestHelperCore(ServiceURL);
            var listPartOrder = new List<PartOrder>();
            var listPointParts = new List<RatPointOSPart>();
            var userLogged = await App.MainDatabase.GetLastUserCredentialsAsync();

            try
            {
                var listData = await rest.Get<List<OSItemPartServiceModel>>(Endpoints.LIST_OS_PARTS + $"?userId={userLogged.Id}&excluedDanfeAndPV={excluedDanfeAndPV}&danfePV={danfePV}");
                foreach (var item in listData)
                {
                    listPartOrder.Add(new PartOrder(item));
                    if (item.Parts != null)
                        foreach (var p in item.Parts)
                        {
                            // Each part of an item becomes a RatPointOSPart tagged as the parts
                            // data type and tied to the item's SchedulingID. ManagerServiceInfo
                            // later replaces the stored copies of these rows.
                            listPointParts.Add(new RatPointOSPart(item.SchedulingID, ERatTypeData.Peças, p));
                        }
                }

                return (true, listPartOrder, listPointParts);
            }
            catch (Exception)
            {
                return (false, null, null);
            }
        }

        /// <summary>
        /// Asks whether this DANFE/PV pair was already delivered. It uses the caller's
        /// RestHelperCore. Exceptions are swallowed, so on failure the caller gets a newly built
        /// ResultReturnStatus, never null.
        /// </summary>
        public async Task<ResultReturnStatus> CheckSendInfo(string danfeNumber, string pv, RestHelperCore rest)
        {
            var rtn = new ResultReturnStatus();

            try
            {
                rtn = await rest.Get<ResultReturnStatus>(Endpoints.CHECK_SYNC_PARTOS + $"?danfeNumber={danfeNumber}&pv={pv}");
            }
            catch (Exception) { }

            return rtn;
        }

        /// <summary>
        /// Always returns a non-null result. An already-delivered order is not posted again.
        /// Instead it is stamped locally with the server status and returned as a success.
        /// Otherwise the steps run in order: post the data, check the attachments, upload, then
        /// e-mail, and each step only runs if the previous one succeeded.
        /// </summary>
        public async Task<ResultReturn> UpdateAttendant(PartOrder partOrder)
        {
            var rest = new RestHelperCore(ServiceURL);
            var geoSvc = new GeoLocalizationService();
            var serviceOrderSvc = new ServiceOrdersService();
            var user = await App.MainDatabase.GetLastUserCredentialsAsync();
            var _cts = new CancellationTokenSource();

            var resultDelivered = await CheckSendInfo(partOrder.DanfeNumber, partOrder.PV, rest);
            ResultReturn rtn = null;
            if (!resultDelivered.Finish)
            {

                try
                {
                    char[] delimiters = new char[] { '|' };
                    var arrayItem = new String[] { };

                    var (lat, lon) = await geoSvc.GetLastLocation();

                    // MediaFilePath holds file paths joined by '|'. For example, "a.jpg|b.jpg|"
                    // splits into two entries, and that count of 2 is posted with the data. A null
                    // path throws here and ends in the default error.
                    arrayItem = partOrder.MediaFilePath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    var data = new PostDataPartOrder(user, partOrder, arrayItem.Length, lat, lon);

                    // A null result, or one with Error set, leaves rtn null, so the method ends
                    // with the default error message.
                    var result = await rest.PostForm<ResultPartAttendant, PostDataPartOrder>(Endpoints.SAVE_PART_ORDER, data);


                    if (result != null && !result.Error)
                    {
                        rtn = new ResultReturn();

                        // The server returns the subset of file names it still needs. If that
                        // check fails, the list is null, no file is uploaded and the send fails.
                        var listAttachment = await CheckFilesUploadRat(partOrder.DanfeNumber, partOrder.PV, arrayItem, rest);

                        // At most three uploads run at once. A failed upload leaves its result (or
                        // null) in rtn, so the e-mail step is skipped.
                        if (listAttachment == null)
                            rtn = null;
                        else
                            await listAttachment.ParallelForEachAsync(async (file) =>
                            {
                                // Each file is read from its path into bytes and uploaded under
                                // that same path as its name.
                                var fileData = await ImageHelper.LoadImage(file);

                                var upload = await UploadRat(partOrder.DanfeNumber, partOrder.PV, fileData, file, rest);
                                if (upload == null || upload.Error)
                                    rtn = upload;
                            },
                            maxDegreeOfParallelism: 3, cancellationToken: _cts.Token);


                        // rtn is still the fresh ResultReturn unless the attachment check or an
                        // upload failed.
                        if (rtn != null && !rtn.Error)
                        {
                            // The server's e-mail reply becomes the returned result.
                            // SendEmailAttendant never returns null, so the Error check on the
                            // next line is always possible.
                            rtn = await SendEmailAttendant(partOrder.DanfeNumber, partOrder.PV, rest);
                            if (!rtn.Error)
                            {
                                // Stamps the time and the server message on the order, cancels its
                                // local notification and saves it. These are the same steps as the
                                // already-delivered branch, but StatusApi is taken from a
                                // different field.
                                partOrder.DateAttendantApi = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                                partOrder.StatusApi = rtn.Message;

                                NotificationService.CancelLocal(partOrder.IDPart);
                                await PartOrdersRequest.UpdatePartOrderAsync(partOrder);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    rtn = null;
                    // The error is sent to the log with its stack trace and message. rtn stays
                    // null, so the caller gets the default error.
                    await serviceOrderSvc.BackgroundExecuteAPI(_cts.Token, $"[erro part] enviar os dados: {e.StackTrace} | {e.Message}");
                }
            }
            else
            {
                partOrder.DateAttendantApi = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                // The server says this order is already synced, so its status is recorded locally
                // without sending anything again.
                partOrder.StatusApi = resultDelivered.Status;

                NotificationService.CancelLocal(partOrder.IDPart);
                await PartOrdersRequest.UpdatePartOrderAsync(partOrder);
                rtn = new ResultReturn(resultDelivered.Status, false);
            }

            // Every path that left rtn null ends here: a failed post, a failed attachment check or
            // an exception.
            if (rtn == null)
                rtn = new ResultReturn(Endpoints.ERROR_MESSAGE_DEFAULT, true);

            return rtn;
        }

        /// <summary>
        /// Returns the file names the server still needs. Any exception gives null, and this
        /// includes a null server reply, because AddRange throws on null.
        /// </summary>
        public async Task<List<string>> CheckFilesUploadRat(string danfeNumber, string pv, string[] files, RestHelperCore rest)
        {
            var rtn = new List<string>();

            try
            {
                var data = new PostCheckAttachmentPart()
                {
                    DanfeNumber = danfeNumber,
                    PV = pv,
                    FilesName = files.ToList()
                };
                var result = await rest.PostForm<List<string>, PostCheckAttachmentPart>(Endpoints.CHECK_ATTACHMENTS_PARTOS, data);

                rtn.AddRange(result);
            }
            catch (Exception) { rtn = null; }

            return rtn;
        }

        /// <summary>
        /// Sends the file bytes as an upload with DanfeNumber, PV and FileName as form values. Any
        /// exception gives null, and the caller treats that as a failed upload.
        /// </summary>
        public async Task<ResultReturn> UploadRat(string danfeNumber, string pv, byte[] file, string fileName, RestHelperCore rest)
        {
            ResultReturn rtn = null;
            var values = new Dictionary<string, string>();

            try
            {
                values.Add("DanfeNumber", danfeNumber);
                values.Add("PV", pv);
                values.Add("FileName", fileName);

                rtn = await rest.Upload<ResultReturn>(Endpoints.SAVE_ATTACHMENT_PARTOS, file, fileName, values);
            }
            catch (Exception) { }

            return rtn;
        }

        /// <summary>
        /// Sends the logged-in user's e-mail address as Data. A failed call is logged, and the
        /// method then returns an error result with a Portuguese connection message, so it never
        /// returns null.
        /// </summary>
        public async Task<ResultReturn> SendEmailAttendant(string danfeNumber, string pv, RestHelperCore rest)
        {
            var user = await App.MainDatabase.GetLastUserCredentialsAsync();
            ResultReturn result = null;
            var data = new PostPartSendEmail()
            {
                DanfeNumber = danfeNumber,
                PV = pv,
                Data = user.Email
            };
            try
            {
                result = await rest.PostForm<ResultReturn, PostPartSendEmail>(Endpoints.SEND_EMAIL_PART_ORDER, data);
            }
            catch (Exception ex) { await LogService.InsertLogAsync(ex.StackTrace + " | " + ex.Message); }

            if (result == null)
                return new ResultReturn("Ocorreu um erro de comunicação com o servidor. Por favor verifique a sua conexão e tente novamente mais tarde.", true);

            return result;
        }

        /// <summary>
        /// Sends the DanfeAndPV keys of all pending orders, joined by commas, in one request, then
        /// updates the matching local orders. The work runs under the token. Cancellation and all
        /// errors are swallowed, and the method always returns String.Empty.
        /// </summary>
        public async Task<string> LoadUpdateStatus(CancellationToken token)
        {
            var rest = new RestHelperCore(ServiceURL);
            var partOrders = await PartOrdersRequest.GetPartOrderAllListAsync();
            var partOrdersPendents = await PartOrdersRequest.ListPartOrdersCheckstatusAsync();

            try
            {
                if (partOrdersPendents != null && partOrdersPendents.Count > 0)
                {
                    await Task.Run(async () =>
                    {
                        token.ThrowIfCancellationRequested();
                        var listDanfeAndPV = string.Join(",", partOrdersPendents.Select(n => n.DanfeAndPV).ToArray());
                        foreach (var item in await rest.Get<List<PartStatusUpdate>>(Endpoints.LIST_PART_STATUS + $"?listIds={listDanfeAndPV}"))
                        {
                            // Matches against every stored order, not only the pending ones. A
                            // server entry with no local order is skipped.
                            var p = partOrders.Where(x => x.PV == item.PV && x.DanfeNumber == item.Danfe).FirstOrDefault();
                            if (p != null)
                            {
                                p.StatusApi = item.Status;
                                // A status starting with "Dados sincronizados" marks the order
                                // concluded: Status becomes Concluido, StatusCode becomes 3, and
                                // the date is stamped. Any other status only updates StatusApi.
                                if (item.Status.StartsWith("Dados sincronizados"))
                                {
                                    p.Status = (int)StatusPart.Concluido;
                                    p.StatusCode = 3;
                                    p.DateAttendantApi = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                                }

                                await PartOrdersRequest.UpdatePartOrderAsync(p);
                            }
                        }
                    }, token);
                }
            }
            catch (Exception) { }

            return String.Empty;
        }

        /// <summary>
        /// Inserts a BackgroundTask row with the order's Id, the title "PartOrder" and Close false,
        /// for the background service to pick up. With startService false the row is only queued,
        /// and the service is not started.
        /// </summary>
        public async Task BackgroundUpdateAttendantAsync(PartOrder selectedOrder, bool startService = true)
        {

            var serviceOrdersSVC = new ServiceOrdersService();

            var task = new BackgroundTask()
            {
                ActionId = selectedOrder.Id,
                Title = "PartOrder",
                Close = false
            };

            await App.MainDatabase.ConnectionAsync.InsertAsync(task);

            if (startService)
            {
                await serviceOrdersSVC.StartServiceBackground();
            }
        }

        public async Task<ObservableCollection<PartOrder>> ManagerServiceInfoApi(string excluedDanfeAndPV = "", string danfePV = "")
        {
            // The list page's first load and the refresh that its spinner starts come in together:
            // one call at a time, so the second finds the orders the first stored and adds none twice.
            await ManagerLock.WaitAsync();
            try
            {
                // The lock is released in finally, so an exception in the merge cannot block later
                // calls.
                return await ManagerServiceInfo(excluedDanfeAndPV, danfePV);
            }
            finally
            {
                ManagerLock.Release();
            }
        }

        /// <summary>
        /// The lock is static, so the one-at-a-time rule holds across all instances of this
        /// service.
        /// </summary>
        private static readonly SemaphoreSlim ManagerLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// If danfePV is empty, it runs a full sync that inserts orders not yet stored. If danfePV
        /// is given and the server returned orders, it refreshes that one stored row. If danfePV is
        /// given and the server returned nothing, it deletes that row. It returns the server's
        /// orders, not the database contents, and the collection is empty if the load failed.
        /// </summary>
        private async Task<ObservableCollection<PartOrder>> ManagerServiceInfo(string excluedDanfeAndPV, string danfePV)
        {
            var (isOk, listPartOrders, listPointParts) = await LoadService(excluedDanfeAndPV, danfePV);

            var partOrders = new ObservableCollection<PartOrder>();

            var partDB = await PartOrdersRequest.ListPartOrderSearchListAsync();
            var _cts = new CancellationTokenSource();

            var serviceOrderSvc = new ServiceOrdersService();

            if (isOk)
            {
                try
                {
                    foreach (var item in listPartOrders)
                    {
                        partOrders.Add(item);
                    }

                    if (String.IsNullOrEmpty(danfePV))
                    {
                        if (partDB == null || partDB.Count == 0)
                        {
                            await App.MainDatabase.ConnectionAsync.InsertAllAsync(partOrders, true);
                        }
                        else
                        {

                            // Example: stored keys {A, B} and server keys {B, C} insert only C.
                            // The stored row for B is left unchanged.
                            var listPartData = partDB.ToList().Select(x => x.DanfeAndPV);
                            var insertList = partOrders.ToList().Where(x => !listPartData.Contains(x.DanfeAndPV));

                            if (insertList != null && insertList.Count() > 0)
                            {
                                await App.MainDatabase.ConnectionAsync.InsertAllAsync(insertList, true);
                            }
                        }

                    }
                    else if (!String.IsNullOrEmpty(danfePV) && partOrders.Count > 0)
                    {
                        var item = partDB.FirstOrDefault(x => x.DanfeAndPV == danfePV);
                        // Only a stored row whose Status is at most Concluido is refreshed.
                        // danfePV "123|456" is split into DANFE "123" and PV "456" for the lookup.
                        if (item != null && item.Status <= (int)StatusPart.Concluido)
                        {
                            var partdbupdate = await PartOrdersRequest.GetPartOrderByDanfeAndPVAsync(danfePV.Split('|')[0], danfePV.Split('|')[1]);
                            // The server copy takes over the stored row's Id and the locally
                            // entered fields. UpdateAsync then overwrites that row with the server
                            // data while keeping the technician's input and statuses.
                            var part = listPartOrders.First(x => x.DanfeAndPV == danfePV);
                            part.Id = partdbupdate.Id;
                            part.MediaFilePath = partdbupdate.MediaFilePath;
                            part.DateAttendantApi = partdbupdate.DateAttendantApi;
                            part.DateAttendantApp = partdbupdate.DateAttendantApp;
                            part.RegisterObservation = partdbupdate.RegisterObservation;
                            part.Justification = partdbupdate.Justification;
                            part.StatusCode = partdbupdate.StatusCode;
                            part.Status = partdbupdate.Status;
                            part.Accepted = partdbupdate.Accepted;
                            part.StatusApi = partdbupdate.StatusApi;
                            await App.MainDatabase.ConnectionAsync.UpdateAsync(part);
                        }
                    }
                    else if (!String.IsNullOrEmpty(danfePV) && partOrders.Count == 0)
                    {
                        // The server no longer returns this order, so its local row is deleted and
                        // the deletion is logged.
                        var part = await PartOrdersRequest.GetPartOrderByDanfeAndPVAsync(danfePV.Split('|')[0], danfePV.Split('|')[1]);
                        await App.MainDatabase.ConnectionAsync.DeleteAsync(part);
                        await serviceOrderSvc.BackgroundExecuteAPI(_cts.Token, $"[Part] excluir: {danfePV}");

                    }

                    // Stored rows of the same point parts are deleted first, so a repeated sync or
                    // refresh adds none twice.
                    if (listPointParts != null && listPointParts.Count > 0)
                    {
                        var pointIds = listPointParts.Select(x => x.PointPartOSId).ToList();
                        // Only point-part rows of the parts data type with these ids are removed,
                        // so other data types stay untouched.
                        await App.MainDatabase.ConnectionAsync.Table<RatPointOSPart>().DeleteAsync(x => x.TypeDataId == (int)ERatTypeData.Peças && pointIds.Contains(x.PointPartOSId));
                        await App.MainDatabase.ConnectionAsync.InsertAllAsync(listPointParts, true);
                    }
                }
                catch (Exception e)
                {
                    // The error is logged and the orders added so far are still returned.
                    await serviceOrderSvc.BackgroundExecuteAPI(_cts.Token, $"[erro] ManagerService: {danfePV} | {e.StackTrace} | {e.Message}");
                }
            }

            return partOrders;
        }

        /// <summary>
        /// With no stored orders, it runs a full sync. Otherwise it can first refresh each open
        /// order one by one, and then fetches the server orders other than the open ones. Nothing
        /// happens if the stored list is null.
        /// </summary>
        public async Task LoadAndUpdatePartOrders(bool syncUpdateInfos = false)
        {
            var partOrders = await PartOrdersRequest.ListPartOrderSearchListAsync();

            if (partOrders != null && partOrders.Count == 0)
            {
                partOrders = await ManagerServiceInfoApi();
            }
            else if (partOrders != null && partOrders.Count > 0)
            {
                if (syncUpdateInfos)
                {
                    // An order counts as open when its StatusCode is at most Concluido.
                    var openOrders = partOrders.Where(x => x.StatusCode <= (int)StatusPart.Concluido);
                    foreach (var order in openOrders)
                    {
                        await ManagerServiceInfoApi(danfePV: order.DanfeAndPV);
                    }
                }

                // Example: open orders "1|10" and "2|20" give "1|10,2|20". This string is passed
                // as the exclusion filter, so the sync adds only orders that are not already open.
                var uniqueListIds = string.Join(",", partOrders.Where(x => x.StatusCode <= (int)StatusPart.Concluido).Select(x => x.DanfeAndPV));
                await ManagerServiceInfoApi(uniqueListIds);
            }
        }

        /// <summary>
        /// Refreshes each open stored order one at a time, and each refresh takes the shared lock.
        /// This method runs no full sync.
        /// </summary>
        public async Task UpdateInfoPartOrders()
        {
            var partOrders = await PartOrdersRequest.ListPartOrderSearchListAsync();

            if (partOrders != null && partOrders.Count > 0)
            {
                var openOrders = partOrders.Where(x => x.StatusCode <= (int)StatusPart.Concluido);
                foreach (var order in openOrders)
                {
                    await ManagerServiceInfoApi(danfePV: order.DanfeAndPV);
                }
            }
        }
    }
}
