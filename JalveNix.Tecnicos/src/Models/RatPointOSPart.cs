/*
 * Keeps a copy of one order part as a SQLite row, tagged with a data id and an ERatTypeData stored
 * as its integer value. Quantity stays a double here, and RatPoint's constructor from this type
 * truncates it to int.
 */
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.ServiceModels;
using SQLite;

namespace JalveNix.Tecnicos.Models
{
    public class RatPointOSPart
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int TypeDataId { get; set; }

        public int DataId { get; set; }

        public int PointPartOSId { get; set; }

        public int PartId { get; set; }

        public double Quantity { get; set; }

        public string CodeService { get; set; }

        public RatPointOSPart() { }

        public RatPointOSPart(int dataId, ERatTypeData ratTypeData, RatPointPartServiceModel pointPart)
        {
            TypeDataId = (int)ratTypeData;
            DataId = dataId;
            PartId = pointPart.EquipmentPartId;
            PointPartOSId = pointPart.PointPartOSId;
            Quantity = pointPart.Quantity;
            CodeService = pointPart.CodeService;
        }
    }
}
