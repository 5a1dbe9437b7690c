/*
 * Each method forwards one notification operation to App.MainDatabase and awaits it, so any
 * exception or null result from the database reaches the caller unchanged.
 */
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

        /// <summary>
        /// No lookup is done here; the Id goes straight to GetLocalNotificationItemAsync, which
        /// decides what an unknown Id returns.
        /// </summary>
        public async static Task<Notification> GetNotificationItemAsync(int Id)
        {
            return await App.MainDatabase.GetLocalNotificationItemAsync(Id);
        }

        public async static Task DeleteNotificationAsync(Notification notification)
        {
            await App.MainDatabase.DeleteLocalNotificationAsync(notification);
        }
    }
}
