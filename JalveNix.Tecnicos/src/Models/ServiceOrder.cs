using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.ServiceModels;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Linq;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Models
{
    public class ServiceOrder
    {
        /// <summary>
        /// Construtor da Model com valores 'default' 
        /// </summary>
        public ServiceOrder()
        {

        }

        /// <summary>
        /// Maps a service order received from the API into the local row. CompanyLocal, Equipment,
        /// CompanyOwner, Category and Scheduling are read without a null check, so each must be
        /// present; User, IOT and EquipmentHourMeter are optional and leave their fields at default
        /// when absent.
        /// </summary>
        public ServiceOrder(OSItemServiceModel item)
        {
            ServiceOrderNumber = item.OSTotvs;
            CompanyLocalName = item.CompanyLocal.Name;
            CompanyLocalCNPJ = item.CompanyLocal.CNPJ;
            CompanyLocalAddress = item.CompanyLocal.Address;
            CompanyLocalZipCode = item.CompanyLocal.CEP;
            CompanyLocalCity = item.CompanyLocal.City;
            CompanyLocalNeighborhood = item.CompanyLocal.Neighborhood;
            ContactName = item.CompanyLocal.ContactName;
            ContactEmail = item.CompanyLocal.ContactEmail;
            ContactPhone = item.CompanyLocal.ContactPhone;
            CompanyLocalPhone = item.CompanyLocal.Phone;
            CompanyLocalTotvs = item.CompanyLocal.Totvs;
            Lng = item.CompanyLocal.Lng;
            Lat = item.CompanyLocal.Lat;
            EquipmentModelId = item.Equipment.EquipmentModelID;
            EquipmentName = item.Equipment.Name;
            EquipmentNumberSerie = item.Equipment.NumberSerie;
            IsEquipmentWork = item.Equipment.IsWork;
            Warranty = item.Equipment.WarrantyDate;
            Horimetro = item.Equipment.Horimetro;
            Issue = item.Equipment.Issue;
            CompanyOwnerName = item.CompanyOwner.Name;
            CompanyOwnerCNPJ = item.CompanyOwner.CNPJ;
            CompanyOwnerTotvs = item.CompanyOwner.Totvs;
            CategoryName = item.Category.Name;
            CategoryTovts = item.Category.Totvs;
            // A scheduling date that is empty or does not match "yyyy-MM-dd HH:mm:ss" gives an
            // empty date (DateTime's default).
            ScheduleDate = DateHelperCore.TryParseDateNull(item.Scheduling.Date, "yyyy-MM-dd HH:mm:ss").GetValueOrDefault();
            ScheduleTime = item.Scheduling.Hour;
            ScheduleTovts = item.Scheduling.Totvs;
            HasParts = item.HasParts;

            if (item.User != null)
            {
                ClientId = item.User.Id;
                // Stored upper-cased; a null or empty name becomes "" so later display code never
                // sees null.
                ClientName = !string.IsNullOrEmpty(item.User.Name) ? item.User.Name.ToUpper() : "";
            }

            if (item.IOT != null)
            {
                DeviceId = item.IOT.DeviceId;
                DeviceEUI = item.IOT.DeviceEUI;
                DeviceManufacturer = item.IOT.DeviceManufacturer;
                DeviceModel = item.IOT.DeviceModel;
                ChipLineNumber = item.IOT.ChipLineNumber;
                // The device and hour-meter dates use day-first formats, unlike the schedule date
                // above; an unparsable value stays null instead of throwing.
                LastConnection = DateHelperCore.TryParseDateNull(item.IOT.LastConnection, "dd/MM/yyyy HH:mm");
                IsConnect = item.IOT.IsConnect;
                OutOfReach = item.IOT.OutOfReach;
                OutOfReachKM = item.IOT.OutOfReachKM;
                GPSInfo = item.IOT.GPSInfo;
                GSMInfo = item.IOT.GSMInfo;
            }

            if (item.EquipmentHourMeter != null)
            {
                HourMeterSource = item.EquipmentHourMeter.Source;
                HourMeterInfo = item.EquipmentHourMeter.HourMeter;
                HourMeterHBase = item.EquipmentHourMeter.HBase;
                HourMeterDateAttendant = DateHelperCore.TryParseDateNull(item.EquipmentHourMeter.DateAttendant, "dd/MM/yyyy HH:mm:ss");
            }

            InnerFactoryInfo = item.InnerFactoryInfo;
            SpecialConfig = item.SpecialConfig;
            Occurrence = item.Occurrence;
            Coverage = item.Coverage;
            ContractType = item.ContractType;
            // ContractEquipmentType and Scope come from the equipment, while ContractType comes
            // from the order itself.
            ContractEquipmentType = item.Equipment.ContractType;
            Scope = item.Equipment.Scope;
            ContractNumber = item.ContractNumber;
            AllowRating = item.AllowRating;
            Rating = item.Rating;
            ScheduleId = item.ID;
            WebOS = item.ChamadoWeb;
            ServiceOrderId = item.OSID;
            // Stays null when the API date is missing or not in "yyyy-MM-dd HH:mm:ss".
            DateInfoAPI = DateHelperCore.TryParseDateNull(item.DateInfoAPI, "yyyy-MM-dd HH:mm:ss");
            Status = item.Status;
            StatusApi = item.StatusApi;

        }

        #region "PROP"

        /// <summary>
        /// Chave interna da tabela
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; } //SQLite Only
        /// <summary>
        /// ID API - cliente
        /// </summary>
        public string ClientId { get; set; }
        /// <summary>
        /// NOME - cliente
        /// </summary>
        public string ClientName { get; set; }
        /// <summary>
        /// Ordem de serviço
        /// </summary>
        public string ServiceOrderNumber { get; set; }
        /// <summary>
        /// localm nome da empresa
        /// </summary>
        public string CompanyLocalName { get; set; }
        /// <summary>
        /// cnpj - local
        /// </summary>
        public string CompanyLocalCNPJ { get; set; }
        /// <summary>
        /// localm endereco - empresa
        /// </summary>
        public string CompanyLocalAddress { get; set; }
        /// <summary>
        /// localm cep - empresa
        /// </summary>
        public string CompanyLocalZipCode { get; set; }
        /// <summary>
        /// local cidade - empresa
        /// </summary>
        public string CompanyLocalCity { get; set; }
        /// <summary>
        /// local bairro - empresa
        /// </summary>
        public string CompanyLocalNeighborhood { get; set; }
        /// <summary>
        /// local - nome contato da empresa
        /// </summary>
        public string ContactName { get; set; }
        /// <summary>
        /// local - email contato da empresa
        /// </summary>
        public string ContactEmail { get; set; }
        /// <summary>
        /// local - telefone contato da empresa
        /// </summary>
        public string ContactPhone { get; set; }
        /// <summary>
        /// local - telefone da empresa
        /// </summary>
        public string CompanyLocalPhone { get; set; }
        /// <summary>
        /// local - totvs da empresa
        /// </summary>
        public string CompanyLocalTotvs { get; set; }
        /// <summary>
        /// dono - nome da empresa
        /// </summary>
        public string CompanyOwnerName { get; set; }
        /// <summary>
        /// dono - cnpj - empresa
        /// </summary>
        public string CompanyOwnerCNPJ { get; set; }
        /// <summary>
        /// dono - totvs - empresa
        /// </summary>
        public string CompanyOwnerTotvs { get; set; }
        /// <summary>
        /// equipamento - id - equipamento
        /// </summary>
        public int? EquipmentModelId { get; set; }
        /// <summary>
        /// equipamento - nome -  equipamento
        /// </summary>
        public string EquipmentName { get; set; }
        /// <summary>
        /// equipamento - serie -  equipamento
        /// </summary>
        public string EquipmentNumberSerie { get; set; }
        /// <summary>
        /// equipamento - pertence a empresa -  equipamento
        /// </summary>
        public bool? IsEquipmentWork { get; set; }
        /// <summary>
        /// categoria - nome - equipamento
        /// </summary>
        public string CategoryName { get; set; }
        /// <summary>
        /// categoria - totvs - equipamento
        /// </summary>
        public string CategoryTovts { get; set; }
        /// <summary>
        /// string - num issue 
        /// </summary>
        public string Issue { get; set; }
        /// <summary>
        /// data - garantia - equipmento
        /// </summary>
        public DateTime? Warranty { get; set; }
        /// <summary>
        /// horimetro - interno
        /// </summary>
        public double? Horimetro { get; set; }
        /// <summary>
        /// string - data agendada
        /// </summary>
        public DateTime ScheduleDate { get; set; }
        /// <summary>
        /// string - hora agendada
        /// </summary>
        public string ScheduleTime { get; set; }
        /// <summary>
        /// string - totvs agendada
        /// </summary>
        public string ScheduleTovts { get; set; }
        /// <summary>
        /// string - INNERFACTORY
        /// </summary>
        public string InnerFactoryInfo { get; set; }
        /// <summary>
        /// string - CONFIGURAÇÃO ESPECIAL
        /// </summary>
        public string SpecialConfig { get; set; }
        /// <summary>
        /// string - tipo de contrato firmado 
        /// </summary>
        public string ContractType { get; set; }
        /// <summary>
        /// string - tipo de contrato do provedor 
        /// </summary>
        public string ContractEquipmentType { get; set; }
        /// <summary>
        /// string - escopo do contrato 
        /// </summary>
        public string Scope { get; set; }
        /// <summary>
        /// string - occorencia pré chamado
        /// </summary>
        public string Occurrence { get; set; }
        /// <summary>
        /// int - ID interno da api/ agendamento
        /// </summary>
        public int ScheduleId { get; set; }
        /// <summary>
        /// data - de cobertura do contrato total outsourcing
        /// </summary>
        public DateTime? Coverage { get; set; }
        /// <summary>
        /// numero - do contrato (quando existir)
        /// </summary>
        public string ContractNumber { get; set; }
        /// <summary>
        /// preenchimento do tecnico - justificativa da OS
        /// </summary>
        public string Observation { get; set; }
        /// <summary>
        /// identificador do chamado web 
        /// </summary>
        public string WebOS { get; set; }
        /// <summary>
        /// identificador do id da ordem de servico interno
        /// </summary>
        public int ServiceOrderId { get; set; }
        /// <summary>
        /// flag se a ordem de servico foi aceita
        /// </summary>
        public bool IsAccepted { get; set; }
        /// <summary>
        /// status da ordem de servico 1 - pendente, 2 - em progresso 3 finalizada 
        /// </summary>
        public int Status { get; set; }
        public string Justification { get; set; }
        /// <summary>
        /// double - local de aceite latitude
        /// </summary>
        public double? Lat { get; set; }
        /// <summary>
        /// double - local de aceite Longitude
        /// </summary>
        public double? Lng { get; set; }
        /// <summary>
        /// device - id
        /// </summary>
        public string DeviceId { get; set; }
        /// <summary>
        /// device - eui
        /// </summary>
        public string DeviceEUI { get; set; }
        /// <summary>
        /// device - manufacturer - fabricante 
        /// </summary>
        public string DeviceManufacturer { get; set; }
        /// <summary>
        /// device - model - modelo 
        /// </summary>
        public string DeviceModel { get; set; }
        /// <summary>
        /// device - linha - chip 
        /// </summary>
        public string ChipLineNumber { get; set; }
        /// <summary>
        /// device - ultima - conexão - api 
        /// </summary>
        public DateTime? LastConnection { get; set; }
        /// <summary>
        /// device - conectado
        /// </summary>
        public bool? IsConnect { get; set; }
        /// <summary>
        /// se o dispositivo esta distante
        /// </summary>
        public bool? OutOfReach { get; set; }
        /// <summary>
        /// distancia em KM do dispositivo -
        /// </summary>
        public string OutOfReachKM { get; set; }
        /// <summary>
        /// gps info debug
        /// </summary>
        public string GPSInfo { get; set; }
        /// <summary>
        /// gsm info debug
        /// </summary>
        public string GSMInfo { get; set; }
        /// <summary>
        /// horimetro - fonte se deve aparecer
        /// </summary>
        public string HourMeterSource { get; set; }
        /// <summary>
        /// horimetro - resultado
        /// </summary>
        public double? HourMeterInfo { get; set; }
        /// <summary>
        /// horimetro - resultado
        /// </summary>
        public double? HourMeterHBase { get; set; }
        /// <summary>
        /// horimetro - resultado
        /// </summary>
        public DateTime? HourMeterDateAttendant { get; set; }


        /// <summary>
        /// CNPJ of the service location, passed through the shared CNPJ formatter for display.
        /// </summary>
        public string CompanyLocalCNPJFormatted
        {
            get { return StringHelperCore.CNPJFormat(CompanyLocalCNPJ); }
        }
        /// <summary>
        /// string - observação da hd 
        /// </summary>
        public string ObservationHD { get; set; }
        /// <summary>
        /// string - da api a web na tabela rtickets 13 í
        /// </summary>
        public string WebTicket { get; set; }
        /// <summary>
        /// datetime - chegada
        /// </summary>
        public DateTime? ArrivalTime { get; set; }
        /// <summary>
        /// datetime - inicio do trabalho
        /// </summary>
        public DateTime? StartTime { get; set; }
        /// <summary>
        /// datetime - termino do trabalho
        /// </summary>
        public DateTime? FinishTime { get; set; }
        /// <summary>
        /// datetime - saida do trabalho
        /// </summary>
        public DateTime? DepartureTime { get; set; }
        /// <summary>
        /// timespan - complemento background
        /// </summary>
        public TimeSpan? ArrivalTimeSpan { get; set; }
        /// <summary>
        /// timespan - complemento backgorund
        /// </summary>
        public TimeSpan? StartTimeSpan { get; set; }
        /// <summary>
        /// timespan - complemento background
        /// </summary>
        public TimeSpan? FinishTimeSpan { get; set; }
        /// <summary>
        /// timespan - complemento backgorund
        /// </summary>
        public TimeSpan? DepartureTimeSpan { get; set; }
        /// <summary>
        /// string - media file name
        /// </summary>
        public string MediaFilePatha { get; set; }
        /// <summary>
        /// string - formatado para api data termino servico
        /// </summary>
        public string FinishedDateTime { get; set; }
        /// <summary>
        /// string - horimetro lido pelo técnico
        /// </summary>
        public string HourMeter { get; set; }
        /// <summary>
        /// string - status do processo de resolver a ordem de serviço
        /// </summary>
        public string EquipmentWasFixed { get; set; }
        /// <summary>
        /// string - status do processo de resolver a ordem de serviço
        /// </summary>
        public string NeedsReVisit { get; set; }
        /// <summary>
        /// string - status do processo de resolver a ordem de serviço
        /// </summary>
        public string EquipmentOccurence { get; set; }
        /// <summary>
        /// string - status do processo de resolver a ordem de serviço
        /// </summary>
        public string EquipmentNeedBudget { get; set; }
        /// <summary>
        /// string - status do processo de resolver a ordem de serviço
        /// </summary>
        public string EquipmentHasBadUse { get; set; }
        /// <summary>
        /// string - status do processo de resolver a ordem de serviço
        /// </summary>
        public string EquipmentNeedParts { get; set; }
        /// <summary>
        /// string - km inicial da ordem de serviço
        /// </summary>
        public string KMInicial { get; set; }
        /// <summary>
        /// string - km final do calculo
        /// </summary>
        public string KMFinal { get; set; }
        /// <summary>
        /// string - tipo de pagamento que o tecnico participa
        /// </summary>
        public string AttendantCostType { get; set; }
        /// <summary>
        /// string - assunto e observacoes
        /// </summary>
        public string RegisterObservation { get; set; }
        /// <summary>
        /// string - servicos realizados
        /// </summary>
        public string RegisterServicesPerformed { get; set; }
        /// <summary>
        /// int - status como em egam seria hardcode
        /// </summary>
        public int StatusCode { get; set; }
        /// <summary>
        /// Avaliacao de 1 a 5
        /// </summary>
        public double? Rating { get; set; }
        /// <summary>
        /// informacao onde a nota foi dada
        /// </summary>
        public string RatingInfo { get; set; }
        /// <summary>
        /// PERMISSAO PARA O USUARIO AVALIAR
        /// </summary>
        public bool AllowRating { get; set; }
        /// <summary>
        /// AGENDAMENTO - DATA APP
        /// </summary>
        public string DateSchedulingApp { get; set; }
        /// <summary>
        /// AGAENDAMENTO - DATA API
        /// </summary>
        public string DateSchedulingApi { get; set; }
        /// <summary>
        /// ATENDIMENTO - DATA APP
        /// </summary>
        public string DateAttendantApp { get; set; }
        /// <summary>
        /// ATENDIMENTO - DATA API
        /// </summary>
        public string DateAttendantApi { get; set; }
        /// <summary>
        /// STATUS DA OS
        /// </summary>
        public string StatusApi { get; set; }
        /// <summary>
        /// data da ultima atualização das info da OS
        /// </summary>
        public DateTime? DateInfoAPI { get; set; }

        /// <summary>
        /// CONTATO CLIENTE - INFO DE NOME, EMAIL, TELEFONE E TELEFONE DE ESCRITORIO
        /// </summary>
        public string ContactClientName { get; set; }
        public string ContactClientEmail { get; set; }
        public string ContactClientPhone { get; set; }
        public string ContactClientOffice { get; set; }

        /// <summary>
        /// FLAG PARA PULAR ATENDENTE E ENVIAR CHAMADO PARA ROTA DECLINADA
        /// </summary>
        public bool SkipAttendant { get; set; }
        public bool HasParts { get; set; }
        #endregion

        #region "FORMATED" 
        public string FormatedServiceOrderNumber
        {
            get { return string.Format("OS {0} - {1}", ServiceOrderNumber, CompanyLocalName); }
        }

        public string EquipmentIsWorkWrite
        {
            get { return BoolHelperCore.ToStringBool(IsEquipmentWork); }
        }

        public string FormatedScheduleDate
        {
            // Example: 5 March 2024 with ScheduleTime "14:00" gives "Agendado para 05/03/2024,
            // 14:00".
            get { return string.Format("Agendado para {0}, {1}", ScheduleDate.ToString("dd/MM/yyyy"), ScheduleTime); }
        }

        public string FormatCoverage
        {
            get
            {
                if (Coverage != null)
                {
                    return Coverage.Value.ToString("dd/MM/yyyy");
                }
                return "";
            }
        }

        public string FormatedEquipment
        {
            get { return string.Format("{0} - {1}", EquipmentName, EquipmentNumberSerie); }
        }

        public string FormatedOwnerName
        {
            // The owner CNPJ goes through the same formatter as the location CNPJ.
            get { return CompanyOwnerName + " - " + StringHelperCore.CNPJFormat(CompanyOwnerCNPJ); }
        }

        public string FormatedCategory
        {
            get
            {
                return CategoryTovts + " - " + CategoryName;
            }
        }

        public string FormatedWarranty
        {
            get
            {
                if (Warranty != null)
                {
                    return Warranty.Value.ToString("dd/MM/yyyy");
                }

                return "";
            }
        }

        public string FormatedScheduleDateString
        {
            get
            {
                return ScheduleDate.ToString("dd/MM/yyyy");
            }
        }

        public int OSID
        {
            get
            {
                // Takes the number from WebOS by stripping every "P", so "P123" gives 123. WebOS
                // must be non-null and hold only digits once the "P" is removed, or Parse throws.
                return Int32.Parse(this.WebOS.Replace("P", ""));
            }
        }

        public Color StatusColor
        {
            get
            {
                // Colour depends only on acceptance: red until accepted, yellow afterwards,
                // whatever the Status value.
                if (!IsAccepted) return Color.Red;
                else return Color.Yellow;
            }
        }

        /// <summary>
        /// Picks the list icon from Status: 1 pending, 2 in progress, 3 finished. Any other value
        /// falls back to the finished icon. A shared UI resource: left out of the JSON (the log).
        /// </summary>
        [JsonIgnore]
        public object StatusIcon
        {
            get
            {
                //pendente
                if (Status == 1)
                    return Application.Current.Resources["RoundPendingOrderIcon"];

                //em progresso
                else if (Status == (int)EStatusOS.Aceita)
                    return Application.Current.Resources["RoundInProgressOrderIcon"];

                // finalizada 
                else if (Status == (int)EStatusOS.Atendida)
                {
                    // A finished order shows the finished icon only once StatusApi begins with
                    // "Dados sincronizados"; otherwise it shows the pendent icon until that text
                    // arrives.
                    if (!string.IsNullOrEmpty(this.StatusApi) && this.StatusApi.StartsWith("Dados sincronizados"))
                        return Application.Current.Resources["RoundFinishedOrderIcon"];

                    //dados de finalizacao pendentes de sincronizar
                    else
                        return Application.Current.Resources["RoundPendentOrderIcon"];
                }

                return Application.Current.Resources["RoundFinishedOrderIcon"];
            }
        }

        public DateTime? FormatDateAttendantApp
        {
            get
            {
                if (!string.IsNullOrEmpty(DateAttendantApp))
                {
                    return DateHelperCore.TryParseDateNull(DateAttendantApp, "dd/MM/yyyy HH:mm");
                }

                return null;
            }
        }

        public string DeviceModelManufacturerFormat
        {
            get
            {
                if (!String.IsNullOrEmpty(DeviceManufacturer) && !String.IsNullOrEmpty(DeviceModel))
                {
                    // Both manufacturer and model are needed; if either is missing nothing is
                    // shown, rather than a half pair.
                    return DeviceManufacturer + " - " + DeviceModel;
                }
                return string.Empty;
            }
        }

        public string DeviceConnect
        {
            get
            {
                // Either part may be missing, so the result can be "", the connected text alone,
                // or begin with " - " when only the date is known.
                string info = string.Empty;
                if (IsConnect.HasValue)
                {
                    info += BoolHelperCore.ToStringBool(this.IsConnect.Value);
                }

                if (LastConnection.HasValue)
                {
                    info += string.Format(" - {0:dd/MM/yyyy HH:mm}", LastConnection.Value);
                }

                return info;
            }
        }

        public string DeviceReach
        {
            get
            {
                string info = string.Empty;
                if (OutOfReach.HasValue)
                {
                    // As in DeviceConnect, the text can start with " - " when only the distance is
                    // present.
                    info += BoolHelperCore.OutOfReachFormat(OutOfReach.Value, false);
                }
                if (!String.IsNullOrEmpty(OutOfReachKM))
                {
                    info = info + " - " + OutOfReachKM;
                }

                return info;
            }
        }

        public string DeviceSetupLink
        {
            get
            {
                // With an installed device (EUI present) the link goes to the test page and
                // carries DeviceId, not the EUI. Without one it goes to the install page, except
                // for generic equipment, which gets no link.
                if (!String.IsNullOrEmpty(DeviceEUI))
                {
                    return "https://pos-venda.example/teste-e-validacao?deviceId=" + this.DeviceId;
                }
                else
                {
                    // EquipmentNumberSerie must be non-null here, or ToLower throws.
                    if (EquipmentNumberSerie.ToLower() != "generico")
                        return string.Format("https://pos-venda.example/instalacao-em-equipamento?equipmentId={0}&numberSerie={1}", EquipmentModelId, EquipmentNumberSerie);
                    else
                        return string.Empty;
                }
            }
        }

        public string DeviceSetupText
        {
            get
            {
                if (String.IsNullOrEmpty(DeviceEUI))
                {
                    return "Instalar um dispositivo no equipamento";
                }
                else
                {
                    return "Realizar teste rápido no dispositivo";
                }
            }
        }

        public string DeviceEUIFormat
        {
            get
            {
                if (!String.IsNullOrEmpty(this.DeviceEUI))
                {
                    return this.DeviceEUI;
                }
                else
                {
                    return "(Nenhum dispositivo instalado)";
                }
            }
        }


        public bool IsWarranty
        {
            get
            {
                if (Warranty.HasValue)
                {
                    // Compared with today's date in the PT-BR time used by the helper, so a
                    // warranty ending today still counts. With no warranty date the result is
                    // false.
                    return Warranty.Value >= DateHelperCore.GetDateTimePTBR().Date;
                }

                return false;
            }
        }

        public bool EquipmentIsGeneric
        {
            get
            {
                // Same "generico" test as in DeviceSetupLink; a null serial number throws.
                return this.EquipmentNumberSerie.ToLower() == "generico";
            }
        }

        public bool IsPreventive
        {
            get
            {
                // Any "P" in WebOS marks a preventive order, the same letter OSID strips out.
                // WebOS must not be null.
                return WebOS.Contains("P");
            }
        }

        [JsonIgnore]
        public object EquipmentWasFixedIcon
        {
            get { return this.EquipmentWasFixed.ToIconErrorOrOk(); }
        }

        [JsonIgnore]
        public object NeedsReVisitIcon
        {
            get { return this.NeedsReVisit.ToIconWarningOrOk(); }
        }

        [JsonIgnore]
        public object EquipmentNeedBudgetIcon
        {
            get { return this.EquipmentNeedBudget.ToIconWarningOrOk(); }
        }

        [JsonIgnore]
        public object EquipmentHasBadUseIcon
        {
            get { return this.EquipmentHasBadUse.ToIconWarningOrOk(); }
        }

        [JsonIgnore]
        public object EquipmentNeedPartsIcon
        {
            get { return this.EquipmentNeedParts.ToIconWarningOrOk(); }
        }


        public string LastHourMeterInfo
        {
            get
            {
                if (!String.IsNullOrEmpty(HourMeterSource))
                {
                    // A missing HourMeterInfo or HourMeterDateAttendant leaves its part of the
                    // text empty.
                    return String.Format("{0} horas no dia {1:dd/MM/yyyy}", HourMeterInfo?.FormatPoint(), HourMeterDateAttendant);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string LastHourMeterHeight
        {
            get
            {
                if (String.IsNullOrEmpty(HourMeterSource))
                {
                    return string.Empty;
                }
                else
                {
                    // Row height as text for the view: "40" when there is a hour-meter line to
                    // show, "" to hide it.
                    return "40";
                }
            }
        }

        public string DateStartClient
        {
            get
            {
                // The four time stamps below are shown only when both the date part and its
                // TimeSpan are set; either missing gives "".
                if (ArrivalTime.HasValue)
                {
                    if (ArrivalTimeSpan.HasValue)
                    {
                        return DateHelperCore.GetAndSetDateForSOFormat(ArrivalTime, ArrivalTimeSpan, "dd/MM/yyyy HH:mm");
                    }
                }

                return string.Empty;
            }
        }

        public string DateStartAttendant
        {
            get
            {
                if (StartTime.HasValue)
                {
                    if (StartTimeSpan.HasValue)
                    {
                        return DateHelperCore.GetAndSetDateForSOFormat(StartTime, StartTimeSpan, "dd/MM/yyyy HH:mm");
                    }
                }

                return string.Empty;
            }
        }

        public string DateEndAttendant
        {
            get
            {
                if (FinishTime.HasValue)
                {
                    if (FinishTimeSpan.HasValue)
                    {
                        return DateHelperCore.GetAndSetDateForSOFormat(FinishTime, FinishTimeSpan, "dd/MM/yyyy HH:mm");
                    }
                }

                return string.Empty;
            }
        }

        public string DateEndClient
        {
            get
            {
                if (DepartureTime.HasValue)
                {
                    if (DepartureTimeSpan.HasValue)
                    {
                        return DateHelperCore.GetAndSetDateForSOFormat(DepartureTime, DepartureTimeSpan, "dd/MM/yyyy HH:mm");
                    }
                }

                return string.Empty;
            }
        }


        #endregion

    }
}
