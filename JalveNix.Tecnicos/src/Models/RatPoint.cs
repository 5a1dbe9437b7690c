/*
 * Represents one part entry on a scheduling as a SQLite row and derives validation state, return
 * counts and display suffixes from its fields. Points built from an order's part list
 * (RatPointOSPart or RatPointPartServiceModel) are marked IsInPoint and start with equal original
 * and current quantities. Manually added points carry a name and price instead of a PartId.
 * ValidateIsOk drives StatusPendent, which reads its icon from Application.Current.Resources.
 */
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.ServiceModels;
using Newtonsoft.Json;
using SQLite;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Models
{
    public class RatPoint
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int SchedulingId { get; set; }
        public int TypeInfoId { get; set; }
        public int? PartId { get; set; }
        public int? ClassificationId { get; set; }
        public int? ReasonId { get; set; }
        public int Quantity { get; set; }
        public int? OriginalQuantity { get; set; }
        public string PartName { get; set; }
        public double? PartPrice { get; set; }
        public bool IsPreventitve { get; set; }
        public bool IsCritical { get; set; }
        public bool IsInPoint { get; set; }
        public int? PointPartOSId { get; set; }

        /// <summary>
        /// OriginalQuantity 3 gives "3x". Manual points have no original quantity and show nothing.
        /// </summary>
        public string OriginalQuantityFormat
        {
            get
            {
                if (OriginalQuantity.HasValue)
                    return string.Format("{0}x", OriginalQuantity);

                return string.Empty;
            }
        }

        /// <summary>
        /// Can be negative when Quantity exceeds OriginalQuantity: original 2 and quantity 5 give
        /// -3. PartsReturnFormat hides that case.
        /// </summary>
        public int PartsReturnInfo
        {
            get
            {
                if (OriginalQuantity.HasValue)
                    return OriginalQuantity.Value - Quantity;

                return 0;

            }
        }

        /// <summary>
        /// Only a positive difference produces text. OriginalQuantity 5 and Quantity 3 give "2
        /// peça", then the helper's plural suffix for 2, then the fixed phrase.
        /// </summary>
        public string PartsReturnFormat
        {
            get
            {
                if (OriginalQuantity.HasValue)
                {
                    if (OriginalQuantity.Value > Quantity)
                        return string.Format("{0} peça{1} para devolução", PartsReturnInfo, StringHelperCore.LastSimplePlural(PartsReturnInfo));
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// HasPendentClassification and ClassificationIsOk are exact negations of each other, and
        /// so are HasPendentReason and ReasonIsOk.
        /// </summary>
        public bool HasPendentClassification => !ClassificationId.HasValue;

        public bool HasPendentReason
        {
            get
            {
                return !ReasonId.HasValue;
            }
        }

        public bool ClassificationIsOk
        {
            get
            {
                return ClassificationId.HasValue;
            }
        }

        public bool ReasonIsOk
        {
            get
            {
                return ReasonId.HasValue;
            }
        }

        /// <summary>
        /// Points that came from the order (IsInPoint) always pass. Others need both reason and
        /// classification when the reason is missing or the type is Aplicação, so a non-Aplicação point
        /// with a reason passes.
        /// </summary>
        public bool ValidateIsOk
        {
            get
            {
                if (!IsInPoint && (HasPendentReason || TypeInfoId == (int)ERatTypeInfo.Aplicação))
                    return (!HasPendentReason && !HasPendentClassification);

                return true;
            }
        }

        /// <summary>
        /// Kept out of serialization that honours IgnoreDataMember. Resolving the icon needs a
        /// running Xamarin.Forms application.
        /// </summary>
        [IgnoreDataMember]
        public object StatusPendent
        {
            get
            {
                if (ValidateIsOk)
                    return Application.Current.Resources["RatIconOkPoint"];

                return Application.Current.Resources["RatIconPendentPoint"];
            }
        }

        /// <summary>
        /// Depends only on the numeric TypeInfoId: values up to 2 give an empty suffix and anything
        /// larger gives "s".
        /// </summary>
        public string ShowClassification
        {
            get
            {
                if (TypeInfoId <= 2)
                    return string.Empty;
                else
                    return "s";
            }
        }

        public string PointIsApply
        {
            get
            {
                // An Aplicação point counts as applied unless it is classified as Compra; a
                // missing classification also counts as applied.
                if (TypeInfoId == (int)ERatTypeInfo.Aplicação && (!ClassificationId.HasValue || ClassificationId.Value != (int)ERatClassification.Compra))
                    return "s";

                return string.Empty;
            }
        }

        public bool IsPointIsApply => !string.IsNullOrEmpty(PointIsApply);

        /// <summary>
        /// A non-Aplicação point gets "s" here and an empty PointIsApply. An Aplicação point
        /// classified as Compra gets empty text from both.
        /// </summary>
        public string PointIsRB
        {
            get
            {
                if (TypeInfoId != (int)ERatTypeInfo.Aplicação)
                    return "s";
                else
                    return string.Empty;
            }
        }

        public RatPoint()
        {
        }

        /// <summary>
        /// Quantity is cast from double to int, truncating toward zero, so 2.7 becomes 2 for both
        /// quantities. IsInPoint makes ValidateIsOk pass, and ClassificationId stays null, so
        /// PointIsApply returns "s".
        /// </summary>
        public RatPoint(RatPointOSPart pointOSPart)
        {
            SchedulingId = pointOSPart.DataId;
            TypeInfoId = (int)ERatTypeInfo.Aplicação;
            PartId = pointOSPart.PartId;
            OriginalQuantity = (int)pointOSPart.Quantity;
            Quantity = (int)pointOSPart.Quantity;
            IsInPoint = true;
            PointPartOSId = pointOSPart.PointPartOSId;
        }

        /// <summary>
        /// Works like the RatPointOSPart constructor, but takes the part fields from the service
        /// model and the scheduling id from the caller. The Quantity cast truncates the same way.
        /// </summary>
        public RatPoint(RatPointPartServiceModel pointPart, int schedulingId)
        {
            SchedulingId = schedulingId;
            TypeInfoId = (int)ERatTypeInfo.Aplicação;
            PartId = pointPart.EquipmentPartId;
            OriginalQuantity = (int)pointPart.Quantity;
            Quantity = (int)pointPart.Quantity;
            IsInPoint = true;
            PointPartOSId = pointPart.PointPartOSId;
        }

        /// <summary>
        /// Manually added parts start with quantity 1 and no original quantity, so they never
        /// report parts to return. Aplicação ones are pre-classified as Compra.
        /// </summary>
        public RatPoint(string partName, double? partPrice, int ratTypeInfo, int schedulingId)
        {
            SchedulingId = schedulingId;
            TypeInfoId = ratTypeInfo;
            Quantity = 1;
            PartName = partName;
            PartPrice = partPrice;
            if (ratTypeInfo == (int)ERatTypeInfo.Aplicação)
                ClassificationId = (int)ERatClassification.Compra;
        }
    }
}
