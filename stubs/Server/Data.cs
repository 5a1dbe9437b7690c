// Stands in for the technicians' REST server: the records it keeps, as loaded from data.json and
// changed by what the app posts. Wire fields keep the app's names (ServiceModels/*.cs); the fields
// marked [JsonIgnore] are the server's own state, filled while it runs.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalveNix.Tecnicos.Server
{
    public class ServerData
    {
        public List<Technician> Technicians { get; set; } = new List<Technician>();
        public List<ServiceOrderData> ServiceOrders { get; set; } = new List<ServiceOrderData>();
        public List<PartOrderData> PartOrders { get; set; } = new List<PartOrderData>();
        public Catalogue Catalogue { get; set; } = new Catalogue();
        public List<GuideData> Guides { get; set; } = new List<GuideData>();
        public List<HistoricData> Historic { get; set; } = new List<HistoricData>();
        public List<NotificationData> Notifications { get; set; } = new List<NotificationData>();
    }

    /// <summary>
    /// A technician account; everything but Password goes out as the app's User.
    /// </summary>
    public class Technician
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Phone { get; set; }
        public string CPF { get; set; }
        public string Category { get; set; }
        public string UserName { get; set; }
        public string Company_ID { get; set; }
        public bool Status { get; set; }
        public int GroipId { get; set; }
        public string UserToken { get; set; }
        public string AllowPartOrders { get; set; }

        [JsonIgnore] public string PlayerId { get; set; }
        [JsonIgnore] public JsonElement? LastUserInformation { get; set; }
    }

    public class Company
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
        public double? Lat { get; set; }
        public double? Lng { get; set; }
    }

    public class Equipment
    {
        public int? EquipmentModelID { get; set; }
        public string Name { get; set; }
        public string NumberSerie { get; set; }
        public bool? IsWork { get; set; }
        public string Issue { get; set; }
        public string Totvs { get; set; }
        public DateTime? WarrantyDate { get; set; }
        public double? Horimetro { get; set; }
        public string ContractType { get; set; }
        public string Scope { get; set; }
        public string Coverage { get; set; }
    }

    public class Category
    {
        public string Name { get; set; }
        public string Totvs { get; set; }
    }

    /// <summary>
    /// The visit day is given relative to the day the server starts (DayOffset 0 = today), so the
    /// orders stay current whenever it runs.
    /// </summary>
    public class SchedulingData
    {
        public int DayOffset { get; set; }
        public string Hour { get; set; }
        public string Totvs { get; set; }
    }

    public class ClientUser
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }

    public class IOTData
    {
        public string DeviceId { get; set; }
        public string DeviceEUI { get; set; }
        public string DeviceManufacturer { get; set; }
        public string DeviceModel { get; set; }
        public string ChipLineNumber { get; set; }
        public string LastConnection { get; set; }
        public bool IsConnect { get; set; }
        public bool? OutOfReach { get; set; }
        public string OutOfReachKM { get; set; }
        public string GPSInfo { get; set; }
        public string GSMInfo { get; set; }
    }

    public class HourMeterData
    {
        public string Source { get; set; }
        public double? HourMeter { get; set; }
        public double? HBase { get; set; }
        public string DateAttendant { get; set; }
    }

    public class Occurrence
    {
        public string Username { get; set; }
        public string Date { get; set; }
        public string EquipmentIsWork { get; set; }
        public string Msg { get; set; }
    }

    /// <summary>
    /// A part set on an order or a DANFE; code and description come from the catalogue part
    /// EquipmentPartId.
    /// </summary>
    public class PointPart
    {
        public int PointPartOSId { get; set; }
        public int EquipmentPartId { get; set; }
        public double Quantity { get; set; }
        public string CodeService { get; set; }
    }

    /// <summary>
    /// A file received by upload, under the name the app gave it.
    /// </summary>
    public class StoredAttachment
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public byte[] Bytes { get; set; }
        public DateTime ReceivedAt { get; set; }
    }

    /// <summary>
    /// One scheduling of a service order (ID is the scheduling id). Status: 0 refused, 1 pending,
    /// 2 accepted, 3 attended.
    /// </summary>
    public class ServiceOrderData
    {
        public int ID { get; set; }
        public int OSID { get; set; }
        public string TechnicianId { get; set; }
        public string OSTotvs { get; set; }
        public string ChamadoWeb { get; set; }
        public int Status { get; set; }
        public int? StatusOS { get; set; }
        public string InnerFactoryInfo { get; set; }
        public string SpecialConfig { get; set; }
        public string Occurrence { get; set; }
        public DateTime? Coverage { get; set; }
        public string ContractType { get; set; }
        public string ContractNumber { get; set; }
        public double? Rating { get; set; }
        public bool AllowRating { get; set; }
        public Company CompanyLocal { get; set; }
        public Company CompanyOwner { get; set; }
        public Equipment Equipment { get; set; }
        public Category Category { get; set; }
        public SchedulingData Scheduling { get; set; }
        public ClientUser User { get; set; }
        public IOTData IOT { get; set; }
        public HourMeterData EquipmentHourMeter { get; set; }
        public List<Occurrence> ListOccurrence { get; set; } = new List<Occurrence>();
        public List<PointPart> Parts { get; set; }

        [JsonIgnore] public DateTime ScheduledFor { get; set; }
        [JsonIgnore] public DateTime Updated { get; set; }
        [JsonIgnore] public string Justification { get; set; }
        [JsonIgnore] public JsonElement? Report { get; set; }
        [JsonIgnore] public int ReportsReceived { get; set; }
        [JsonIgnore] public int AttachmentCount { get; set; }
        [JsonIgnore] public List<StoredAttachment> Attachments { get; } = new List<StoredAttachment>();
        [JsonIgnore] public DateTime? SyncedAt { get; set; }
        [JsonIgnore] public string EmailSentTo { get; set; }
    }

    /// <summary>
    /// A DANFE/PV to be picked up for a scheduling; the order fields (OS, equipment, category...)
    /// come from that scheduling. Status: 0 refused, 1 pending, 2 picked up.
    /// </summary>
    public class PartOrderData
    {
        public int ID { get; set; }
        public int SchedulingID { get; set; }
        public string DanfeNumber { get; set; }
        public string PV { get; set; }
        public string Address { get; set; }
        public int Status { get; set; }
        public List<PointPart> Parts { get; set; }

        [JsonIgnore] public DateTime Updated { get; set; }
        [JsonIgnore] public JsonElement? Report { get; set; }
        [JsonIgnore] public int AttachmentCount { get; set; }
        [JsonIgnore] public List<StoredAttachment> Attachments { get; } = new List<StoredAttachment>();
        [JsonIgnore] public string EmailSentTo { get; set; }
        [JsonIgnore] public DateTime? SyncedAt { get; set; }
    }

    /// <summary>
    /// The RAT catalogue; lists of parts and of setup rows are served PageSize at a time.
    /// </summary>
    public class Catalogue
    {
        public string Version { get; set; }
        public string VersionSetup { get; set; }
        public int PageSize { get; set; } = 4;
        public List<EquipmentModel> EquipmentModels { get; set; } = new List<EquipmentModel>();
        public List<string> PartCategories { get; set; } = new List<string>();
        public List<CataloguePart> Parts { get; set; } = new List<CataloguePart>();
        public List<EquipmentPartSetup> Setup { get; set; } = new List<EquipmentPartSetup>();
    }

    public class EquipmentModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string CodigoTotvs { get; set; }
    }

    public class CataloguePart
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string CodigoTotvs { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public string CategoryName { get; set; }
        public string CoverageFormat { get; set; }
        public string Info { get; set; }
        public bool IsArchive { get; set; }
    }

    public class EquipmentPartSetup
    {
        public int EquipmentId { get; set; }
        public int PartId { get; set; }
    }

    /// <summary>
    /// A guide file of an equipment model (CodigoTotvs of the catalogue); the guides of one model
    /// form a group. The PDF is made at start.
    /// </summary>
    public class GuideData
    {
        public string CodigoTotvs { get; set; }
        public string FileName { get; set; }
        public string Title { get; set; }
        public string Update_at { get; set; }

        [JsonIgnore] public string Name { get; set; }
        [JsonIgnore] public byte[] Bytes { get; set; }
    }

    /// <summary>
    /// A photo of an earlier visit to the order ChamadoWeb; the picture is made at start.
    /// </summary>
    public class HistoricData
    {
        public int Attchament_ID { get; set; }
        public string ChamadoWeb { get; set; }
        public int Attendant_ID { get; set; }
        public string TechnicianName { get; set; }
        public string FileName { get; set; }

        [JsonIgnore] public byte[] Bytes { get; set; }
    }

    public class NotificationData
    {
        public int ID { get; set; }
        public string TechnicianId { get; set; }
        public string Title { get; set; }
        public string CodeOS { get; set; }
        public string Description { get; set; }
        public string DateCreated { get; set; }
        public bool IsArhive { get; set; }
    }

    /// <summary>
    /// One request as it arrived: body text for JSON and url-encoded bodies, fields and file for
    /// multipart ones.
    /// </summary>
    public class ReceivedRequest
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public string Query { get; set; }
        public string Body { get; set; }
        public IReadOnlyDictionary<string, string> Form { get; set; }
        public string FileName { get; set; }
        public long FileLength { get; set; }
        public DateTime Time { get; set; }
    }
}
