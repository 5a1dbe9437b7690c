/*
 * Runs a full-screen carousel walkthrough whose view model receives Close and GoToStep as
 * callbacks; advancing past the last page records on the latest stored credentials that the user
 * knows the app, then navigates to HomeView.
 */
using System;
using System.Threading.Tasks;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalkthroughView : CarouselPage
    {
        public WalkthroughView()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            BindingContext = new WalkthroughViewModel(Close, GoToStep);
        }

        async Task GoToStep()
        {
            var currentIndex = Children.IndexOf(CurrentPage);
            var nextIndex = 0;

            // With 3 children, indexes 0 and 1 advance one page, while index 2 has no next page
            // and closes instead.
            if (currentIndex < (Children.Count - 1))
            {
                nextIndex = currentIndex + 1;
                CurrentPage = Children[nextIndex];
            }
            else
            {
                await Close();
            }
        }

        async Task Close()
        {
            var userCredentials = await App.MainDatabase.GetLastUserCredentialsAsync();
            // The flag is set on the last stored credentials and saved before navigating away.
            userCredentials.IsKnowApp = true;
            await App.MainDatabase.UpdateUserAsync(userCredentials);

            NavigationHelper.NavigateAsync(new HomeView());
        }

        protected override async void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            // The cast requires every child page to be a WalkthroughItemTemplate, or it throws
            // InvalidCastException.
            await ((Templates.WalkthroughItemTemplate)this.CurrentPage).AnimateIn();
        }
    }
}
