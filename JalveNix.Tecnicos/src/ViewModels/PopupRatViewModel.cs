/*
 * Backs a popup for one service order. The constructor loads the order by id and looks up the
 * local equipment parts and guides that match the order's EquipmentName. It exposes each result
 * both as a bool and as a flag string for the view. Each command property wraps one async method,
 * and most of those close the popup through PopupNavigation, then navigate, push another popup or
 * call RatServices. The caller passes in RatTypeInfo, which flows on to RatAddSinglePart and
 * AddSinglePart. When RatTypeInfo equals "3", ValidateFormSinglePart requires a numeric price.
 */
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Views.Navigation;
using JalveNix.Tecnicos.Views.Popups;
using PCLStorage;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    public class PopupRatViewModel : BindableObject
    {
        public PopupRatViewModel(int serviceOrderId, string ratTypeInfo)
        {
            // Each lookup blocks on Task.Run(...).Result, so every property is set before the view
            // binds. The two database lookups read SelectedOrder.EquipmentName, so they must come
            // after this line.
            SelectedOrder = Task.Run(async () => await ServiceOrdersRequest.GetServiceOrderItemAsync(serviceOrderId)).Result;
            var selectedEquipmentPart = Task.Run(async () => await App.MainDatabase.GetEquipmentPartByNameAsync(SelectedOrder.EquipmentName)).Result;
            var selectedGuideList = Task.Run(async () => await App.MainDatabase.GetGuideListByNameAsync(SelectedOrder.EquipmentName)).Result;
            // A null result and an empty list are treated the same. Both give false here and an
            // empty string for the matching flag below.
            ShowConsumeParts = selectedEquipmentPart != null && selectedEquipmentPart.Count > 0;
            // HasConsumeParts is "s" exactly when ShowConsumeParts is true and an empty string
            // otherwise. A parts list with 2 entries, for example, gives true and "s".
            this.HasConsumeParts = selectedEquipmentPart != null && selectedEquipmentPart.Count > 0 ? "s" : string.Empty;
            // HasEquipmentGuide is "S" exactly when ShowEquipmentGuide is true and an empty string
            // otherwise.
            this.HasEquipmentGuide = selectedGuideList != null && selectedGuideList.Count > 0 ? "S" : string.Empty;
            ShowEquipmentGuide = selectedGuideList != null && selectedGuideList.Count > 0;
            this.RatTypeInfo = ratTypeInfo;
            // ShowInfoPrice is "S" only when ratTypeInfo is exactly "3". Null, empty or any other
            // value gives an empty string.
            this.ShowInfoPrice = !string.IsNullOrEmpty(ratTypeInfo) && ratTypeInfo == "3" ? "S" : string.Empty;
        }

        /// <summary>
        /// Every read of a command property builds a new Command, and the view keeps whichever
        /// instance it bound. None of these commands has a CanExecute check, so they are always
        /// enabled.
        /// </summary>
        public ICommand NavigateServiceOrderDetailsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigateServiceOrderDetails();
                });
            }
        }

        public ICommand NavigateHistoricAttendantCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigateHistoricAttendant();
                });
            }
        }

        public ICommand AddSinglePartCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await AddSinglePart();
                });
            }
        }

        public ICommand UpdatePartsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await UpdateParts();
                });
            }
        }

        public ICommand NavigateToEquipmentGuideCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigateToEquipmentGuide();
                });
            }
        }

        public ICommand NavigateToConsumePartsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigateToConsumeParts();
                });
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

        private string _ratTypeInfo;

        public string RatTypeInfo
        {
            get
            {
                return _ratTypeInfo;
            }
            set
            {
                _ratTypeInfo = value;
                OnPropertyChanged("RatTypeInfo");
            }
        }

        private string _hasConsumeParts;

        public string HasConsumeParts
        {
            get
            {
                return _hasConsumeParts;
            }
            set
            {
                _hasConsumeParts = value;
                OnPropertyChanged("HasConsumeParts");
            }
        }

        private bool _showConsumeParts;

        public bool ShowConsumeParts
        {
            get
            {
                return _showConsumeParts;
            }
            set
            {
                _showConsumeParts = value;
                OnPropertyChanged("ShowConsumeParts");
            }
        }

        private string _hasEquipmentGuide;

        public string HasEquipmentGuide
        {
            get
            {
                return _hasEquipmentGuide;
            }
            set
            {
                _hasEquipmentGuide = value;
                OnPropertyChanged("HasEquipmentGuide");
            }
        }

        private bool _showEquipmentGuide;

        public bool ShowEquipmentGuide
        {
            get
            {
                return _showEquipmentGuide;
            }
            set
            {
                _showEquipmentGuide = value;
                OnPropertyChanged("ShowEquipmentGuide");
            }
        }

        public async Task NavigateServiceOrderDetails()
        {
            // Navigation is started without awaiting, and then the popup is closed. The details
            // page gets a new ServiceOrdersViewModel(false) with this order already set.
            NavigationHelper.NavigateAsync(new PendingServiceOrderView(SelectedOrder, true) { BindingContext = new ServiceOrdersViewModel(false) { SelectedOrder = SelectedOrder } });
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Closes this popup and opens the order's visit history, downloaded first when the phone
        /// holds none.
        /// </summary>
        public async Task NavigateHistoricAttendant()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            if ((await App.MainDatabase.GetLocalHistoricListByOSAsync(SelectedOrder.OSID)).Count == 0)
                await new ServiceOrdersService().LoadHistoric(SelectedOrder.OSID);
            NavigationHelper.NavigateAsync(new DetailsHistoricView(SelectedOrder.OSID));
        }

        public async Task AddSinglePart()
        {
            // The popup closes before RatAddSinglePart is pushed. The new popup gets the order Id
            // (not ScheduleId) and the same RatTypeInfo.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            var ratAddSinglePart = new RatAddSinglePart(SelectedOrder.Id, RatTypeInfo);
            NavigationHelper.PushPopupAsync(ratAddSinglePart);
        }

        public async Task UpdateParts()
        {
            RatServices ratSvc = new RatServices();
            try
            {
                // The parts refresh is keyed by ScheduleId. Analytics, the "ReloadRat" broadcast
                // and closing the popup all happen only if this call returns normally. An
                // exception skips all three and shows a retry alert instead, leaving the popup
                // open.
                await ratSvc.UpdatePartsForAPI(SelectedOrder.ScheduleId);

                AppCenterServices.AppCenterAnalytics("clicou para atualizar peças");
                MessagingCenter.Send<string>("", "ReloadRat");
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            }
            catch (Exception)
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Atenção", "Ocorreu um erro, tente novamente!", "OK");
            }
        }

        public async Task NavigateToEquipmentGuide()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);

            // Guides are read again here rather than reused from the constructor, and the guide
            // group is taken as the first match for the same equipment name.
            var lstGuides = Task.Run(async () => await App.MainDatabase.GetGuideListByNameAsync(SelectedOrder.EquipmentName)).Result.ToList();
            var selectedGuideGroup = Task.Run(async () => await App.MainDatabase.GetGuideGroupByNameAsync(SelectedOrder.EquipmentName)).Result.FirstOrDefault();

            // More than one guide opens the group page with the full list. Exactly one guide opens
            // its PDF directly. With none, nothing opens, but the popup has already been closed.
            if (lstGuides != null && lstGuides.Count > 1)
            {
                var view = new GuidesGroupDetailView();
                var viewModel = new GuidesViewModel() { SelectedGuideGroup = selectedGuideGroup, SelectedGuideList = new ObservableCollection<Guide>(lstGuides) };
                view.BindingContext = viewModel;
                NavigationHelper.NavigateAsync(view);
            }
            else if (lstGuides != null && lstGuides.Count > 0)
            {
                // The file path is built by PCLHelper from the platform's default folder, the
                // guides folder name and the FileName of the first guide. It is then passed to the
                // platform LoadLocalPDF.
                IFolder defaultFolder = System.Threading.Tasks.Task.Run(async () => await FileSystem.Current.GetFolderFromPathAsync(DependencyService.Get<ILocalFilePathHelper>().GetDefaultPath())).Result;
                string folderName = DependencyService.Get<ILocalFilePathHelper>().GetFolderGuides();

                string filePath = System.Threading.Tasks.Task.Run(async () => await Helpers.PCLHelper.GetFullPathFile(lstGuides.First().FileName, folderName, defaultFolder)).Result;

                DependencyService.Get<ILocalFilePathHelper>().LoadLocalPDF(filePath, true);
            }
        }

        public async Task NavigateToConsumeParts()
        {
            // Here the new page is pushed before the popup closes, which is the reverse of the
            // order in AddSinglePart.
            NavigationHelper.NavigateAsync(new EquipmentPartsView(SelectedOrder));

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        public async Task ActionCancel()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        public async Task ActionAdd()
        {
            // If validation fails, nothing is saved and the popup stays open.
            // ValidateFormSinglePart has already shown the reason.
            if (ValidateFormSinglePart())
            {
                RatServices ratSvc = new RatServices();

                // Name and price are sent as the raw strings from the form, along with RatTypeInfo
                // and the ScheduleId. The price can be empty when RatTypeInfo is not "3".
                await ratSvc.AddSinglePart(RegisterPartName, RegisterPartPrice, RatTypeInfo, SelectedOrder.ScheduleId);

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            }
        }

        /// <summary>
        /// Bound form fields that only ActionAdd and ValidateFormSinglePart read.
        /// </summary>
        private string _registerPartName;

        public string RegisterPartName
        {
            get
            {
                return _registerPartName;
            }
            set
            {
                _registerPartName = value;
                OnPropertyChanged("RegisterPartName");
            }
        }

        private string _registerPartPrice;

        public string RegisterPartPrice
        {
            get
            {
                return _registerPartPrice;
            }
            set
            {
                _registerPartPrice = value;
                OnPropertyChanged("RegisterPartPrice");
            }
        }

        private string _showInfoPrice;

        public string ShowInfoPrice
        {
            get
            {
                return _showInfoPrice;
            }
            set
            {
                _showInfoPrice = value;
                OnPropertyChanged("ShowInfoPrice");
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, which shows its own alert without
        /// awaiting it and returns false. The name is always required. The price must be present
        /// and pass IsDoubleRealNumber only when RatTypeInfo is "3". For example, name "X" with an
        /// empty price passes when RatTypeInfo is "1" but fails the second check when it is "3".
        /// </summary>
        public bool ValidateFormSinglePart()
        {
            if (string.IsNullOrEmpty(RegisterPartName))
            {
                App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo Nome da peça deve ser preenchido!", "OK");
                return false;
            }

            if (string.IsNullOrEmpty(RegisterPartPrice) && RatTypeInfo == "3")
            {
                App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo Preço da peça deve ser preenchido!", "OK");
                return false;
            }

            // This check can only fail for a non-empty price, because an empty price with
            // RatTypeInfo "3" has already returned false above.
            if (!FXCore.Helper.DoubleHelperCore.IsDoubleRealNumber(RegisterPartPrice) && RatTypeInfo == "3")
            {
                App.NavigationService.NavigationStack[0].DisplayAlert("Ops!", "O campo Preço da peça tem que ser númerico!", "OK");
                return false;
            }

            return true;
        }
    }
}
