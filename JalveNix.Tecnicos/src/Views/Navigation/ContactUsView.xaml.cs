/*
 * Loads the page's XAML layout, binds it to a new ContactUsViewModel, and hides the navigation bar
 * when shown inside a NavigationPage.
 */
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class ContactUsView : ContentPage
    {
        public ContactUsView() : base()
        {
            InitializeComponent();
            BindingContext = new ViewModels.ContactUsViewModel();
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
