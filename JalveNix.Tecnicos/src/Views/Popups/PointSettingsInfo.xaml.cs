/*
 * Popup page that loads its compiled XAML layout and binds it to a view model built for one point
 * id.
 */
using JalveNix.Tecnicos.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PointSettingsInfo : PopupPage
    {
        public PointSettingsInfo(int pointId)
        {
            InitializeComponent();

            // Each popup instance gets its own view model, created from the point id the caller
            // passes in.
            BindingContext = new RatPointSettingsViewModel(pointId);
        }
    }
}
