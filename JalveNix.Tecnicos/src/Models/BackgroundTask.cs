using System;
using SQLite;

namespace JalveNix.Tecnicos.Models
{
    /// <summary>
    /// Queued action for the "SyncTecnicos" job. Title names the handler ("Scheduling", "RollBack",
    /// "Attendant", "NotificationArchive", "PartOrder") and ActionId the row it acts on.
    /// </summary>
    public class BackgroundTask
    {
        public BackgroundTask()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ActionId { get; set; }
        public string Title { get; set; }
        public bool Close { get; set; }
        public int CountErrors { get; set; }
        /// <summary>
        /// Set when the task is built, so the queue can be read newest first.
        /// </summary>
        public DateTime Created_at { get; set; } = DateTime.Now;
    }
}
