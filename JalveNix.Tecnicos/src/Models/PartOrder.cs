/*
 * Holds one part order as a SQLite row and adds read-only properties that turn its raw fields into
 * display text and icons. The constructor copies an OSItemPartServiceModel, including its nested
 * Equipment and Category, into flat columns. The computed properties read those columns again on
 * every access. StatusIcon looks its icons up in Application.Current.Resources, so it needs a
 * running Xamarin.Forms application.
 */
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.ServiceModels;
using System;
using SQLite;
using Xamarin.Forms;
using System.Globalization;

namespace JalveNix.Tecnicos.Models
{
    public class PartOrder
    {
        /// <summary>
        /// AutoIncrement lets SQLite assign Id on insert, so objects built by the constructors
        /// start with Id 0.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string ServiceOrderNumber { get; set; }

        public string WebOS { get; set; }

        public int IDPart { get; set; }

        public int ScheduleId { get; set; }

        public int ServiceOrderId { get; set; }

        public int? StatusOS { get; set; }

        public int? Status { get; set; }

        public string SpecialConfig { get; set; }

        public string Occurrence { get; set; }

        public string ContractType { get; set; }

        public string ContractNumber { get; set; }

        public string MediaFilePath { get; set; }

        public bool Accepted { get; set; }

        public int StatusCode { get; set; }

        public DateTime? DateInfoAPI { get; set; }

        public string StatusApi { get; set; }

        public string DateAttendantApp { get; set; }

        public string DateAttendantApi { get; set; }

        public string DanfeNumber { get; set; }

        public string PV { get; set; }

        public string Address { get; set; }

        public string EquipmentName { get; set; }

        public string EquipmentNumberSerie { get; set; }

        public string ContractEquipmentType { get; set; }

        public string Scope { get; set; }

        public bool? IsEquipmentWork { get; set; }

        public string CategoryName { get; set; }

        public string CategoryTovts { get; set; }

        public string Issue { get; set; }

        public DateTime? Warranty { get; set; }

        public double? Horimetro { get; set; }

        public string RegisterObservation { get; set; }

        public string Justification { get; set; }

        /// <summary>
        /// Interpolation renders null parts as empty text: ServiceOrderNumber "123" and DanfeNumber
        /// "45" give "OS 123 - DANFE 45".
        /// </summary>
        public string FormatedPartOrderNumber => $"OS {ServiceOrderNumber} - DANFE {DanfeNumber}";

        public string FormatedAddress => "Retirar em " + Address;

        public string FormatedEquipment => $"{EquipmentName} - {EquipmentNumberSerie}";

        /// <summary>
        /// Removes every "P" from WebOS and parses what is left, so "P1234" gives 1234. A null
        /// WebOS, or a remainder that is not an integer, throws on every read.
        /// </summary>
        public int OSID => int.Parse(WebOS.Replace("P", ""));

        /// <summary>
        /// The checks run in order. Status 1 takes the first icon. A completed status whose
        /// StatusApi is empty or lacks the "Dados sincronizados" prefix takes the second. Every
        /// other case, including a null Status, gets the finished icon.
        /// </summary>
        public object StatusIcon
        {
            get
            {
                if (Status == 1)
                    return Application.Current.Resources["RoundPendingOrderIcon"];
                if (Status == (int)StatusPart.Concluido && (string.IsNullOrEmpty(StatusApi) || !StatusApi.StartsWith("Dados sincronizados")))
                    return Application.Current.Resources["RoundPendentOrderIcon"];
                return Application.Current.Resources["RoundFinishedOrderIcon"];
            }
        }

        /// <summary>
        /// A null or empty DateAttendantApp returns null without calling the helper; otherwise the
        /// helper parses it with the day-first, 24-hour pattern.
        /// </summary>
        public DateTime? FormatDateAttendantApp
        {
            get
            {
                if (!string.IsNullOrEmpty(DateAttendantApp))
                    return DateHelperCore.TryParseDateNull(DateAttendantApp, "dd/MM/yyyy HH:mm");

                return null;
            }
        }

        /// <summary>
        /// A null IsEquipmentWork gives an empty string instead of "Sim" or "Não".
        /// </summary>
        public string EquipmentIsWorkWrite
        {
            get
            {
                if (IsEquipmentWork.HasValue)
                    return !IsEquipmentWork.Value ? "Não" : "Sim";

                return "";
            }
        }

        public string FormatedWarranty
        {
            get
            {
                if (Warranty.HasValue)
                    return Warranty.Value.ToString("dd/MM/yyyy");

                return "";
            }
        }

        public string TextkWrite
        {
            get { return Accepted ? "Sim" : "Não"; }
        }

        /// <summary>
        /// Concatenation with + turns a null part into empty text, so a missing CategoryTovts
        /// yields " - " followed by the name.
        /// </summary>
        public string FormatedCategory
        {
            get
            {
                return CategoryTovts + " - " + CategoryName;
            }
        }

        /// <summary>
        /// Joins the two values with a pipe, so DanfeNumber "123" and PV "9" give "123|9".
        /// </summary>
        public string DanfeAndPV
        {
            get
            {
                return $"{DanfeNumber}|{PV}";
            }
        }

        public PartOrder() { }

        /// <summary>
        /// item, item.Equipment and item.Category are all dereferenced, so none may be null.
        /// MediaFilePath, Accepted, StatusCode, both attendant dates, RegisterObservation and
        /// Justification are not set here and keep their defaults.
        /// </summary>
        public PartOrder(OSItemPartServiceModel item)
        {
            ServiceOrderNumber = item.OSTotvs;

            WebOS = item.ChamadoWeb;

            IDPart = item.ID;

            ScheduleId = item.SchedulingID;

            ServiceOrderId = item.OSID;

            StatusOS = item.StatusOS;

            Status = item.Status;

            SpecialConfig = item.SpecialConfig;

            Occurrence = item.Occurrence;

            ContractEquipmentType = item.Equipment.ContractType;

            ContractType = item.Equipment.Coverage;

            Scope = item.Equipment.Scope;

            ContractNumber = item.ContractNumber;

            // ParseExact with the invariant culture accepts only the exact dash-separated, 24-hour
            // pattern. It throws if the string is null or differs, which aborts the whole
            // construction.
            DateInfoAPI = DateTime.ParseExact(item.DateInfoAPI, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            StatusApi = item.StatusApi;

            DanfeNumber = item.DanfeNumber;

            PV = item.PV;

            Address = item.Address;

            EquipmentName = item.Equipment.Name;

            EquipmentNumberSerie = item.Equipment.NumberSerie;

            IsEquipmentWork = item.Equipment.IsWork;

            Warranty = item.Equipment.WarrantyDate;

            Horimetro = item.Equipment.Horimetro;

            Issue = item.Equipment.Issue;

            CategoryName = item.Category.Name;

            CategoryTovts = item.Category.Totvs;
        }
    }
}
