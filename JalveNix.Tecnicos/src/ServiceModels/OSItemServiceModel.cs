/*
 * Data shapes for a full service-order item and its parts. OSItemServiceModel nests company,
 * equipment, category, scheduling, user, IoT device and hour-meter objects, plus occurrence and
 * part lists, and the smaller classes below fill those slots. Many dates and times are plain
 * strings while a few are DateTime?. ResultReturn, ResultReturnStatus, OSItemPendent and
 * OSStatusUpdate are small result and request shapes, most keyed by Scheduling_ID.
 */
using System;
using System.Collections.Generic;

namespace JalveNix.Tecnicos.ServiceModels
{
    public class OSItemServiceModel
    {
        public string OSTotvs { get; set; }
        public OSCompanyServiceModel CompanyLocal { get; set; }
        public OSCompanyServiceModel CompanyOwner { get; set; }
        public OSEquipmentServiceModel Equipment { get; set; }
        public OSTypeServiceModel Category { get; set; }
        public OSSchedulingServiceModel Scheduling { get; set; }
        public OSUser User { get; set; }
        public OSIOT IOT { get; set; }
        public OSHourMeter EquipmentHourMeter { get; set; }
        public string ChamadoWeb { get; set; }
        public int ID { get; set; }
        public int Status { get; set; }
        public int OSID { get; set; }
        /// <summary>
        /// Nullable, unlike Status above, so a missing value stays null rather than becoming 0.
        /// </summary>
        public int? StatusOS { get; set; }
        public string InnerFactoryInfo { get; set; }
        public string SpecialConfig { get; set; }
        public string Occurrence { get; set; }
        /// <summary>
        /// Coverage is a DateTime? here but a string on OSEquipmentServiceModel, so the two need
        /// conversion to be compared.
        /// </summary>
        public DateTime? Coverage { get; set; }
        public string ContractType { get; set; }
        public string ContractNumber { get; set; }
        /// <summary>
        /// Rating stays null when unset; AllowRating is a separate flag, so a rating may be absent
        /// whether or not rating is allowed.
        /// </summary>
        public double? Rating { get; set; }
        public bool AllowRating { get; set; }
        public string DateInfoAPI { get; set; }
        public string StatusApi { get; set; }
        /// <summary>
        /// HasParts is a plain property, not computed from Parts, so each must be set on its own.
        /// </summary>
        public bool HasParts { get; set; }
        public List<OccurrenceServiceModel> ListOccurrence { get; set; }
        public List<RatPointPartServiceModel> Parts { get; set; }
    }

    public class OSCompanyServiceModel
    {
        public string Name { get; set; }
        public string CNPJ { get; set; }
        public string CEP { get; set; }
        public string Address { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string Neighborhood { get; set; }
        public string Phone { get; set; }
        public string Totvs { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string ContactPhone { get; set; }
        /// <summary>
        /// Coordinates are nullable; null means no position, distinct from 0,0.
        /// </summary>
        public double? Lat { get; set; }
        public double? Lng { get; set; }
    }

    public class OSEquipmentServiceModel
    {
        public int? EquipmentModelID { get; set; }
        public string Name { get; set; }
        public string NumberSerie { get; set; }
        /// <summary>
        /// Nullable bool, so null is a third state beside true and false.
        /// </summary>
        public bool? IsWork { get; set; }
        public string Issue { get; set; }
        public string Totvs { get; set; }
        public DateTime? WarrantyDate { get; set; }
        public double? Horimetro { get; set; }
        public string ContractType { get; set; }
        public string Scope { get; set; }
        public string Coverage { get; set; }
    }

    public class OSTypeServiceModel
    {
        public string Name { get; set; }
        public string Totvs { get; set; }
    }

    public class OSSchedulingServiceModel
    {
        /// <summary>
        /// Date and Hour are separate strings; this class enforces no format.
        /// </summary>
        public string Date { get; set; }
        public string Hour { get; set; }
        public string Totvs { get; set; }
    }

    public class OSUser
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }

    public class OSIOT
    {
        public string DeviceId { get; set; }
        public string DeviceEUI { get; set; }
        public string DeviceManufacturer { get; set; }
        public string DeviceModel { get; set; }
        public string ChipLineNumber { get; set; }
        public string LastConnection { get; set; }
        public bool IsConnect { get; set; }
        /// <summary>
        /// OutOfReach is nullable while IsConnect is not, so only OutOfReach can be left unset;
        /// OutOfReachKM is text.
        /// </summary>
        public bool? OutOfReach { get; set; }
        public string OutOfReachKM { get; set; }
        public string GPSInfo { get; set; }
        public string GSMInfo { get; set; }
    }

    public class OSHourMeter
    {
        public string Source { get; set; }
        public double? HourMeter { get; set; }
        public double? HBase { get; set; }
        public string DateAttendant { get; set; }
    }

    public class ResultReturnStatus
    {
        public int Scheduling_ID { get; set; }
        public string Status { get; set; }
        public bool Finish { get; set; }
    }

    public class ResultReturn
    {
        /// <summary>
        /// Leaves Error false and Message null, so a new ResultReturn() reads as success.
        /// </summary>
        public ResultReturn()
        {

        }
        /// <summary>
        /// Error defaults to true, so new ResultReturn("text") reports a failure; pass false to
        /// carry a non-error message.
        /// </summary>
        public ResultReturn(string msg, bool error = true)
        {
            Message = msg;
            Error = error;
        }

        public bool Error { get; set; }
        public string Message { get; set; }
    }

    public class OSItemPendent
    {
        public int Scheduling_ID { get; set; }
    }

    public class OSStatusUpdate
    {
        public int Scheduling_ID { get; set; }
        public string Status { get; set; }
    }

    public class OccurrenceServiceModel
    {
        public string Username { get; set; }
        public string Date { get; set; }
        /// <summary>
        /// EquipmentIsWork is text here, while the equipment model holds IsWork as bool?.
        /// </summary>
        public string EquipmentIsWork { get; set; }
        public string Msg { get; set; }
    }
}
