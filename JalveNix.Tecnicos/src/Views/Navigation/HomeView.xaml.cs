/*
 * Home page with the navigation bar hidden: each time it appears it asks NavigationHelper to drop
 * the login and walkthrough pages, and while shown it turns every "ShowModalPendent" message
 * carrying a string into a ServiceOrderPendent page that it navigates to.
 */
using JalveNix.Tecnicos.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalveNix.Tecnicos.ViewModels;
using System.Threading.Tasks;
using JalveNix.Tecnicos.Views.Popups;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPage
    {
        public HomeView()
        {
            InitializeComponent();

            BindingContext = new HomeViewModel();

            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            NavigationHelper.RemovePageFromRoot(typeof(LoginView));
            NavigationHelper.RemovePageFromStack(typeof(WalkthroughView));

            MessagingCenter.Subscribe<string>(this, "ShowModalPendent", async (serviceOrders) =>
            {
               await ShowDetailsModal(new ServiceOrderPendent(serviceOrders));
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Matches the subscription made in OnAppearing, so the message is handled only while
            // this page is shown.
            MessagingCenter.Unsubscribe<string>(this, "ShowModalPendent");
        }

        async Task ShowDetailsModal(Page page) => NavigationHelper.NavigateAsync(page);
    }
}
