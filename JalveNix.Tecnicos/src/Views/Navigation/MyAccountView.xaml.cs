using System;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
	public partial class MyAccountView : ContentPage
	{
		public MyAccountView()
		{
			try
			{
				InitializeComponent();
				this.BindingContext = new MyAccountViewModel();
				NavigationPage.SetHasNavigationBar(this, false);
			}
			catch (Exception e)
			{
				// Construction failures are reported, not rethrown, so the page may still be shown
				// partially built.
				AppCenterServices.TrackError(e, null);
			}
		}

		protected override void OnAppearing()
		{
			try
			{
                base.OnAppearing();
				//We subscribe to Logoff
				MessagingCenter.Subscribe<string>(this, "Logoff", (exc) =>
				{
					// LoginView becomes the root, as on a start with nobody signed in, so Back
					// cannot return to the signed-out pages and HomeView drops it after the next login.
					App.NavigationService.InsertPageBefore(new LoginView(), App.NavigationService.NavigationStack[0]);
					App.NavigationService.PopToRootAsync();
				});
			}
			catch (Exception e)
			{
				AppCenterServices.TrackError(e, null);
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Pairs with the Subscribe in OnAppearing, so "Logoff" sends reach this page only
			// while it is visible; otherwise a later appearance would register the handler again.
			MessagingCenter.Unsubscribe<string>(this, "Logoff");
		}
	}
}
