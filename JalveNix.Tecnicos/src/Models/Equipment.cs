using JalveNix.Tecnicos.ServiceModels;
using SQLite;

namespace JalveNix.Tecnicos.Models
{
    /// <summary>
    /// Equipment model of the RAT catalogue; EquipmentId is the server model id and Id the local
    /// row key.
    /// </summary>
    public class Equipment
    {
        public Equipment()
        {
        }

        public Equipment(EquipmentServiceModel item)
        {
            EquipmentId = item.Id;
            Name = item.Name;
            CodeTotvs = item.CodigoTotvs;
        }

        /// <summary>
        /// Keeps the stored Id so the row is updated in place.
        /// </summary>
        public Equipment(Equipment itemDB, EquipmentServiceModel item) : this(item)
        {
            Id = itemDB.Id;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int EquipmentId { get; set; }
        public string Name { get; set; }
        public string CodeTotvs { get; set; }
        /// <summary>
        /// Marked by the parts filter page.
        /// </summary>
        public bool Selected { get; set; }

        public string CodeWithName => $"{CodeTotvs} - {Name}";
    }
}
