/*
 * Provides a reusable navigation bar view with two tap handlers: one returns to the root page and
 * the other opens the account view.
 */
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Views.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomNavBar : ContentView
    {
        public CustomNavBar()
        {
            InitializeComponent();
        }

        public void OnHamburgerIconTapped(object sender, System.EventArgs e)
        {
            App.NavigationService.PopToRootAsync();
        }

        public void OnCogIconTapped(object sender, System.EventArgs e)
        {
            // Each tap builds a new MyAccountView and opens it through NavigationHelper instead of
            // App.NavigationService.
            NavigationHelper.NavigateAsync(new MyAccountView());
        }
    }
}
