/*
 * Static pass-through to App.MainDatabase for locally stored background tasks. It lists all tasks
 * or those matching a title, deletes a task by id, and records a failed attempt.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using JalveNix.Tecnicos.Models;

namespace JalveNix.Tecnicos.Repository
{
    public static class BackgroundTaskRequest
    {
        public async static Task<List<BackgroundTask>> ListAllBackgroundAsync()
        {
            return await App.MainDatabase.ListLocalBackgroundTaskListAsync();
        }

        public async static Task DeleteItemAsync(int id)
        {
            await App.MainDatabase.DeleteLocalBackgroundTaskAsync(id);
        }

        /// <summary>
        /// Read-modify-write: loads the task by id, adds one to CountErrors and saves it back, so
        /// each call records exactly one more error.
        /// </summary>
        public async static Task UpdateItemAsync(int id)
        {
            var backgroundTask = await App.MainDatabase.GetLocalBackgroundTaskAsync(id);
            backgroundTask.CountErrors++;
            await App.MainDatabase.UpdateLocalBackgroundAsync(backgroundTask);
        }

        public async static Task<List<BackgroundTask>> ListBackgroundByTypeAsync(string title)
        {
            return await App.MainDatabase.ListLocalBackgroundByTypeAsync(title);
        } 
    }
}
