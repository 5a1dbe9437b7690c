using JalveNix.Tecnicos.ServiceModels;
using SQLite;

namespace JalveNix.Tecnicos.Models
{
    /// <summary>
    /// Consumable part of an equipment, from the manuals list; Equipment holds the equipment name
    /// the service orders carry in EquipmentName.
    /// </summary>
    public class EquipmentParts
    {
        public EquipmentParts()
        {
        }

        public EquipmentParts(string equipment, GuidePartServiceModel item)
        {
            Equipment = equipment;
            Codigo = item.Codigo;
            Description = item.Description;
            Tipo = item.Tipo;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Equipment { get; set; }
        public string Codigo { get; set; }
        public string Description { get; set; }
        public string Tipo { get; set; }
    }

    /// <summary>
    /// Row of the consumable parts list: either a header naming a Tipo or one part of it.
    /// </summary>
    public class EquipmentPartsVM
    {
        public EquipmentPartsVM(string tipo)
        {
            IsHeader = true;
            Tipo = tipo;
        }

        public EquipmentPartsVM(EquipmentParts item)
        {
            IsHeader = false;
            Tipo = item.Tipo;
            Codigo = item.Codigo;
            Description = item.Description;
        }

        public bool IsHeader { get; set; }
        public string Tipo { get; set; }
        public string Codigo { get; set; }
        public string Description { get; set; }
    }
}
