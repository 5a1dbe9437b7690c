/*
 * Stores a notification received from the service as a SQLite row, keeping the service ID in WebID
 * apart from the local auto-increment Id.
 */
using System;
using JalveNix.Tecnicos.ServiceModels;
using SQLite;

namespace JalveNix.Tecnicos.Models
{
    public class Notification
    {
        public Notification()
        {
        }

        public Notification(NotificationServiceModel item)
        {
            Title = item.Title;
            Message = item.Description;
            ServiceOrderNumber = item.CodeOS;
            // ParseExact with the invariant culture throws FormatException unless the text matches
            // the pattern exactly.
            Created = DateTime.ParseExact(item.DateCreated, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            IsArhive = item.IsArhive;
            WebID = item.ID;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime Created { get; set; }
        public string ServiceOrderNumber { get; set; }
        public bool IsArhive { get; set; }
        public int WebID { get; set; }
        /// <summary>
        /// Shows day, month and time without the year.
        /// </summary>
        public string FormatedDateString => Created.ToString("dd/MM HH:mm");
    }
}
