/*
 * Login page whose view model handles sign-in and reports failures by message. The page shows
 * those failures as an alert while it is visible.
 */
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPage
    {
        public LoginView()
        {
            InitializeComponent();
            // A fresh LoginViewModel is created each time the page is built.
            BindingContext = new LoginViewModel();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // LoginViewModel sends "FalhaLogin" with the server's refusal; shown only while this
            // page is visible.
            MessagingCenter.Subscribe<LoginException>(this, "FalhaLogin", async (e) =>
            {
                await DisplayAlert("Login", e.Message, "OK");
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the Subscribe in OnAppearing, so each appearance adds one subscription
            // and a hidden page shows no alert.
            MessagingCenter.Unsubscribe<LoginException>(this, "FalhaLogin");
        }
    }
}
