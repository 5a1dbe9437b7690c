/*
 * Password recovery page that loads its compiled XAML, gives each new page its own fresh view
 * model and hides the navigation bar.
 */
using JalveNix.Tecnicos.Utils;
using JalveNix.Tecnicos.ViewModels;
using FFImageLoading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PasswordRecoveryView : ContentPage
	{
		public PasswordRecoveryView ()
		{
			InitializeComponent ();
			BindingContext = new PasswordRecoveryViewModel ();
			// This only takes effect when the page is hosted in a NavigationPage.
			NavigationPage.SetHasNavigationBar (this, false);
		}
	}
}
