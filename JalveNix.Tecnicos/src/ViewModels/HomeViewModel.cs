/*
 * Backs the home screen: it greets the most recently stored user, exposes that user's part-order
 * setting, starts the guide download in the background and offers navigation to the other screens.
 * The constructor blocks to read the stored user credentials, starts the download without waiting
 * for it, and then fills AllowPartOrders and WelcomeUserName from that user. Every navigation
 * command except NavigateToGuide closes the side menu before pushing a page. The side menu itself
 * is toggled by pairing a visibility flag with a column width of 90 or 0.
 */
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Views.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using JalveNix.FXCore.Helper;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels {
    public class HomeViewModel : BindableObject {
        /// <summary>
        /// Zero converts to a zero-width column, so the menu starts hidden.
        /// </summary>
        private GridLength _sideMenuColumnWidth = 0;
        private bool _isSideMenuVisible { get; set; } = false;
        /// <summary>
        /// Kept as the string read from the stored user, with no conversion.
        /// </summary>
        private string _allowPartOrders { get; set; }
        private string _welcomeUserName { get; set; }
        public ICommand NavigateToServiceOrdersCommand => new Command(NavigateToServiceOrders);
        public ICommand NavigateToPartsOrdersCommand => new Command(NavigateToPartOrders);
        public ICommand NavigateToNotificationsCommand => new Command(NavigateToNotifications);
        public ICommand NavigateToSettingsCommand => new Command(NavigateToSettings);
        public ICommand NavigateToGuidesCommand => new Command(NavigateToGuides);
        public ICommand NavigateToListPartsCommand => new Command(NavigateToListParts);
        public ICommand NavigateToGuideCommand => new Command(NavigateToGuide);
        public ICommand ShowSideMenuCommand => new Command(ShowSideMenu);
        public ICommand HideSideMenuCommand => new Command(HideSideMenu);

        public string AllowPartOrders {
            get => _allowPartOrders;

            set {
                _allowPartOrders = value;
                OnPropertyChanged(nameof(AllowPartOrders));
            }
        }

        public string WelcomeUserName {
            get => _welcomeUserName;

            set {
                _welcomeUserName = value;
                OnPropertyChanged(nameof(WelcomeUserName));
            }
        }

        public HomeViewModel() {

            GuideService guideSvc = new GuideService();

            // Blocks until the read ends; the lines below dereference the user, so a stored
            // credential must exist.
            var user = Task.Run(async () => await App.MainDatabase.GetLastUserCredentialsAsync()).Result;

            // The task is not kept, so the constructor neither waits for the download nor sees how
            // it ends.
            Task.Run(async () => await guideSvc.StartServiceDownloadGuides());

            AllowPartOrders = user.AllowPartOrders;
            // The greeting is "Olá, " followed by whatever StringHelperCore.GetFirstName returns
            // for the stored name.
            WelcomeUserName = $"Olá, {StringHelperCore.GetFirstName(user.Name)}";
        }

        public GridLength SideMenuColumnWidth {
            get => _sideMenuColumnWidth;
            set {
                _sideMenuColumnWidth = value;
                OnPropertyChanged(nameof(SideMenuColumnWidth));
            }
        }

        public bool IsSideMenuVisible {
            get => _isSideMenuVisible;
            set {
                _isSideMenuVisible = value;
                OnPropertyChanged(nameof(IsSideMenuVisible));
            }
        }

        public void NavigateToServiceOrders() {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new ServiceOrdersView(true));
        }

        /// <summary>
        /// Requests the always-on location permission only when its current status is not Granted;
        /// the answer to the request is not returned.
        /// </summary>
        public async Task Permisions(){
            if(await Permissions.CheckStatusAsync<Permissions.LocationAlways>() != PermissionStatus.Granted){
                await Permissions.RequestAsync<Permissions.LocationAlways>();
            }
        }
        
        public void NavigateToPartOrders() {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new PartOrdersView(true));
        }

        public void NavigateToNotifications() {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new NotificationsView());
        }

        public void NavigateToSettings() {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new MyAccountView());
        }

        public void NavigateToGuides() {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new GuidesView());
        }

        public void NavigateToListParts() {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new ListParts());
        }

        /// <summary>
        /// Opens the local PDF guide through the platform implementation registered with
        /// DependencyService, without pushing a page or closing the side menu.
        /// </summary>
        public void NavigateToGuide() {
            ILocalFilePathHelper localFilePath = DependencyService.Get<ILocalFilePathHelper>();
            localFilePath.LoadLocalPDFGuide();
        }

        public void ShowSideMenu() {
            IsSideMenuVisible = true;
            SideMenuColumnWidth = new GridLength(90);
        }

        public void HideSideMenu() {
            IsSideMenuVisible = false;
            SideMenuColumnWidth = new GridLength(0);
        }
    }
}
