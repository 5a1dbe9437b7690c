/*
 * A view model for picking parts to add to a service order's report. It loads the part list and
 * the category, equipment and coverage filter lists through RatRequest, which also holds the
 * selection and filter state that these screens share. Typing a keyword reruns the part search,
 * and the select-all checkbox marks every listed part and saves that choice. Actions clear the
 * selection or the filters, or open the report, filter and more-info pages for the same order and
 * RatTypeInfo. FilterActived is "S" while a filter is in effect, and SetIndication highlights one
 * of three filter tabs.
 */
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Utils;
using JalveNix.Tecnicos.Views.Navigation;
using JalveNix.Tecnicos.Views.Popups;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    public class RatPartViewModel : BindableObject, INotifyPropertyChanged
    {
        #region Commands

        /// <summary>
        /// Each command property builds a new Command on every read. The async ones wrap a lambda
        /// that the Command itself does not await.
        /// </summary>
        public ICommand NavigateBackCommand => new Command(NavigateBack);
        public ICommand NavigateToRatCommand => new Command(async () => await NavigateToRat());
        public ICommand ActionClearCommand => new Command(async () => await ActionClear());
        public ICommand ActionAddCommand => new Command(async () => await ActionAdd());
        public ICommand ActionClearFilterCommand => new Command(async () => await ActionClearFilter());
        public ICommand ActionClearAndRedirectPageFilterCommand => new Command(async () => await ActionClearAndRedirectPageFilter());
        public ICommand ActionFilterCommand => new Command(ActionFilter);
        public ICommand NavigateMoreInfoPartCommand => new Command(NavigateMoreInfoPart);
        public ICommand NavigateToFilterCommand => new Command(NavigateToFilter);
        public ICommand FilterListCategoriesCommand => new Command(FilterListCategories);
        public ICommand FilterListEquipmentsCommand => new Command(FilterListEquipments);
        public ICommand FilterListCoveragesCommand => new Command(FilterListCoverages);

        public async void NavigateBack() => NavigationHelper.NavigateBackAsync();
        #endregion

        #region Getters/Setters

        private ServiceOrder _selectedOrder;
        public ServiceOrder SelectedOrder
        {
            get { return _selectedOrder; }
            set { _selectedOrder = value; OnPropertyChanged(nameof(SelectedOrder)); }
        }

        private string _ratTypeInfo;
        public string RatTypeInfo
        {
            get { return _ratTypeInfo; }
            set { _ratTypeInfo = value; OnPropertyChanged(nameof(RatTypeInfo)); }
        }

        private ObservableCollection<Part> _listParts;
        public ObservableCollection<Part> ListParts
        {
            get { return _listParts; }
            set { _listParts = value; OnPropertyChanged(nameof(ListParts)); }
        }

        private ObservableCollection<PartCategory> _listCategories;
        public ObservableCollection<PartCategory> ListCategories
        {
            get { return _listCategories; }
            set { _listCategories = value; OnPropertyChanged(nameof(ListCategories)); }
        }

        private ObservableCollection<Equipment> _listEquipments;
        public ObservableCollection<Equipment> ListEquipments
        {
            get { return _listEquipments; }
            set { _listEquipments = value; OnPropertyChanged(nameof(ListEquipments)); }
        }

        private ObservableCollection<Coverage> _listCoverages;
        public ObservableCollection<Coverage> ListCoverages
        {
            get { return _listCoverages; }
            set { _listCoverages = value; OnPropertyChanged(nameof(ListCoverages)); }
        }

        private string _searchKeyword;
        public string SearchKeyword
        {
            get { return _searchKeyword; }
            // Every change to the keyword starts a new search. SearchParts throws away results
            // that finish after the keyword has changed again.
            set { _searchKeyword = value; OnPropertyChanged(nameof(SearchKeyword)); SearchParts(); }
        }

        private string _filterActived;
        public string FilterActived
        {
            get { return _filterActived; }
            set { _filterActived = value; OnPropertyChanged(nameof(FilterActived)); }
        }

        private string _textSelectedItens;
        public string TextSelectedItens
        {
            get { return _textSelectedItens; }
            set { _textSelectedItens = value; OnPropertyChanged(nameof(TextSelectedItens)); }
        }

        /// <summary>
        /// This is the select-all checkbox. Setting it applies the value to every part now in
        /// ListParts, not to the whole catalogue.
        /// </summary>
        private bool _multiSelectCheck;
        public bool MultiSelectCheck
        {
            get { return _multiSelectCheck; }
            set
            {
                _multiSelectCheck = value;
                OnPropertyChanged(nameof(MultiSelectCheck));

                // The update of every visible part runs from the main thread, so the bound
                // TextSelectedItens and ListParts change there; the setter does not wait for it.
                Device.BeginInvokeOnMainThread(async () => await UpdateCheckbox(value));
            }
        }
        #endregion

        #region Actions
        /// <summary>
        /// The stored selection is cleared before the count text and the list are refreshed, so
        /// both reload with nothing selected.
        /// </summary>
        public async Task ActionClear()
        {
            await RatRequest.ClearPartsSelectedAsync();
            await SetMessageItens();

            // An order with no equipment model reloads the list without the model restriction.
            ListParts = await RatRequest.ListPartsSetupByFilterAsync(SearchKeyword, SelectedOrder.EquipmentModelId);
        }

        /// <summary>
        /// This loads the report view model for the order and opens PartsView bound to it, without
        /// changing the selection.
        /// </summary>
        public async Task NavigateToRat()
        {
            var ratSvc = new RatServices();

            var ratVM = await ratSvc.GetRatVM(SelectedOrder.Id, 1);

            NavigationHelper.NavigateAsync(new PartsView(SelectedOrder) { BindingContext = ratVM });
        }

        /// <summary>
        /// int.Parse throws if RatTypeInfo is null or not numeric, and that happens before anything
        /// is added. Parts are added before the report view model loads, so the model includes
        /// them. The selection is cleared afterwards.
        /// </summary>
        public async Task ActionAdd()
        {
            var ratSvc = new RatServices();

            await RatRequest.AddPartsInRat(SelectedOrder, int.Parse(RatTypeInfo));

            var ratVM = await ratSvc.GetRatVM(SelectedOrder.Id, 1);

            await RatRequest.ClearPartsSelectedAsync();

            NavigationHelper.NavigateAsync(new PartsView(SelectedOrder) { BindingContext = ratVM });
        }

        /// <summary>
        /// The stored filter selections are cleared first. The three lists are then reloaded from
        /// that cleared state, and FilterActived is reset.
        /// </summary>
        async Task ClearFilter()
        {
            await RatRequest.ClearFilterSelectedAsync();

            ListCategories = await RatRequest.ListPartCategoriesAsync();
            ListEquipments = await RatRequest.ListEquipmentsAsync();
            ListCoverages = await RatRequest.ListCoveragesAsync();

            FilterActived = string.Empty;
        }

        /// <summary>
        /// After the filters are cleared, the parts are reloaded by keyword alone, with no
        /// equipment model passed.
        /// </summary>
        public async Task ActionClearFilter()
        {
            await ClearFilter();

            ListParts = await RatRequest.ListPartsSetupByFilterAsync(SearchKeyword);
        }

        /// <summary>
        /// This opens a new part list page for the same order and type, with null as its third
        /// argument.
        /// </summary>
        public async Task ActionClearAndRedirectPageFilter()
        {
            await ClearFilter();

            NavigationHelper.NavigateAsync(new RatListParts(SelectedOrder, RatTypeInfo, null));
        }

        /// <summary>
        /// Only the FilterActived flag is reset here. The stored filter selections stay as they are
        /// when the new list page opens.
        /// </summary>
        public void ActionFilter()
        {
            FilterActived = string.Empty;

            NavigationHelper.NavigateAsync(new RatListParts(SelectedOrder, RatTypeInfo, null));
        }

        public void NavigateMoreInfoPart()
        {
            NavigationHelper.PushPopupAsync(new MoreInfoParts(SelectedOrder.Id, RatTypeInfo));
        }

        public void NavigateToFilter()
        {
            NavigationHelper.NavigateAsync(new RatFilterParts(SelectedOrder, RatTypeInfo));
        }
        /// <summary>
        /// The filter tabs are numbered 1 for categories (the default), 2 for equipments and 3 for
        /// coverages.
        /// </summary>
        public void FilterListCategories()
        {
            SetIndication();
        }

        public void FilterListEquipments()
        {
            SetIndication(2);
        }

        public void FilterListCoverages()
        {
            SetIndication(3);
        }

        /// <summary>
        /// These hold the highlight colour of each filter tab. SetIndication gives one of them its
        /// highlight and resets the other two to the default Color.
        /// </summary>
        private Xamarin.Forms.Color _indicationBarTap1;
        public Xamarin.Forms.Color IndicationBarTap1
        {
            get { return _indicationBarTap1; }
            set { _indicationBarTap1 = value; OnPropertyChanged(nameof(IndicationBarTap1)); }
        }
        private Xamarin.Forms.Color _indicationBarTap2;
        public Xamarin.Forms.Color IndicationBarTap2
        {
            get { return _indicationBarTap2; }
            set { _indicationBarTap2 = value; OnPropertyChanged(nameof(IndicationBarTap2)); }
        }
        private Xamarin.Forms.Color _indicationBarTap3;
        public Xamarin.Forms.Color IndicationBarTap3
        {
            get { return _indicationBarTap3; }
            set { _indicationBarTap3 = value; OnPropertyChanged(nameof(IndicationBarTap3)); }
        }

        /// <summary>
        /// Each is "S" while its tab is the active one and empty otherwise. At most one is "S" at a
        /// time.
        /// </summary>
        private string _indicationBarOn1;
        public string IndicationBarOn1
        {
            get { return _indicationBarOn1; }
            set { _indicationBarOn1 = value; OnPropertyChanged(nameof(IndicationBarOn1)); }
        }
        private string _indicationBarOn2;
        public string IndicationBarOn2
        {
            get { return _indicationBarOn2; }
            set { _indicationBarOn2 = value; OnPropertyChanged(nameof(IndicationBarOn2)); }
        }
        private string _indicationBarOn3;
        public string IndicationBarOn3
        {
            get { return _indicationBarOn3; }
            set { _indicationBarOn3 = value; OnPropertyChanged(nameof(IndicationBarOn3)); }
        }

        #endregion

        #region Construct

        /// <summary>
        /// Each load blocks through Task.Run(...).Result or Wait. The async work runs on the thread
        /// pool rather than the caller's context, and every list is filled before the constructor
        /// returns. When an equipment model is given, it is marked as selected before
        /// ListEquipmentsAsync runs.
        /// </summary>
        public RatPartViewModel(ServiceOrder serviceOrder, string ratTypeInfo, int? equipmentModelId)
        {
            SelectedOrder = serviceOrder;
            RatTypeInfo = ratTypeInfo;

            // SearchKeyword is still null here, so parts are filtered only by equipmentModelId,
            // and not at all when that is null.
            ListParts = Task.Run(async () => { return await RatRequest.ListPartsSetupByFilterAsync(SearchKeyword, equipmentModelId); }).Result;

            if (equipmentModelId != null)
            {
                Task.Run(async () =>
                {
                    await RatRequest.UpdateEquipmentSelectedIdAsync(equipmentModelId.Value.ToString(), true);
                }).Wait();

                FilterActived = "S";
            }

            ListCategories = Task.Run(async () => { return await RatRequest.ListPartCategoriesAsync(); }).Result;
            ListEquipments = Task.Run(async () => { return await RatRequest.ListEquipmentsAsync(); }).Result;
            ListCoverages = Task.Run(async () => { return await RatRequest.ListCoveragesAsync(); }).Result;
            Task.Run(async () => { await SetMessageItens(); }).Wait();

            // The first tab, categories, starts highlighted.
            SetIndication();

            // FilterActived is "S" if any category, equipment or coverage comes back selected.
            // Example: no categories selected but one coverage selected gives "S". If nothing is
            // selected, it keeps whatever value the equipmentModelId check gave it.
            if (ListCategories.ToList().Exists(x => x.Selected == true)
                    || ListEquipments.ToList().Exists(x => x.Selected == true)
                    || ListCoverages.ToList().Exists(x => x.Selected == true))
            {
                FilterActived = "S";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// async void: callers can't await it; a search that ends after the keyword changed again
        /// leaves the list to the newer one.
        /// </summary>
        public async void SearchParts()
        {
            // The keyword is captured before the await so the result can be checked against it.
            // Example: "ab" then "abc" are typed. If the "ab" search ends last, "ab" no longer
            // equals "abc", so its result is dropped.
            var keyword = SearchKeyword;
            var listParts = await RatRequest.ListPartsSetupByFilterAsync(keyword);
            if (keyword == SearchKeyword)
            {
                ListParts = listParts;
            }
        }

        /// <summary>
        /// The Part objects are changed in place, because the copy holds the same instances as
        /// ListParts. They are then saved and the count text is refreshed. Last, ListParts is
        /// replaced with a new collection so the bound list is redrawn. A null ListParts throws at
        /// ToList.
        /// </summary>
        public async Task UpdateCheckbox(bool isChecked)
        {
            var listParts = ListParts.ToList();

            listParts.ForEach(part => { part.Selected = isChecked; });

            await RatRequest.UpdatePartsSelectedAsync(listParts);

            await SetMessageItens();

            ListParts = new ObservableCollection<Part>(listParts);
        }

        /// <summary>
        /// The selected-items text is formatted by RatRequest from its stored selection, not from
        /// ListParts.
        /// </summary>
        public async Task SetMessageItens()
        {
            TextSelectedItens = await RatRequest.FormatMessageSelectedItens();
        }

        /// <summary>
        /// All three tabs are reset first, so earlier highlights never linger. Example:
        /// SetIndication(2) leaves only Tap2 at Color(255, 255, 255) and On2 "S". A value outside 1
        /// to 3 leaves every tab off.
        /// </summary>
        public void SetIndication(int indicationBar = 1)
        {
            IndicationBarTap1 = new Xamarin.Forms.Color();
            IndicationBarTap2 = new Xamarin.Forms.Color();
            IndicationBarTap3 = new Xamarin.Forms.Color();

            IndicationBarOn1 = string.Empty;
            IndicationBarOn2 = string.Empty;
            IndicationBarOn3 = string.Empty;

            if (indicationBar == 1)
            {
                IndicationBarTap1 = new Xamarin.Forms.Color(255, 255, 255);
                IndicationBarOn1 = "S";
            }
            else if (indicationBar == 2)
            {
                IndicationBarTap2 = new Xamarin.Forms.Color(255, 255, 255);
                IndicationBarOn2 = "S";
            }
            else if (indicationBar == 3)
            {
                IndicationBarTap3 = new Xamarin.Forms.Color(255, 255, 255);
                IndicationBarOn3 = "S";
            }
        }
        #endregion
    }
}
