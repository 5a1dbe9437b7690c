/*
 * Builds the request body sent when saving a service-order attendance, from the signed-in user,
 * the order, an attachment count, optional coordinates and the RAT point and analysis lists. The
 * full constructor copies order fields, converts text inputs with helper extensions and formats
 * four timestamps. It then nests a PostDataRat built from the same inputs and finally fills any
 * unanswered budget, misuse or parts flag from the RAT points. The parameterless constructor
 * leaves every property at its default.
 */
using System;
using System.Collections.Generic;
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services.API;

namespace JalveNix.Tecnicos.ServiceModels
{
    /// <summary>
    /// Body posted when saving a service-order attendance, including the RAT data, contact and
    /// location.
    /// </summary>
    public class PostDataServiceOrder
    {
        public PostDataServiceOrder()
        {

        }
        /// <summary>
        /// user, serviceOrder and ratPoints are all dereferenced, so none may be null; lat and lng
        /// may be null and are copied unchanged, and count goes straight to AttchmentCount.
        /// </summary>
        public PostDataServiceOrder(User user, ServiceOrder serviceOrder, int count, 
            double? lat, double? lng, 
            List<RatPointViewModel> ratPoints, List<RatAnalysis> ratAnalyses)
        {
            // Starting from an empty string means Rating is never null after this constructor,
            // because the branch below only replaces it with non-empty text.
            string rating = string.Empty;

            // Rating text is sent only when rating is allowed and no numeric rating exists;
            // otherwise an empty string goes out.
            if (serviceOrder.AllowRating)
            {
                // The replace swaps a decimal comma for a point, so a RatingInfo of "4,5" is sent
                // as "4.5"; when a numeric Rating is already present the text is ignored.
                if (serviceOrder.Rating == null && !string.IsNullOrEmpty(serviceOrder.RatingInfo))
                    rating = serviceOrder.RatingInfo?.Replace(",",".");
            }

            this.UserToken = user.UserToken;
            this.SchedulingID = serviceOrder.ScheduleId;
            this.Horimetro = serviceOrder.HourMeter.TryParseZero();
            this.Msg = serviceOrder.RegisterObservation;
            this.ServicesPerformed = serviceOrder.RegisterServicesPerformed;
            // All four timestamps are combined from a date and a time part into the same
            // "yyyy-MM-dd HH:mm:ss" layout.
            this.DateStartClient = DateHelperCore.GetAndSetDateForSOFormat(serviceOrder.ArrivalTime, serviceOrder.ArrivalTimeSpan, "yyyy-MM-dd HH:mm:ss");
            this.DateStartAttendant = DateHelperCore.GetAndSetDateForSOFormat(serviceOrder.StartTime, serviceOrder.StartTimeSpan, "yyyy-MM-dd HH:mm:ss");
            this.DateEndAttendant = DateHelperCore.GetAndSetDateForSOFormat(serviceOrder.FinishTime, serviceOrder.FinishTimeSpan, "yyyy-MM-dd HH:mm:ss");
            this.DateEndClient = DateHelperCore.GetAndSetDateForSOFormat(serviceOrder.DepartureTime, serviceOrder.DepartureTimeSpan, "yyyy-MM-dd HH:mm:ss");
            this.OSID = serviceOrder.ServiceOrderId;
            // These five conversions give bool? values, and a null result for the budget, misuse
            // or parts answers is what lets the fallbacks at the end of the constructor fill them
            // in.
            this.IsWorkEquipment = serviceOrder.EquipmentWasFixed.ToBoolNull();
            this.IsNeedReturn = serviceOrder.NeedsReVisit.ToBoolNull();
            this.IsNeedBudget = serviceOrder.EquipmentNeedBudget.ToBoolNull();
            this.HasBadUse = serviceOrder.EquipmentHasBadUse.ToBoolNull();
            this.IsNeedParts = serviceOrder.EquipmentNeedParts.ToBoolNull();
            this.Occurrence = serviceOrder.EquipmentOccurence;
            this.KMInicial = serviceOrder.KMInicial.TryParseResult();
            this.KMFinal = serviceOrder.KMFinal.TryParseResult();
            this.Rating = rating;
            // Stamps the running app version on every save.
            this.Version = Endpoints.APP_VERSION;
            this.DateAttendantApp = serviceOrder.DateAttendantApp;
            this.AttchmentCount = count;
            this.Lat = lat;
            this.Lng = lng;
            // ratPoints and ratAnalyses are passed on; ratPoints must not be null, since the
            // checks below call Exists on it.
            this.Rat = new PostDataRat(serviceOrder, ratPoints, ratAnalyses);

            this.ContactClientName = serviceOrder.ContactClientName;
            this.ContactClientEmail = serviceOrder.ContactClientEmail;
            this.ContactClientJob = serviceOrder.ContactClientOffice;
            this.ContactClientPhone = serviceOrder.ContactClientPhone;
            this.SkipAttendant = serviceOrder.SkipAttendant;

            // These fallbacks run after all fields are set and only fill values the technician
            // left unanswered, taking them from the RAT points.
            if (!IsNeedBudget.HasValue)
                IsNeedBudget = ratPoints.Exists(x => x.TypeInfoId == (int)ERatTypeInfo.Orçamento);

            // Points whose ReasonId is null never match, so HasBadUse becomes true only when at
            // least one point has the MauUso reason.
            if (!HasBadUse.HasValue)
                HasBadUse = ratPoints.Exists(x => x.ReasonId.HasValue && x.ReasonId == (int)ERatReason.MauUso);

            // With an empty ratPoints list, all three fallbacks set false rather than leaving
            // null, so every unanswered flag goes out as a definite no.
            if (!IsNeedParts.HasValue)
                IsNeedParts = ratPoints.Exists(x => x.TypeInfoId == (int)ERatTypeInfo.Requisição);
        }

        public string UserToken { get; set; }
        public int SchedulingID { get; set; }
        public double? Horimetro { get; set; }
        public string Msg { get; set; }
        public string ServicesPerformed { get; set; }
        public string DateStartClient { get; set; }
        public string DateStartAttendant { get; set; }
        public string DateEndAttendant { get; set; }
        public string DateEndClient { get; set; }
        public int OSID { get; set; }
        public bool? IsWorkEquipment { get; set; }
        public bool? IsNeedReturn { get; set; }
        /// <summary>
        /// After the full constructor runs, IsNeedBudget, HasBadUse and IsNeedParts always hold a
        /// value; they can be null only through the parameterless constructor or a later
        /// assignment.
        /// </summary>
        public bool? IsNeedBudget { get; set; }
        public bool? HasBadUse { get; set; }
        public bool? IsNeedParts { get; set; }
        public string Occurrence { get; set; }
        public double? KMInicial { get; set; }
        public double? KMFinal { get; set; }
        public string Version { get; set; }
        public string Rating { get; set; }
        public string DateAttendantApp { get; set; }
        public int AttchmentCount { get; set; }

        public string ContactClientName { get; set; }
        public string ContactClientEmail { get; set; }
        public string ContactClientJob { get; set; }
        public string ContactClientPhone { get; set; }
        /// <summary>
        /// Holds the RAT data built from the same service order and lists, so it is posted together
        /// with the attendance fields as one body.
        /// </summary>
        public PostDataRat Rat { get; set; }
        public double? Lat { get; set; }
        public double? Lng { get; set; }
        public bool SkipAttendant { get; set; }
    }
}
