/*
 * Backs the popup where the starting and ending KM are entered on arrival for one service order.
 * The constructor loads the order and prefills the starting KM from the user's LastKM. ActionAdd
 * runs ValidateForm and then ValidateKM. Only if both pass does it set status code 2, the arrival
 * time and both KM values, save the order, send "ReloadOS" and close the popup. ValidateForm can
 * rewrite the KM fields before they are saved.
 */
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    public class RatKmSettingsViewModel : BindableObject
    {
        public RatKmSettingsViewModel(int serviceOrderId)
        {
            SelectedOrder = Task.Run(async () => await ServiceOrdersRequest.GetServiceOrderItemAsync(serviceOrderId)).Result;
            // LastKM is copied only when user info comes back. Otherwise the field stays empty and
            // ValidateForm asks for it.
            var lastInfoUser = Task.Run(async () => await RatRequest.GetInfoUser()).Result;
            if (lastInfoUser != null)
            {
                RegisterKMStart = lastInfoUser.LastKM;
            }
        }

        public ICommand ActionCancelCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await ActionCancel();
                });
            }
        }

        public ICommand ActionAddCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await ActionAdd();
                });
            }
        }

        private ServiceOrder _selectedOrder;

        public ServiceOrder SelectedOrder
        {
            get
            {
                return _selectedOrder;
            }
            set
            {
                _selectedOrder = value;
                OnPropertyChanged("SelectedOrder");
            }
        }

        public async Task ActionCancel()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        public async Task ActionAdd()
        {
            // ValidateKM runs only after the form passes, so it always compares against the
            // starting KM after any "-" has been replaced.
            if (await ValidateForm())
            {
                if (await ValidateKM())
                {
                    AppCenterServices.AppCenterAnalytics("chegou no cliente");

                    SelectedOrder.StatusCode = 2;
                    SelectedOrder.ArrivalTime = DateTime.Now;
                    // ArrivalTimeSpan takes the time of day from the ArrivalTime just set, so the
                    // two fields agree.
                    SelectedOrder.ArrivalTimeSpan = SelectedOrder.ArrivalTime.Value.TimeOfDay;
                    SelectedOrder.KMInicial = RegisterKMStart;
                    SelectedOrder.KMFinal = RegisterKMEnd;
                    await ServiceOrdersRequest.UpdateServiceOrderAsync(SelectedOrder);
                    // The payload is the ScheduleId as text, so subscribers know which order to
                    // reload.
                    MessagingCenter.Send<string>(SelectedOrder.ScheduleId.ToString(), "ReloadOS");
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                }
            }
        }

        private string _registerKMStart;

        public string RegisterKMStart
        {
            get
            {
                return _registerKMStart;
            }
            set
            {
                _registerKMStart = value;
                OnPropertyChanged("RegisterKMStart");
            }
        }

        private string _registerKMEnd;

        public string RegisterKMEnd
        {
            get
            {
                return _registerKMEnd;
            }
            set
            {
                _registerKMEnd = value;
                OnPropertyChanged("RegisterKMEnd");
            }
        }

        /// <summary>
        /// Checks the starting KM, then the ending KM, then their order, stopping at the first
        /// failure with an awaited alert. A "-" is replaced by the previous order's KMInicial or
        /// KMFinal only when HasMoreAttendantFinishAsync returned an order. Otherwise "-" must pass
        /// CheckIsKM like any other input. For example, a start of "-" with a previous KMInicial of
        /// "1200" becomes "1200", and ActionAdd saves that value.
        /// </summary>
        public async Task<bool> ValidateForm()
        {
            // This is fetched before any field is checked because both "-" branches below need it.
            var lastServiceOrder = await App.MainDatabase.HasMoreAttendantFinishAsync(SelectedOrder);

            if (string.IsNullOrEmpty(RegisterKMStart))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe o KM inicial!", "OK");
                return false;
            }
            if (RegisterKMStart == "-" && lastServiceOrder != null)
            {
                RegisterKMStart = lastServiceOrder.KMInicial;
            }
            else
            {
                if (!IntHelper.CheckIsKM(RegisterKMStart))
                {
                    await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo KM inicial está incorreto!", "OK");
                    return false;
                }
            }

            if (string.IsNullOrEmpty(RegisterKMEnd))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "Informe o KM final!", "OK");
                return false;
            }
            if (RegisterKMEnd == "-" && lastServiceOrder != null)
            {
                RegisterKMEnd = lastServiceOrder.KMFinal;
            }
            else
            {
                if (!IntHelper.CheckIsKM(RegisterKMEnd))
                {
                    await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo KM final está incorreto", "OK");
                    return false;
                }
            }

            // This runs on the values left after any "-" replacement. A true result from CompareKM
            // is handled as a starting KM above the ending KM.
            if (IntHelper.CompareKM(RegisterKMStart, RegisterKMEnd))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "KM inicial maior que o KM final!", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// A soft check. The user is asked only when LastKM parses and is greater than the entered
        /// starting KM, and the answer becomes the result. For example, LastKM "1500" with a start
        /// of "1450" asks, while a start of "1600" returns true without asking. When lastKM comes
        /// back null, no prompt appears.
        /// </summary>
        public async Task<bool> ValidateKM()
        {
            var userInfo = await RatRequest.GetInfoUser();
            bool isValidKMStart = true;
            var lastKM = DoubleHelperCore.TryParseNull(userInfo?.LastKM);
            var inputKM = DoubleHelperCore.TryParseNull(RegisterKMStart);

            if (lastKM != null && (double)lastKM > (double)inputKM)
            {
                isValidKMStart = await App.NavigationService.NavigationStack[0].DisplayAlert("KM", "Atenção o KM inicial informado está abaixo do último informado, a informação está correta?", "Sim", "Não");
            }

            return isValidKMStart;
        }
    }
}
