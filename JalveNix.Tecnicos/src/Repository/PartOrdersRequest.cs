/*
 * Static facade over App.MainDatabase for part orders. Most methods forward a single database
 * call. Three methods add their own logic: the search removes duplicates by DanfeAndPV and sorts
 * by Status, CheckPartOrderIsPendent applies a two-minute rule that also looks at StatusApi, and
 * GetPartOrderPendentListAsync uses a one-hour cutoff and builds a text list of service order
 * numbers. The two time rules are separate, so an order can count as pending for one method and
 * not for the other.
 */
using System.Threading.Tasks;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using JalveNix.Tecnicos.Models;

namespace JalveNix.Tecnicos.Repository
{
    public static class PartOrdersRequest
    {
        public async static Task<ObservableCollection<PartOrder>> GetPartOrderListAsync()
        {
            return await App.MainDatabase.GetLocalPartOrderListAsync();
        }

        public async static Task<ObservableCollection<PartOrder>> GetPartOrderAllListAsync()
        {
            return await App.MainDatabase.GetLocalPartOrderAllListAsync();
        }

        public async static Task<PartOrder> GetPartOrderItemAsync(int Id)
        {
            return await App.MainDatabase.GetLocalPartOrderItemAsync(Id);
        }

        public async static Task<PartOrder> GetPartOrderByDanfeAndPVAsync(string danfe, string pv)
        {
            return await App.MainDatabase.GetLocalPartOrderByDanfeAndPVAsync(danfe, pv);
        }

        public async static Task<PartOrder> GetPartOrderBySchedulingIDAsync(int schedulingID)
        {
            return await App.MainDatabase.GetLocalPartOrderBySchedulingIDAsync(schedulingID);
        }

        public async static Task<List<PartOrder>> ListPartOrderBySchedulingIDAsync(int schedulingID)
        {
            return await App.MainDatabase.ListLocalPartOrderBySchedulingIDAsync(schedulingID);
        }

        /// <summary>
        /// Synchronous variant that returns the database result directly, without awaiting.
        /// </summary>
        public static ObservableCollection<PartOrder> GetPartOrderList()
        {
            return App.MainDatabase.GetLocalPartOrderList();
        }

        public async static Task UpdatePartOrderAsync(PartOrder partOrder)
        {
            await App.MainDatabase.UpdateLocalPartOrderAsync(partOrder);
        }

        public async static Task DeletePartOrderAsync(PartOrder partOrder)
        {
            await App.MainDatabase.DeleteLocalPartOrderAsync(partOrder);
        }

        public async static Task<List<PartOrder>> ListPartOrderPendents()
        {
            return await App.MainDatabase.ListLocalPartOrderPendentsAsync();
        }

        /// <summary>
        /// Uses the same database call as GetPartOrderListAsync.
        /// </summary>
        public async static Task<ObservableCollection<PartOrder>> GetPartOrderConclusionListAsync()
        {
            return await App.MainDatabase.GetLocalPartOrderListAsync();
        }

        public async static Task<List<PartOrder>> ListPartOrdersCheckstatusAsync()
        {
            return await App.MainDatabase.ListLocalPartOrderCheckStatusAsync();
        }

        /// <summary>
        /// Keeps the first order for each DanfeAndPV value and drops later duplicates. It then
        /// sorts by Status ascending; OrderBy is stable, so orders with equal Status keep the order
        /// the database returned.
        /// </summary>
        public async static Task<ObservableCollection<PartOrder>> ListPartOrderSearchListAsync(string keyword = "", int? status = null)
        {
            List<PartOrder> data = new List<PartOrder>();

            ObservableCollection<PartOrder> items = await App.MainDatabase.ListLocalPartOrderSearchListAsync(keyword, status);
            foreach (PartOrder item in items)
            {
                if (data.Any(x => x.DanfeAndPV == item.DanfeAndPV) == false)
                {
                    data.Add(item);
                }
            }

            return new ObservableCollection<PartOrder>((data ?? new List<PartOrder>()).OrderBy(x => x.Status));
        }

        public static bool CheckPartOrderIsPendent(PartOrder selectedOrder)
        {
            // Re-reads the order by Id instead of relying on the fields of selectedOrder, and
            // blocks the calling thread until that read finishes.
            var currentOrder = System.Threading.Tasks.Task.Run(async () => await GetPartOrderItemAsync(selectedOrder.Id)).Result;
            DateTime dateNow = DateTime.Now;
            if (currentOrder != null)
            {
                if (currentOrder.FormatDateAttendantApp != null)
                {
                    // Counts as pending only when StatusApi is empty or lacks the "Dados
                    // sincronizados" prefix and at least two minutes have passed since
                    // FormatDateAttendantApp. For example, with an attendant time of 10:00, the
                    // result is false at 10:01:30 (1.5 minutes) and true at 10:02 (2 minutes).
                    if(string.IsNullOrEmpty(currentOrder.StatusApi) || !currentOrder.StatusApi.StartsWith("Dados sincronizados"))
                    {
                        var dateTimeConverted = currentOrder.FormatDateAttendantApp.Value;
                        var diffMinutes = (dateNow - dateTimeConverted).TotalMinutes;

                        return diffMinutes >= 2;
                    }
                }
            }

            // Also returned when the order is not found or has no attendant date.
            return false;
        }

        public async static Task<string> GetPartOrderPendentListAsync()
        {
            string rtn = string.Empty;

            var data = await GetPartOrderListAsync();
            // The cutoff is one hour before now. With the clock at 12:00 the cutoff is 11:00, so
            // an order dated 10:55 is pending and one dated 11:30 is not.
            DateTime dateNow = DateTime.Now.AddHours(-1);

            if (data != null && data.Count > 0)
            {
                // Unlike CheckPartOrderIsPendent, StatusApi is not checked here.
                var pending = data.Where(x => x.FormatDateAttendantApp != null && dateNow >= x.FormatDateAttendantApp.Value).ToList();

                if (pending != null && pending.Count > 0)
                {
                    // Joins the pending service order numbers with a comma and a space. The result
                    // stays empty when nothing qualifies or the list is null or empty.
                    rtn = string.Join(", ", pending.Select(x => x.ServiceOrderNumber));
                }
            }

            return rtn;
        }
    }
}
