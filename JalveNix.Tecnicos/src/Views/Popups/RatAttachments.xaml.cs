/*
 * Popup page that shows attachments for one scheduling, bound to a view model built from its id.
 * While visible, it listens for an image message, closes the topmost popup and then navigates to a
 * detail view of that image.
 */
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Views.Navigation;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatAttachments : PopupPage
    {
        public RatAttachments(int schedulingId)
        {
            InitializeComponent();

            BindingContext = new RatAttachmentsViewModel(schedulingId);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing only while visible, paired with the unsubscribe below, keeps a page that
            // reappears from stacking a second handler.
            MessagingCenter.Subscribe<ImageSource>(this, "ShowDetailsAttachment", async img =>
            {
                await ShowDetailsModal(new DetailsImageView(img));
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<ImageSource>(this, "ShowDetailsAttachment");
        }

        private async Task ShowDetailsModal(Page page)
        {
            // The popup is closed first, then the detail page is opened.
            await PopupNavigation.Instance.PopAsync();

            NavigationHelper.NavigateAsync(page);
        }
    }
}
