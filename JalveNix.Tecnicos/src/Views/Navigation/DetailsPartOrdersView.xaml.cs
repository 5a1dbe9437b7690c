/*
 * Shows part-order details on a page without a navigation bar, filling two photo layouts from
 * templates built in code. While visible, it opens a details page for an image message or a
 * protocol-code message through NavigationHelper.
 */
using System.Threading.Tasks;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsPartOrdersView : ContentPage
    {
        public DetailsPartOrdersView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates PhotosLayout and SavedPhotosLayout.
            BindableLayout.SetItemTemplate(PhotosLayout, CreatePhotoItemTemplate());
            BindableLayout.SetItemTemplate(SavedPhotosLayout, CreateThumbnailTemplate());
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing on disappearing keeps handlers live only while
            // visible and avoids duplicates on reappearance.
            MessagingCenter.Subscribe<ImageSource>(this, "ShowDetailsThumb", async (img) =>
            {
                await ShowDetailsModal(new DetailsImageView(img));
            });
            MessagingCenter.Subscribe<object>(this, "ShowModalHistoric", async (codeProtocolo) =>
            {
                // The payload's text is parsed, so "42" gives 42; non-integer text makes int.Parse
                // throw.
                await ShowDetailsModal(new DetailsHistoricView(int.Parse(codeProtocolo.ToString())));
            });
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Type argument and message name must match the Subscribe calls to remove them.
            MessagingCenter.Unsubscribe<ImageSource>(this, "ShowDetailsThumb");
            MessagingCenter.Unsubscribe<object>(this, "ShowModalHistoric");
        }

        private async Task ShowDetailsModal(Page page)
        {
            NavigationHelper.NavigateAsync(page);
        }
    }
}
