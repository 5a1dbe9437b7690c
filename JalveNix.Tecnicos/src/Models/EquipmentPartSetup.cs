/*
 * Local row linking an equipment model to a catalogue part, filled from the server's setup model.
 */
using JalveNix.Tecnicos.ServiceModels;
using SQLite;

namespace JalveNix.Tecnicos.Models
{
    /// <summary>
    /// Links an equipment model (EquipmentId) to a catalogue part (PartId).
    /// </summary>
    public class EquipmentPartSetup
    {
        public EquipmentPartSetup()
        {
        }

        public EquipmentPartSetup(EquipmentPartSetupServiceModel item)
        {
            EquipmentId = item.EquipmentId;
            PartId = item.PartId;
        }

        /// <summary>
        /// The server values are copied first through the one-argument constructor, and only Id
        /// comes from itemDB, so the result keeps the stored row's primary key.
        /// </summary>
        public EquipmentPartSetup(EquipmentPartSetup itemDB, EquipmentPartSetupServiceModel item) : this(item)
        {
            Id = itemDB.Id;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int EquipmentId { get; set; }
        public int PartId { get; set; }
    }
}
