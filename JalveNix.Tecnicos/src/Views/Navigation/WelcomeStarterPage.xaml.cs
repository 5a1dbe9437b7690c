/*
 * A Xamarin.Forms page that loads its compiled XAML layout and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeStarterPage : ContentPage
    {
        public WelcomeStarterPage()
        {
            InitializeComponent();
            // The bar is hidden only when the page is hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
