/*
 * Lists the parts of the equipment on one service order and narrows them as the user types. The
 * constructor blocks on a local database lookup by the order's equipment name, and each later
 * SearchText change runs a keyword query for that same equipment. Both paths store the raw results
 * in EquipmentParts first and then build the display rows in ListEquipmentParts from them, so the
 * two collections describe the same data.
 */
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    public class EquipmentPartsViewModel : BindableObject
    {
        private ServiceOrder _selectedOrder;
        private string _pageTitle;
        private string _searchText;
        private ObservableCollection<EquipmentParts> _equipmentParts;
        private ObservableCollection<EquipmentPartsVM> _listEquipmentParts;

        public EquipmentPartsViewModel(ServiceOrder serviceOrder)
        {
            SelectedOrder = serviceOrder;

            // Blocks the constructor until the lookup ends; SelectedOrder must be assigned first
            // because the query reads its EquipmentName.
            EquipmentParts = Task.Run(async () => await App.MainDatabase.GetEquipmentPartByNameAsync(SelectedOrder.EquipmentName)).Result;
            ListEquipmentParts = GuidesRequest.FormatListEquipmentParts(EquipmentParts.ToList());
        }

        public ICommand NavigateBackCommand => new Command(NavigateBack);

        public string PageTitle
        {
            // Built from the order on each read, so order number 1234 with equipment Pump shows
            // "1234 - Pump"; a value set here only raises the change notification.
            get => $"{SelectedOrder.ServiceOrderNumber} - {SelectedOrder.EquipmentName}";
            set
            {
                _pageTitle = value;
                OnPropertyChanged(nameof(PageTitle));
            }
        }

        public ServiceOrder SelectedOrder
        {
            get => _selectedOrder;
            set
            {
                _selectedOrder = value;
                OnPropertyChanged(nameof(SelectedOrder));
            }
        }

        public ObservableCollection<EquipmentParts> EquipmentParts
        {
            get => _equipmentParts;
            set
            {
                _equipmentParts = value;
                OnPropertyChanged(nameof(EquipmentParts));
            }
        }

        public ObservableCollection<EquipmentPartsVM> ListEquipmentParts
        {
            get => _listEquipmentParts;
            set
            {
                _listEquipmentParts = value;
                OnPropertyChanged(nameof(ListEquipmentParts));
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Each keystroke starts a new search without waiting for the previous one; a
                // search that finishes after the text changed again is not shown.
                SearchEquipmentParts();
            }
        }

        public async void NavigateBack()
        {
            NavigationHelper.NavigateBackAsync();
        }

        public async void SearchEquipmentParts()
        {
            // The text is captured before the await so it can be compared with SearchText once the
            // query returns.
            var searchText = SearchText;
            var equipmentParts = await GuidesRequest.ListEquipmentsPartsByKeywordAndEquipment(searchText, SelectedOrder.EquipmentName);
            if (searchText != SearchText)
            {
                return;
            }
            // Raw results are stored before formatting because the display rows are built from
            // EquipmentParts.
            EquipmentParts = equipmentParts;
            ListEquipmentParts = GuidesRequest.FormatListEquipmentParts(EquipmentParts.ToList());
        }
    }
}
