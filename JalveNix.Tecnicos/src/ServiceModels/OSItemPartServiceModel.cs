/*
 * Data holder for a service-order item seen through its parts: order identifiers, status values,
 * contract fields and delivery data such as DanfeNumber, PV and Address, plus equipment, category
 * and part list reused from the service-order models.
 */
using System;
using System.Collections.Generic;

namespace JalveNix.Tecnicos.ServiceModels
{
    public class OSItemPartServiceModel
    {
        public string OSTotvs { get; set; }
        public string ChamadoWeb { get; set; }
        public int ID { get; set; }
        public int OSID { get; set; }
        /// <summary>
        /// StatusOS is nullable while Status is not, so only StatusOS can be absent; Status
        /// defaults to 0.
        /// </summary>
        public int? StatusOS { get; set; }
        public int Status { get; set; }
        public string SpecialConfig { get; set; }
        public string Occurrence { get; set; }
        public DateTime? Coverage { get; set; }
        public string ContractType { get; set; }
        public string ContractNumber { get; set; }
        public string DateInfoAPI { get; set; }
        public string StatusApi { get; set; }

        public string DanfeNumber { get; set; }
        public string PV { get; set; }
        public string Address { get; set; }

        public int SchedulingID { get; set; }
        public OSEquipmentServiceModel Equipment { get; set; }
        public OSTypeServiceModel Category { get; set; }
        public List<RatPointPartServiceModel> Parts { get; set; }
    }
}
