/*
 * Table of relative API route strings for the technician client, grouped by area: user account,
 * Danfe parts, service orders and scheduling, messages and notifications, guides and RAT reference
 * data. UserServices passes these constants with ServiceURL to its REST helper and falls back to
 * ERROR_MESSAGE_DEFAULT, the Portuguese text for a communication failure, when a call fails or
 * returns nothing. The fields are static but not readonly, so any code can reassign a route at run
 * time.
 */
using Xamarin.Forms.Internals;

namespace JalveNix.Tecnicos.Services.API
{
    /// <summary>
    /// Preserve(AllMembers = true) keeps these fields from being removed by the Xamarin linker in
    /// linked builds.
    /// </summary>
    [Preserve(AllMembers = true)]
    public static class Endpoints
    {
        #region Usuario
        /// <summary>
        /// Each value is a path under the Technician prefix with no leading slash; the base address
        /// is supplied by the caller.
        /// </summary>
        public static string FORGOT_PASSWORD = "Technician/ForgotPassword";
        public static string LOGIN_TECHNICAL = "Technician/GetLoginByTechnical";
        public static string UPDATE_PASSWORD = "Technician/UpdatePassword";
        public static string USER_INFORMATION = "Technician/UpdateUserInformation";
        #endregion

        #region Danfe
        #region Danfe / Peça
        public static string LIST_OS_PARTS = "Technician/Listparts";

        #endregion

        #region Danfe / Comunicacao
        /// <summary>
        /// Each Comunicacao group has the same set of routes: check sync, save, check
        /// attachment(s), save attachment and send email; the OS group mirrors this Danfe group
        /// with Attendant routes.
        /// </summary>
        public static string CHECK_SYNC_PARTOS = "Technician/CheckPartDanfeSend";
        public static string SAVE_PART_ORDER = "Technician/SavePartDanfe";
        public static string CHECK_ATTACHMENT_PARTOS = "Technician/CheckAttachmentPartOrder";
        public static string CHECK_ATTACHMENTS_PARTOS = "Technician/CheckAttachmentsDanfe";
        public static string SAVE_ATTACHMENT_PARTOS = "Technician/SaveAttachmentPartDanfe";
        public static string SEND_EMAIL_PART_ORDER = "Technician/SendEmailPartDanfe";
        public static string LIST_PART_STATUS = "Technician/ListPartStatus";
        #endregion
        #endregion
        #region OS
        #region OS / Agendamento

        /// <summary>
        /// ListOS and ListOSParts are distinct routes, and LIST_OS_PARTS above uses Listparts, a
        /// third one.
        /// </summary>
        public static string LIST_SERVICE_ORDER = "Technician/ListOS";
        public static string LIST_PARTS_SCHEDULING = "Technician/ListOSParts";
        public static string SAVE_SCHEDULING = "Technician/ConfirmScheduling";
        public static string ROLLBACK_SCHEDULING = "Technician/RollbackScheduling";

        #endregion
        #region OS / Comunicacao

        public static string CHECK_SYNC_SO = "Technician/CheckAttendantSend";
        public static string SAVE_SERVICE_ORDER = "Technician/SaveAttendant";
        public static string CHECK_ATTACHMENT_SO = "Technician/CheckAttachmentAttendant";
        public static string CHECK_ATTACHMENTS_SO = "Technician/CheckAttachmentsAttendant";
        public static string SAVE_ATTACHMENT_SO = "Technician/SaveAttachmentAttendant";
        public static string SEND_EMAIL_SO = "Technician/SendEmailAttendant";
        public static string LIST_SO_PENDENT = "Technician/ListOSPendent";
        public static string LIST_HISTORIC_ATTENDANT = "Technician/ListHistoricAttendant";
        public static string LIST_SO_STATUS = "Technician/ListStatus";
        #endregion

        #region OS / Equipamentos
        #endregion
        #endregion
        #region API
        #region API / Mensagem / Fale Conosco
        public static string SAVE_API_MESSAGEM = "Technician/SaveAPITest";
        #endregion
        #region API / NOTIFICATIONS
        public static string LIST_NOTIFICATIONS = "Technician/ListNotification";
        public static string UPDATE_NOTIFICATION = "Technician/UpdateNotification";
        #endregion
        #endregion
        #region TUTORIAL
        public static string LIST_FILE_GUIDES = "Technician/ListEquipmentGuide";
        public static string LIST_GUIDES_BY_EQUIPMENT = "Technician/GetEquipmentGuides";
        public static string LIST_CONSUMABLE = "Technician/ListManual";
        #endregion
        #region RAT
        public static string RAT_VERSION = "Technician/GetLastVersionRat";
        public static string RAT_EQUIPMENTS = "Technician/ListEquipmentModels";
        public static string RAT_PART_CATEGORIES = "Technician/ListPartCategories";
        /// <summary>
        /// The TOTAL_PAGES constants pair with RAT_PARTS and RAT_SETUP: one route per list is named
        /// for its page total and one for its rows.
        /// </summary>
        public static string RAT_TOTAL_PAGES_PARTS = "Technician/PartsPagedForRat";
        public static string RAT_PARTS = "Technician/ListPartsForRat";
        public static string RAT_TOTAL_PAGES_SETUP = "Technician/EquipmentPartPagedForSetup";
        public static string RAT_SETUP = "Technician/ListSetupEquipmentPart";
        #endregion

        //Configurações do app
        public static string ERROR_MESSAGE_DEFAULT = "Ocorreu um erro de comunicação com o servidor. Por favor verifique a sua conexão e tente novamente mais tarde.";

        //Versão do APP
        public static string APP_VERSION = "3.9";
    }
}
