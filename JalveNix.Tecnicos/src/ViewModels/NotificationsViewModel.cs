using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Views.Navigation;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    /// <summary>
    /// View model for the notifications screen. It shows stored notifications, adds server ones not
    /// yet stored, and archives notifications on request.
    /// </summary>
    public class NotificationsViewModel : BindableObject, INotifyPropertyChanged
    {
        private ObservableCollection<Notification> _notifications;
        private bool _isSideMenuVisible;

        public bool _loading { set; get; }

        /// <summary>
        /// Property responsible for command to go to NavigateToHome
        /// </summary>
        public ICommand NavigateToHomeCommand => new Command(NavigateToHome);

        /// <summary>
        /// Property responsible for command to go to NavigateToSettings
        /// </summary>
        public ICommand NavigateToSettingsCommand => new Command(NavigateToSettings);

        /// <summary>
        /// Property responsible for command to go to NavigateToServiceOrder
        /// </summary>
        public ICommand NavigateToServiceOrderCommand => new Command(NavigateToServiceOrder);

        /// <summary>
        /// Property responsible for command to go to ArchiveNotification
        /// </summary>
        public ICommand ArchiveNotificationCommand => new Command<Notification>(async (Notification notification) => await ArchiveNotification(notification));

        /// <summary>
        /// Property responsible for command to go to NavigateToServiceOrders
        /// </summary>
        public ICommand NavigateToServiceOrdersCommand => new Command(NavigateToServiceOrders);

        /// <summary>
        /// Property responsible for command to go to NavigateToNotifications
        /// </summary>
        public ICommand NavigateToNotificationsCommand => new Command(NavigateToNotifications);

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
        /// Property to make variable control
        /// </summary>
        public bool Loading
        {
            set
            {
                _loading = value;
                OnPropertyChanged(nameof(Loading));
            }
            get
            {
                return _loading;
            }
        }

        /// <summary>
        /// Property to make variable notifications user control
        /// </summary>
        public ObservableCollection<Notification> Notifications
        {
            set
            {
                _notifications = value;
                OnPropertyChanged(nameof(Notifications));
            }
            get
            {
                return _notifications;
            }
        }

        private GridLength _sideMenuColumnWidth = 0;

        public NotificationsViewModel()
        {
            // Loading runs on a background task without being awaited, so Notifications is null
            // until the first await returns; InitAsync logs its own exceptions.
            _ = Task.Run(async () => await InitAsync());
        }

        public async Task InitAsync()
        {
            NotificationService notificationService = new NotificationService();

            try
            {
                // Stored notifications are shown first. Loading is raised only after they are
                // assigned.
                Notifications = await NotificationsRequest.GetListAsync();
                Loading = true;

                var serverNotifications = await notificationService.LoadService();

                // Keeps only the server items whose WebID matches no stored item, so items already
                // stored are neither duplicated in the list nor inserted again.
                var result = serverNotifications.Where(p => !Notifications.Any(p2 => p2.WebID == p.WebID)).ToList();

                // The bound list is changed on the main thread, where the list view reads it.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    foreach (var item in result)
                    {
                        // New items are added to the list before reordering, and the result is
                        // written back into Notifications.
                        Notifications.Add(item);
                    }

                    Notifications = notificationService.UpdateOrder(Notifications);
                });

                // InsertAllAsync is called with true, which in SQLite-net wraps the insert in a
                // transaction. It runs only when there is at least one new item.
                if (result != null && result.Count > 0)
                    await App.MainDatabase.ConnectionAsync.InsertAllAsync(result, true);
            }
            catch (Exception ex)
            {
                await LogService.InsertLogAsync(ex.StackTrace + " | " + ex.Message);
            }
            finally
            {
                // Loading is reset whether the steps above succeed or fail.
                Loading = false;
            }
        }

        public async Task ArchiveNotification(Notification notification)
        {
            // The dialog result comes from the root page of the navigation stack. Answering "Não"
            // leaves everything unchanged.
            bool action = await App.NavigationService.NavigationStack[0].DisplayAlert("Notificação", "Deseja arquivar a notificação?", "Sim", "Não");

            NotificationService notificationSvc = new NotificationService();
            if (action)
            {
                // The local flag is saved and the list is reordered before the server archive
                // call, so the screen updates even if that call fails.
                notification.IsArhive = true;
                await NotificationsRequest.UpdateNotificationAsync(notification);
                Notifications = notificationSvc.UpdateOrder(Notifications);

                await notificationSvc.BackgroundNotificationArchiveAsync(notification);
            }
        }

        /// <summary>
        /// Method responsible to go to go to NavigateToHome
        /// </summary>
        public void NavigateToHome()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new HomeView());
        }

        /// <summary>
        /// Method responsible to go to go to NavigateToSettings
        /// </summary>
        public void NavigateToSettings()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new MyAccountView());
        }

        /// <summary>
        /// Method responsible to go to go to NavigateToServiceOrder
        /// </summary>
        public void NavigateToServiceOrder()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new ServiceOrdersView(true));
        }

        /// <summary>
        /// async to execute back
        /// </summary>
        public async void NavigateBack()
        {
            HideSideMenu();
            NavigationHelper.NavigateBackAsync(false);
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
        /// Method responsible to go to go to NavigateToNotifications
        /// </summary>
        public void NavigateToNotifications()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new NotificationsView());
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
    }
}
