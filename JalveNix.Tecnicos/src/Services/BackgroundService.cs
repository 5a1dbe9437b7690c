using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Repository;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Services
{
    /// <summary>
    /// Checks run by the sync job for work the technician finished on the device and the server
    /// has not received yet. Once per launch (while Settings.showModalPendent is set) the order
    /// numbers found are sent as "ShowModalPendent", which the home page shows in a popup.
    /// </summary>
    public static class BackgroundService
    {
        /// <summary>
        /// Finished reports not yet synced.
        /// </summary>
        public static async Task CheckPendentOSs()
        {
            if (!Settings.showModalPendent)
                return;

            var pendents = await ServiceOrdersRequest.ListServiceOrderPendents();
            if (pendents != null && pendents.Count > 0)
            {
                ShowModalPendent(string.Join(", ", pendents.Select(x => x.ServiceOrderNumber)));
            }
        }

        /// <summary>
        /// Part pick-ups not yet synced that were confirmed more than an hour ago. The hour comes
        /// from GetPartOrderPendentListAsync, which does not look at the sync state, so its numbers
        /// are kept only when they belong to an unsynced pick-up.
        /// </summary>
        public static async Task CheckPendentParts()
        {
            if (!Settings.showModalPendent)
                return;

            var pendents = await PartOrdersRequest.ListPartOrderPendents();
            if (pendents != null && pendents.Count > 0)
            {
                var unsynced = pendents.Select(x => x.ServiceOrderNumber).ToList();
                var overAnHour = await PartOrdersRequest.GetPartOrderPendentListAsync();
                var serviceOrders = overAnHour.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => unsynced.Contains(x))
                    .Distinct()
                    .ToList();

                if (serviceOrders.Count > 0)
                {
                    ShowModalPendent(string.Join(", ", serviceOrders));
                }
            }
        }

        /// <summary>
        /// The flag is cleared at once, so the popup is offered a single time per launch.
        /// </summary>
        private static void ShowModalPendent(string serviceOrders)
        {
            Settings.showModalPendent = false;
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<string>(serviceOrders, "ShowModalPendent"));
        }
    }
}
