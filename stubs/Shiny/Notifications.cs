// Stands in for Shiny.Notifications.INotificationManager: local notifications. The device has no
// notification shade, so a notification is written to the log when it is due; a scheduled one
// waits in memory on a timer until then, and Cancel drops it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Shiny.Notifications
{
    public interface INotificationManager
    {
        Task Send(int id, string title, string message, DateTime? scheduleDate = null);

        Task Cancel(int id);
    }

    class NotificationManager : INotificationManager
    {
        // A timer can wait at most this long at once; a later date takes several waits.
        static readonly TimeSpan longestWait = TimeSpan.FromDays(20);

        readonly Dictionary<int, Timer> scheduled = new Dictionary<int, Timer>();

        /// <summary>
        /// A notification with the id of one still pending replaces it, as on Android.
        /// </summary>
        public Task Send(int id, string title, string message, DateTime? scheduleDate = null)
        {
            Remove(id);

            if (!scheduleDate.HasValue || scheduleDate.Value.ToUniversalTime() <= DateTime.UtcNow)
            {
                Show(id, title, message);
                return Task.CompletedTask;
            }

            var due = scheduleDate.Value.ToUniversalTime();
            Log($"[Notification {id}] scheduled for {scheduleDate.Value:yyyy-MM-dd HH:mm:ss}: {title}");
            lock (scheduled)
            {
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    var left = due - DateTime.UtcNow;
                    lock (scheduled)
                    {
                        if (!scheduled.TryGetValue(id, out var current) || current != timer)
                        {
                            return;
                        }
                        if (left > TimeSpan.Zero)
                        {
                            timer.Change(left < longestWait ? left : longestWait, Timeout.InfiniteTimeSpan);
                            return;
                        }
                        scheduled.Remove(id);
                    }
                    timer.Dispose();
                    Show(id, title, message);
                }, null, Timeout.Infinite, Timeout.Infinite);
                scheduled[id] = timer;
                var wait = due - DateTime.UtcNow;
                timer.Change(wait < TimeSpan.Zero ? TimeSpan.Zero : wait < longestWait ? wait : longestWait, Timeout.InfiniteTimeSpan);
            }
            return Task.CompletedTask;
        }

        public Task Cancel(int id)
        {
            if (Remove(id))
            {
                Log($"[Notification {id}] cancelled");
            }
            return Task.CompletedTask;
        }

        bool Remove(int id)
        {
            Timer timer;
            lock (scheduled)
            {
                if (!scheduled.TryGetValue(id, out timer))
                {
                    return false;
                }
                scheduled.Remove(id);
            }
            timer.Dispose();
            return true;
        }

        static void Show(int id, string title, string message)
        {
            Log($"[Notification {id}] {title}: {message}");
        }

        static void Log(string line)
        {
            Console.WriteLine(line);
            Debug.WriteLine(line);
        }
    }
}
