/*
 * Builds a page for one service order: the constructor blocks until RatServices returns the view
 * model for the order's Id, then binds it and hides the navigation bar. While the page is visible,
 * each "ShowDetailsThumb" message carrying an ImageSource opens a DetailsImageView for that image
 * through NavigationHelper.
 */
using System;
using System.Threading.Tasks;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.ViewModels;
using Shiny;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatSkipAttendant : ContentPage
    {
        #region Propriedades

        public RatSkipAttendantViewModel ViewModel { get; set; }

        #endregion

        #region Metodos

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The subscription lasts only while the page is shown; OnDisappearing removes it using
            // the same message type and name.
            MessagingCenter.Subscribe<ImageSource>(this, "ShowDetailsThumb", async (img) =>
            {
                   await ShowDetailsModal(new DetailsImageView(img));
      
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<ImageSource>(this, "ShowDetailsThumb");

        }

     

        private async Task ShowDetailsModal(Xamarin.Forms.Page page)
        {
            NavigationHelper.NavigateAsync(page);
        }

        #endregion

        #region Construtor

        public RatSkipAttendant(ServiceOrder serviceOrder)
        {
            RatServices ratSvc = new RatServices();
            InitializeComponent();
            // AttachedFilesLayout exists only after InitializeComponent has loaded the XAML, so
            // the template is attached here.
            BindableLayout.SetItemTemplate(AttachedFilesLayout, CreateImageItemTemplate());

            // Waiting on Result means BindingContext is only set once the data has loaded.
            ViewModel = Task.Run(async () => await ratSvc.GetRatSkipAttendantVM(serviceOrder.Id, 1)).Result;

            BindingContext = ViewModel;

            NavigationPage.SetHasNavigationBar(this, false);
        }
        #endregion

    }
}
