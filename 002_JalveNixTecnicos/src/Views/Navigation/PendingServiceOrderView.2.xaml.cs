using Shiny.Notifications;
using UXDivers.Artina.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalveNix.FXCore.API.Services.ServiceOrderRepository;
using JalveNix.FXCore.API.Services.HttpsClientHandlerService;
using FormsBinding = Xamarin.Forms.Binding;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PendingServiceOrderView : ContentPage
    {
        public PendingServiceOrderView()
        {
            // Must run first, since it builds the XAML tree, including listOrder.
            InitializeComponent();

            // An empty back-button title means the page pushed on top of this one shows no text
            // beside its back arrow on iOS.
            NavigationPage.SetBackButtonTitle(this, "");
        }
    }
}
