/*
 * Stores one occurrence entry of a service order as a SQLite row, linked by OSID to the order
 * number passed in.
 */
using JalveNix.Tecnicos.ServiceModels;
using SQLite;

namespace JalveNix.Tecnicos.Models
{
    public class OccurrenceOS
    {
        public OccurrenceOS()
        {
        }

        public OccurrenceOS(int osID, OccurrenceServiceModel occurrence)
        {
            OSID = osID;
            Date = occurrence.Date;
            EquipmentIsWork = occurrence.EquipmentIsWork;
            Msg = occurrence.Msg;
            UserName = occurrence.Username;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int OSID { get; set; }
        /// <summary>
        /// Date and EquipmentIsWork stay as the service's strings; nothing here parses them.
        /// </summary>
        public string Date { get; set; }
        public string UserName { get; set; }
        public string EquipmentIsWork { get; set; }
        public string Msg { get; set; }

    }


   
}
