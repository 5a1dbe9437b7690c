/*
 * Shows the service-order list page, bound to a view model that gets the page's isReload flag.
 * Tapping an order reloads it by Id and opens one of four pages based on its status code and
 * SkipAttendant flag.
 */
using System.Threading.Tasks;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Repository;
using JalveNix.Tecnicos.Utils;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServiceOrdersView : ContentPage
	{
		public ServiceOrdersViewModel ViewModel { get; set; }
		public ServiceOrdersView(bool isReload = true)
		{
			InitializeComponent();

			// The view model is built and set as the binding context before the page is shown.
			this.ViewModel = new ServiceOrdersViewModel(isReload);
			this.BindingContext = this.ViewModel;

			NavigationPage.SetHasNavigationBar(this, false);
		}

		async void ServiceOrderSelected(object sender, ItemTappedEventArgs e)
		{
			// The tapped row is read from the list's SelectedItem, not from the event args.
			var item = ((ListView)sender).SelectedItem;

			var selectedServiceOrder = (ServiceOrder)item;

			// Reads the stored order again so the status checks below use its current state
			// rather than the list's copy.
			selectedServiceOrder = await ServiceOrdersRequest.GetServiceOrderItemAsync(selectedServiceOrder.Id);

			// Statuses from INITIATED through WAITING_BUDGET_APPROVAL, inclusive, go to parts
			// entry when the attendant step applies, or to the skip-attendant page otherwise.
			if (selectedServiceOrder.StatusCode >= (int)Constant.OSStatus.INITIATED && selectedServiceOrder.StatusCode <= (int)Constant.OSStatus.WAITING_BUDGET_APPROVAL && !selectedServiceOrder.SkipAttendant)
			{
				NavigationHelper.NavigateAsync(new PartsView(selectedServiceOrder));
			}
			else if (selectedServiceOrder.StatusCode >= (int)Constant.OSStatus.INITIATED && selectedServiceOrder.StatusCode <= (int)Constant.OSStatus.WAITING_BUDGET_APPROVAL && selectedServiceOrder.SkipAttendant)
			{
				NavigationHelper.NavigateAsync(new RatSkipAttendant(selectedServiceOrder));
			}
			else if (selectedServiceOrder.StatusCode > (int)Constant.OSStatus.WAITING_BUDGET_APPROVAL)
			{
				// Any status past budget approval opens the finished view.
				NavigationHelper.NavigateAsync(new RatFinished(selectedServiceOrder));
			}
			else
			{
				// Only statuses below INITIATED reach here and open the pending view.
				NavigationHelper.NavigateAsync(new PendingServiceOrderView(selectedServiceOrder, false));
			}
		}
	}
}
