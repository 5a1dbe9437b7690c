/*
 * Shows a service order's RAT view model as a page. The constructor fetches the view model and
 * binds it. While the page is visible, it listens for "ShowDetailsThumb" messages carrying an
 * image and opens a details page for each one.
 */
using System;
using System.Threading.Tasks;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatAttendant : ContentPage
	{
        #region Bindings
        public ViewModels.RatViewModel ViewModel { get; set; }
        #endregion Bindings

        #region Overrides
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the Unsubscribe in OnDisappearing, so this handler runs only while the
            // page is shown.
            MessagingCenter.Subscribe<ImageSource>(this, "ShowDetailsThumb", async img =>
            {
                await ShowDetailsModal(new DetailsImageView(img));
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<ImageSource>(this, "ShowDetailsThumb");
        }
        #endregion Overrides

        #region Methods

        private async Task ShowDetailsModal(Page page)
        {
            NavigationHelper.NavigateAsync(page);
        }
        #endregion Methods

        #region Constructor

        public RatAttendant(ServiceOrder serviceOrder)
        {
            InitializeComponent();
            BindableLayout.SetItemTemplate(AttachedFilesLayout, CreateImageItemTemplate());
            var ratSvc = new RatServices();
            // Waits for the fetch, which runs on a thread-pool thread, so ViewModel is filled
            // before the next line makes it the BindingContext.
            ViewModel = Task.Run(async () => await ratSvc.GetRatVM(serviceOrder.Id, 2)).Result;
            BindingContext = ViewModel;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        #endregion Constructor
    }
}
