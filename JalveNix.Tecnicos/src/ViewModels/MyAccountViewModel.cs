using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Views.Navigation;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    /// <summary>
    /// View model for the account screen, which shows the last signed-in user, drives the side
    /// menu, wipes local data on confirmed logout and uploads local data for support.
    /// </summary>
    public class MyAccountViewModel : BindableObject
    {
        private bool _isSideMenuVisible;
        public User _user;

        /// <summary>
        /// Property responsible for command to logoff
        /// </summary>
        public ICommand LogoutCommand { get; private set; }

        /// <summary>
        /// Property responsible for command to go to NavigateToHome
        /// </summary>
        public ICommand NavigateToHomeCommand => new Command(NavigateToHome);

        /// <summary>
        /// Property responsible for command to go to NavigateToNotifications
        /// </summary>
        public ICommand NavigateToNotificationsCommand => new Command(NavigateToNotifications);

        /// <summary>
        /// Property responsible for command to go to NavigateToServiceOrder
        /// </summary>
        public ICommand NavigateToServiceOrderCommand => new Command(NavigateToServiceOrder);

        /// <summary>
        /// Property responsible for command to go to NavigateToTerms
        /// </summary>
        public ICommand TermsCommand => new Command(NavigateToTerms);

        /// <summary>
        /// Property responsible for command to go to SendLog
        /// </summary>
        public ICommand SendLogCommand => new Command(async () => await SendLog());

        /// <summary>
        /// Property responsible for command to go to NavigateToServiceOrders
        /// </summary>
        public ICommand NavigateToServiceOrdersCommand => new Command(NavigateToServiceOrders);

        /// <summary>
        /// Property responsible for command to go to NavigateToSettings
        /// </summary>
        public ICommand NavigateToSettingsCommand => new Command(NavigateToSettings);

        /// <summary>
        /// Property responsible for command to go to NavigateToGuides
        /// </summary>
        public ICommand NavigateToGuidesCommand => new Command(NavigateToGuides);

        /// <summary>
        /// Property responsible for command to go to ShowSideMenu
        /// </summary>
        public ICommand ShowSideMenuCommand => new Command(ShowSideMenu);

        /// <summary>
        /// Property responsible for command to go to HideSideMenu
        /// </summary>
        public ICommand HideSideMenuCommand => new Command(HideSideMenu);

        /// <summary>
        /// Property responsible for command to go to NavigateToChangePassword
        /// </summary>
        public ICommand NavigateToChangePasswordCommand => new Command(NavigateToChangePassword);

        /// <summary>
        /// Property to make variable user control
        /// </summary>
        public User User
        {
            set
            {
                _user = value;
                OnPropertyChanged(nameof(User));
            }
            get
            {
                return _user;
            }
        }

        private GridLength _sideMenuColumnWidth = 0;

        public MyAccountViewModel()
        {
            try
            {
                // The user is loaded on a background task without waiting, so User starts as null
                // and the binding only fills in once the database read completes and raises
                // PropertyChanged.
                _ = Task.Run(async () => await InitAsync());

                LogoutCommand = new Command(async () =>
                {
                    // The confirmation dialog is shown on the root page of the navigation stack,
                    // so that stack must hold at least one page when the command runs.
                    if (await App.NavigationService.NavigationStack[0].DisplayAlert("Logoff", "Atenção todos os dados serão deletados, certifique-se que todas as informações foram sincronizadas. Deseja realmente sair?", "Sim", "Não"))
                    {
                        AppCenterServices.AppCenterAnalytics("clicou no botão para sair");

                        // Every local table is cleared one after another before the Logoff message
                        // is sent. If any clear throws, the later tables keep their data and the
                        // message is never sent.
                        await App.MainDatabase.ClearLastUserCredentialsAsync();
                        await App.MainDatabase.ClearLocalServiceOrderListAsync();
                        await App.MainDatabase.ClearLocalNotificationListAsync();
                        await App.MainDatabase.ClearLocalHistoricListAsync();
                        await App.MainDatabase.ClearLocalGuidesListAsync();
                        await App.MainDatabase.ClearLocalEquipmentPartsListAsync();
                        await App.MainDatabase.ClearLocalOccurrenceListAsync();
                        await App.MainDatabase.ClearLocalPartOrderListAsync();
                        await App.MainDatabase.ClearLocalRatAsync();

                        // Subscribers to the "Logoff" message react only after all the clears
                        // above have finished.
                        MessagingCenter.Send("ok", "Logoff");
                    }
                });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Replaces User with the stored credentials. The value may be null if nothing is stored.
        /// </summary>
        public async Task InitAsync()
        {
            User = await App.MainDatabase.GetLastUserCredentialsAsync();
        }

        /// <summary>
        /// Method responsible to go to go to NavigateToHome
        /// </summary>
        public void NavigateToHome()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new HomeView());
        }

        public void NavigateToChangePassword()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new ChangePasswordView());
        }

        /// <summary>
        /// Method responsible to go to go to NavigateToTerms
        /// </summary>
        public void NavigateToTerms()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new TermsView());
        }

        /// <summary>
        /// Method responsible to go to go to NavigateToNotifications
        /// </summary>
        public void NavigateToNotifications()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new NotificationsView());
        }

        /// <summary>
        /// Method responsible to go to go to NavigateToServiceOrder
        /// </summary>
        public void NavigateToServiceOrder()
        {
            HideSideMenu();
            // Goes to the same view with the same argument as NavigateToServiceOrders.
            NavigationHelper.NavigateAsync(new ServiceOrdersView(true));
        }

        /// <summary>
        /// Property to make variable to define width column of side menu control
        /// </summary>
        public GridLength SideMenuColumnWidth
        {
            set
            {
                _sideMenuColumnWidth = value;
                OnPropertyChanged(nameof(SideMenuColumnWidth));
            }
            get
            {
                return _sideMenuColumnWidth;
            }
        }

        /// <summary>
        /// Property for define side menuis visible
        /// </summary>
        public bool IsSideMenuVisible
        {
            set
            {
                _isSideMenuVisible = value;
                OnPropertyChanged(nameof(IsSideMenuVisible));
            }
            get
            {
                return _isSideMenuVisible;
            }
        }

        /// <summary>
        /// Method responsible to go to go to NavigateToServiceOrders
        /// </summary>
        public void NavigateToServiceOrders()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new ServiceOrdersView(true));
        }

        /// <summary>
        /// Method responsible to go to go to NavigateToSettings
        /// </summary>
        public void NavigateToSettings()
        {
            HideSideMenu();
            // The settings entry opens the account screen itself, so it pushes a new instance of
            // this view.
            NavigationHelper.NavigateAsync(new MyAccountView());
        }

        /// <summary>
        /// Method responsible to go to go to NavigateToGuides
        /// </summary>
        public void NavigateToGuides()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new GuidesView());
        }

        /// <summary>
        /// Method responsible to show side menu
        /// </summary>
        public void ShowSideMenu()
        {
            IsSideMenuVisible = true;
            // The menu column is 90 units wide when open and 0 when closed, and it is kept in step
            // with IsSideMenuVisible.
            SideMenuColumnWidth = new GridLength(90);
        }

        /// <summary>
        /// Method responsible to hide side menu
        /// </summary>
        public void HideSideMenu()
        {
            IsSideMenuVisible = false;
            SideMenuColumnWidth = new GridLength(0);
        }

        /// <summary>
        /// async to executeprogress a to generate a log
        /// </summary>
        public async Task SendLog()
        {
            ServiceOrdersService osSvc = new ServiceOrdersService();
            // This token is never cancelled, so the calls cannot be aborted from here.
            CancellationTokenSource cts = new CancellationTokenSource();

            List<Log> log = await App.MainDatabase.GetLocalLogListAsync();
            ObservableCollection<ServiceOrder> os = await App.MainDatabase.GetLocalServiceOrderAllListAsync();
            List<RatAnalysis> analysis = await App.MainDatabase.ListLocalAnalysisAsync();
            List<RatPoint> points = await App.MainDatabase.ListLocalRatPointsAsync();
            List<RatAttachment> attachments = await App.MainDatabase.ListLocalAttachmentsAsync();

            await osSvc.BackgroundExecuteAPI(cts.Token, "[Send log]");
            // Each set is serialized whole into a single string, so large local tables produce
            // large payloads.
            await osSvc.BackgroundExecuteAPI(cts.Token, "[log]: " + JsonConvert.SerializeObject(log));
            await osSvc.BackgroundExecuteAPI(cts.Token, "[os]: " + JsonConvert.SerializeObject(os));
            await osSvc.BackgroundExecuteAPI(cts.Token, "[analysis]: " + JsonConvert.SerializeObject(analysis));
            await osSvc.BackgroundExecuteAPI(cts.Token, "[points]: " + JsonConvert.SerializeObject(points));
            await osSvc.BackgroundExecuteAPI(cts.Token, "[attachments]: " + JsonConvert.SerializeObject(attachments));

        }
    }
}
