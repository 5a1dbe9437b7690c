/*
 * Shows guide groups filtered by search text and ordered by a chosen sorting type, lets the user
 * download fresh guides, and drives a side menu and navigation to other screens. Every list load
 * goes through GuidesRequest.GetGuideGroupSearchListAsync with the current SearchText and
 * SelectedSortingType. Init blocks for that load at construction and on each sort change,
 * SearchGuides awaits it on each text change, and UpdateGuides calls it after the download. The
 * side menu is shown or hidden by setting a visibility flag and a column width together, and each
 * navigation command closes it before pushing its page.
 */
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Views.Navigation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    public class GuidesViewModel : BindableObject, INotifyPropertyChanged
    {
        private string _searchText;
        private ObservableCollection<GuideGroup> _guidesGroup;
        private GuideGroup _selectedGuideGroup;
        private int _selectedSortingType;
        private bool _showSearchBar;
        private bool _loading;
        /// <summary>
        /// Zero converts to a zero-width column, so the side menu starts collapsed.
        /// </summary>
        private GridLength _sideMenuColumnWidth = 0;
        /// <summary>
        /// Private auto property used as the backing store for IsSideMenuVisible.
        /// </summary>
        private bool _isSideMenuVisible{ get; set; }

        /// <summary>
        /// Backing store for SelectedGuideList; assigning it directly raises no change
        /// notification.
        /// </summary>
        public ObservableCollection<Guide> _selectedGuideList { get; set; }

        public ObservableCollection<GuideGroup> GuidesGroup
        {
            get => _guidesGroup;
            set
            {
                _guidesGroup = value;
                OnPropertyChanged(nameof(GuidesGroup));
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Runs without being awaited, so the setter returns before the list changes.
                SearchGuides();
            }
        }

        public List<string> CategoriesList { get; set; }
        public List<string> EquipmentsList { get; set; }
        public List<string> GuideTypesList { get; set; }
        public List<string> SortingTypesList { get; set; }
        public ICommand ToggleSearchBarCommand => new Command(ToggleSearchBar);
        public ICommand UpdateGuideCommand => new Command(async () => await UpdateGuides());
        public ICommand NavigateToGroupDetailCommand => new Command(ToggleSearchBar);
        public ICommand NavigateBackCommand => new Command(NavigateBack);
        public ICommand NavigateToServiceOrdersCommand => new Command(NavigateToServiceOrders);
        public ICommand NavigateToNotificationsCommand => new Command(NavigateToNotifications);
        public ICommand NavigateToSettingsCommand => new Command(NavigateToSettings);
        public ICommand NavigateToGuidesCommand => new Command(NavigateToGuides);
        public ICommand ShowSideMenuCommand => new Command(ShowSideMenu);
        public ICommand HideSideMenuCommand => new Command(HideSideMenu);
        public ICommand NavigateToHomeCommand => new Command(NavigateToHome);

        public GuidesViewModel()
        {
            // Sorting options are loaded before the first query so the sort picker has its
            // entries; that query then uses a null SearchText and sorting type 0.
            SortingTypesList = GuidesRequest.GetSortingTypes();
            Init();
        }

        /// <summary>
        /// Blocks the calling thread until the groups load; it is also run from the
        /// SelectedSortingType setter, so a sort change reloads with the current search text.
        /// </summary>
        private void Init()
        {
            Loading = false;
            GuidesGroup = Task.Run(async () => await GuidesRequest.GetGuideGroupSearchListAsync(SearchText, SelectedSortingType)).Result;
        }

        public async void SearchGuides()
        {
            // Only the answer for the text still typed is shown, so an older search that finishes
            // last does not replace the list.
            var searchText = SearchText;
            var groups = await GuidesRequest.GetGuideGroupSearchListAsync(searchText, SelectedSortingType);
            if (searchText == SearchText)
            {
                GuidesGroup = groups;
            }
        }

        public int SelectedSortingType
        {
            get => _selectedSortingType;
            set
            {
                _selectedSortingType = value;
                OnPropertyChanged(nameof(SelectedSortingType));
                // The reload runs synchronously inside the setter, using the search text current
                // at that moment.
                Init();
            }
        }

        public bool ShowSearchBar
        {
            get => _showSearchBar;
            set
            {
                _showSearchBar = value;
                OnPropertyChanged(nameof(ShowSearchBar));
            }
        }

        public bool Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                OnPropertyChanged(nameof(Loading));
            }
        }

        public ObservableCollection<Guide> SelectedGuideList
        {
            get => _selectedGuideList;
            set
            {
                _selectedGuideList = value;
                OnPropertyChanged(nameof(SelectedGuideList));
            }
        }
        
        public GuideGroup SelectedGuideGroup
        {
            get => _selectedGuideGroup;
            set
            {
                _selectedGuideGroup = value;
                OnPropertyChanged(nameof(SelectedGuideGroup));
            }
        }

        public GridLength SideMenuColumnWidth
        {
            get => _sideMenuColumnWidth;
            set
            {
                _sideMenuColumnWidth = value;
                OnPropertyChanged(nameof(SideMenuColumnWidth));
            }
        }

        public bool IsSideMenuVisible
        {
            get => _isSideMenuVisible;
            set
            {
                _isSideMenuVisible = value;
                OnPropertyChanged(nameof(IsSideMenuVisible));
            }
        }

        public async void ToggleSearchBar()
        {
            // Flips the search bar's visibility, so two calls restore the original state.
            ShowSearchBar = !ShowSearchBar;
        }

        /// <summary>
        /// Needs storage permission: when it is refused the method returns before Loading is set.
        /// Otherwise Loading stays true across the download and the reload of the list.
        /// </summary>
        public async Task UpdateGuides() {
            var hasPermission = await CheckStoragePermission();

            if (!hasPermission) { return; }

            Loading = true;

            GuideService guideSvc = new GuideService();
            // A new CancellationToken cannot be cancelled, so the download runs until the service
            // finishes.
            await guideSvc.UpdateGuides(new CancellationToken());

            // Reloads with the current text and sort so the refreshed guides appear already
            // filtered.
            GuidesGroup = await GuidesRequest.GetGuideGroupSearchListAsync(SearchText, SelectedSortingType);

            Loading = false;
        }

        public async void NavigateBack()
        {
            NavigationHelper.NavigateBackAsync();
        }

        /// <summary>
        /// Each navigation method hides the side menu first, so the menu column is back at zero
        /// width when the new page is pushed.
        /// </summary>
        public void NavigateToServiceOrders()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new ServiceOrdersView(true));
        }

        public void NavigateToNotifications()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new NotificationsView());
        }

        public void NavigateToSettings()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new MyAccountView());
        }

        public void NavigateToGuides()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new GuidesView());
        }

        /// <summary>
        /// Width 90 opens the menu column; HideSideMenu sets it back to 0 and clears the flag.
        /// </summary>
        public void ShowSideMenu()
        {
            IsSideMenuVisible = true;
            SideMenuColumnWidth = new GridLength(90);
        }

        public void HideSideMenu()
        {
            IsSideMenuVisible = false;
            SideMenuColumnWidth = new GridLength(0);
        }

        public void NavigateToHome()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new HomeView());
        }

        /// <summary>
        /// Delegates to PermissionService; UpdateGuides treats false as refused and stops.
        /// </summary>
        public async Task<bool> CheckStoragePermission()
        {
            PermissionService permissionService = new PermissionService();
            return await permissionService.CheckAndRequestPermissionStorage();
        }
    }
}
