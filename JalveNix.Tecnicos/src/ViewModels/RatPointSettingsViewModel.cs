/*
 * A popup view model that edits the settings of one report point. The constructor loads the point
 * and its service order by blocking, then builds the classification and reason choices from them.
 * Saving first checks that a reason is set, plus a classification when the point requires one. It
 * then asks RatServices whether the chosen reason changes the point's type, and confirms any
 * change with the user. Saving and deleting both broadcast "ReloadRat" with the point's scheduling
 * id and close the popup.
 */
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.ServiceModels;
using JalveNix.Tecnicos.Services;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    public class RatPointSettingsViewModel : BindableObject
    {
        /// <summary>
        /// The point must load first, because the service order is looked up by its SchedulingId.
        /// Both lists need the point, and reasons also need the order.
        /// </summary>
        public RatPointSettingsViewModel(int pointId)
        {
            RatServices ratServices = new RatServices();

            RatPoint = Task.Run(async () => await RatRequest.GetPointPartsByPointIdAsync(pointId)).Result;
            ServiceOrder = Task.Run(async () => await ServiceOrdersRequest.GetServiceOrderBySchedulingIDAsync(RatPoint.SchedulingId)).Result;

            RatClassifications = ratServices.RatClassifications(RatPoint);
            RatReasons = ratServices.RatReasons(RatPoint, ServiceOrder);

            // The value is "s" only when the order is preventive and PointIsRB is not empty.
            // Example: a preventive order with PointIsRB empty gives an empty string.
            IsPreventive = (ServiceOrder.IsPreventive && !string.IsNullOrEmpty(RatPoint.PointIsRB)) ? "s" : string.Empty;
            // ReasonValue and ClassificationValue start as null. Validate then falls back to the
            // ids already stored on the point.
            PreventiveValue = RatPoint.IsPreventitve;
            CriticalValue = RatPoint.IsCritical;
        }

        #region Commands

        /// <summary>
        /// Both actions are async void, so the Command cannot await them or see their exceptions.
        /// </summary>
        public ICommand ActionDeleteCommand => new Command(ActionDelete);
        public ICommand ActionSaveCommand => new Command(ActionSave);

        #endregion

        #region Getters && Setters
        private RatPointViewModel _ratPoint;
        public RatPointViewModel RatPoint
        {
            get { return _ratPoint; }
            set { _ratPoint = value; OnPropertyChanged(nameof(RatPoint)); }
        }

        private ServiceOrder _serviceOrder;
        public ServiceOrder ServiceOrder
        {
            get { return _serviceOrder; }
            set { _serviceOrder = value; OnPropertyChanged(nameof(ServiceOrder)); }
        }

        private List<BasicRatInfo> _ratClassifications;
        public List<BasicRatInfo> RatClassifications
        {
            get { return _ratClassifications; }
            set { _ratClassifications = value; OnPropertyChanged(nameof(RatClassifications)); }
        }

        private List<BasicRatInfo> _ratReasons;
        public List<BasicRatInfo> RatReasons
        {
            get { return _ratReasons; }
            set { _ratReasons = value; OnPropertyChanged(nameof(RatReasons)); }
        }

        private int? _reasonValue;
        public int? ReasonValue
        {
            get { return _reasonValue; }
            set { _reasonValue = value; OnPropertyChanged(nameof(ReasonValue)); }
        }

        private int? _classificationValue;
        public int? ClassificationValue
        {
            get { return _classificationValue; }
            set { _classificationValue = value; OnPropertyChanged(nameof(ClassificationValue)); }
        }

        private string _isPreventive;
        public string IsPreventive
        {
            get { return _isPreventive; }
            set { _isPreventive = value; OnPropertyChanged(nameof(IsPreventive)); }
        }

        private bool? _preventiveValue;
        public bool? PreventiveValue
        {
            get { return _preventiveValue; }
            set { _preventiveValue = value; OnPropertyChanged(nameof(PreventiveValue)); }
        }

        private bool? _criticalValue;
        public bool? CriticalValue
        {
            get { return _criticalValue; }
            set { _criticalValue = value; OnPropertyChanged(nameof(CriticalValue)); }
        }
        #endregion

        #region Actions

        public async void ActionDelete()
        {
            // The confirmation is shown on the first page of the navigation stack. Nothing is
            // removed unless the first button is chosen.
            if (await App.NavigationService.NavigationStack[0].DisplayAlert("Deseja excluir?", "O registro será excluído e não será possível reverter!", "Sim", "Não"))
            {
                var ratSvc = new RatServices();

                await ratSvc.RemovePoint(RatPoint.Id);

                // The popup closes before the reload message is sent, so subscribers refresh the
                // report after it is gone.
                await PopupNavigation.Instance.PopAsync(true);

                AppCenterServices.AppCenterAnalytics("deletou a peça");

                MessagingCenter.Send(RatPoint.SchedulingId.ToString(), "ReloadRat");
            }
        }

        public async void ActionSave()
        {
            if (await Validate())
            {
                var ratSvc = new RatServices();

                await CheckChangeRatType(ratSvc);
            }
        }

        /// <summary>
        /// A reason passes if it is newly picked or already stored, for example ReasonValue null
        /// with ReasonId 5. A classification is required only when IsPointIsApply is true.
        /// </summary>
        public async Task<bool> Validate()
        {
            if (!ReasonValue.HasValue)
            {
                if (!RatPoint.ReasonId.HasValue)
                {
                    await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Escolha o motivo!", "OK");
                    return false;
                }
            }

            if (!ClassificationValue.HasValue && RatPoint.IsPointIsApply)
            {
                if (!RatPoint.ClassificationId.HasValue)
                {
                    await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Escolha a classificação", "OK");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// If the computed type differs and the user declines, nothing is saved and the popup stays
        /// open. If the type is unchanged, the point is saved with its current TypeInfoId.
        /// </summary>
        private async Task CheckChangeRatType(RatServices ratSvc)
        {
            var ratTypeInfo = ratSvc.CheckTypeInfoForReason(EnumHelperCore.ToEnum<ERatTypeInfo>(RatPoint.TypeInfoId), ServiceOrder, RatPoint, ReasonValue);

            if (ratTypeInfo != RatPoint.TypeInfoId)
            {
                if (await App.NavigationService.NavigationStack[0].DisplayAlert("Alteração da peça", "A peça será alterada para " + EnumHelperCore.ToDescriptionString(EnumHelperCore.ToEnum<ERatTypeInfo>(ratTypeInfo)) + " por causa do motivo", "Sim", "Não"))
                {
                    await SendUpdatePoint(ratSvc, ratTypeInfo);
                }
            }
            else
            {
                await SendUpdatePoint(ratSvc, RatPoint.TypeInfoId);
            }
        }

        /// <summary>
        /// The new values are saved before the reload message is sent, so subscribers read the
        /// updated point. The popup is closed last.
        /// </summary>
        private async Task SendUpdatePoint(RatServices ratSvc, int ratType)
        {
            await ratSvc.UpdateSettingsForPoint(RatPoint.Id, ReasonValue, ClassificationValue, PreventiveValue, CriticalValue, ratType);

            AppCenterServices.AppCenterAnalytics("confirmou a alteração de peça por conta do motivo");
            MessagingCenter.Send(RatPoint.SchedulingId.ToString(), "ReloadRat");

            await PopupNavigation.Instance.PopAsync(true);
        }

        #endregion
    }
}
