using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.ServiceModels;
using JalveNix.Tecnicos.Services.API;
using Shiny;
using Shiny.Notifications;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace JalveNix.Tecnicos.Services
{
    /// <summary>
    /// Server notifications (list and archive) and the device's local reminders.
    /// </summary>
    public class NotificationService : ServiceBase
    {
        /// <summary>
        /// Schedules a local notification for the given time; id is the key CancelLocal uses
        /// (ScheduleId of a service order, IDPart of a part order).
        /// </summary>
        public static void SetNotificationLocal(string title, string message, int id, DateTime scheduleDate)
        {
            ShinyHost.Resolve<INotificationManager>().Send(id, title, message, scheduleDate);
        }

        public static void CancelLocal(int id)
        {
            ShinyHost.Resolve<INotificationManager>().Cancel(id);
        }

        /// <summary>
        /// Notifications of the signed-in technician that are not archived on the server. Any
        /// failure gives an empty list.
        /// </summary>
        public async Task<List<Notification>> LoadService()
        {
            var rest = new RestHelperCore(ServiceURL);
            var listNotification = new List<Notification>();
            var user = await App.MainDatabase.GetLastUserCredentialsAsync();

            try
            {
                var listData = await rest.Get<List<NotificationServiceModel>>(Endpoints.LIST_NOTIFICATIONS + $"?userId={user.Id}");
                foreach (var item in listData.Where(x => !x.IsArhive))
                {
                    listNotification.Add(new Notification(item));
                }
            }
            catch (Exception)
            {
                return new List<Notification>();
            }

            return listNotification;
        }

        /// <summary>
        /// Unarchived notifications first, newest first; archived ones go to the end.
        /// </summary>
        public ObservableCollection<Notification> UpdateOrder(ObservableCollection<Notification> notifications)
        {
            return new ObservableCollection<Notification>(notifications.OrderBy(x => x.IsArhive).ThenByDescending(x => x.Created));
        }

        /// <summary>
        /// Queues the archive for the "SyncTecnicos" job, keyed by the local notification Id.
        /// </summary>
        public async Task BackgroundNotificationArchiveAsync(Notification notification)
        {
            var serviceOrdersSVC = new ServiceOrdersService();

            var task = new BackgroundTask()
            {
                ActionId = notification.Id,
                Title = "NotificationArchive",
                Close = false
            };

            await App.MainDatabase.ConnectionAsync.InsertAsync(task);

            await serviceOrdersSVC.StartServiceBackground();
        }

        /// <summary>
        /// Sends the archive flag of the notification to the server. Returns an empty string on
        /// success, otherwise the error text.
        /// </summary>
        public async Task<string> UpdateNotification(Notification notification)
        {
            var rest = new RestHelperCore(ServiceURL);
            var user = await App.MainDatabase.GetLastUserCredentialsAsync();
            ResultReturn rtn = null;

            try
            {
                var data = new PostDataNotification()
                {
                    UserToken = user.UserToken,
                    NotificationID = notification.WebID,
                    IsArchive = notification.IsArhive
                };

                rtn = await rest.PostForm<ResultReturn, PostDataNotification>(Endpoints.UPDATE_NOTIFICATION, data);
            }
            catch (Exception)
            {
                return Endpoints.ERROR_MESSAGE_DEFAULT;
            }

            if (rtn == null)
                return Endpoints.ERROR_MESSAGE_DEFAULT;

            if (rtn.Error)
                return rtn.Message ?? Endpoints.ERROR_MESSAGE_DEFAULT;

            return string.Empty;
        }
    }
}
