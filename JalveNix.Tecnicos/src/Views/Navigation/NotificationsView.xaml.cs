/*
 * Sets up the notifications page with a new view model of its own and no navigation bar.
 */
using JalveNix.Tecnicos.ViewModels;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class NotificationsView : ContentPage
    {
        public NotificationsView()
        {
            this.InitializeComponent();
            // Each page instance creates its own view model, so page instances share no state
            // through it.
            this.BindingContext = new NotificationsViewModel();
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
