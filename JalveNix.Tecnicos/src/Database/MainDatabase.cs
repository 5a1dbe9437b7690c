/*
 * Keeps the local SQLite store, through the sqlite-net library, behind one class. The constructor
 * opens a synchronous and an asynchronous connection to the same file and makes sure each stored
 * model has a table, so every other method assumes those tables exist. The methods read, search,
 * update and purge rows for service orders, part orders, RAT points, analyses and attachments,
 * guides, the parts catalog, notifications, background tasks and user data. Search methods build
 * SQL text and a list of positional arguments in the same order, so each ? matches the next
 * argument. Numeric filters such as ids and statuses are written into the SQL text, while free
 * text is passed as ? parameters.
 */
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace JalveNix.Tecnicos.Database
{
    public class MainDatabase
    {
        /// <summary>
        /// Used by most methods. It is a second connection to the same file as Connection, and both
        /// properties have public setters.
        /// </summary>
        public SQLiteAsyncConnection ConnectionAsync { get; set; }
        /// <summary>
        /// Only GetLocalServiceOrderList and GetLocalPartOrderList use this blocking connection.
        /// </summary>
        public SQLiteConnection Connection { get; set; }
        public MainDatabase(string dbPath)
        {
            // Both connections open the same dbPath, so rows written through one are visible to
            // the other once committed.
            Connection = new SQLiteConnection(dbPath);
            ConnectionAsync = new SQLiteAsyncConnection(dbPath);
            // CreateTableAsync creates the table when it is missing and, in sqlite-net, adds
            // columns for new model properties to an existing table. Wait blocks the constructor
            // until each call finishes, so the object is only returned once all these tables are
            // ready.
            ConnectionAsync.CreateTableAsync<ServiceOrder>().Wait();
            ConnectionAsync.CreateTableAsync<User>().Wait();
            ConnectionAsync.CreateTableAsync<Notification>().Wait();
            ConnectionAsync.CreateTableAsync<EquipmentParts>().Wait();
            ConnectionAsync.CreateTableAsync<BackgroundTask>().Wait();
            ConnectionAsync.CreateTableAsync<Log>().Wait();
            ConnectionAsync.CreateTableAsync<HistoricAttendant>().Wait();
            ConnectionAsync.CreateTableAsync<GuideGroup>().Wait();
            ConnectionAsync.CreateTableAsync<Guide>().Wait();
            ConnectionAsync.CreateTableAsync<OccurrenceOS>().Wait();
            ConnectionAsync.CreateTableAsync<PartOrder>().Wait();
            ConnectionAsync.CreateTableAsync<ConfigVersion>().Wait();
            ConnectionAsync.CreateTableAsync<Equipment>().Wait();
            ConnectionAsync.CreateTableAsync<PartCategory>().Wait();
            ConnectionAsync.CreateTableAsync<Coverage>().Wait();
            ConnectionAsync.CreateTableAsync<Part>().Wait();
            ConnectionAsync.CreateTableAsync<EquipmentPartSetup>().Wait();
            ConnectionAsync.CreateTableAsync<RatPoint>().Wait();
            ConnectionAsync.CreateTableAsync<RatAnalysis>().Wait();
            ConnectionAsync.CreateTableAsync<RatPointOSPart>().Wait();
            ConnectionAsync.CreateTableAsync<RatAttachment>().Wait();
            ConnectionAsync.CreateTableAsync<UserInfo>().Wait();
        }

        #region GERAIS

        /// <summary>
        /// Returns the first ConfigVersion whose Title matches exactly, or null when none does, for
        /// example after ClearLocalRatAsync has emptied the table.
        /// </summary>
        public async Task<ConfigVersion> GetConfigVersionByTitleAsync(string title)
        {
            return await ConnectionAsync.Table<ConfigVersion>().Where(x => x.Title == title).FirstOrDefaultAsync();
        }
        #endregion
        #region BACKGROUND
        /// <summary>
        /// Id is an int written into the SQL text, so only digits reach the statement. QueryAsync
        /// is used only to run the DELETE, and its result list is discarded.
        /// </summary>
        public async Task DeleteLocalBackgroundTaskAsync(int Id)
        {
            await ConnectionAsync.QueryAsync<BackgroundTask>($"DELETE FROM [BackgroundTask] Where [Id] = {Id};");
        }

        /// <summary>
        /// FindWithQueryAsync returns the first mapped row, or null when no row has this Id.
        /// </summary>
        public async Task<BackgroundTask> GetLocalBackgroundTaskAsync(int Id)
        {
            return await ConnectionAsync.FindWithQueryAsync<BackgroundTask>($"SELECT * FROM [BackgroundTask] Where [Id] = {Id} Limit 1;");
        }

        /// <summary>
        /// UpdateAsync matches the row by the object's primary key and returns the number of rows
        /// changed, which is 0 when no stored row has that key.
        /// </summary>
        public async Task<int> UpdateLocalBackgroundAsync(BackgroundTask backgroundTask)
        {
            return await ConnectionAsync.UpdateAsync(backgroundTask);
        }
        #endregion
        #region SERVICEORDER
        /// <summary>
        /// Keeps only rows with Status 3 and an empty DateAttendantApi and deletes the rest. Under
        /// SQL comparison rules, a NULL Status or NULL DateAttendantApi makes both conditions NULL
        /// rather than true, so those rows are kept as well. CreateTableAsync then makes sure the
        /// table is still present.
        /// </summary>
        public async Task ClearLocalServiceOrderListAsync()
        {
            await ConnectionAsync.QueryAsync<ServiceOrder>("DELETE FROM [ServiceOrder] Where ([Status] <> 3) OR ([Status] = 3 And [DateAttendantApi] <> '');");
            ConnectionAsync.CreateTableAsync<ServiceOrder>().Wait();
        }

        /// <summary>
        /// Leaves out rows with Status 0 or lower and puts the latest ScheduleDate first. The
        /// filter and the ordering run in SQL.
        /// </summary>
        public async Task<ObservableCollection<ServiceOrder>> GetLocalServiceOrderListAsync()
        {
            return new ObservableCollection<ServiceOrder>(await ConnectionAsync.Table<ServiceOrder>().Where(x => x.Status > 0).OrderByDescending(x => x.ScheduleDate).ToListAsync());
        }

        /// <summary>
        /// Runs the same Status &gt; 0 filter and descending ScheduleDate order as the method
        /// above.
        /// </summary>
        public async Task<ObservableCollection<ServiceOrder>> GetLocalServiceOrderAllListAsync()
        {
            return new ObservableCollection<ServiceOrder>(await ConnectionAsync.Table<ServiceOrder>().Where(x => x.Status > 0).OrderByDescending(x => x.ScheduleDate).ToListAsync());
        }

        /// <summary>
        /// Trace with status 2 and keyword "ab": the text becomes "... Where [Id] &gt; 0 And
        /// [Status] = 2 And ( [CompanyLocalAddress] like ? ... [EquipmentNumberSerie] like ?) Order
        /// By Id asc" with nine "%ab%" arguments. A null status or an empty keyword leaves out its
        /// own clause.
        /// </summary>
        public async Task<List<ServiceOrder>> GetLocalServiceOrderSearchListAsync(string keyword, int? status)
        {
            var strQuery = new StringBuilder();
            var args = new List<object>();
            // The "[Id] > 0" condition gives every later optional clause a Where to attach to with
            // "And".
            strQuery.Append($"SELECT * FROM [ServiceOrder] Where [Id] > 0 ");

            if (status != null)
            {
                // The status is an int written into the text, so no argument is added for it and
                // the argument list stays aligned with the keyword placeholders.
                strQuery.AppendFormat($" {(" And [Status] = " + status)}");
            }

            if (!String.IsNullOrEmpty(keyword))
            {
                strQuery.Append(" And (");
                strQuery.Append(" [CompanyLocalAddress] like ? Or [ServiceOrderNumber] like ? Or [WebOS] like ? ");
                strQuery.Append("Or [CompanyLocalName] like ? Or [ContactName] like ? Or [Issue] like ? ");
                strQuery.Append("Or [Occurrence] like ? Or [EquipmentName] like ? Or [EquipmentNumberSerie] like ?) ");
                // Nine copies of the same pattern, one for each ? in the three lines above.
                // Changing the column list means changing this count too.
                args.AddRange(Enumerable.Repeat<object>($"%{keyword}%", 9));
            }

            strQuery.Append(" Order By Id asc");

            return await ConnectionAsync.QueryAsync<ServiceOrder>(strQuery.ToString(), args.ToArray());
        }

        /// <summary>
        /// The query has no Order By, so when several rows have Status 2 and StatusCode above 1,
        /// SQLite decides which one FirstOrDefault returns. With no match the result is null.
        /// </summary>
        public async Task<ServiceOrder> GetLocalServiceOrderOpenListAsync()
        {
            var strQuery = new StringBuilder();
            strQuery.Append($"SELECT * FROM [ServiceOrder] Where ");

            strQuery.AppendFormat($"[Status] = 2 And [StatusCode] > 1");

            var list = await ConnectionAsync.QueryAsync<ServiceOrder>(strQuery.ToString());

            return list.FirstOrDefault();
        }

        /// <summary>
        /// Returns service orders whose Status is above 1. ClearLocalRatAsync uses this list to
        /// decide which schedules keep their RAT rows.
        /// </summary>
        public async Task<List<ServiceOrder>> ListLocalServiceOrderCheckStatusAsync()
        {
            return new List<ServiceOrder>(
                await ConnectionAsync.Table<ServiceOrder>().Where(x => x.Status > 1).ToListAsync());
        }

        /// <summary>
        /// Exact match on StatusCode, with no ordering.
        /// </summary>
        public async Task<List<ServiceOrder>> ListLocalServiceOrderByStatusCodeAsync(int statusCode)
        {
            return new List<ServiceOrder>(
                await ConnectionAsync.Table<ServiceOrder>().Where(x => x.StatusCode == statusCode).ToListAsync());
        }

        /// <summary>
        /// Picks Status 3 orders whose StatusApi is empty or does not begin with the sync marker
        /// text. ClearStatusAPIServiceOrderAsync blanks StatusApi on every row, which makes every
        /// Status 3 order match here again.
        /// </summary>
        public async Task<List<ServiceOrder>> ListLocalServiceOrderPendentsAsync()
        {
            return new List<ServiceOrder>(
                await ConnectionAsync.Table<ServiceOrder>().Where(x => x.Status == 3
                    && (string.IsNullOrEmpty(x.StatusApi) || !x.StatusApi.StartsWith("Dados sincronizados"))).ToListAsync());
        }

        /// <summary>
        /// Part-order counterpart of ListLocalServiceOrderCheckStatusAsync, keeping Status above 1.
        /// </summary>
        public async Task<List<PartOrder>> ListLocalPartOrderCheckStatusAsync()
        {
            return new List<PartOrder>(
                await ConnectionAsync.Table<PartOrder>().Where(x => x.Status > 1).ToListAsync());
        }

        /// <summary>
        /// Returns true when another open order (Status 1 or 2) for the same CompanyLocalCNPJ falls
        /// on the same calendar day. SQL narrows the rows by CNPJ and status, and the date and
        /// schedule checks then run in memory. A null CNPJ is sent as an empty string.
        /// </summary>
        public async Task<bool> HasMoreAttendantAsync(ServiceOrder serviceOrder)
        {
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append($"SELECT * FROM [ServiceOrder] Where ");

            strQuery.Append("[CompanyLocalCNPJ] = ? And [Status] > 0 And [Status] < 3");

            var lista = (await ConnectionAsync.QueryAsync<ServiceOrder>(strQuery.ToString(), serviceOrder.CompanyLocalCNPJ ?? string.Empty)).Where(x =>
            {
                // The >= and <= tests together require the same ScheduleDate.Date. The ScheduleId
                // test keeps the given order from matching itself. Example: two orders on 05/03
                // with ScheduleId 7 and 9 both match each other.
                return x.ScheduleDate.Date >= serviceOrder.ScheduleDate.Date &&
                   x.ScheduleId != serviceOrder.ScheduleId && x.ScheduleDate.Date <= serviceOrder.ScheduleDate.Date;
            }).ToList();

            return lista.Count > 0;
        }

        /// <summary>
        /// Same search as HasMoreAttendantAsync, but it also accepts Status 3 and returns the first
        /// matching order instead of a flag, or null when none matches.
        /// </summary>
        public async Task<ServiceOrder> HasMoreAttendantFinishAsync(ServiceOrder serviceOrder)
        {
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append($"SELECT * FROM [ServiceOrder] ");

            strQuery.Append("Where [CompanyLocalCNPJ] = ? And [Status] > 0 And [Status] <= 3");

            var lista = (await ConnectionAsync.QueryAsync<ServiceOrder>(strQuery.ToString(), serviceOrder.CompanyLocalCNPJ ?? string.Empty)).Where(x =>
            {
                if (x.ScheduleDate.Date >= serviceOrder.ScheduleDate.Date)
                {
                    // Besides same day and different schedule, both KMInicial and KMFinal must be
                    // filled in and not "-". An order whose mileage is still missing or marked "-"
                    // is skipped.
                    if (x.ScheduleDate.Date <= serviceOrder.ScheduleDate.Date && x.ScheduleId != serviceOrder.ScheduleId && x.KMInicial != "-" && x.KMFinal != "-" && !string.IsNullOrEmpty(x.KMInicial) && !string.IsNullOrEmpty(x.KMFinal))
                    {
                        return true;
                    }
                }

                return false;
            }).ToList();

            return lista.FirstOrDefault();
        }

        /// <summary>
        /// Id is interpolated as an int. The result is null when no row has it.
        /// </summary>
        public async Task<ServiceOrder> GetLocalServiceOrderItemAsync(int Id)
        {
            return await ConnectionAsync.FindWithQueryAsync<ServiceOrder>($"SELECT * FROM [ServiceOrder] Where [Id] = {Id} Limit 1;");
        }

        /// <summary>
        /// Order By Id makes the row with the lowest Id win when several rows share a ScheduleId.
        /// </summary>
        public async Task<ServiceOrder> GetLocalServiceOrderBySchedulingIDAsync(int schedulingID)
        {
            return await ConnectionAsync.FindWithQueryAsync<ServiceOrder>($"SELECT * FROM [ServiceOrder] Where [ScheduleId] = {schedulingID} Order By Id Limit 1;");
        }

        /// <summary>
        /// Finds other schedules whose visit overlaps dtArrival. A row matches when ArrivalTime
        /// &lt; dtArrival &lt; DepartureTime, its arrival is on or after midnight of dtArrival's
        /// day, and it is a different ScheduleId. Example with dtArrival at 14:00: a 13:00–15:00
        /// visit that day matches, a 15:00–16:00 visit does not, and a visit that started the
        /// previous evening does not either.
        /// </summary>
        public async Task<ObservableCollection<ServiceOrder>> GetLocalServiceOrderConflitAsync(DateTime dtArrival, int scheduleId)
        {
            return new ObservableCollection<ServiceOrder>(
                await ConnectionAsync.Table<ServiceOrder>().Where(x => x.ArrivalTime != null && x.DepartureTime != null &&
                    x.DepartureTime > dtArrival &&
                    x.ArrivalTime < dtArrival &&
                    x.ArrivalTime >= dtArrival.Date && x.ScheduleId != scheduleId).ToListAsync());
        }

        /// <summary>
        /// The Id is interpolated, and the result is null when the notification is absent.
        /// </summary>
        public async Task<Notification> GetLocalNotificationItemAsync(int Id)
        {
            return await ConnectionAsync.FindWithQueryAsync<Notification>($"SELECT * FROM [Notification] Where [Id] = {Id} Limit 1;");
        }

        /// <summary>
        /// The row is matched by primary key, and the number of changed rows is returned.
        /// </summary>
        public async Task<int> UpdateLocalNotificationAsync(Notification notification)
        {
            var rows = await ConnectionAsync.UpdateAsync(notification);

            return rows;
        }

        /// <summary>
        /// Loads the whole ServiceOrder table through the blocking Connection, with no status
        /// filter and no ordering.
        /// </summary>
        public ObservableCollection<ServiceOrder> GetLocalServiceOrderList()
        {
            return new ObservableCollection<ServiceOrder>(Connection.Table<ServiceOrder>().ToList());
        }

        public async Task<ObservableCollection<HistoricAttendant>> GetLocalHistoricListAsync()
        {
            return new ObservableCollection<HistoricAttendant>(await ConnectionAsync.Table<HistoricAttendant>().ToListAsync());
        }
        /// <summary>
        /// The OS id is matched against the ChamadoWeb column.
        /// </summary>
        public async Task<ObservableCollection<HistoricAttendant>> GetLocalHistoricListByOSAsync(int osID)
        {
            return new ObservableCollection<HistoricAttendant>(await ConnectionAsync.Table<HistoricAttendant>().Where(x => x.ChamadoWeb == osID).ToListAsync());
        }

        #endregion
        #region Local point
        /// <summary>
        /// InsertAllAsync with true runs all inserts in one transaction, so a failing row leaves
        /// none of the list inserted. It returns the number of rows inserted.
        /// </summary>
        public async Task<int> AddLocalPointsAsync(List<RatPoint> points)
        {
            var rows = await ConnectionAsync.InsertAllAsync(points, true);

            return rows;
        }

        /// <summary>
        /// All the coverages are inserted in a single transaction, and the inserted count is
        /// returned.
        /// </summary>
        public async Task<int> AddLocalCoverageAsync(List<Coverage> coverages)
        {
            var rows = await ConnectionAsync.InsertAllAsync(coverages, true);

            return rows;
        }

        #endregion
        #region GUIDES

        /// <summary>
        /// Loads all groups and sorts by Name in memory. orderAsc false gives descending order.
        /// </summary>
        public async Task<ObservableCollection<GuideGroup>> GetLocalGuideAsync(bool orderAsc = true)
        {
            var listResult = await ConnectionAsync.Table<GuideGroup>().ToListAsync();
            if (orderAsc)
            {
                listResult = listResult.OrderBy(x => x.Name).ToList();
            }
            else
            {
                listResult = listResult.OrderByDescending(x => x.Name).ToList();
            }
            return new ObservableCollection<GuideGroup>(listResult);
        }

        /// <summary>
        /// Sorts in memory, then Distinct removes duplicates using however Coverage defines
        /// equality while keeping the sorted order.
        /// </summary>
        public async Task<ObservableCollection<Coverage>> ListLocalCoveragesAsync(bool orderAsc = true)
        {
            var listResult = await ConnectionAsync.Table<Coverage>().ToListAsync();
            if (orderAsc)
            {
                listResult = listResult.OrderBy(x => x.Name).ToList();
            }
            else
            {
                listResult = listResult.OrderByDescending(x => x.Name).ToList();
            }
            return new ObservableCollection<Coverage>(listResult.Distinct());
        }

        /// <summary>
        /// The same "%keyword%" pattern fills both ? placeholders, so a null or empty keyword
        /// becomes "%%" and matches every non-null Name or CodigoTovts. Only "asc" or "desc" is
        /// ever written into the Order By.
        /// </summary>
        public async Task<ObservableCollection<GuideGroup>> GetGuideGroupSearchListAsync(string keyword, bool orderAsc = true)
        {
            var strQuery = new StringBuilder();
            strQuery.Append($"SELECT * FROM [GuideGroup] Where ");
            strQuery.Append("([Name] like ? Or [CodigoTovts] like ?)");
            strQuery.AppendFormat($"Order By Name {(orderAsc ? "asc" : "desc")}");

            var like = $"%{keyword}%";
            return new ObservableCollection<GuideGroup>(
                await ConnectionAsync.QueryAsync<GuideGroup>(strQuery.ToString(), like, like));
        }

        /// <summary>
        /// Loads every group and keeps only those flagged DownloadFile. The filter runs in memory,
        /// not in SQL.
        /// </summary>
        public async Task<ObservableCollection<GuideGroup>> GetLocalGuideDownloadAsync()
        {
            return new ObservableCollection<GuideGroup>(
                (await ConnectionAsync.Table<GuideGroup>().ToListAsync()).Where(x => x.DownloadFile).ToList());
        }

        public async Task<ObservableCollection<Guide>> GetLocalGuideObsAsync()
        {
            return new ObservableCollection<Guide>(await ConnectionAsync.Table<Guide>().ToListAsync());
        }

        public async Task<List<Guide>> GetLocalGuideListAsync()
        {
            return await ConnectionAsync.Table<Guide>().ToListAsync();
        }

        /// <summary>
        /// Exact match on CodigoTovts, and a null code is sent as an empty string.
        /// </summary>
        public async Task<ObservableCollection<Guide>> GetGuidesListByCodeAsync(string codigoTovts)
        {
            var strQuery = new StringBuilder();
            strQuery.Append($"SELECT * FROM [Guide] Where ");
            strQuery.Append("[CodigoTovts] = ?");

            return new ObservableCollection<Guide>(
                await ConnectionAsync.QueryAsync<Guide>(strQuery.ToString(), codigoTovts ?? string.Empty));
        }

        /// <summary>
        /// Same query as GetGuidesListByCodeAsync. Only the first row, or null, is returned.
        /// </summary>
        public async Task<Guide> GetGuidesByCodeAsync(string codigoTovts)
        {
            var strQuery = new StringBuilder();
            strQuery.Append($"SELECT * FROM [Guide] Where ");
            strQuery.Append("[CodigoTovts] = ?");

            return (await ConnectionAsync.QueryAsync<Guide>(strQuery.ToString(), codigoTovts ?? string.Empty)).FirstOrDefault();
        }

        /// <summary>
        /// With an empty keyword no Where clause and no arguments are added, so the whole
        /// EquipmentParts table is returned.
        /// </summary>
        public async Task<ObservableCollection<EquipmentParts>> ListEquipmentPartsByKeywordAsync(string keyword)
        {
            var strQuery = new StringBuilder();
            var args = new List<object>();
            strQuery.Append($"SELECT * FROM [EquipmentParts] ");

            if (!string.IsNullOrEmpty(keyword))
            {
                strQuery.Append("Where [Codigo] like ? Or [Description] like ?");
                args.AddRange(Enumerable.Repeat<object>($"%{keyword}%", 2));
            }

            return new ObservableCollection<EquipmentParts>(
                await ConnectionAsync.QueryAsync<EquipmentParts>(strQuery.ToString(), args.ToArray()));
        }

        /// <summary>
        /// The keyword clause is wrapped in parentheses so its Or stays inside the equipment
        /// filter. Without them, a description match from any equipment would be returned. A null
        /// equipmentName is sent as an empty string.
        /// </summary>
        public async Task<ObservableCollection<Models.EquipmentParts>> ListEquipmentPartsByKeywordAndEquipmentNameAsync(string keyword, string equipmentName)
        {
            var strQuery = new StringBuilder();
            var args = new List<object>();
            strQuery.Append($"SELECT * FROM [EquipmentParts] ");
            strQuery.Append("Where [Equipment] = ?");
            args.Add(equipmentName ?? string.Empty);

            if (!string.IsNullOrEmpty(keyword))
            {
                strQuery.Append(" And ([Codigo] like ? Or [Description] like ?) ");
                args.AddRange(Enumerable.Repeat<object>($"%{keyword}%", 2));
            }

            return new ObservableCollection<Models.EquipmentParts>(
                await ConnectionAsync.QueryAsync<Models.EquipmentParts>(strQuery.ToString(), args.ToArray()));
        }

        /// <summary>
        /// Exact, case-sensitive comparison as translated by sqlite-net, with no ordering.
        /// </summary>
        public async Task<ObservableCollection<Guide>> GetGuideListByNameAsync(string name)
        {
            return new ObservableCollection<Guide>(
                await ConnectionAsync.Table<Guide>().Where(x => x.Name == name).ToListAsync());
        }

        public async Task<ObservableCollection<GuideGroup>> GetGuideGroupByNameAsync(string name)
        {
            return new ObservableCollection<GuideGroup>(
                await ConnectionAsync.Table<GuideGroup>().Where(x => x.Name == name).ToListAsync());
        }

        /// <summary>
        /// Matches rows whose Equipment column equals the given name.
        /// </summary>
        public async Task<ObservableCollection<Models.EquipmentParts>> GetEquipmentPartByNameAsync(string name)
        {
            return new ObservableCollection<Models.EquipmentParts>(
                await ConnectionAsync.Table<Models.EquipmentParts>().Where(x => x.Equipment == name).ToListAsync());
        }

        #endregion
        #region UPDATE,REMOVE AND INSERT

        /// <summary>
        /// Returns the number of rows changed. A ServiceOrder whose key is not stored yields 0 and
        /// is not inserted.
        /// </summary>
        public async Task<int> UpdateLocalServiceOrderAsync(ServiceOrder serviceOrder)
        {
            var rows = await ConnectionAsync.UpdateAsync(serviceOrder);

            return rows;
        }

        /// <summary>
        /// All updates run in one transaction, and the total number of updated rows is returned.
        /// </summary>
        public async Task<int> UpdateLocalListPartsAsync(List<Part> parts)
        {
            var rows = await ConnectionAsync.UpdateAllAsync(parts, true);

            return rows;
        }

        public async Task<int> UpdateLocalPointAsync(RatPoint point)
        {
            var rows = await ConnectionAsync.UpdateAsync(point);

            return rows;
        }

        /// <summary>
        /// Inserts one analysis and returns the inserted row count.
        /// </summary>
        public async Task<int> AddLocalAnalysisAsync(RatAnalysis analysis)
        {
            var rows = await ConnectionAsync.InsertAsync(analysis);

            return rows;
        }

        public async Task<int> UpdateLocalAnalysisAsync(RatAnalysis analysis)
        {
            var rows = await ConnectionAsync.UpdateAsync(analysis);

            return rows;
        }

        /// <summary>
        /// The ids are joined into an IN list, for example [4, 7] gives "in (4,7)". SQLite accepts
        /// an empty list "in ()", which matches no rows.
        /// </summary>
        public async Task RemoveLocalServiceOrdersByIdsAsync(List<int> listIds)
        {
            await ConnectionAsync.QueryAsync<ServiceOrder>($"DELETE FROM [ServiceOrder] Where Id in ({string.Join(',', listIds)});");
        }

        /// <summary>
        /// Deletes by the object's primary key and returns the number of rows removed.
        /// </summary>
        public async Task<int> DeleteLocalServiceOrderAsync(ServiceOrder serviceOrder)
        {
            var rows = await ConnectionAsync.DeleteAsync(serviceOrder);

            return rows;
        }

        public async Task<int> DeleteLocalNotificationAsync(Notification notification)
        {
            var rows = await ConnectionAsync.DeleteAsync(notification);

            return rows;
        }

        public async Task<int> DeleteLocalHistoricAttendantAsync(HistoricAttendant attendant)
        {
            var rows = await ConnectionAsync.DeleteAsync(attendant);

            return rows;
        }

        /// <summary>
        /// Deletes every stored User row, so GetLastUserCredentialsAsync returns null afterwards.
        /// </summary>
        public async Task ClearLastUserCredentialsAsync()
        {
            await ConnectionAsync.QueryAsync<ServiceOrder>("DELETE FROM [User];");
            ConnectionAsync.CreateTableAsync<ServiceOrder>().Wait();

        }

        /// <summary>
        /// Limit 1 with no ordering, so when several User rows exist SQLite decides which one comes
        /// back. It returns null when the table is empty.
        /// </summary>
        public async Task<User> GetLastUserCredentialsAsync()
        {
            return await ConnectionAsync.FindWithQueryAsync<User>("SELECT * FROM [User] Limit 1;");
        }

        public async Task<List<Log>> GetLocalLogListAsync()
        {
            return new List<Log>(await ConnectionAsync.Table<Log>().ToListAsync());
        }

        public async Task<List<Models.EquipmentParts>> GetLocalEquipmentPartsAsync()
        {
            return new List<Models.EquipmentParts>(
               await ConnectionAsync.Table<Models.EquipmentParts>().ToListAsync());
        }

        public async Task<int> UpdateUserAsync(User user)
        {
            var rows = await ConnectionAsync.UpdateAsync(user);

            return rows;
        }

        public async Task<ObservableCollection<Notification>> GetLocalNotificationListAsync()
        {
            // Newest notifications first, by the Created column.
            return new ObservableCollection<Notification>(await ConnectionAsync.Table<Notification>().OrderByDescending(x => x.Created).ToListAsync());
        }

        public async Task<List<BackgroundTask>> ListLocalBackgroundTaskListAsync()
        {
            // Newest tasks first, by Created_at.
            return await ConnectionAsync.Table<BackgroundTask>().OrderByDescending(x => x.Created_at).ToListAsync();
        }

        /// <summary>
        /// Selects tasks by exact Title match, for example every task of one type.
        /// </summary>
        public async Task<List<BackgroundTask>> ListLocalBackgroundByTypeAsync(string title)
        {
            return await ConnectionAsync.Table<BackgroundTask>().Where(x => x.Title == title).ToListAsync();
        }


        public async Task<List<HistoricAttendant>> GetLocalHistoricAttendantListAsync()
        {
            return await ConnectionAsync.Table<HistoricAttendant>().ToListAsync();
        }

        /// <summary>
        /// Returns the occurrences whose OSID matches. ClearLocalOccurrencesByProtocolIdAsync
        /// removes the same set.
        /// </summary>
        public async Task<ObservableCollection<OccurrenceOS>> GetOccurrenceByOSIDAsync(int OSID)
        {
            return new ObservableCollection<OccurrenceOS>(
                await ConnectionAsync.Table<OccurrenceOS>().Where(x => x.OSID == OSID).ToListAsync());
        }

        /// <summary>
        /// Keeps part orders whose Status is above 0, with no ordering.
        /// </summary>
        public async Task<ObservableCollection<PartOrder>> GetLocalPartOrderListAsync()
        {
            return new ObservableCollection<PartOrder>(await ConnectionAsync.Table<PartOrder>().Where(x => x.Status > 0).ToListAsync());
        }

        public async Task<ObservableCollection<PartOrder>> GetLocalPartOrderAllListAsync()
        {
            return new ObservableCollection<PartOrder>(await ConnectionAsync.Table<PartOrder>().Where(x => x.Status > 0).ToListAsync());
        }

        /// <summary>
        /// Unlike ListLocalServiceOrderPendentsAsync, part orders count as pending at Status 2.
        /// They must also have a StatusApi that is empty or does not begin with the sync marker
        /// text.
        /// </summary>
        public async Task<List<PartOrder>> ListLocalPartOrderPendentsAsync()
        {
            return new List<PartOrder>(
                await ConnectionAsync.Table<PartOrder>().Where(x => x.Status == 2
                    && (string.IsNullOrEmpty(x.StatusApi) || !x.StatusApi.StartsWith("Dados sincronizados"))).ToListAsync());
        }

        /// <summary>
        /// Same building pattern as the service-order search: "[Id] &gt; 0" anchors the optional
        /// clauses, the status is interpolated as an int, and eight "%keyword%" arguments match the
        /// eight placeholders.
        /// </summary>
        public async Task<ObservableCollection<PartOrder>> ListLocalPartOrderSearchListAsync(string keyword, int? status)
        {
            var strQuery = new StringBuilder();
            var args = new List<object>();
            strQuery.Append($"SELECT * FROM [PartOrder] Where [Id] > 0 ");

            if (status != null)
            {
                strQuery.AppendFormat($"{(" And [Status] = " + status)}");
            }

            if (!string.IsNullOrEmpty(keyword))
            {
                strQuery.Append(" And (");
                strQuery.Append("[DanfeNumber] like ? Or [ServiceOrderNumber] like ? Or [WebOS] like ? ");
                strQuery.Append("Or [PV] like ? Or [Address] like ? Or [Issue] like ? ");
                strQuery.Append("Or [EquipmentName] like ? Or [EquipmentNumberSerie] like ?");
                strQuery.Append(" ) ");
                args.AddRange(Enumerable.Repeat<object>($"%{keyword}%", 8));
            }

            return new ObservableCollection<PartOrder>(
                await ConnectionAsync.QueryAsync<PartOrder>(strQuery.ToString(), args.ToArray()));
        }

        public async Task<PartOrder> GetLocalPartOrderItemAsync(int Id)
        {
            return await ConnectionAsync.FindWithQueryAsync<PartOrder>($"SELECT * FROM [PartOrder] Where [Id] = {Id} Limit 1;");
        }

        /// <summary>
        /// Both DanfeNumber and PV must match. The first match or null is returned.
        /// </summary>
        public async Task<PartOrder> GetLocalPartOrderByDanfeAndPVAsync(string danfe, string pv)
        {
            return await ConnectionAsync.Table<PartOrder>()
                .Where(x => x.DanfeNumber == danfe && x.PV == pv)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Unlike the service-order lookup there is no Order By, so with several matches SQLite
        /// decides which row is returned.
        /// </summary>
        public async Task<PartOrder> GetLocalPartOrderBySchedulingIDAsync(int schedulingID)
        {
            return await ConnectionAsync.FindWithQueryAsync<PartOrder>($"SELECT * FROM [PartOrder] Where [ScheduleId] = {schedulingID} Limit 1;");
        }

        public async Task<List<PartOrder>> ListLocalPartOrderBySchedulingIDAsync(int schedulingID)
        {
            return new List<PartOrder>(
                await ConnectionAsync.Table<PartOrder>().Where(x => x.ScheduleId == schedulingID).ToListAsync());
        }

        /// <summary>
        /// Synchronous read of the whole PartOrder table through the blocking Connection.
        /// </summary>
        public ObservableCollection<PartOrder> GetLocalPartOrderList()
        {
            return new ObservableCollection<PartOrder>(Connection.Table<PartOrder>().ToList());
        }

        public async Task<int> UpdateLocalPartOrderAsync(PartOrder partOrder)
        {
            var rows = await ConnectionAsync.UpdateAsync(partOrder);

            return rows;
        }

        /// <summary>
        /// Loads all equipment and sorts by Name in memory.
        /// </summary>
        public async Task<ObservableCollection<Equipment>> ListLocalEquipmentsAsync(bool orderAsc = true)
        {
            var listResult = await ConnectionAsync.Table<Equipment>().ToListAsync();
            if (orderAsc)
            {
                listResult = listResult.OrderBy(x => x.Name).ToList();
            }
            else
            {
                listResult = listResult.OrderByDescending(x => x.Name).ToList();
            }
            return new ObservableCollection<Equipment>(listResult);
        }

        /// <summary>
        /// Categories are sorted by Title, not by Name.
        /// </summary>
        public async Task<ObservableCollection<PartCategory>> ListLocalPartCategoriesAsync(bool orderAsc = true)
        {
            var listResult = await ConnectionAsync.Table<PartCategory>().ToListAsync();
            if (orderAsc)
            {
                listResult = listResult.OrderBy(x => x.Title).ToList();
            }
            else
            {
                listResult = listResult.OrderByDescending(x => x.Title).ToList();
            }

            return new ObservableCollection<PartCategory>(listResult);
        }

        public async Task<ObservableCollection<Part>> ListLocalPartsAsync(bool orderAsc = true)
        {
            var listResult = await ConnectionAsync.Table<Part>().ToListAsync();
            if (orderAsc)
            {
                listResult = listResult.OrderBy(x => x.Name).ToList();
            }
            else
            {
                listResult = listResult.OrderByDescending(x => x.Name).ToList();
            }

            return new ObservableCollection<Part>(listResult);
        }

        public async Task<List<EquipmentPartSetup>> ListLocalSetupAsync()
        {
            return await ConnectionAsync.Table<EquipmentPartSetup>().ToListAsync();
        }

        public async Task<List<RatPointOSPart>> ListLocalPointOSPartAsync()
        {
            return await ConnectionAsync.Table<RatPointOSPart>().ToListAsync();
        }

        public async Task<List<RatPoint>> ListLocalRatPointsAsync()
        {
            return await ConnectionAsync.Table<RatPoint>().ToListAsync();
        }

        /// <summary>
        /// The shared query text comes from RatServices.QueryForRatPointPart and is extended
        /// directly. It must therefore end where a Where clause can follow, and it must define the
        /// RP alias. Group By RP.Id gives one row per point.
        /// </summary>
        public async Task<List<RatPointViewModel>> ListLocalPointsBySchedulingIdAsync(int schedulingId)
        {
            var query = RatServices.QueryForRatPointPart();
            query += $"Where RP.SchedulingId = {schedulingId}\r\n                           Group By RP.Id";
            return await ConnectionAsync.QueryAsync<RatPointViewModel>(query);
        }

        public async Task<RatPoint> GetLocalRatPointByIdAsync(int Id)
        {
            return await ConnectionAsync.FindWithQueryAsync<RatPoint>($"SELECT * FROM [RatPoint] Where [Id] = {Id} Limit 1;");
        }

        /// <summary>
        /// Same shared query narrowed to one point id, and FindWithQueryAsync returns null when the
        /// point is absent.
        /// </summary>
        public async Task<RatPointViewModel> ListLocalPointPartByPointIdAsync(int pointId)
        {
            var query = RatServices.QueryForRatPointPart();
            query += $"Where RP.Id = {pointId}\r\n                           Limit 1";
            return await ConnectionAsync.FindWithQueryAsync<RatPointViewModel>(query);
        }

        /// <summary>
        /// Arguments are added in the same order as their ? placeholders: keyword, then categories,
        /// then coverages. A new filter has to keep that order. equipmentId takes precedence over
        /// the equipments list, and when both are null or empty there is no equipment filter.
        /// </summary>
        public async Task<ObservableCollection<Part>> ListLocalPartsSetupByFilterAsync(string keyword, int? equipmentId, List<PartCategory> categories, List<Equipment> equipments, List<Coverage> coverages)
        {
            var args = new List<object>();
            var query = @"Select P.Id, P.PartId, P.Selected, P.Name, P.CodeTotvs, P.Description, P.Unit, P.CategoryName, P.Coverage, P.OldCodeTotvs
                               from [Part] As P
                               Left Join [EquipmentPartSetup] As S
                                 On S.PartId = P.PartId 
                              Where P.Id > 0 
                                And P.IsArchive = 0 ";
            // Filtering on S.EquipmentId drops parts that have no setup row, because the Left Join
            // leaves S.EquipmentId NULL for them. Without an equipment filter those parts stay in
            // the result.
            if (equipmentId != null)
                query += $"And S.EquipmentId = {equipmentId} ";
            else if (equipments != null && equipments.Count > 0)
                query += $"And S.EquipmentId in ({string.Join(',', equipments.Select(x => x.EquipmentId))}) ";

            if (!string.IsNullOrEmpty(keyword))
            {
                query += "And (P.CodeTotvs like ? Or P.Description like ? Or P.OldCodeTotvs like ?) ";
                args.AddRange(Enumerable.Repeat<object>($"%{keyword}%", 3));
            }

            // One ? per title, for example two categories give "in (?,?)". A null Title is bound
            // as an empty string.
            if (categories != null && categories.Count > 0)
            {
                var listOfTitles = categories.Select(x => x.Title ?? string.Empty).ToList();
                query += $"And P.CategoryName in ({string.Join(',', listOfTitles.Select(w => "?"))}) ";
                args.AddRange(listOfTitles);
            }

            // Builds "And ( P.Coverage like ? Or P.Coverage like ? ) " for two coverages, binding
            // "%A%" and "%B%". A part then matches when its Coverage text contains any selected
            // coverage name.
            if (coverages != null && coverages.Count > 0)
            {
                query += "And ( ";
                for (int i = 0; i < coverages.Count; i++)
                {
                    if (i > 0)
                        query += "Or ";
                    query += "P.Coverage like ? ";
                    args.Add($"%{coverages[i].Name}%");
                }
                query += ") ";
            }

            // A part joined to several setup rows would otherwise appear once per row, so Group By
            // returns one row per part. SQLite allows the ungrouped P.Selected column and takes it
            // from one of the grouped rows.
            query += $@"Group By P.Id, P.PartId, P.Name, P.CodeTotvs, P.Description, P.Unit, P.CategoryName, P.Coverage, P.OldCodeTotvs
                          Order By P.CodeTotvs";

            return new ObservableCollection<Part>(await ConnectionAsync.QueryAsync<Part>(query, args.ToArray()));
        }

        public async Task<List<RatAnalysis>> ListLocalAnalysisBySchedulingIdAsync(int schedulingId)
        {
            return await ConnectionAsync.Table<RatAnalysis>().Where(x => x.SchedulingId == schedulingId).ToListAsync();
        }

        public async Task<List<RatAnalysis>> ListLocalAnalysisAsync()
        {
            return await ConnectionAsync.Table<RatAnalysis>().ToListAsync();
        }

        /// <summary>
        /// The Group By merges rows that have the same type, data id, part, quantity and service
        /// code. PointPartOSId is not grouped, so SQLite reports the value from one of the merged
        /// rows.
        /// </summary>
        public async Task<List<RatPointOSPart>> ListLocalPointOSByDataIdAndTypeAsync(int dataId, int typeData)
        {
            var query = @"Select TypeDataId, DataId, PartId, PointPartOSId, Quantity, CodeService
                               from [RatPointOSPart] ";
            query += $"Where [DataId] = {dataId} And [TypeDataId] = {typeData} ";
            query += @"Group By TypeDataId, DataId, PartId, Quantity, CodeService ";

            return await ConnectionAsync.QueryAsync<RatPointOSPart>(query);
        }

        public async Task<List<Part>> ListSelectedPartsAsync()
        {
            return await ConnectionAsync.Table<Part>().Where(x => x.Selected).ToListAsync();
        }

        public async Task<List<PartCategory>> ListSelectedCategoriesAsync()
        {
            return await ConnectionAsync.Table<PartCategory>().Where(x => x.Selected).ToListAsync();
        }

        public async Task<List<Equipment>> ListSelectedEquipmentsAsync()
        {
            return await ConnectionAsync.Table<Equipment>().Where(x => x.Selected).ToListAsync();
        }

        public async Task<List<Coverage>> ListSelectedCoveragesAsync()
        {
            return await ConnectionAsync.Table<Coverage>().Where(x => x.Selected).ToListAsync();
        }



        /// <summary>
        /// Returns the parts whose PartId appears in the given list, translated by sqlite-net into
        /// an IN filter.
        /// </summary>
        public async Task<List<Part>> ListPartsByPartIdsAsync(List<int> partIds)
        {
            return await ConnectionAsync.Table<Part>().Where(x => partIds.Contains(x.PartId)).ToListAsync();
        }

        /// <summary>
        /// Blanks StatusApi on every service order, so none of them carry the sync marker any more.
        /// </summary>
        public async Task ClearStatusAPIServiceOrderAsync()
        {
            await ConnectionAsync.QueryAsync<Part>("Update [ServiceOrder] Set [StatusApi] = '';");
        }

        /// <summary>
        /// Resets the Selected flag that ListSelectedPartsAsync reads. The Where limits the update
        /// to rows currently set to 1.
        /// </summary>
        public async Task ClearLocalPartsSelectedAsync()
        {
            await ConnectionAsync.QueryAsync<Part>("Update [Part] Set [Selected] = 0 Where [Selected] = 1;");
        }

        public async Task ClearLocalPartCategoriesSelectedAsync()
        {
            await ConnectionAsync.QueryAsync<PartCategory>("Update [PartCategory] Set [Selected] = 0 Where [Selected] = 1;");
        }

        public async Task ClearLocalEquipmentsSelectedAsync()
        {
            await ConnectionAsync.QueryAsync<Equipment>("Update [Equipment] Set [Selected] = 0 Where [Selected] = 1;");
        }

        public async Task ClearLocalCoveragesSelectedAsync()
        {
            await ConnectionAsync.QueryAsync<Coverage>("Update [Coverage] Set [Selected] = 0 Where [Selected] = 1;");
        }

        /// <summary>
        /// The column is written as [status], which SQLite treats the same as Status because
        /// identifiers are case-insensitive. Both the status and the ids are interpolated ints.
        /// </summary>
        public async Task UpdateLocalServiceOrdersStatusByIdsAsync(List<int> listIds, int status)
        {
            await ConnectionAsync.QueryAsync<ServiceOrder>($"Update [ServiceOrder] Set [status] = {status} Where [Id] in ({string.Join(',', listIds)});");
        }

        public async Task<int> DeleteLocalPartOrderAsync(PartOrder partOrder)
        {
            var rows = await ConnectionAsync.DeleteAsync(partOrder);

            return rows;
        }

        public async Task ClearLocalNotificationListAsync()
        {
            // Deletes every notification row. The CreateTableAsync call that follows runs on
            // ServiceOrder, not Notification.
            await ConnectionAsync.QueryAsync<ServiceOrder>("DELETE FROM [Notification];");
            ConnectionAsync.CreateTableAsync<ServiceOrder>().Wait();

        }
        public async Task ClearLocalBackgroundTaskListAsync()
        {
            await ConnectionAsync.QueryAsync<ServiceOrder>("DELETE FROM [BackgroundTask];");
            ConnectionAsync.CreateTableAsync<ServiceOrder>().Wait();

        }

        public async Task ClearLocalHistoricListAsync()
        {
            await ConnectionAsync.QueryAsync<ServiceOrder>("DELETE FROM [HistoricAttendant];");
            ConnectionAsync.CreateTableAsync<ServiceOrder>().Wait();
        }

        /// <summary>
        /// Empties Guide first and then GuideGroup, making sure each table still exists after its
        /// delete.
        /// </summary>
        public async Task ClearLocalGuidesListAsync()
        {
            await ConnectionAsync.QueryAsync<Guide>("DELETE FROM [Guide];");
            ConnectionAsync.CreateTableAsync<Guide>().Wait();
            await ConnectionAsync.QueryAsync<GuideGroup>("DELETE FROM [GuideGroup];");
            ConnectionAsync.CreateTableAsync<GuideGroup>().Wait();
        }

        public async Task ClearLocalEquipmentPartsListAsync()
        {
            await ConnectionAsync.QueryAsync<EquipmentParts>("DELETE FROM [EquipmentParts];");
            ConnectionAsync.CreateTableAsync<EquipmentParts>().Wait();
        }

        public async Task ClearLocalOccurrenceListAsync()
        {
            await ConnectionAsync.QueryAsync<OccurrenceOS>("DELETE FROM [OccurrenceOS];");
            ConnectionAsync.CreateTableAsync<OccurrenceOS>().Wait();

        }

        public async Task ClearLocalSetupAsync()
        {
            await ConnectionAsync.QueryAsync<EquipmentPartSetup>("DELETE FROM [EquipmentPartSetup];");
            ConnectionAsync.CreateTableAsync<EquipmentPartSetup>().Wait();

        }

        /// <summary>
        /// Deletes only the occurrences whose OSID equals protocolId.
        /// </summary>
        public async Task ClearLocalOccurrencesByProtocolIdAsync(int protocolId)
        {
            await ConnectionAsync.QueryAsync<OccurrenceOS>($"DELETE FROM [OccurrenceOS] where [OSID] = {protocolId};");
        }

        public async Task ClearLocalPartOrderListAsync()
        {
            // Same rule as ClearLocalServiceOrderListAsync: only Status 3 rows with an empty
            // DateAttendantApi survive, along with rows where either column is NULL.
            await ConnectionAsync.QueryAsync<PartOrder>("DELETE FROM [PartOrder] Where ([Status] <> 3) OR ([Status] = 3 And [DateAttendantApi] <> '');");
            ConnectionAsync.CreateTableAsync<PartOrder>().Wait();
        }

        /// <summary>
        /// The service orders with Status above 1 are read before anything is deleted.
        /// ConfigVersion, RatPointOSPart and Log are emptied completely. RatPoint, RatAnalysis and
        /// RatAttachment keep only rows tied to those orders' schedules, or are emptied completely
        /// when there are none.
        /// </summary>
        public async Task ClearLocalRatAsync()
        {
            var OSs = await ListLocalServiceOrderCheckStatusAsync();
            await ConnectionAsync.QueryAsync<ConfigVersion>("DELETE FROM [ConfigVersion];");
            await ConnectionAsync.QueryAsync<RatPointOSPart>("DELETE FROM [RatPointOSPart];");
            await ConnectionAsync.QueryAsync<Log>("DELETE FROM [Log];");
            if (OSs != null && OSs.Count > 0)
            {
                // Example: orders with ScheduleId 10 and 12 give "not in (10,12)", so points for
                // every other schedule are deleted.
                await ConnectionAsync.QueryAsync<RatPoint>($"DELETE FROM [RatPoint] Where SchedulingId not in ({string.Join(',', OSs.Select(x => x.ScheduleId))});");
                await ConnectionAsync.QueryAsync<RatAnalysis>($"DELETE FROM [RatAnalysis] Where SchedulingId not in ({string.Join(',', OSs.Select(x => x.ScheduleId))});");
                await ConnectionAsync.QueryAsync<RatAttachment>($"DELETE FROM [RatAttachment] Where SchedulingId not in ({string.Join(',', OSs.Select(x => x.ScheduleId))});");
            }
            else
            {
                await ConnectionAsync.QueryAsync<RatPoint>($"DELETE FROM [RatPoint];");
                await ConnectionAsync.QueryAsync<RatAnalysis>($"DELETE FROM [RatAnalysis];");
                await ConnectionAsync.QueryAsync<RatAttachment>($"DELETE FROM [RatAttachment];");
            }

            // Makes sure the emptied tables still exist. BackgroundTask is included, although this
            // method does not delete from it.
            ConnectionAsync.CreateTableAsync<ConfigVersion>().Wait();
            ConnectionAsync.CreateTableAsync<RatPoint>().Wait();
            ConnectionAsync.CreateTableAsync<RatAnalysis>().Wait();
            ConnectionAsync.CreateTableAsync<RatPointOSPart>().Wait();
            ConnectionAsync.CreateTableAsync<BackgroundTask>().Wait();
        }

        public async Task RemoveLocalRatPointAsync(int pointId)
        {
            await ConnectionAsync.QueryAsync<RatPoint>($"DELETE FROM [RatPoint] Where [Id] = {pointId};");
        }
        /// <summary>
        /// With dataId null every row of the given TypeDataId is deleted. Passing dataId narrows
        /// the delete to that one data record.
        /// </summary>
        public async Task ClearLocalRatPointOSPartByTypeAsync(int ratTypeData, int? dataId = null)
        {
            var query = $"DELETE FROM [RatPointOSPart] Where TypeDataId = {ratTypeData}";
            if (dataId != null)
            {
                query += $" and [DataId] = {dataId}";
            }
            query += ";";
            await ConnectionAsync.QueryAsync<RatPointOSPart>(query);
        }

        /// <summary>
        /// Looks up the first Part by its PartId column, which is separate from the Id column.
        /// </summary>
        public async Task<Part> GetLocalPartByPartIdAsync(int partId)
        {
            return await ConnectionAsync.Table<Part>().Where(x => x.PartId == partId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Inserts the list in one transaction and returns the inserted count, the same way
        /// AddLocalPointsAsync does.
        /// </summary>
        public async Task<int> AddLocalPointPartsInRat(List<RatPoint> ratPoints)
        {
            var rows = await ConnectionAsync.InsertAllAsync(ratPoints, true);

            return rows;
        }

        /// <summary>
        /// The name is compared with the category's Title column.
        /// </summary>
        public async Task<PartCategory> GetLocalPartCategoryByNameAsync(string name)
        {
            return await ConnectionAsync.Table<PartCategory>().Where(x => x.Title == name).FirstOrDefaultAsync();
        }

        public async Task<Equipment> GetLocalEquipmentByEquipmentIdAsync(int equipmentId)
        {
            return await ConnectionAsync.Table<Equipment>().Where(x => x.EquipmentId == equipmentId).FirstOrDefaultAsync();
        }

        public async Task<Coverage> GetLocalCoverageByNameAsync(string name)
        {
            return await ConnectionAsync.Table<Coverage>().Where(x => x.Name == name).FirstOrDefaultAsync();
        }

        public async Task<int> AddLocalAttachmentRat(RatAttachment ratAttachment)
        {
            return await ConnectionAsync.InsertAsync(ratAttachment);
        }

        public async Task<List<RatAttachment>> ListLocalAttachmentsBySchedulingIDAsync(int schedulingID)
        {
            return await ConnectionAsync.Table<RatAttachment>().Where(x => x.SchedulingId == schedulingID).ToListAsync();
        }

        public async Task<List<RatAttachment>> ListLocalAttachmentsAsync()
        {
            return await ConnectionAsync.Table<RatAttachment>().ToListAsync();
        }

        /// <summary>
        /// schedulingId is interpolated as an int, while filePath is bound through ?. A null path
        /// is sent as an empty string.
        /// </summary>
        public async Task RemoveLocalRatAttachmentAsync(int schedulingId, string filePath)
        {
            await ConnectionAsync.QueryAsync<RatAttachment>($"DELETE FROM [RatAttachment] Where [SchedulingId] = {schedulingId} And [FullPathName] = ?;", filePath ?? string.Empty);
        }

        /// <summary>
        /// Deletes only the schedule's points whose IsInPoint flag is 1 and leaves its other points
        /// in place.
        /// </summary>
        public async Task RemoveLocalPointsInPointBySchedulingIdAsync(int schedulingId)
        {
            await ConnectionAsync.QueryAsync<RatPoint>($"DELETE FROM [RatPoint] Where [SchedulingId] = {schedulingId} And [IsInPoint] = 1;");
        }

        /// <summary>
        /// Returns the first UserInfo row, or null when the table is empty. An empty table is when
        /// AddLocalInfoUser applies, since UpdateLocalInfoUser only changes a row whose key already
        /// exists.
        /// </summary>
        public async Task<UserInfo> ListLocalInfoUserAsync()
        {
            return await ConnectionAsync.Table<UserInfo>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Inserts a new row and returns the inserted count.
        /// </summary>
        public async Task<int> AddLocalInfoUser(UserInfo data)
        {
            return await ConnectionAsync.InsertAsync(data);
        }

        /// <summary>
        /// Updates the row matched by primary key. It returns 0 when that row does not exist and
        /// inserts nothing.
        /// </summary>
        public async Task<int> UpdateLocalInfoUser(UserInfo data)
        {
            return await ConnectionAsync.UpdateAsync(data);
        }
        #endregion
    }
}
