/*
 * Builds the change-password page with a new view model and no navigation bar, and reports any
 * failure during setup to the error tracker instead of throwing.
 */
using System;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.ViewModels;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class ChangePasswordView : ContentPage
    {
        public ChangePasswordView()
        {
            try
            {
                InitializeComponent();

                BindingContext = new ChangePasswordViewModel();
                NavigationPage.SetHasNavigationBar(this, false);

            }
            catch (Exception e)
            {
                // The exception is not rethrown, so the page can still be created without its
                // layout or view model if setup fails.
                AppCenterServices.TrackError(e);
            }
        }
    }
}
