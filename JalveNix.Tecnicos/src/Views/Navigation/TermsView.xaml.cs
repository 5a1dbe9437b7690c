/*
 * Builds the terms page by loading its XAML, binding a new TermsViewModel and hiding the
 * navigation bar, passing any failure to AppCenterServices.TrackError.
 */
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsView : ContentPage
    {
        public TermsView()
        {
            try
            {
                InitializeComponent();
                BindingContext = new TermsViewModel();
                NavigationPage.SetHasNavigationBar(this, false);
            }
            catch (System.Exception e)
            {
                // Nothing is rethrown, so the page still gets constructed, but the steps after the
                // one that failed are skipped.
                AppCenterServices.TrackError(e, null);
            }
        }
    }
}
