/*
 * Loads a RatViewModel for a service order at a given step, defaulting to 3, and binds it to the
 * page. While the page is visible, it handles "ShowDetailsThumb" image messages by opening a
 * DetailsImageView.
 */
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System;
using JalveNix.Tecnicos.Helpers;

namespace JalveNix.Tecnicos.Views.Navigation
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RatConference : ContentPage
	{
		public RatViewModel ViewModel { get; set; }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Subscribing here and unsubscribing when the page disappears means only the visible
			// page reacts to thumbnails.
			MessagingCenter.Subscribe<ImageSource>(this, "ShowDetailsThumb", async (img) => {
				await ShowDetailsModal(new DetailsImageView(img));
			});
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<ImageSource>(this, "ShowDetailsThumb");
		}

		async Task ShowDetailsModal(Page page)
		{
			NavigationHelper.NavigateAsync(page);
		}
		public RatConference(ServiceOrder serviceOrder, int step = 3)
		{
			InitializeComponent();

			var ratSvc = new RatServices();
			// The load runs on the thread pool, and .Result blocks the constructor until it
			// finishes, so the binding context is set before the page is shown.
			ViewModel = Task.Run(async () =>
			{
				return await ratSvc.GetRatVM(serviceOrder.Id, step);
			}).Result;
			BindingContext = ViewModel;

			NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
