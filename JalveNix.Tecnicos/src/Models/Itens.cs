/*
 * Holds models for service-order attachments, their display form, a plain item and stored log
 * entries. HistoricAttendant is the SQLite row for an attachment, built from the service model
 * either fresh for a given order or over an existing row. HistoricFiles turns such a row into an
 * image ready for display.
 */
using System;
using JalveNix.Tecnicos.ServiceModels;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Models
{
    public class HistoricAttendant
    {
        public HistoricAttendant()
        {
        }

        public HistoricAttendant(HistoricAttendantModel item, int osID)
        {
            Attchament_ID = item.Attchament_ID;
            Attendant_ID = item.Attendant_ID;
            ChamadoWeb = osID;
            TechnicianName = item.TechnicianName;
            FileName = item.FileName;
            FileBase64 = item.FileBase64;
        }

        /// <summary>
        /// Keeps both the local Id and the order number of the stored row, taking everything else
        /// from the service model.
        /// </summary>
        public HistoricAttendant(HistoricAttendant itemDB, HistoricAttendantModel item)
        {
            Id = itemDB.Id;
            Attchament_ID = item.Attchament_ID;
            ChamadoWeb = itemDB.ChamadoWeb;
            TechnicianName = item.TechnicianName;
            Attendant_ID = item.Attendant_ID;
            FileName = item.FileName;
            FileBase64 = item.FileBase64;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Attendant_ID { get; set; }
        public int ChamadoWeb { get; set; }
        public string TechnicianName { get; set; }
        public string FileName { get; set; }
        public string FileBase64 { get; set; }
        public int Attchament_ID { get; set; }

    }

    public class HistoricFiles
    {
        public HistoricFiles(HistoricAttendant item)
        {
            // Decodes once. Invalid Base64 text throws FormatException, so a bad attachment stops
            // construction.
            var imageAsBytes = Convert.FromBase64String(item.FileBase64);
            Id = item.Id;
            TechnicianName = item.TechnicianName;
            FileBase64 = item.FileBase64;
            Attchament_ID = item.Attchament_ID;
            // The factory opens a new MemoryStream over the same bytes each time it runs, so the
            // image can be loaded again after an earlier stream was consumed.
            Source = ImageSource.FromStream(() => new System.IO.MemoryStream(imageAsBytes));
            ImageBtye = imageAsBytes;
        }

        public int Id { get; private set; }
        public string TechnicianName { get; private set; }
        public string FileBase64 { get; private set; }
        public int Attchament_ID { get; private set; }
        public ImageSource Source { get; private set; }
        public byte[] ImageBtye { get; private set; }
    }

    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }

    public class Log
    {
        public Log()
        {
        }
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
    }
}
