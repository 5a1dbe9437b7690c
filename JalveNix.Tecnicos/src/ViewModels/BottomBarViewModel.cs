/*
 * Binds the bottom bar's four buttons to navigation. Each command wraps one of the methods below,
 * and each method gives NavigationHelper a new instance of its target page. The service-orders
 * page is built with the argument true. The class keeps no state of its own.
 */
using System.Windows.Input;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Views.Navigation;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    public class BottomBarViewModel
    {
        #region Commands

        /// <summary>
        /// Each getter builds a new Command around its method every time it is read, so a binding
        /// gets a fresh instance on each access.
        /// </summary>
        public ICommand NavigateToServiceOrdersCommand
        {
            get { return new Command(NavigateToServiceOrders); }
        }
        public ICommand NavigateToNotificationsCommand
        {
            get { return new Command(NavigateToNotifications); }
        }
        public ICommand NavigateToContactUsCommand
        {
            get { return new Command(NavigateToContactUs); }
        }
        public ICommand NavigateToGuidesCommand
        {
            get { return new Command(NavigateToGuides); }
        }
        #endregion Commands

        #region Methods
        //Menu
        public void NavigateToServiceOrders()
        {
            NavigationHelper.NavigateAsync(new ServiceOrdersView(true));
        }

        public void NavigateToNotifications()
        {
            NavigationHelper.NavigateAsync(new NotificationsView());
        }

        public void NavigateToContactUs()
        {
            NavigationHelper.NavigateAsync(new ContactUsView());
        }

        public void NavigateToGuides()
        {
            NavigationHelper.NavigateAsync(new GuidesView());
        }
        #endregion Methods
    }
}
