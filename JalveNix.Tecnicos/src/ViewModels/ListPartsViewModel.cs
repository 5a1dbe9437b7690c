/*
 * Lists parts from RatRequest filtered by a keyword and shows the parts and setup versions stored
 * in the configuration row titled "Rat". LoadInfo blocks to load the list and that row. UpdateRat
 * clears the stored setup version, runs RatServices.BackgroundSync and then calls LoadInfo again.
 * Setting SearchKeyword, VersionParts or VersionSetup each starts SearchParts, so the two label
 * assignments in LoadInfo also start keyword queries.
 */
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Services;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels {
    public class ListPartsViewModel : BindableObject {
        private ObservableCollection<Part> _listDataParts;
        private string _searchKeyword;
        private string _versionParts;
        private string _versionSetup;
        private bool _loading;
        public ICommand NavigateBackCommand => new Command(NavigateBack);
        public ICommand UpdateRatCommand => new Command(async () => await UpdateRat());

        public ListPartsViewModel() {
            LoadInfo();
        }

        public void NavigateBack() {
            NavigationHelper.NavigateBackAsync();
        }

        public async Task UpdateRat() {
            // Loading stays true across the config update, the sync and the reload.
            Loading = true;
            RatServices ratSvc = new RatServices();
            // The token source is never cancelled here, so the sync runs until it ends.
            var cts = new CancellationTokenSource();

            var config = await App.MainDatabase.GetConfigVersionByTitleAsync("Rat");
            
            // Without a "Rat" row nothing is cleared and the sync runs directly.
            if (config != null){
                config.VersionSetup = "";
                await App.MainDatabase.ConnectionAsync.UpdateAsync(config);
            }
            
            await ratSvc.BackgroundSync(cts.Token);

            // Reloads so the list and the version labels show what the sync stored.
            LoadInfo();

            Loading = false;
        }

        public bool Loading {
            get => _loading;
            set {
                _loading = value;
                OnPropertyChanged(nameof(Loading));
            }
        }

        public ObservableCollection<Part> ListDataParts {
            get => _listDataParts;
            set {
                _listDataParts = value;
                OnPropertyChanged(nameof(ListDataParts));
            }
        }

        public string SearchKeyword {
            get => _searchKeyword;
            set {
                _searchKeyword = value;
                OnPropertyChanged(nameof(SearchKeyword));
                SearchParts();
            }
        }

        public string VersionParts {
            get => _versionParts;
            set {
                _versionParts = value;
                OnPropertyChanged(nameof(VersionParts));
                SearchParts();
            }
        }

        public string VersionSetup {
            get => _versionSetup;
            set {
                _versionSetup = value;
                OnPropertyChanged(nameof(VersionSetup));
                SearchParts();
            }
        }

        /// <summary>
        /// Runs without being awaited by the setters that call it, so several searches can be in
        /// flight at once.
        /// </summary>
        public async void SearchParts() {
            // Only the keyword filter is passed; the second filter is always null here. A search
            // that ends after the keyword changed again leaves the list to the newer one.
            var keyword = SearchKeyword;
            var listDataParts = await RatRequest.ListPartsSetupByFilterAsync(keyword, null);
            if (keyword == SearchKeyword) {
                ListDataParts = listDataParts;
            }
        }

        private void LoadInfo() {
            // Blocks until loaded; on the first call SearchKeyword is still null.
            ListDataParts = Task.Run(async () => await RatRequest.ListPartsSetupByFilterAsync(SearchKeyword, null)).Result;
            var config = Task.Run(async () => await App.MainDatabase.GetConfigVersionByTitleAsync("Rat")).Result;

            // A missing row or an empty Version gives "Sem versão de peças", and a Version of "12"
            // gives "Versão das peças: 12". The setup label follows the same rule.
            if (string.IsNullOrEmpty(config?.Version)){
                VersionParts = $"Sem versão de peças";
            } else {
                VersionParts = $"Versão das peças: {config?.Version}";
            }

            if (string.IsNullOrEmpty(config?.VersionSetup)){
                VersionSetup = $"Sem versão de setup";
            } else {
                VersionSetup = $"Versão do setup: {config?.VersionSetup}";
            }
        }
    }
}
