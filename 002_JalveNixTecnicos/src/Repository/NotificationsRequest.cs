using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using JalveNix.Tecnicos.Models;

namespace JalveNix.Tecnicos.Repository
{
    /// <summary>
    /// Static wrapper over App.MainDatabase for locally stored notifications.
    /// </summary>
    public static class NotificationsRequest
    {
        public async static Task<ObservableCollection<Notification>> GetListAsync()
        {
            return await App.MainDatabase.GetLocalNotificationListAsync();
        }

        public async static Task UpdateNotificationAsync(Notification notification)
        {
            await App.MainDatabase.UpdateLocalNotificationAsync(notification);
        }

        public async static Task<Notification> GetNotificationItemAsync(int Id)
        {
            return await App.MainDatabase.GetLocalNotificationItemAsync(Id);
        }

        /// <summary>
        /// async void: callers cannot await completion, and an exception here is not returned to
        /// the caller.
        /// </summary>
        public async static void DeleteNotificationAsync(Notification notification)
        {
            await App.MainDatabase.DeleteLocalNotificationAsync(notification);
        }
    }
}
